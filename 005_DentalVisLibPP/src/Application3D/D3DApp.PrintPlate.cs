/*
 * Renders the print plate as an offscreen image. The method suspends rendering and holds the
 * render lock while it temporarily resizes the back buffer and screenshot resolution to the
 * plate's pixel size. It then draws the grid, labels, optional focus outlines and avoidance bands
 * with the 2D drawing calls, copies the back buffer into a texture and downloads that texture into
 * a software image. A finally block restores the old size and resolution and requests an update,
 * so the live view goes back to its previous state even if drawing throws. Exceptions are logged
 * and the method returns null.
 */
#nullable enable annotations


using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Managing;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.Foundation;
using static System.Math;
using Color3 = Vortice.Mathematics.Color3;
using Point = Windows.Foundation.Point;
using Rect = Windows.Foundation.Rect;

namespace Dental.VisLibPP.Application3D;

public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
{
    #region Rasterization

    /// <summary>
    /// dim is the plate size in grid units, drawn at 20 pixels per unit. focusBox is a width and
    /// height, and focusCylinder is a radius, both in the same units and centred on the image.
    /// xSplit.X is the number of horizontal avoidance bands, and xSplit.Y is their height in
    /// pixels, which is not scaled.
    /// </summary>
    public SoftwareImageBase<int>? RasterizePrintPlateTexture(Decimal2 dim, Vector2? focusBox, float? focusCylinder, Decimal2? xSplit)
    {
        using (new SuspendRenderingRegion(this, true))
        {
            // The screenshot resolution and view size are captured here so the finally block can
            // put them back after the back buffer has been borrowed for the plate.
            var oldScreenshotResolution = ScreenshotResolution;

            var oldWidth = Width;
            var oldHeight = Height;

            // The lock covers the whole resize, draw and copy sequence, so other code that takes
            // RenderLock cannot run against the resized back buffer in between.
            lock (RenderLock)
                try
                {
                    var scale = 20.0m;

                    var gridColor = StyleManager.Instance.GetColor("Builder:PrintPlate:FillColor").ToColor4().ToColor3();
                    var lineColor1 = StyleManager.Instance.GetColor("Builder:PrintPlate:MinorGridLineColor").ToColor4().ToColor3();
                    var lineColor2 = StyleManager.Instance.GetColor("Builder:PrintPlate:MajorGridLineColor").ToColor4().ToColor3();
                    var textColor = StyleManager.Instance.GetColor("Builder:PrintPlate:TextColor").ToColor4().ToColor3();
                    var focusBoxColor = StyleManager.Instance.GetColor("Builder:PrintPlate:FocusBoxColor").ToColor4().ToColor3();
                    var focusCylinderColor = StyleManager.Instance.GetColor("Builder:PrintPlate:FocusCylinderColor").ToColor4().ToColor3();
                    var avoidanceZoneColor = StyleManager.Instance.GetColor("Builder:PrintPlate:AvoidanceZoneColor").ToColor4().ToColor3();

                    // The plate fill and the avoidance bands use 0.4 alpha so content behind them
                    // still shows through. Grid lines, text and focus outlines are fully opaque.
                    var gridColorTransparent = new Color4(gridColor.R, gridColor.G, gridColor.B, 0.4f);
                    var lineColor1Opaque = new Color4(lineColor1.R, lineColor1.G, lineColor1.B, 1f);
                    var lineColor2Opaque = new Color4(lineColor2.R, lineColor2.G, lineColor2.B, 1f);
                    var textColorOpaque = new Color4(textColor.R, textColor.G, textColor.B, 1f);
                    var focusBoxColorOpaque = new Color4(focusBoxColor.R, focusBoxColor.G, focusBoxColor.B, 1f);
                    var focusCylinderColorOpaque = new Color4(focusCylinderColor.R, focusCylinderColor.G, focusCylinderColor.B, 1f);
                    var avoidanceZoneColorTransparent = new Color4(avoidanceZoneColor.R, avoidanceZoneColor.G, avoidanceZoneColor.B, 0.4f);

                    // For example, a 250 × 180 plate at scale 20 gives a 5000 × 3600 pixel image.
                    var px = (int)decimal.Round(dim.X * scale);
                    var py = (int)decimal.Round(dim.Y * scale);

                    var step = 1;

                    // The scale is halved until both sides fit within 16384 pixels, and step
                    // records how many halvings happened. For example, 1000 × 500 first gives
                    // 20000 × 10000, so step becomes 2 and scale becomes 10, giving 10000 × 5000.
                    while (px > 16384 || py > 16384)
                    {
                        step *= 2;
                        scale /= 2;
                        px = (int)decimal.Round(dim.X * scale);
                        py = (int)decimal.Round(dim.Y * scale);
                    }

                    // These values are the pixel centre of the image, and both focus shapes are
                    // centred on them.
                    var focusStepX = (float)px / 2;
                    var focusStepY = (float)py / 2;

                    var result = new SoftwareImageBase<int>(1, null, px, py);

                    // The screenshot resolution and the back buffer both take the image size, so
                    // the 2D drawing and the later copy use the same pixel grid as result.
                    ScreenshotResolution = new Int3(px, py, 0);
                    QuickSize(px, py);

                    var dx = Device;

                    // The buffer is cleared to transparent black so no earlier frame survives
                    // under the semi-transparent plate fill.
                    BackBuffer.Value.ClearUAV_RTV(new Vector4(0f, 0f, 0f, 0f));

                    try
                    {
                        // Begin2D is paired with End2D in the finally block below, so a failed
                        // draw still closes the 2D pass before the copy or the error path.
                        dx.Begin2D();

                        dx.FillRectangle(
                            new System.Drawing.RectangleF(
                                0,
                                0,
                                px,
                                py
                            ),
                            gridColorTransparent
                        );

                        // A minor line is drawn at every whole unit from 0 through the integer
                        // part of dim.X. Unlike the labels, these lines do not thin out when step
                        // grows.
                        for (var i = 0; i <= dim.X; ++i)
                            dx.DrawLine(
                                new Vector2((float)(i * scale), 0),
                                new Vector2((float)(i * scale), py),
                                lineColor1Opaque,
                                2.0f
                            );

                        for (var i = 0; i <= dim.Y; ++i)
                            dx.DrawLine(
                                new Vector2(0, (float)(i * scale)),
                                new Vector2(px, (float)(i * scale)),
                                lineColor1Opaque,
                                2.0f
                            );


                        // Major lines are thicker and fall every 10 units, drawn over the minor
                        // lines at the same positions.
                        for (var i = 0; i <= dim.X; i += 10)
                            dx.DrawLine(
                                new Vector2((float)(i * scale), 0),
                                new Vector2((float)(i * scale), py),
                                lineColor2Opaque,
                                3.0f
                            );

                        for (var i = 0; i <= dim.Y; i += 10)
                            dx.DrawLine(
                                new Vector2(0, (float)(i * scale)),
                                new Vector2(px, (float)(i * scale)),
                                lineColor2Opaque,
                                3.0f
                            );

                        // The negative Y margin lifts the labels so their text sits up against the
                        // top and left edges.
                        var marginX = 5;
                        var marginY = -10;
                        var unitLabel = Dental.Utils.Resources.GetString("Unit_MM");

                        // Because scale always equals 20 divided by step, label spacing is 10 ×
                        // step × scale = 200 pixels at any size. This matches the 200-pixel-wide
                        // text box, so labels do not overlap.
                        for (var i = 0; i <= dim.X; i += 10 * step)
                            dx.DrawText(
                                i + " " + unitLabel,
                                "Calibri",
                                48,
                                1f,
                                new System.Drawing.RectangleF(
                                    (float)(i * scale) + marginX,
                                    marginY,
                                    200,
                                    100
                                ),
                                textColorOpaque,
                                Vortice.DirectWrite.TextAlignment.Leading,
                                Vortice.DirectWrite.ParagraphAlignment.Near,
                                Vortice.DirectWrite.FontStyle.Normal,
                                WordWrapping.NoWrap
                            );

                        for (var i = 0; i <= dim.Y; i += 10 * step)
                            dx.DrawText(
                                i + " " + unitLabel,
                                "Calibri",
                                48,
                                1f,
                                new System.Drawing.RectangleF(
                                    marginX,
                                    (float)(i * scale) + marginY,
                                    200,
                                    100
                                ),
                                textColorOpaque,
                                Vortice.DirectWrite.TextAlignment.Leading,
                                Vortice.DirectWrite.ParagraphAlignment.Near,
                                Vortice.DirectWrite.FontStyle.Normal,
                                WordWrapping.NoWrap
                            );

                        // The box is converted to decimal so it scales the same way as the grid,
                        // and it is offset by half its size to centre it.
                        if (focusBox.HasValue)
                        {
                            var box = new Decimal2((decimal)focusBox.Value.X, (decimal)focusBox.Value.Y);

                            dx.DrawRectangle(
                                new System.Drawing.RectangleF(
                                    focusStepX - (float)(box.X / 2 * scale),
                                    focusStepY - (float)(box.Y / 2 * scale),
                                    (float)(box.X * scale),
                                    (float)(box.Y * scale)
                                ),
                                focusBoxColorOpaque,
                                3.0f
                            );
                        }

                        // The radius is scaled for both axes, so the shape is drawn as a circle.
                        if (focusCylinder.HasValue)
                        {
                            var rad = (decimal)focusCylinder.Value;

                            dx.DrawEllipse(
                                new Vortice.Direct2D1.Ellipse(
                                    new Vector2(focusStepX, focusStepY),
                                    (float)(rad * scale),
                                    (float)(rad * scale)
                                ),
                                focusCylinderColorOpaque,
                                3.0f
                            );
                        }

                        if (xSplit.HasValue)
                        {
                            // The band height is used directly in pixels, so bands do not shrink
                            // when the scale is halved.
                            var height = (float)xSplit.Value.Y;
                            var count = xSplit.Value.X;

                            for (var i = 0; i < count; ++i)
                            {
                                // Decimal division places band i at (i + 1)/(count + 1) of the
                                // height, so bands are spread evenly. For example, a count of 3
                                // puts them at 0.25, 0.5 and 0.75. A count of zero or less draws
                                // no bands.
                                var posY = (float)((i + 1) / (decimal)(count + 1));

                                dx.FillRectangle(
                                    new System.Drawing.RectangleF(
                                        0,
                                        posY * py - height / 2f,
                                        px,
                                        height
                                    ),
                                    avoidanceZoneColorTransparent
                                );
                            }
                        }
                    }
                    finally
                    {
                        dx.End2D();
                    }

                    // A B8G8R8A8 texture holds one 32-bit pixel per int, which matches the
                    // SoftwareImageBase<int> element type.
                    using var texDownload = new DX_Texture2D<int>(
                        dx.IC,
                        Format.B8G8R8A8_UNorm,
                        px,
                        py,
                        false
                    );

                    // The back buffer is copied into this separate texture, and the pixels are
                    // then read back from it.
                    BackBuffer.Value.CopyTo(texDownload);

                    texDownload.Download(result.Data);

                    return result;
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so the caller only sees a null
                    // result.
                    RunningLog.Instance.LogException(e);
                }
                finally
                {
                    // The view is restored here on both success and failure, and the update
                    // request redraws it at its old size.
                    ScreenshotResolution = oldScreenshotResolution;
                    QuickSize(oldWidth, oldHeight);
                    RequestUpdate();
                }
        }

        // This is reached only when the try block threw, because success returns from inside the
        // lock.
        return null;
    }

    #endregion
}
