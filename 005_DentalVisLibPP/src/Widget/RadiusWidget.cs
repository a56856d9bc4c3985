/*
 * Draws a circle of Radius in the local XY plane, placed by World and projected to the screen,
 * with the Info text as a tooltip below its largest-Y point. Radius starts at NoWidget (-100), so
 * nothing is drawn until a non-negative radius is set. The circle colour stays at its default
 * value until LoadThemeResources is called.
 */
using System.Numerics;
using Microsoft.UI.Xaml.Media;
using Vortice.Mathematics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Managing;
using Dental.Utils;

namespace Dental.VisLibPP.Widget;

public class RadiusWidget : WidgetBase
{

    public const float NoWidget = -100.0f;
    public const float ToRad = 0.017453292f;
    public const int AngularShift = 5;
    private float _radius = NoWidget;
    private Matrix4x4 _world = Matrix4x4.Identity;
    private Color4 _circleColor;
    private string _info = string.Empty;

    public RadiusWidget(D3DApp target) : base(target)
    {
    }

    public void LoadThemeResources()
    {
        _circleColor = StyleManager.Instance[eToolObject.Radius.ToString() + ":Default"].Ambient.GetColor4();
    }

    public float Radius { get => _radius; set { if (_radius != value) { _radius = value; Target.RequestSlimUpdate(); } } }
    public Color4 CircleColor { get => _circleColor; set { if (_circleColor != value) { _circleColor = value; Target.RequestSlimUpdate(); } } }
    public Matrix4x4 World { get => _world; set { if (_world != value) { _world = value; Target.RequestUpdate(); } } }
    /// <summary>
    /// Null is stored as an empty string, which DrawTooltip skips, so clearing Info removes the
    /// tooltip.
    /// </summary>
    public string Info { get => _info; set { value ??= string.Empty; if (_info != value) { _info = value; Target.RequestUpdate(); } } }

    public override void Display()
    {
        if (_radius < 0)
        {
            return;
        }
        var pm = World * Target.FromWorldToScreenZ();
        var device = Target.Device;
        List<Vector2> list = new();
        // Samples 0 through 360 inclusive give 73 points, with the last equal to the first, so the
        // polyline closes.
        for (int angle = 0; angle <= 360; angle += AngularShift)
        {
            var p = Extensions.XY(Vector3.Transform(Vector3.Zero + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(angle * ToRad)), pm));
            list.Add(p);
        }
        device.DrawLines(list.ToArray(), _circleColor, 1);
        // The point with the largest Y anchors the tooltip. The tooltip's top-left corner goes 20
        // pixels further along Y.
        var bp = list.OrderBy(pt => pt.Y).Last();
        DrawTooltip(Target, _info, AlignmentX.Left, AlignmentY.Top, new Vector2(bp.X, bp.Y + 20));
    }
}
