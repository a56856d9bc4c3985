/*
 * Handles three jobs for the 3D view: picking a connected mesh component under the pointer and
 * toggling its vertices' selection, keeping the list of user clipping planes and uploading the
 * active ones to a GPU buffer, and drawing a color legend. The clipping-plane list is guarded by a
 * reader-writer lock. Add and remove take a snapshot under the write lock, recolor it, then
 * request a redraw and raise ClippingPlanesChanged outside the lock. The legend setters store
 * their value and request a redraw. The drawing methods use ComputeLegendBounds for layout and
 * LegendUnnormalize to turn gradient positions into the values shown on labels.
 */
using System.Drawing;
using System.Numerics;
using System.Text;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Xaml;
using Vortice.Direct2D1;
using Vortice.Direct3D11;
using Vortice.DirectWrite;
using Vortice.Mathematics;
using Color = Vortice.Mathematics.Color;
using TextAlignment = Vortice.DirectWrite.TextAlignment;
using FontStyle = Vortice.DirectWrite.FontStyle;




namespace Dental.VisLibPP.Application3D;

public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider {

    /// <summary>
    /// True only while the vertex selection method is ConnectedComponent; any other method disables
    /// this picking path.
    /// </summary>
    public bool CCSelectionEnabled => VertexSelectionMethod.Value == EVertexSelectionMethod.ConnectedComponent;

    /// <summary>
    /// Hit-tests the pointer against the renderer of VertexSelectionDO, maps the hit face to a
    /// vertex, asks SegmentMeshComponentAsync for that vertex's component, and adds or removes
    /// every returned vertex from the selection. A null source or a missing renderer returns
    /// without changes.
    /// </summary>
    protected async Task CCSelectionAsync(InteractionSource s) {
        if (s is null) {
            return;
        }

        var eDObject = VertexSelectionDO.Value;
        var renderer = GetRenderer<RendererBase>(eDObject);

        if (renderer is null) {
            return;
        }

        var vertices = renderer.ExtVertices;
        int v;
        // The GPU hit test and the read of its first hit run together under RenderLock, so the hit
        // read belongs to this test.
        lock (RenderLock) {
            HitTestOnGPU(s, new[] { renderer }, 0, false);

            var firstHit = renderer.GetFirstHit();


            // With no hit, -1 is passed as the face; a -1 vertex result skips segmentation below
            // and yields an empty set.
            v = renderer.TranslateFaceToVertex(firstHit?.PrimitiveID ?? -1);
        }

        var res = v == -1
            ? Array.Empty<int>()
            : await SegmentMeshComponentAsync(eDObject, v);

        // A null result from segmentation is treated as an empty component, so the loop simply
        // does nothing.
        res ??= Array.Empty<int>();

        // `selected` is true when deselecting. Ctrl up in normal mode (false == false) gives
        // false, so vertices are added and flagged; Ctrl down in normal mode, or Ctrl up in
        // inverted mode, gives true and removes them.
        var selected = s.IsCtrlPressed == InvertedSelectionMode.Value
            ? false
            : true;

        foreach (var i in res) {
            if (selected) {
                _selectedVertices.Remove(i);
            }
            else {
                _selectedVertices.Add(i);
            }

            // The Selected flag is set opposite to `selected`, so each vertex's flag matches its
            // membership in _selectedVertices.
            var vertex = vertices[i];
            vertex.Selected = !selected;
            vertices[i] = vertex;
        }


        // The vertex buffer is refreshed only once after the whole component is changed, then
        // listeners are told the selection changed.
        renderer.UpdateVertexBuffer(false, true, true);

        OnVertexSelectionChanged();

    }

    /// <summary>
    /// Transforms the plane by m and normalizes it so the normal has unit length. The result is
    /// packed into a Vector4, as ToArray/ToVector4 return it, for the shader buffer.
    /// </summary>
    private static Vector4 PackPlane(Plane p, Matrix4x4 m) {
        p = Plane.Normalize(Plane.Transform(p, m));
        return p.ToArray().ToVector4();
    }

    /// <summary>
    /// Uploads the active clipping planes, transformed by `world`, to ClippingPlanesBuffer and
    /// returns how many are active; 0 is returned without touching the buffer while disposing.
    /// </summary>
    protected int RefreshPlanes(Matrix4x4 world) {
        if (IsDisposed || IsDisposing) return 0;

        _clippingPlanesLock.EnterReadLock();
        try {
            var activeClippingPlanes = _clippingPlanes.Where(
                p => p.Active.Value
            ).ToArray();


            int n = activeClippingPlanes.Length;
            // The buffer is sized n * ClippingPlaneMultiplier entries and is recreated only when
            // that count changes. For example, three active planes keep the same buffer across
            // frames until one is toggled.
            int total = n * ClippingPlaneMultiplier;

            if (ClippingPlanesBuffer.IsNull() ||
                ClippingPlanesBuffer.Value.Count != total) {
                // With no active plane the buffer becomes null, so the upload below is skipped by
                // the null-conditional call.
                ClippingPlanesBuffer.Value = n == 0 ? null : new DX_Buffer_Structured<Vector4>(ImmediateContext, total);
            }

            // Each active plane contributes two consecutive Vector4 values, its packed plane
            // followed by its color, in list order.
            ClippingPlanesBuffer.Value?.Upload(
                (from plane in activeClippingPlanes
                 from p in
                     new[] {
                        PackPlane(plane.Plane, world),
                        plane.Color
                     }
                 select p
                ).ToArray()
            );
            return n;
        }
        finally {
            _clippingPlanesLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Adds a plane through the pivot facing the current view. Its zero color is replaced at once
    /// by UpdateColors, which recolors every plane by position.
    /// </summary>
    public Task AddClippingPlaneAsync() {
        if (IsDisposed || IsDisposing) return Task.CompletedTask;

        var p = GetSSPlaneNormal();

        _clippingPlanesLock.EnterWriteLock();

        ClippingPlane[] result;
        try {
            _clippingPlanes.Add(new ClippingPlane(this) { Plane = p, Color = Vector4.Zero });
            // The array snapshot taken inside the lock is what listeners receive, so they never
            // see the live list.
            result = _clippingPlanes.ToArray();
            UpdateColors(result);
        }
        finally {
            _clippingPlanesLock.ExitWriteLock();
        }

        RequestUpdate();

        return ClippingPlanesChanged.InvokeAsync(result);
    }


    /// <summary>
    /// Builds a plane whose normal is the view's -Z direction, taken through the inverse
    /// world-view-projection and then the rotation space of the chosen view. It passes through the
    /// pivot point in that rotation space, or through the origin when no pivot is set.
    /// </summary>
    public Plane GetSSPlaneNormal(ERendererPosition ofView = ERendererPosition.Global) {
        var pivot = _pivotPointW ?? Vector3.Zero;

        var m = GetWorldViewProjection(ofView).InvertM() * GetRotationSpace(ofView);
        var normal = Vector3.TransformNormal(-Vector3.UnitZ, m).PatchedNormalize();


        return Vector3
            .Transform(pivot, GetRotationSpace(ofView))
            .ToPlane(normal);
    }


    /// <summary>
    /// Removes the plane at i, or the last one when i is -1. On an empty list the -1 default stays
    /// -1 and nothing is removed, but colors are reapplied and the change event still fires. Any
    /// other index outside the list makes RemoveAt throw, and the finally block still releases the
    /// lock.
    /// </summary>
    public Task RemoveClippingPlaneAsync(int i = -1) {
        if (IsDisposed || IsDisposing) return Task.CompletedTask;
        _clippingPlanesLock.EnterWriteLock();
        ClippingPlane[] result;
        try {
            if (i == -1) {
                i = _clippingPlanes.Count - 1;
            }

            if (i > -1) {
                _clippingPlanes.RemoveAt(i);
            }

            result = _clippingPlanes.ToArray();
            UpdateColors(result);
        }
        finally {
            _clippingPlanesLock.ExitWriteLock();
        }
        RequestUpdate();
        return ClippingPlanesChanged.InvokeAsync(result);
    }

    /// <summary>
    /// Assigns each plane a style color by position, cycling through six keys. Index 0 reads key
    /// 01, index 5 reads 06, and index 6 wraps back to 01; red is passed to ParseColor as its
    /// default. SyncIndex is set to the plane's position in the array.
    /// </summary>
    private static void UpdateColors(ClippingPlane[] result) {
        for (int i = 0; i < result.Length; i++) {
            var plane = result[i];
            var ic = i % 6 + 1;
            plane.Color = StyleManager.Instance[$"System:ClippingPlane:{ic:00}"].ParseColor(new Color(255, 0, 0)).ToVector4();
            plane.SyncIndex = i;
        }
    }


    /// <summary>
    /// Shifts the first plane that is both active and selected along its normal by delta * 0.01, so
    /// delta 50 lowers D by 0.5. Only that one plane moves. The result is false when disposing,
    /// when renderings are hidden, or when no plane matches.
    /// </summary>
    public bool AdjustClippingPlane(float delta) {
        if (IsDisposed || IsDisposing) return false;
        if (!_displayRenderings) return false;
        _clippingPlanesLock.EnterReadLock();
        var changed = false;
        try {
            foreach (var p in _clippingPlanes) {
                if (p.Active.Value && p.Selected.Value) {
                    p.Plane.D -= delta * .01f;
                    changed = true;
                    // Returning from inside try still runs finally, which releases the lock and,
                    // because `changed` is set, requests a redraw.
                    return true;
                }
            }
        }
        finally {
            _clippingPlanesLock.ExitReadLock();
            if (changed) {
                RequestUpdate();
            }
        }

        return false;
    }

    /// <summary>
    /// An ID the TextureManager does not know is stored as 0, and 0 turns the legend off (see
    /// DisplayColorLegend).
    /// </summary>
    public uint ColorLegendTextureID {
        get => _colorLegendTextureID;
        set {
            if (_colorLegendTextureID == value) return;

            if (!TextureManager.Has(value)) {
                value = 0;
            }

            _colorLegendTextureID = value;

            RequestUpdate();
        }
    }

    /// <summary>
    /// The Min, Max, Bias and Scale setters compare with CompareTo, under which NaN equals NaN, so
    /// repeatedly assigning NaN does not trigger redraws.
    /// </summary>
    public double LegendMin {
        get => _legendMin;
        set {
            if (_legendMin.CompareTo(value) == 0) return;
            _legendMin = value;
            RequestUpdate();
        }
    }

    public double LegendMax {
        get => _legendMax;
        set {
            if (_legendMax.CompareTo(value) == 0) return;
            _legendMax = value;
            RequestUpdate();
        }
    }

    /// <summary>
    /// Added after dividing by LegendScale in LegendNormalize, and subtracted again in
    /// LegendUnnormalize.
    /// </summary>
    public double LegendBias {
        get => _legendBias;
        set {
            if (_legendBias.CompareTo(value) == 0) return;
            _legendBias = value;
            RequestUpdate();
        }
    }

    /// <summary>
    /// Divides raw values in LegendNormalize and multiplies them back in LegendUnnormalize. A value
    /// of 0 makes that division produce infinities or NaN.
    /// </summary>
    public double LegendScale {
        get => _legendScale;
        set {
            if (_legendScale.CompareTo(value) == 0) return;
            _legendScale = value;
            RequestUpdate();
        }
    }

    /// <summary>
    /// Holds fractions of the panel size, with Y measured from the bottom (see
    /// ComputeLegendBounds). Changing it nulls ScreenQuadColorLegend, as LegendOrientation and
    /// LegendTitle also do.
    /// </summary>
    public RectangleF ColorLegendBounds {
        get => _colorLegendBounds;
        set {
            if (_colorLegendBounds == value) return;
            ScreenQuadColorLegend.Value = null;
            _colorLegendBounds = value;
            RequestUpdate();
        }
    }

    public ELegendOrientation LegendOrientation {
        get => _legendOrientation;
        set {
            if (_legendOrientation == value) return;
            ScreenQuadColorLegend.Value = null;
            _legendOrientation = value;
            RequestUpdate();
        }
    }

    /// <summary>
    /// Draws the gradient part of the legend: the legend region is refreshed, the legend texture is
    /// bound as "ColorMap" for just this draw, and the quad is drawn with the Copy vertex shader
    /// and ColorLegend pixel shader.
    /// </summary>
    private void DrawLegendShader() {
        if (!DisplayColorLegend) {
            return;
        }

        RefreshLegendRegion();

        var shader = SSRenderingShader;

        using (
            SRVBinding.Generate(TextureManager.GetValue(_colorLegendTextureID), shader, "ColorMap")
        ) {
            shader.DrawTriangles<ScreenVertex>(new DX_Shader_Pass { VertexShaderName = "Copy", PixelShaderName = "ColorLegend" }, ScreenQuadColorLegend);
        }
    }

    /// <summary>
    /// The legend is shown exactly when a known texture ID is set.
    /// </summary>
    private bool DisplayColorLegend => _colorLegendTextureID != 0;


    /// <summary>
    /// A position along the gradient in the 0..1 range, as DrawLegendScreen unnormalizes and clamps
    /// it. Unlike the other legend setters it calls RequestSlimUpdate.
    /// </summary>
    public double? LegendFocus {
        get => _legendFocus;
        set {
            if (_legendFocus == value) return;
            _legendFocus = value;
            RequestSlimUpdate();
        }
    }

    public string LegendTitle {
        get => _legendTitle;
        set {
            if (_legendTitle == value) return;

            ScreenQuadColorLegend.Value = null;

            _legendTitle = value;
            RequestUpdate();
        }
    }

    public string LegendUnit {
        get => _legendUnit;
        set {
            if (_legendUnit == value) return;
            _legendUnit = value;
            RequestUpdate();
        }
    }

    public bool LegendCategorical {
        get => _legendCategorical;
        set {
            if (_legendCategorical == value) return;
            _legendCategorical = value;
            RequestUpdate();
        }
    }

    public bool LegendShowLabels {
        get => _legendShowLabels;
        set {
            if (_legendShowLabels == value) return;
            _legendShowLabels = value;
            RequestUpdate();
        }
    }
    public string LegendFormatter {
        get => _legendFormatter;
        set {
            if (_legendFormatter == value) return;
            _legendFormatter = value;
            RequestUpdate();
        }
    }

    /// <summary>
    /// Accepts 0, 1 or 2 and wraps out-of-range input: 3 becomes 0 and -1 becomes 2. Mode 0 draws a
    /// shaded plate with shadow, the others only a frame.
    /// </summary>
    public int LegendFillingMode {
        get => _legendFillingMode;
        set {
            if (2 < value) value = 0;
            if (0 > value) value = 2;

            if (_legendFillingMode == value) return;
            _legendFillingMode = value;
            RequestUpdate();
        }
    }

    /// <summary>
    /// Logarithm base applied to values before normalizing, and undone with Math.Pow when
    /// unnormalizing; null means linear.
    /// </summary>
    public double? LegendLog {
        get => _legendLog;
        set {
            if (_legendLog == value) return;
            _legendLog = value;
            RequestUpdate();
        }
    }

    public bool LegendReverse {
        get => _legendReverse;
        set {
            if (_legendReverse == value) return;
            _legendReverse = value;
            RequestUpdate();
        }
    }


    /// <summary>
    /// Maps a value to 0..1 between min and max, clamping outside values to the ends, which swap
    /// when reverse is set. NaN and infinity count as 0, applied before the logarithm. Example: min
    /// 0, max 10, value 2.5 gives 0.25, or 0.75 reversed.
    /// </summary>
    public static float LegendNormalize(float value, float min, float max, double? log = null, bool reverse = false) {
        if (float.IsNaN(value)) value = 0;
        if (float.IsInfinity(value)) value = 0;
        if (log.HasValue) value = (float)Math.Log(value, log.Value);

        if (value < min) {
            return reverse ? 1f : 0f;
        }

        if (value > max) {
            return reverse ? 0f : 1f;
        }

        var v = (value - min) / (max - min);

        if (reverse) {
            v = 1 - v;
        }

        return v;
    }


    /// <summary>
    /// The instance form also applies scale and bias: v = (value / scale + bias - min) / (max -
    /// min). The range check uses the raw (logged) value before scale and bias, and there is no NaN
    /// guard here. Example: min 0, max 100, scale 1, bias 0, value 25 gives 0.25.
    /// </summary>
    public double LegendNormalize(double value) {
        if (_legendLog.HasValue) value = Math.Log(value, _legendLog.Value);


        if (value < _legendMin) {
            return _legendReverse ? 1 : 0;
        }

        if (value > _legendMax) {
            return _legendReverse ? 0 : 1;
        }

        var v = (value / _legendScale + _legendBias - _legendMin) / (_legendMax - _legendMin);

        if (_legendReverse) {
            v = 1 - v;
        }

        return v;
    }

    /// <summary>
    /// Inverse of the instance LegendNormalize. The input is clamped to 0..1, unreversed, mapped
    /// into min..max, then bias is removed and scale applied. Example: min 0, max 100, bias 0,
    /// scale 1, t 0.25 gives 25; with LegendLog 10 that becomes 10^25.
    /// </summary>
    private double LegendUnnormalize(double value) {
        if (value < 0) value = 0;
        if (value > 1) value = 1;

        if (_legendReverse) {
            value = 1 - value;
        }

        value = (_legendMin + (_legendMax - _legendMin) * value - _legendBias) * _legendScale;


        if (_legendLog.HasValue) value = Math.Pow(_legendLog.Value, value);

        return value;
    }

    /// <summary>
    /// Draws the 2D overlay of the legend in this order: background plate or frame, title, tick
    /// labels along the gradient, then the focus marker and the hover tooltip when a focus is set.
    /// </summary>
    private void DrawLegendScreen() {
        if (!DisplayColorLegend) {
            return;
        }

        // Units containing "%" switch the axis labels to whole percent and the focus label to one
        // decimal percent; otherwise N2 and N4 are used.
        var valueFormat = _legendUnit?.Contains("%") ?? false
            ? "{0:P0}"
            : "{0:N2}";

        var valueLabelFormat = _legendUnit?.Contains("%") ?? false
            ? "{0:P1}"
            : "{0:N4}";

        ComputeLegendBounds(out var inner, out var textExtend1, out var textExtend2, out var outer);

        var isDark = Themer.Instance.GetAppTheme() is ElementTheme.Dark;

        var veryTransparentPlateColor = isDark
            ? new Color4(0, 0, 0, .25F)
            : new Color4(1, 1, 1, .25F);
        var semiTransparentPlateColor = new Color4(veryTransparentPlateColor.R, veryTransparentPlateColor.G, veryTransparentPlateColor.B, .5F);
        var opaquePlateColor = new Color4(veryTransparentPlateColor.R, veryTransparentPlateColor.G, veryTransparentPlateColor.B, 1F);
        var plateBorderColor = isDark
            ? new Color4(1, 1, 1, .25F)
            : new Color4(0, 0, 0, .25F);
        var textColor = isDark
            ? Colors.White
            : Colors.Black;
        var frameColorColor = isDark
            ? Colors.White
            : Colors.Black;
        var crossColor = isDark
            ? new Color(.66F, .66F, .66F, 1)
            : new Color(.33F, .33F, .33F, 1);
        var crossTextColor = isDark
            ? new Color(1F, 1F, 1F, 1F)
            : new Color(0F, 0F, 0F, 1F);

        // The shadow's alpha is GlyphScaling, the same value that dims labels while a focus is
        // shown.
        var shadowColor = new Color4(0, 0, 0, GlyphScaling);

        // Mode 0 draws 3-pixel shadow strips right and below the plate, then four translucent
        // strips around the inner rectangle, leaving the gradient area itself unfilled.
        if (_legendFillingMode == 0) {
            Device.FillRectangle(new RectangleF(outer.X + 3, outer.Bottom, outer.Width, 3), shadowColor);
            Device.FillRectangle(new RectangleF(outer.Right, outer.Y + 3, 3, outer.Height - 3), shadowColor);

            Device.FillRectangle(new RectangleF(outer.X, outer.Y, inner.X - outer.X, outer.Height), veryTransparentPlateColor);
            Device.FillRectangle(new RectangleF(inner.Right, outer.Y, outer.Right - inner.Right, outer.Height), veryTransparentPlateColor);

            Device.FillRectangle(new RectangleF(inner.X, outer.Y, inner.Width, inner.Y - outer.Y), veryTransparentPlateColor);
            Device.FillRectangle(new RectangleF(inner.X, inner.Bottom, inner.Width, outer.Bottom - inner.Bottom), veryTransparentPlateColor);
            Device.DrawRectangle(inner, plateBorderColor);
            Device.DrawRectangle(outer, plateBorderColor);
        }
        else {
            Device.DrawRectangle(inner, frameColorColor);
        }

        // One label slot per line height (vertical) or label width (horizontal), rounded, with at
        // least 3. Example: inner height 200 and line height 14 give (int)(14.29 + 0.5) = 14
        // segments.
        var dimension = _legendOrientation == ELegendOrientation.Vertical ? inner.Height : inner.Width;
        var itemLength = _legendOrientation == ELegendOrientation.Vertical ? textExtend1 : textExtend2;
        var segments = Math.Max((int)(dimension / itemLength + .5f), 3);

        // An odd count places one label at t = 0.5, the middle of the gradient; 14 would become 13
        // here.
        if (segments % 2 == 0 && (_legendMin * _legendMax < 0 || _legendCategorical)) {
            segments--; // we have a zero
        }




        // The unit is appended as "title, unit" unless it is empty or the legend is categorical.
        if (!string.IsNullOrEmpty(_legendTitle)) {
            var title = string.IsNullOrEmpty(_legendUnit) || _legendCategorical
                ? _legendTitle
                : $"{_legendTitle}, {_legendUnit}";


            var m = Device.MeasureText(
                title, "Calibri", LegendFontSize, DPIScale
            );


            var r = new RectangleF(outer.X, outer.Y, outer.Width, textExtend1);
            // A title wider than the plate is word-wrapped in a box stretched 200 pixels: upward
            // and bottom-aligned for vertical legends, downward and top-aligned for horizontal
            // ones. A fitting title is drawn on one line in the top text row.
            if (m.Width > r.Width - 5) {
                m = r;
                if (_legendOrientation == ELegendOrientation.Vertical) {
                    m.Y -= 200;
                    m.Height += 200;
                }
                else if (_legendOrientation == ELegendOrientation.Horizontal) {
                    m.Height += 200;
                }

                Device.DrawText(
                    title,
                    "Calibri",
                    LegendFontSize,
                    DPIScale,
                    m,
                    crossTextColor,
                    TextAlignment.Center,
                    _legendOrientation == ELegendOrientation.Vertical ? ParagraphAlignment.Far : ParagraphAlignment.Near,
                    FontStyle.Normal,
                    WordWrapping.WholeWord
                );
            }
            else {
                Device.DrawText(
                    title,
                    "Calibri", LegendFontSize, DPIScale,
                    r,
                    crossTextColor, TextAlignment.Center, ParagraphAlignment.Near, FontStyle.Normal, WordWrapping.NoWrap
                );
            }
        }

        // While a focus is shown, the axis labels are drawn with alpha GlyphScaling instead of the
        // full frame color.
        var drawColorLabelColor = _legendFocus.HasValue 
            ? new Color4(frameColorColor.R, frameColorColor.G, frameColorColor.B, GlyphScaling) 
            : frameColorColor;


        if (_legendShowLabels) {
            // Labels sit at evenly spaced positions t = i / (segments - 1); 5 segments give 0,
            // 0.25, 0.5, 0.75 and 1. Categorical legends label only the first and last positions,
            // with resource strings, and draw no ticks.
            for (int i = 0; i < segments; i++) {
                var t = i / (double)(segments - 1);
                var v = LegendUnnormalize(t);
                string str = string.Empty;

                if (_legendCategorical) {
                    switch (i) {
                        case var x when x == 0:
                            str = Resources.GetString("CategoricalLabel_Bad");
                            break;
                        case var x when x == segments - 1:
                            str = Resources.GetString("CategoricalLabel_Good");
                            break;
                    }
                }
                else {
                    str = string.Format(
                        valueFormat,
                        v
                    );
                }


                if (_legendOrientation == ELegendOrientation.Vertical) {
                    // t = 0 is at the bottom. The coordinate is truncated and offset by 0.5 so the
                    // 1-pixel tick lines up with pixel centers.
                    var y1 = (int)(inner.Bottom - inner.Height * t) + .5f;

                    // left tick
                    var x1t2 = (int)inner.X;
                    var x2t2 = inner.Right + 5;
                    if (!_legendCategorical) {
                        Device.DrawLine(new Vector2(x1t2, y1), new Vector2(x2t2, y1), textColor, 1);
                    }

                    // right text
                    var x1t3 = inner.Right + 5;
                    // The label box starts right of the tick, is one label width wide and is
                    // centered on the tick, lifted by 7.5% of a line height.
                    Device.DrawText(
                        str, "Calibri", LegendFontSize, DPIScale,
                        new RectangleF(x1t3 + 3, y1 - (textExtend1 / 2) - textExtend1 * .075f, textExtend2 - 5f, textExtend1),
                        drawColorLabelColor, TextAlignment.Trailing, ParagraphAlignment.Center, FontStyle.Normal, WordWrapping.NoWrap
                    );
                }
                else {
                    // top tick
                    var y1t2 = (int)inner.Y;
                    var y2t2 = inner.Bottom + 5;
                    // Horizontal legends run left to right from t = 0, with labels centered under
                    // each tick.
                    var x1 = (int)(inner.X + inner.Width * t) + .5f;
                    if (!_legendCategorical) {
                        Device.DrawLine(new Vector2(x1, y1t2), new Vector2(x1, y2t2), textColor, 1);
                    }


                    // bottom text
                    var y1t3 = inner.Bottom + 5;
                    Device.DrawText(
                        str,
                        "Calibri",
                        LegendFontSize,
                        DPIScale,
                        new RectangleF(x1 - textExtend2 / 2, y1t3 + 3, textExtend2, textExtend1 - 3),
                        drawColorLabelColor, TextAlignment.Center,
                        ParagraphAlignment.Far,
                        FontStyle.Normal,
                        WordWrapping.NoWrap
                    );
                }
            }
        }

        // The focus label uses the finer format. Focus values within 1e-4 of either end are shown
        // as ≤ or ≥ the end value, with the signs swapped when max is below min. Focus is clamped
        // afterwards only for placing the marker.
        if (_legendFocus.HasValue) {
            var focus = _legendFocus.Value;
            var valueAtPos = LegendUnnormalize(focus);
            var str = string.Format(
                valueLabelFormat,
                valueAtPos
            );
            var reversed = _legendMax < _legendMin;

            if (focus <= 1e-4) {
                str = (reversed ? "≥ " : "≤ ") + string.Format(valueFormat, valueAtPos);
            }

            if (focus >= 1 - 1e-4) {
                str = (reversed ? "≤ " : "≥ ") + string.Format(valueFormat, valueAtPos);
            }

            if (focus < 0) focus = 0;
            if (focus > 1) focus = 1;



            // e is the half-thickness of the marker's stem across the gradient, and h the size of
            // the step into the horizontal callout box.
            var h = 5;
            var e = 1;

            if (_legendOrientation == ELegendOrientation.Vertical) {
                var y1 = (int)(inner.Bottom - inner.Height * focus) + .5f;

                // left tick
                var x1t2 = (int)inner.X;
                var x3t2 = inner.Right + 5;
                var x2t2 = (inner.Left + inner.Right) * .5f;

                var d = textExtend1 / 2f + textExtend1 * .075f;
                // Outline of a thin stem from the gradient's left edge to its middle that widens
                // into a box 2d tall. The box spans the label area on the right.
                var points = new[] {
                        new Vector2(x1t2, y1 - e),
                        new Vector2(x2t2 + e, y1 - e),
                        new Vector2(x2t2 + d, y1 - d),

                        new Vector2(x3t2 + textExtend2, y1 - d),
                        new Vector2(x3t2 + textExtend2, y1 + d),

                        new Vector2(x2t2 + d, y1 + d),
                        new Vector2(x2t2 + e, y1 + e),
                        new Vector2(x1t2, y1 + e),
                    };


                Device.FillPolygon(
                    points,
                    opaquePlateColor
                );

                Device.DrawPolygon(
                    points,
                    crossColor, 1, true
                );

                // right text
                Device.DrawText(
                    str, "Calibri", LegendFontSize, DPIScale,
                    new RectangleF(x3t2 + 3, y1 - d, textExtend2 - 5f, 2 * d),
                    textColor, TextAlignment.Trailing, ParagraphAlignment.Center, FontStyle.Normal, WordWrapping.NoWrap
                );
            }
            else {
                // top tick
                var y1t2 = (int)inner.Y;
                var y3t2 = inner.Bottom + 5;
                var y2t2 = (inner.Top + inner.Bottom) * .5f;
                var x1 = (int)(inner.X + inner.Width * focus) + .5f;

                var d = textExtend2 / 2f;

                // Outline of a stem from the gradient's top down to its middle, then a box two
                // label widths wide reaching one line below the label row.
                var points = new[] {
                        new Vector2(x1 + e, y1t2),

                        new Vector2(x1 + e, y2t2 + e),
                        new Vector2(x1 + h, y2t2 + h),

                        new Vector2(x1 + textExtend2, y2t2 + h),

                        new Vector2(x1 + textExtend2, y3t2 + textExtend1),
                        new Vector2(x1 - textExtend2, y3t2 + textExtend1),

                        new Vector2(x1 - textExtend2, y2t2 + h),
                        new Vector2(x1 - h, y2t2 + h),

                        new Vector2(x1 - e, y2t2 + e),
                        new Vector2(x1 - e, y1t2)
                    };


                Device.FillPolygon(
                    points,
                    opaquePlateColor
                );

                Device.DrawPolygon(
                    points,
                    crossColor, 1, true
                );

                // bottom text
                Device.DrawText(
                    str,
                    "Calibri",
                    LegendFontSize,
                    DPIScale,
                    new RectangleF(x1 - d, y3t2 + 3, 2 * d, textExtend1 - 3),
                    textColor,
                    TextAlignment.Center,
                    ParagraphAlignment.Far,
                    FontStyle.Normal,
                    WordWrapping.NoWrap
                );
            }

            // The hover tooltip is skipped while a renderer is grabbed or when the last hovered
            // object is a polyline or point.
            var closestObject = _lastHoveredRenderer;
            var isLine = closestObject?.CurrentDentalObject.IsPolyline() ?? false;
            var isPoint = closestObject?.CurrentDentalObject.IsPoint() ?? false;

            if (_legendHoverPoint.HasValue && !HasGrabbedRenderer && !isLine && !isPoint) {
                // The unit is added through LegendFormatter, default "{0} {1}", unless it is empty
                // or the focus string already contains it, as percent-formatted text does.
                var textFormat = string.IsNullOrEmpty(_legendFormatter) ? "{0} {1}" : _legendFormatter;

                var description = string.IsNullOrEmpty(_legendUnit)
                    ? str
                    : str.Contains(_legendUnit)
                    ? str
                    : string.Format(
                        textFormat,
                        str,
                        _legendUnit
                    );


                var extends = Device.MeasureText(
                    description, "Calibri", LegendFontSize, DPIScale
                );

                // Two pixels of padding on every side of the measured text.
                extends.X -= 2;
                extends.Y -= 2;
                extends.Width += 4;
                extends.Height += 4;

                var hoverPoint = _legendHoverPoint.Value;
                // A callout whose tip is at the hover point, with a 5-pixel pointer and a text box
                // centered above it.
                var points = new[] {
                    hoverPoint, new Vector2(hoverPoint.X + 5, hoverPoint.Y - 5),
                    new Vector2(hoverPoint.X + extends.Width / 2, hoverPoint.Y - 5),
                    new Vector2(hoverPoint.X + extends.Width / 2, hoverPoint.Y - 5 - extends.Height),
                    new Vector2(hoverPoint.X - extends.Width / 2, hoverPoint.Y - 5 - extends.Height),
                    new Vector2(hoverPoint.X - extends.Width / 2, hoverPoint.Y - 5),
                    new Vector2(hoverPoint.X - 5, hoverPoint.Y - 5),
                };

                Device.FillPolygon(
                    points,
                    semiTransparentPlateColor
                );

                Device.DrawPolygon(
                    points,
                    plateBorderColor, 1, true
                );


                Device.DrawText(
                    description, "Calibri", LegendFontSize, DPIScale,
                    new RectangleF(hoverPoint.X - extends.Width / 2, hoverPoint.Y - 5 - extends.Height, extends.Width, extends.Height),
                    frameColorColor, TextAlignment.Center, ParagraphAlignment.Center, FontStyle.Normal, WordWrapping.NoWrap
                );
            }
        }
    }

    /// <summary>
    /// Computes the gradient rectangle (inner) and the plate around it (outer) in pixels.
    /// textExtend1 is one line height and textExtend2 three times that, used as label width.
    /// Example: a 1000x800 panel with bounds X 0.9, Y 0.1, W 0.03, H 0.5 (Bottom 0.6) gives inner
    /// at (900.5, 320.5), size 30x400.
    /// </summary>
    private void ComputeLegendBounds(out RectangleF inner, out float textExtend1, out float textExtend2, out RectangleF outer) {
        var width = Width;
        var height = Height;

        inner = new RectangleF(
            (int)(width * _colorLegendBounds.X) + .5f,
            (int)(height * (1F - _colorLegendBounds.Bottom)) + .5f,
            (int)(width * _colorLegendBounds.Width),
            (int)(height * _colorLegendBounds.Height)
        );


        textExtend1 = LegendFontSize * DPIScale;
        textExtend2 = LegendFontSize * DPIScale * 3;

        // Vertical legends reserve label width on the right and half a line above and below;
        // horizontal ones reserve a line below and half a label width left and right.
        var left = _legendOrientation == ELegendOrientation.Vertical ? 0.0f : textExtend2 / 2;
        var right = _legendOrientation == ELegendOrientation.Vertical ? textExtend2 : textExtend2 / 2;

        var top = _legendOrientation == ELegendOrientation.Horizontal ? 0.0f : textExtend1 / 2;
        var bottom = _legendOrientation == ELegendOrientation.Horizontal ? textExtend1 : textExtend1 / 2;


        if (!_legendShowLabels) {
            var d = 0F;
            bottom = d;
            top = d;
            right = d;
            left = d;
        }


        if (!string.IsNullOrEmpty(_legendTitle)) {
            // A title adds one more line above the gradient.
            top += textExtend1;
        }

        // The plate is inner plus 5 pixels of padding on each side plus the label and title
        // margins.
        outer = new RectangleF(
            inner.X - 5 - left,
            inner.Y - 5 - top,
            inner.Width + 10 + left + right,
            inner.Height + 10 + top + bottom
        );

        // Both rectangles are shifted together to keep the plate 5 pixels inside the panel. The
        // bottom and right checks run last, so on a plate larger than the panel they decide the
        // final position.
        if (outer.Y < 5) {
            var de = (int)(5 - outer.Y);
            outer.Y += de;
            inner.Y += de;
        }

        if (outer.X < 5) {
            var de = (int)(5 - outer.X);
            outer.X += de;
            inner.X += de;
        }

        if (outer.Bottom > height - 5) {
            var de = (int)(outer.Bottom - height + 5);

            outer.Y -= de;
            inner.Y -= de;
        }

        if (outer.Right > width - 5) {
            var de = (int)(outer.Right - width + 5);

            outer.X -= de;
            inner.X -= de;
        }


        // Without labels, the gradient is narrowed to a 16-pixel strip centered in its original
        // span. This happens after the plate was sized, so the plate keeps the full size.
        if (!_legendShowLabels) {
            if (_legendOrientation == ELegendOrientation.Vertical) {
                var middle = (inner.X + inner.Right) / 2;
                inner.X = middle - 8;
                inner.Width = 16;
            }
            else {
                var middle = (inner.Y + inner.Bottom) / 2;
                inner.Y = middle - 8;
                inner.Height = 16;
            }

        }

        // Final snap: integer sizes and positions at pixel centers, so the 1-pixel frame lines
        // stay sharp.
        inner.X = (int)inner.X + .5f;
        inner.Width = (int)inner.Width;
        inner.Y = (int)inner.Y + .5f;
        inner.Height = (int)inner.Height;
    }
}
