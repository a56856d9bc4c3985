/*
 * Draws a wireframe platform in screen space. It is either a box of Width × Depth × Height
 * (Rectangular) or a cylinder of Radius and Height, placed by World combined with the target's
 * world-to-screen transform. Each setter stores only a changed value and then requests a redraw: a
 * slim update for shape and colour, a full update for World. For the cylinder, the code turns the
 * projected Z axis into a split angle and always draws one half of each rim with DrawLines. It
 * draws the other half with DrawInvisibleLines or DrawLines depending on the sign of the
 * transformed Z direction, then joins the rims with two vertical edges at the split.
 */
using System.Numerics;
using Vortice.Mathematics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Managing;
using Dental.Utils;

namespace Dental.VisLibPP.Widget;

public class PlatformWidget : WidgetBase
{
    /// <summary>
    /// Degrees-to-radians factor, used with CreateRotationZ and to convert the Atan2 result back to
    /// degrees.
    /// </summary>
    public const float ToRad = 0.017453292f;
    /// <summary>
    /// Step in degrees between sampled rim points, which gives 36 segments per half circle.
    /// </summary>
    public const int AngularShift = 5;
    private float _height = 80;
    private float _width = 80;
    private float _depth = 80;
    private float _radius = 30.0f;
    private bool _rectangular = false;
    private Color4 _platformColor;
    private Matrix4x4 _world = Matrix4x4.Identity;

    public PlatformWidget(D3DApp target) : base(target)
    {
        _platformColor = StyleManager.Instance[eToolObject.Platform.ToString() + ":Default"].Ambient.GetColor4();
    }

    public float Radius { get => _radius; set { if (_radius != value) { _radius = value; Target.RequestSlimUpdate(); } } }
    public float Height { get => _height; set { if (_height != value) { _height = value; Target.RequestSlimUpdate(); } } }
    public float Width { get => _width; set { if (_width != value) { _width = value; Target.RequestSlimUpdate(); } } }
    public float Depth { get => _depth; set { if (_depth != value) { _depth = value; Target.RequestSlimUpdate(); } } }
    public bool Rectangular { get => _rectangular; set { if (_rectangular != value) { _rectangular = value; Target.RequestSlimUpdate(); } } }
    public Color4 PlatformColor { get => _platformColor; set { if (_platformColor != value) { _platformColor = value; Target.RequestSlimUpdate(); } } }
    public Matrix4x4 World { get => _world; set { if (_world != value) { _world = value; Target.RequestUpdate(); } } }

    public override void Display()
    {
        // A negative dimension hides the platform. Radius matters only for the cylinder, Width and
        // Depth only for the box, and Height for both.
        if (_radius < 0 && !_rectangular) return;
        if (_width < 0 && _rectangular) return;
        if (_depth < 0 && _rectangular) return;
        if (_height < 0) return;

        var m44 = World * Target.FromWorldToScreenZ();
        // The inverse maps a screen-space offset back into the platform's local frame to find the
        // split angle.
        var invposm44 = m44.InvertM();
        Vector3 pos = Vector3.Transform(Vector3.Zero, m44);
        Vector2 abs = pos.XY();
        Vector2 x = Vector3.TransformNormal(Vector3.UnitX, m44).XY();
        Vector2 y = Vector3.TransformNormal(Vector3.UnitY, m44).XY();
        Vector2 z = Vector3.TransformNormal(Vector3.UnitZ, m44).XY();
        
        var device = Target.Device;

        if (_rectangular)
        {
            // The bottom face is centred on the local origin. Each corner is offset by half Width
            // along x and half Depth along y, and the top face is that face moved by Height along
            // z.
            var pt00 = abs - x * _width / 2 - y * _depth / 2;
            var pt10 = abs - x * _width / 2 + y * _depth / 2;
            var pt01 = abs + x * _width / 2 - y * _depth / 2;
            var pt11 = abs + x * _width / 2 + y * _depth / 2;

            var pt00z = pt00 + z * _height;
            var pt10z = pt10 + z * _height;
            var pt01z = pt01 + z * _height;
            var pt11z = pt11 + z * _height;

            // Five points with the first repeated, so each face outline closes.
            device.DrawLines([pt00, pt10, pt11, pt01, pt00], _platformColor, 1);
            device.DrawLines([pt00z, pt10z, pt11z, pt01z, pt00z], _platformColor, 1);
            device.DrawLine(pt00, pt00z, _platformColor, 1);
            device.DrawLine(pt10, pt10z, _platformColor, 1);
            device.DrawLine(pt01, pt01z, _platformColor, 1);
            device.DrawLine(pt11, pt11z, _platformColor, 1);
        }
        else
        {
            // These defaults describe one full 0..360 circle with blocked equal to
            // blockedInverted. That equality skips the split drawing and the vertical edges, which
            // is what happens when z projects to zero length.
            var start = 0;
            var finish = 360;
            var blocked = 0;
            var blockedInverted = 0;

            if (!z.IsZero())
            {
                // p is the projected z rotated by 90 degrees. Mapped back to local space, its
                // angle marks where the rims' silhouette edges lie.
                var p = new Vector2(z.Y, -z.X);
                var trg = Vector3.Transform(pos + new Vector3(p, 0), invposm44);
                var angle = Math.Atan2(trg.Y, trg.X) / ToRad;
                // Example: if trg lies on local +Y, the angle is 90, so start = 90, finish = 270,
                // blocked = 270 and blockedInverted = 450. The cast truncates any fraction.
                start = (int)angle;
                finish = start + 180;
                blocked = finish;
                blockedInverted = blocked + 180;
            }

            if (blocked != blockedInverted)
            {
                // Only the Z component of these two directions is used, to choose how each
                // half-rim is drawn.
                var dest = Vector3.TransformNormal(Vector3.UnitZ, m44);
                var destinv = Vector3.TransformNormal(-Vector3.UnitZ, m44);

                List<Vector2> straigth = new();
                List<Vector2> invert = new();
                // This loop covers the half not swept by start..finish, from blocked to blocked +
                // 180 inclusive: 37 samples at 5-degree steps.
                for (int angle = blocked; angle <= blockedInverted; angle += AngularShift)
                {
                    var p = Extensions.XY(Vector3.Transform(Vector3.Zero + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(angle * ToRad)), m44));
                    var pz = Extensions.XY(Vector3.Transform(new Vector3(0, 0, _height) + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(angle * ToRad)), m44));
                    straigth.Add(pz);
                    invert.Add(p);
                }
                
                if (dest.Z > 0)
                {
                    device.DrawInvisibleLines(straigth.ToArray(), _platformColor, 1);
                }
                else
                {
                    device.DrawLines(straigth.ToArray(), _platformColor, 1);
                }
                if (destinv.Z > 0)
                {
                    device.DrawInvisibleLines(invert.ToArray(), _platformColor, 1);
                }
                else
                {
                    device.DrawLines(invert.ToArray(), _platformColor, 1);
                }
            }
            // The vertical edges go at start and at blocked (start + 180), the two ends of the
            // split.
            if (blocked != blockedInverted) //not closed
            {
                var p_01 = Extensions.XY(Vector3.Transform(Vector3.Zero + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(blocked * ToRad)), m44));
                var p_01z = Extensions.XY(Vector3.Transform(new Vector3(0, 0, _height) + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(blocked * ToRad)), m44));
                var p_23 = Extensions.XY(Vector3.Transform(Vector3.Zero + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(start * ToRad)), m44));
                var p_23z = Extensions.XY(Vector3.Transform(new Vector3(0, 0, _height) + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(start * ToRad)), m44));

                device.DrawLine(p_01, p_01z, _platformColor, 1);
                device.DrawLine(p_23, p_23z, _platformColor, 1);
            }

            List<Vector2> closed = new();
            List<Vector2> closedz = new();
            // This half, start..finish, is drawn with plain lines for both rims. In the unsplit
            // case it is the whole circle.
            for (int angle = start; angle <= finish; angle += AngularShift)
            {
                var p = Extensions.XY(Vector3.Transform(Vector3.Zero + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(angle * ToRad)), m44));
                var pz = Extensions.XY(Vector3.Transform(new Vector3(0, 0, _height) + _radius * Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateRotationZ(angle * ToRad)), m44));
                closedz.Add(pz);
                closed.Add(p);
            }
            device.DrawLines(closedz.ToArray(), _platformColor, 1);
            device.DrawLines(closed.ToArray(), _platformColor, 1);
        }
    }
}
