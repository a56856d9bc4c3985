/*
 * Translates the user's vertex-selection choice into the internal selection method. The source is
 * VerticesSelection, or RegionVerticesSelection while the editing mode is Region. Each lasso or
 * brush value with a case is passed on as the EVertexSelectionMethod member of the same name, and
 * any other value becomes NoSelection.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Drawing;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Vortice;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.Devices.PointOfService;
using Windows.System;
using static Vortice.Direct3D11.D3D11;
using static Vortice.DXGI.DXGI;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;
using static System.Net.Mime.MediaTypeNames;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using cc = System.Drawing.Color;
using Color4 = Vortice.Mathematics.Color4;
using ColorB = Microsoft.UI.Colors;
using Format = Vortice.DXGI.Format;
using Dental.Utils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Xaml.Data;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.Utils.Graphics;
using static Dental.Utils.BusyMessage;
using Dental.Utils.Core;
using Microsoft.UI.Dispatching;
using Dental.Utils.Core.Async;
using Windows.Media.Protection.PlayReady;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.LazyEvents;
using Microsoft.UI.Xaml.Controls;
using static Dental.VisLibPP.Interaction.OnToothObject;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.Contacts.DataProvider;
using Microsoft.UI.Text;
using Vortice.DirectWrite;
using FontStyle = Vortice.DirectWrite.FontStyle;
using Microsoft.UI.Windowing;
using Windows.Graphics.Imaging;
using Nito.AsyncEx;
using Windows.Storage.Streams;
using Windows.Media.AppBroadcasting;
#nullable enable
using Dental.Utils.MVVM.LazyEvents;
using Dental.VisLibPP.DirectX._3D;
using Window = Microsoft.UI.Xaml.Window;

namespace Dental.VisLibPP.Application3D
{
    partial class D3DApp
    {
        /// <summary>
        /// Reads the settings only when called and awaits exactly one SetAsync, so the stored
        /// method reflects the settings at that moment and replaces the previous method entirely.
        /// </summary>
        private async Task UpdateVertexSelectionMethodAsync()
        {
            var kind = VerticesSelection.Value;
            // Region mode overrides the general setting: with VerticesSelection on BrushVisible
            // and RegionVerticesSelection on LassoVisibleEvenOdd, region editing yields
            // LassoVisibleEvenOdd.
            if (EKind.Region == EditingModeKind.Value)
                kind = RegionVerticesSelection.Value;
            // The lasso labels combine a straight-through or visible part with an even-odd,
            // non-zero or scan-line part, and the brush labels carry only the first part. Each
            // case maps to the identically named target member without changing either part.
            switch (kind)
            {
                case EVerticesSelection.LassoStraightThroughEvenOdd:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .LassoStraightThroughEvenOdd);
                    break;
                case EVerticesSelection.LassoVisibleEvenOdd:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                       .LassoVisibleEvenOdd);
                    break;
                case EVerticesSelection.LassoStraightThroughNonZero:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                       .LassoStraightThroughNonZero);
                    break;
                case EVerticesSelection.LassoVisibleNonZero:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .LassoVisibleNonZero);
                    break;
                case EVerticesSelection.LassoStraightThroughScanLine:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .LassoStraightThroughScanLine);
                    break;
                case EVerticesSelection.LassoVisibleScanLine:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .LassoVisibleScanLine);
                    break;
                case EVerticesSelection.BrushStraightThrough:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .BrushStraightThrough);
                    break;
                case EVerticesSelection.BrushVisible:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .BrushVisible);
                    break;
                // Any value without a case above lands here and switches selection off rather than
                // keeping the previous method.
                default:
                    await VertexSelectionMethod.SetAsync(EVertexSelectionMethod
                        .NoSelection);
                    break;
            }
        }
    }
}
