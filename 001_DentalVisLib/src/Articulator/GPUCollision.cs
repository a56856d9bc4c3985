using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Graphics;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Vortice.Mathematics;

namespace Dental.VisLib.Articulator;

/// <summary>
/// The articulator's occlusion pipeline. The fixed and the moving jaw (vertices in world space) are
/// rendered on the GPU into depth maps seen along the occlusal (Z) axis: the upper jaw from below
/// (its lowest surface), the lower jaw from above (its highest surface). The distance of a vertex of
/// one jaw to the other jaw's surface is then read from the antagonist's map: negative where the
/// jaws overlap. Which jaw is the upper one is taken from their heights.
/// </summary>
public sealed class GPUCollision : IDisposable
{
    public const int MapSize = 1024;
    private const string ShaderPath = "Shaders\\Collision.hlsl";

    private static DX_Shader_Standard _shader;
    private static readonly object ShaderLock = new();

    private readonly D3DApp _target;
    private readonly Vector3[] _fixedPositions;
    private readonly Vector3[] _movingPositions;
    private DX_Buffer_Vertex<Vertex> _fixedVertices;
    private DX_Buffer_Index _fixedIndices;
    private DX_Buffer_Vertex<Vertex> _movingVertices;
    private DX_Buffer_Index _movingIndices;
    private DX_Buffer_Constant<Matrix4x4> _perDraw;
    private Vector3[] _previewPositions = [];
    private readonly bool _movingIsUpper;

    // The mapped box: x and y to [-1, 1], z to [0, 1].
    private readonly Vector2 _center;
    private readonly Vector2 _halfSize;
    private readonly float _z0;
    private readonly float _z1;

    public GPUCollision(D3DApp target, Vector4[] fixedVertices, int[] fixedIndices, Vector4[] movingVertices, int[] movingIndices)
    {
        _target = target;
        _fixedPositions = fixedVertices.Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray();
        _movingPositions = movingVertices.Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray();
        _movingIsUpper = Centroid(_movingPositions).Z > Centroid(_fixedPositions).Z;

        // The box holds both jaws with a margin of a quarter of its largest side, so the moving
        // jaw stays inside it along its movements.
        var all = _fixedPositions.Concat(_movingPositions).ToArray();
        var min = all.Aggregate(Vector3.Min);
        var max = all.Aggregate(Vector3.Max);
        var size = max - min;
        float margin = 0.25f * Math.Max(size.X, Math.Max(size.Y, size.Z));
        _center = new Vector2(min.X + max.X, min.Y + max.Y) * 0.5f;
        _halfSize = new Vector2(size.X, size.Y) * 0.5f + new Vector2(margin);
        _z0 = min.Z - margin;
        _z1 = max.Z + margin;

        var context = target.ImmediateContext;
        _fixedVertices = new DX_Buffer_Vertex<Vertex>(context, ToVertices(_fixedPositions));
        _fixedIndices = new DX_Buffer_Index(context, fixedIndices);
        _movingVertices = new DX_Buffer_Vertex<Vertex>(context, ToVertices(_movingPositions));
        _movingIndices = new DX_Buffer_Index(context, movingIndices);
        _perDraw = new DX_Buffer_Constant<Matrix4x4>(context);
    }

    private static Vector3 Centroid(Vector3[] ps) => ps.Length == 0 ? Vector3.Zero : ps.Aggregate(Vector3.Add) / ps.Length;

    private static Vertex[] ToVertices(IEnumerable<Vector3> ps) => ps.Select(p => new Vertex(p, default(Color))).ToArray();

    /// <summary>
    /// World to map: x and y of the box to [-1, 1]; z to the depth [0, 1], growing upwards for the
    /// lower jaw's map (seen from above) and downwards for the upper jaw's map (seen from below).
    /// </summary>
    private Matrix4x4 WorldToMap(bool isUpper)
    {
        float d = _z1 - _z0;
        return new Matrix4x4(
            1f / _halfSize.X, 0, 0, 0,
            0, 1f / _halfSize.Y, 0, 0,
            0, 0, isUpper ? 1f / d : -1f / d, 0,
            -_center.X / _halfSize.X, -_center.Y / _halfSize.Y, isUpper ? -_z0 / d : _z1 / d, 1);
    }

    private static DX_Shader_Standard GetShader(D3DApp target)
    {
        lock (ShaderLock)
        {
            if (_shader == null)
            {
                var shader = new DX_Shader_Standard(target, target.Device, ShaderPath);
                Task.Run(shader.InitAsync).GetAwaiter().GetResult();
                _shader = shader;
            }
            return _shader;
        }
    }

    /// <summary>
    /// Renders the upper (isUpper) or the lower jaw into dm, made or remade at MapSize when
    /// missing. With traces the jaw is rendered at every traced pose of the movement (the fixed jaw
    /// at the inverse pose), so the map holds its envelope over the movement.
    /// </summary>
    public void ComputeDepthMap(bool isUpper, ref DepthMap dm, List<List<Matrix4x4>> traces = null)
    {
        bool ofMoving = isUpper == _movingIsUpper;
        Render(isUpper, ofMoving, ofMoving ? _movingVertices : _fixedVertices, ofMoving ? _movingIndices : _fixedIndices, ref dm, traces);
    }

    /// <summary>
    /// Renders a given mesh (the collision-removal preview) instead of a jaw; its positions are
    /// kept for ComputePCollisions.
    /// </summary>
    public void ComputeDepthMap(bool isUpper, Vertex[] vertices, int[] indices, ref DepthMap dm, List<List<Matrix4x4>> traces)
    {
        _previewPositions = vertices.Select(v => v.Position).ToArray();
        if (indices.Length == 0)
        {
            Prepare(ref dm);
            return;
        }
        using var vb = new DX_Buffer_Vertex<Vertex>(_target.ImmediateContext, vertices);
        using var ib = new DX_Buffer_Index(_target.ImmediateContext, indices);
        Render(isUpper, false, vb, ib, ref dm, traces);
    }

    /// <summary>
    /// An empty map for the collision-removal preview, filled by ComputeDepthMap.
    /// </summary>
    public DepthMap ComputePreviewMap()
    {
        DepthMap dm = null;
        Prepare(ref dm);
        return dm;
    }

    private void Prepare(ref DepthMap dm)
    {
        dm ??= new DepthMap(MapSize, MapSize, _target.ImmediateContext);
        dm.Clear();
        dm.OfMoving = false;
    }

    private void Render(bool isUpper, bool ofMoving, DX_Buffer_Vertex<Vertex> vb, DX_Buffer_Index ib, ref DepthMap dm, List<List<Matrix4x4>> traces)
    {
        Prepare(ref dm);
        dm.OfMoving = ofMoving;
        var poses = traces?.SelectMany(t => t).ToList() ?? [];
        if (poses.Count == 0) poses.Add(Matrix4x4.Identity);

        var shader = GetShader(_target);
        var context = _target.ImmediateContext;
        var device = _target.Device;
        var toMap = WorldToMap(isUpper);
        using (DSVBinding.Generate(dm.Texture, shader, "0"))
        {
            context.SetViewport(new Viewport(0, 0, dm.W, dm.H));
            context.SetScissorsRegion(new(0, 0, dm.W, dm.H));
            context.SetStates(device.RS_Fill, device.DSS4LessEqual);
            foreach (var pose in poses)
            {
                var m = ofMoving ? pose : pose.InvertM();
                _perDraw.Item = Matrix4x4.Transpose(m * toMap);
                using (CBVBinding.Generate(_perDraw, shader, "PerDraw"))
                    shader.DrawIndexedTriangles(new DX_Shader_Pass { VertexShaderName = "Depth", PixelShaderName = "Depth" }, vb, ib);
            }
            shader.Sync(true);
        }
    }

    /// <summary>
    /// The signed distance of a world point to the surface held in dm (rendered for isUpper), or
    /// MaxValue where the map holds no surface.
    /// </summary>
    private float Distance(DepthMap dm, bool isUpper, Vector3 p)
    {
        var q = Vector3.Transform(p, WorldToMap(isUpper));
        // The map's first row is the top (y = 1) of the box.
        float d = dm.DepthAt(q.X, -q.Y);
        if (d >= 1f) return float.MaxValue;
        float z = isUpper ? _z0 + d * (_z1 - _z0) : _z1 - d * (_z1 - _z0);
        return isUpper ? z - p.Z : p.Z - z;
    }

    /// <summary>
    /// The signed distance of a world point to the surface in a map image from ComputeMaps, or
    /// MaxValue outside the image or where it holds no surface.
    /// </summary>
    public float Distance(SoftwareImageF map, bool isUpper, Vector3 p)
    {
        var q = Vector3.Transform(p, WorldToMap(isUpper));
        float x = 0.5f * (q.X + 1f) * map.Width;
        float y = 0.5f * (1f - q.Y) * map.Height;
        if (x < 0 || y < 0 || x > map.Width - 1 || y > map.Height - 1) return float.MaxValue;
        float d = map.Sample(x, y);
        if (d >= 1f) return float.MaxValue;
        float z = isUpper ? _z0 + d * (_z1 - _z0) : _z1 - d * (_z1 - _z0);
        return isUpper ? z - p.Z : p.Z - z;
    }

    /// <summary>
    /// A map of the moving jaw lies in its unmoved place; m is the pose that moves it there.
    /// </summary>
    private static Matrix4x4 Lookup(DepthMap dm, Matrix4x4 m) => dm.OfMoving ? m.InvertM() : Matrix4x4.Identity;

    private float[] Distances(DepthMap dm, bool isUpper, Vector3[] ps, Matrix4x4 m, Matrix4x4 xm)
    {
        var t = xm * Lookup(dm, m);
        return ps.Select(p => Distance(dm, isUpper, Vector3.Transform(p, t))).ToArray();
    }

    /// <summary>
    /// Distances of the jaw opposite to dm's jaw, its vertices moved by xm; m is the pose of a
    /// static map of the moving jaw.
    /// </summary>
    public float[] ComputeULCollisions(DepthMap dm, bool isUpper, Matrix4x4 m, Matrix4x4 xm) =>
        Distances(dm, isUpper, dm.OfMoving ? _fixedPositions : _movingPositions, m, xm);

    /// <summary>
    /// Distances of the last preview mesh given to ComputeDepthMap.
    /// </summary>
    public float[] ComputePCollisions(DepthMap dm, bool isUpper, Matrix4x4 m, Matrix4x4 xm) =>
        Distances(dm, isUpper, _previewPositions, m, xm);

    /// <summary>
    /// The map as an image, with the transform from world space to its texture coordinates (u, v)
    /// and depth.
    /// </summary>
    public (Matrix4x4?, SoftwareImageF) ComputeMaps(DepthMap dm, bool isUpper, Matrix4x4 m)
    {
        var toUV = new Matrix4x4(
            0.5f, 0, 0, 0,
            0, -0.5f, 0, 0,
            0, 0, 1, 0,
            0.5f, 0.5f, 0, 1);
        return (Lookup(dm, m) * WorldToMap(isUpper) * toUV, dm.AsSoftwareImageF());
    }

    /// <summary>
    /// Moves every point that reaches into the surface in dm back onto it along Z.
    /// </summary>
    public Vector3[] RemoveCollisions(DepthMap dm, bool isUpper, Vector3[] ps, Matrix4x4 m)
    {
        var t = Lookup(dm, m);
        return ps.Select(p =>
        {
            float d = Distance(dm, isUpper, Vector3.Transform(p, t));
            return d < 0f ? p + new Vector3(0, 0, isUpper ? d : -d) : p;
        }).ToArray();
    }

    public void Dispose()
    {
        _fixedVertices?.Dispose();
        _fixedIndices?.Dispose();
        _movingVertices?.Dispose();
        _movingIndices?.Dispose();
        _perDraw?.Dispose();
        _fixedVertices = null;
        _fixedIndices = null;
        _movingVertices = null;
        _movingIndices = null;
        _perDraw = null;
    }
}
