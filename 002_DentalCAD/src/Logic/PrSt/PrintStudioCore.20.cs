#nullable enable

using CommunityToolkit.WinUI.Controls;
using Dental.CAD.Graphics.VisLib;
using Dental.CAD.Logic;
using Dental.CAD.Logic.Common;
using Dental.CAD.Logic.PrSt.Commands;
using Dental.CAD.Logic.PrSt.Files;
using Dental.CAD.Logic.PrSt.Printing;
using Dental.CAD.Network.MTC;
using Dental.Mesh;
using Dental.Utils;
using Dental.Utils.Collections.Observable;
using Dental.Utils.Core;
using Dental.Utils.History;
using Dental.Utils.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Engine;
using Dental.VisLib.Helpers;
using Dental.VisLib.Indexers;
using Dental.VisLib.IO;
using Dental.VisLib.IO.FileTypes;
using Dental.VisLibPP.ClipPlane;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Engine;
using Dental.VisLibPP.Helpers.CSG;
using Dental.VisLibPP.Maths;
using Dental.VisLibPP.Parallel;
using Dental.VisLibPP.Processors;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Renderers.Processing;
using Dental.VisLibPP.Renderers.Projection;
using Dental.VisLibPP.Renderers.Various;
using Dental.VisLibPP.Renderers.Shared;
using Dental.VisLibPP.Renderers.Shared.Materials;
using Dental.VisLibPP.Renderers.Shared.Transforms;
using H.OxyPlot.Series;
using Microsoft.Win32;
using Microsoft.Windows.System;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Nito.AsyncEx.Interop;
using System.IO.Compression;
using System.Numerics;
using static Dental.VisLib.Renderer.EditableMeshRenderer;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore
{
    /// <summary>
    /// Where a prepared print job is sent. Values are set explicitly, so each name keeps a fixed
    /// integer if members are reordered or added.
    /// </summary>
    public enum EExportTarget
    {
        /// <summary>
        /// Sits below Default at -1, so "no choice made" stays apart from the zero value that a new
        /// or unset field of this type holds.
        /// </summary>
        Undefined = -1,
        Default = 0,
        USB = 1,
        Network = 2,
        /// <summary>
        /// Highest value; a range check against the last member needs updating when a target is
        /// appended.
        /// </summary>
        Circle = 3
    }
}
