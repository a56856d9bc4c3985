#nullable enable

using Dental.CAD.Logic;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers.Primitive;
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
        Circle = 3,
        /// <summary>
        /// No file is sent: the job's workflow files are not generated and nothing is uploaded.
        /// </summary>
        Skip = 4
    }
}
