/*
 * Draws one thick Bezier arc centred in the render target whenever Show is true, with UpperOrLower
 * choosing which way it bends. Both flags are bool properties, and a change to either calls
 * Target.RequestUpdate. The first constructor does this through callbacks on properties it creates
 * itself. The second constructor takes properties owned elsewhere and subscribes ChangeResponse
 * objects to them. DisposeAsync disposes those subscriptions before the base disposal runs.
 */
using System.Numerics;
using Vortice.Mathematics;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Managing;

namespace Dental.VisLibPP.Widget;

public class ArcWidget : WidgetBase
{
    /// <summary>
    /// Only the second constructor assigns these two fields. With the first constructor they stay
    /// null, which is why DisposeAsync uses null-conditional calls.
    /// </summary>
    private readonly ChangeResponse<bool> _response1;
    private readonly ChangeResponse<bool> _response2;
    private readonly Color4 _arcColor;

    public readonly IPropertyByType<bool> UpperOrLower;
    public readonly IPropertyByType<bool> Show;

    public ArcWidget(D3DApp target) : base(target)
    {
        // Both properties default to true, so a widget built this way is visible and draws the
        // UpperOrLower form until told otherwise.
        UpperOrLower = new Property<bool>(new PropertyCA<bool>(callback: Target.RequestUpdate, defaultValue: true));
        Show = new Property<bool>(new PropertyCA<bool>(callback: Target.RequestUpdate, defaultValue: true));

        Color3 color = StyleManager.Instance.GetColor3("ArcWidget:Default");
        _arcColor = new Color4(color.R, color.G, color.B, 1.0f);
    }
    public ArcWidget(D3DApp target, IPropertyByType<bool> upperOrLower, IPropertyByType<bool> show) : base(target)
    {
        UpperOrLower = upperOrLower;
        Show = show;
        _response1 = new ChangeResponse<bool>(UpperOrLower, _ => { Target.RequestUpdate(); });
        _response2 = new ChangeResponse<bool>(Show, _ => { Target.RequestUpdate(); });

        Color3 color = StyleManager.Instance.GetColor3("ArcWidget:Default");
        _arcColor = new Color4(color.R, color.G, color.B, 1.0f);
    }

    public override void Display()
    {
        if (!Show.ReadonlyValue)
        {
            return;
        }
        int width = Target.Width;
        int height = Target.Height;

        float centerX = width / 2.0f;
        float centerY = height / 2.0f;

        // Example: on a 1200×800 target the centre is (600, 400), stepX = 0.33*1200/2 = 198 and
        // stepY = 138.6, so the arc spans x 402..798 and y 261.4..538.6.
        float stepX = 0.33f * width / 2.0f;
        float stepY = stepX * 0.7f;

        // These ratios set the inner points at 0.5 and 0.35 of stepX from the centre, which
        // flattens the middle of the arc.
        float ratioXY = 0.5f;
        float ratioXY2 = 0.35f;

        Vector2[] vertices;
        if (UpperOrLower.ReadonlyValue)
        {
            // When UpperOrLower is true, the two end points sit at centerY + stepY and the five
            // middle points at centerY - stepY. The else branch swaps the two rows. The points run
            // left to right in both cases.
            vertices = [
                new Vector2(centerX - stepX, centerY + stepY),
                new Vector2(centerX - stepX * ratioXY, centerY - stepY),
                new Vector2(centerX - stepX * ratioXY2, centerY - stepY),
                new Vector2(centerX, centerY - stepY),
                new Vector2(centerX + stepX * ratioXY2, centerY - stepY),
                new Vector2(centerX + stepX * ratioXY, centerY - stepY),
                new Vector2(centerX + stepX, centerY + stepY)
            ];
        }
        else
        {
            vertices = [
                new Vector2(centerX - stepX, centerY - stepY),
                new Vector2(centerX - stepX * ratioXY, centerY + stepY),
                new Vector2(centerX - stepX * ratioXY2, centerY + stepY),
                new Vector2(centerX, centerY + stepY),
                new Vector2(centerX + stepX * ratioXY2, centerY + stepY),
                new Vector2(centerX + stepX * ratioXY, centerY + stepY),
                new Vector2(centerX + stepX, centerY - stepY)
            ];
        }
        Target.Device.DrawBeziers(vertices, _arcColor, 5);
    }
    public override Task DisposeAsync()
    {
        // The subscriptions are released before base.DisposeAsync, so the properties stop calling
        // RequestUpdate on this widget.
        _response1?.Dispose();
        _response2?.Dispose();
        return base.DisposeAsync();
    }
}
