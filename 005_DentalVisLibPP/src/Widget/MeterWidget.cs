/*
 * Draws a two-circle meter around the world origin projected to the screen. A 40-pixel inner disc
 * darkens as Value falls below 0.5. A ring from 40 to 160 pixels darkens as Value rises above 0.5.
 * Both circles are outlined in a dimmed system accent colour.
 */
using System.Numerics;
using Microsoft.UI.Xaml;
using Vortice.Direct2D1;
using Vortice.Mathematics;
using Dental.VisLibPP.Application3D;

namespace Dental.VisLibPP.Widget;

public class MeterWidget : WidgetBase
{
    private float _value;

    public MeterWidget(D3DApp target) : base(target)
    {
    }

    public float Value { get => _value; set => _value = value; }

    public override void Display()
    {
        Vector2 center = Vector3.Transform(Vector3.Zero, Target.FromWorldToScreen()).XY();
        float trgRadius = 40;
        float objRadius = 160;

        // Example: Value 0.25 gives a disc alpha of (0.5)^0.75 ≈ 0.59 and a ring alpha of 0. Value
        // 0.5 fills neither, and Value 1 gives a ring alpha of 1.
        float intensityLeft = (float)Math.Pow(Math.Max(0.5f - _value, 0) * 2, 0.75);
        float intensityRight = (float)Math.Pow(Math.Max(_value - 0.5f, 0) * 2, 0.75);

        if (intensityLeft > 0)
        {
            Target.Device.FillEllipse(new Ellipse(ref center, trgRadius, trgRadius), new Color4(0, 0, 0, intensityLeft));
        }
        if (intensityRight > 0)
        {
            Target.Device.FillRing(new Ellipse(ref center, trgRadius, trgRadius), new Ellipse(ref center, objRadius, objRadius), new Color4(0, 0, 0, intensityRight));
        }

        Windows.UI.Color clr = (Windows.UI.Color)Application.Current.Resources["SystemAccentColor"];
        // Each accent channel is scaled to 0..1 and then divided by 3.55, so a full channel
        // becomes about 0.28.
        Color4 strokeColor = new(clr.R / 255f / 3.55f, clr.G / 255f / 3.55f, clr.B / 255f / 3.55f, 1);

        Target.Device.DrawEllipse(new Ellipse(ref center, trgRadius, trgRadius), strokeColor, 1);
        Target.Device.DrawEllipse(new Ellipse(ref center, objRadius, objRadius), strokeColor, 1);
    }
}
