/*
 * Draws an axis triad in the lower-right corner of the viewport. Each world axis is pushed through
 * the target's world-to-screen transform, normalized, and drawn as an arrow Size pixels long with
 * its letter just past the tip. Size is a float property whose changes request a slim update, and
 * a negative Size hides the widget. Axis colours are read once from the style manager when the
 * widget is constructed.
 */
using System.Drawing;
using System.Numerics;
using Vortice.DirectWrite;
using Vortice.Mathematics;
using Dental.Utils;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;

namespace Dental.VisLibPP.Widget;

public class CoordinatesWidget : WidgetBase
{
    public readonly Property<float> Size;

    private readonly Color4 _xColor;
    private readonly Color4 _yColor;
    private readonly Color4 _zColor;

    public CoordinatesWidget(D3DApp target) : base(target)
    {
        Size = new(new PropertyCA<float>(callback: () => { Target.RequestSlimUpdate(); }, defaultValue: 80.0f));
        _xColor = StyleManager.Instance[eToolObject.AxisX.ToString() + ":Default"].Diffuse.GetColor4();
        _yColor = StyleManager.Instance[eToolObject.AxisY.ToString() + ":Default"].Diffuse.GetColor4();
        _zColor = StyleManager.Instance[eToolObject.AxisZ.ToString() + ":Default"].Diffuse.GetColor4();
    }

    public override void Display()
    {
        float size = Size.Value;
        if (size < 0)
        {
            return;
        }
        Matrix4x4 m44 = Target.FromWorldToScreenZ();
        // Example: on a 1000×700 target with size 80 and a font size of 14, the shared origin is
        // (1000-80-10-28, 700-80-10-28) = (882, 582).
        Vector2 abs = new(Target.Width - size - 10 - TooltipFontSize * 2, Target.Height - size - 10 - TooltipFontSize * 2);

        // TransformNormal ignores translation. XY then keeps only the screen-plane part of the
        // normalized direction, so an axis pointing along the view depth gets a short or zero 2D
        // vector.
        Vector2 x = Vector3.TransformNormal(Vector3.UnitX, m44).PatchedNormalize().XY();
        Vector2 y = Vector3.TransformNormal(Vector3.UnitY, m44).PatchedNormalize().XY();
        Vector2 z = Vector3.TransformNormal(Vector3.UnitZ, m44).PatchedNormalize().XY();
        DX_SwapchainDevice device = Target.Device;

        Vector2 px = abs + x * size;
        // A squared length of 0.0001 means a screen length of 0.01. Axes shorter than that are
        // skipped entirely, with neither arrow nor label.
        if (x.LengthSquared() > 0.0001f)
        {
            // The arrow starts 10% of size behind the origin, so the three arrows cross slightly
            // past their tails at abs.
            device.DrawArrow(abs - x * size * 0.1f, px, _xColor);
            // The label centre moves one font size beyond the tip. It is drawn in a box 40 wide
            // and three font sizes tall, centred on that point.
            px += x * TooltipFontSize;
            device.DrawText("x", FontFamily, TooltipFontSize, Target.DPIScale, new RectangleF(px.X - 20, px.Y - TooltipFontSize * 1.5f, 40, TooltipFontSize * 3), _xColor, TextAlignment.Center, ParagraphAlignment.Center);
        }

        Vector2 py = abs + y * size;
        if (y.LengthSquared() > 0.0001f)
        {
            device.DrawArrow(abs - y * size * 0.1f, py, _yColor);
            py += y * TooltipFontSize;
            device.DrawText("y", FontFamily, TooltipFontSize, Target.DPIScale, new RectangleF(py.X - 20, py.Y - TooltipFontSize * 1.5f, 40, TooltipFontSize * 3), _yColor, TextAlignment.Center, ParagraphAlignment.Center);
        }

        Vector2 pz = abs + z * size;
        if (z.LengthSquared() > 0.0001f)
        {
            device.DrawArrow(abs - z * size * 0.1f, pz, _zColor);
            pz += z * TooltipFontSize;
            device.DrawText("z", FontFamily, TooltipFontSize, Target.DPIScale, new RectangleF(pz.X - 20, pz.Y - TooltipFontSize * 1.5f, 40, TooltipFontSize * 3), _zColor, TextAlignment.Center, ParagraphAlignment.Center);
        }
    }
}
