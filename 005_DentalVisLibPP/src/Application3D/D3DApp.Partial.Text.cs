/*
 * Renders a string off screen and returns it as a CPU-side image. The text is measured, and the
 * render target is resized to the measured box plus padding. The text is then drawn white on an
 * opaque black fill, and the back buffer is read back into a SoftwareImage4. A hard
 * SuspendRenderingRegion and RenderLock surround the work, and the finally block restores the
 * screenshot resolution and size before requesting a redraw.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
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
using Dental.VisLibPP.Application3D;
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
        private SoftwareImage4 RasterizeText(ref RasterizeTextArgs args)
        {
            // The same value goes to both MeasureText and DrawText, so the drawn text matches the
            // measured box.
            var lw = 1;
            // Declared with using var, this region is disposed at method exit, after the finally
            // block below has restored the sizes and the lock has been released.
            using var _ = new SuspendRenderingRegion(this, true);

            var svReso = ScreenshotResolution;
            var w = Width;
            var h = Height;

            lock (RenderLock)
            {
                try
                {
                    System.Drawing.RectangleF r;
                    try
                    {
                        // End2D sits in a finally, so the Begin2D/End2D pair stays balanced if
                        // MeasureText throws.
                        Device.Begin2D();
                        r = Device.MeasureText(
                            args.text, args.font, args.size, lw,
                            Vortice.DirectWrite.TextAlignment.Leading, Vortice.DirectWrite.ParagraphAlignment.Near, Vortice.DirectWrite.FontStyle.Normal);
                    }
                    finally { Device.End2D(); }
                    // Padding is added on both sides: a measured box of 37.4 by 12.6 with padH 3
                    // and padV 2 grows to 43.4 by 16.6. That rounds below to 43 by 17 pixels.
                    if (args.padH > 0) r.Width += args.padH * 2;
                    if (args.padV > 0) r.Height += args.padV * 2;

                    var o = new Rectangle(default,
                        new((int)Math.Round(r.Width), (int)Math.Round(r.Height)));

                    var ow = o.Width;
                    var oh = o.Height;
                    var tb = new SoftwareImage4(default, ow, oh, false);

                    // Both the screenshot resolution and the render size take the image size
                    // before drawing, and the readback below copies exactly ow by oh pixels.
                    ScreenshotResolution = new(ow, oh, 0);
                    QuickSize(ow, oh);

                    try
                    {
                        Device.Begin2D();
                        Device.FillRectangle(new Rectangle(default, new(ow, oh)), new(0, 0, 0, 255));
                        // On an axis with padding the text is centred in the padded box; without
                        // padding it starts at the leading, near edge.
                        Device.DrawText(
                            args.text, args.font, args.size, lw,
                            r, new(255, 255, 255, 255), args.padH > 0
                                ? Vortice.DirectWrite.TextAlignment.Center
                                : Vortice.DirectWrite.TextAlignment.Leading,
                            args.padV > 0 ? Vortice.DirectWrite.ParagraphAlignment.Center : Vortice.DirectWrite.ParagraphAlignment.Near,
                            Vortice.DirectWrite.FontStyle.Normal, Vortice.DirectWrite.WordWrapping.NoWrap);
                    }
                    finally { Device.End2D(); }

                    using var texBack = new DX_Texture2D<int>(Device.IC,
                        Format.B8G8R8A8_UNorm,
                        ow, oh, false);
                    // The back buffer goes through a same-sized B8G8R8A8 texture, which is then
                    // read into the image's pixel data.
                    BackBuffer.Value.CopyTo(texBack);
                    texBack.ReadTexture(ow, oh, tb.Data);

                    return tb;
                }
                catch (Exception e)
                {
                    // Any failure in measuring, drawing or readback is logged and returned as null
                    // instead of an exception.
                    RunningLog.Instance.LogException(e);
                    return null;
                }
                finally
                {
                    ScreenshotResolution = svReso;
                    QuickSize(w, h);
                    RequestUpdate();
                }
            }
        }
    }
}
