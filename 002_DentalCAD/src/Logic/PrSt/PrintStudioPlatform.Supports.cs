using Dental.Utils;
using Dental.Utils.Managing;
using Dental.VisLibPP;
using Dental.VisLibPP.DirectX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform
{
    /// <summary>
    /// Static supports are the ones computed on this platform; only they are recomputed when the
    /// support structures mode changes.
    /// </summary>
    private bool IncludeStaticSupports() => SupportsComputed.Value;

    /// <summary>
    /// Recomputes supports, rafts and carvings of this platform alone, as the core does for all.
    /// </summary>
    private async Task ComputeSupportStructures()
    {
        var req = new SupportStructuresRequest { Enabled = SupportsComputed.Value };
        await ComputeSSAsync([], req);
        await ComputeSPAsync([], req);
        await ComputeCAsync([], req);
    }

    /// <summary>
    /// Drops what the last raft computation left behind, so the next one starts afresh.
    /// </summary>
    private void ClearComputeData()
    {
        _computedSupportPlatforms.Set(false);
        PlatformToOutline.Clear();
    }

    /// <summary>
    /// The box of the mesh vertices (before supports) that the indices name; invalid indices are
    /// skipped.
    /// </summary>
    private QuickBoundingBox GetFootprint(int[] indices)
    {
        var vs = MeshBeforeSupports.ExtVertices;
        return new QuickBoundingBox(indices.Where(i => i >= 0 && i < vs.Length).Select(i => vs[i].Position));
    }

    /// <summary>
    /// One raft per used support platform, on the floor under the footprint of its mesh part, in
    /// the shape of its preset kind: Round and Narrow a pad, Crossbar two crossing bars,
    /// EnforcedSupports a pillar, ConedSupports a cone, every other kind a slab (Type6 with its
    /// wider margin).
    /// </summary>
    private Task AddSupportPlatformAsync(List<(Vector4 point, Vector4 normal, SupportPlatform support)> raftType1s, List<(Vector4 point, SupportPlatform support)> raftType2s,
        List<(Vector3 pointA, Vector3 pointB, SupportPlatform support)> raftType3s, List<(Vector4 point, SupportPlatform support)> raftType4s,
        List<(Vector4 point, Vector4 normal, SupportPlatform support)> raftType5s, List<(Vector4 point, Vector2 cr, Vector3 normal, SupportPlatform support)> raftType6s,
        List<int> raftType6i, List<(Vector4 a, Vector4 b, Vector4 c, SupportPlatform support)> raftType7s, List<SupportPlatformPreset> runningPresets, SupportStructuresRequest req)
    {
        foreach (var sp in UsedSupportPlatforms)
        {
            if (SupportPlatformPresetManager.Instance.Get(sp.Preset) is not SupportPlatformPreset preset) continue;
            var bb = GetFootprint(sp.IndicesEx.Value);
            if (bb.IsDegenerate) continue;
            if (runningPresets.IndexOf(p => string.Equals(p.Name, preset.Name)) == -1)
                runningPresets.Add(preset);

            var c = bb.Center;
            var h = Math.Max(sp.GetHeight(), 0);
            var r = Math.Max(bb.Size.X, bb.Size.Y) / 2;
            switch (preset.Kind)
            {
                case ESupportPlatform.Round:
                    raftType2s.Add((new Vector4(c.X, c.Y, h, r * preset.Scale / 100), sp));
                    break;
                case ESupportPlatform.Narrow:
                    raftType4s.Add((new Vector4(c.X, c.Y, h, r * preset.Scale / 100), sp));
                    break;
                case ESupportPlatform.Crossbar:
                    raftType3s.Add((new Vector3(bb.Min.X, c.Y, preset.Wall), new Vector3(bb.Max.X, c.Y, h), sp));
                    raftType3s.Add((new Vector3(c.X, bb.Min.Y, preset.Wall), new Vector3(c.X, bb.Max.Y, h), sp));
                    break;
                case ESupportPlatform.EnforcedSupports:
                    raftType1s.Add((new Vector4(c.X, c.Y, 0, preset.Wall), new Vector4(c.X, c.Y, bb.Min.Z, preset.Wall), sp));
                    break;
                case ESupportPlatform.ConedSupports:
                    raftType5s.Add((new Vector4(c.X, c.Y, 0, r), new Vector4(c.X, c.Y, bb.Min.Z, preset.Wall), sp));
                    break;
                default:
                    var e = preset.Kind == ESupportPlatform.Type6 ? Math.Max(preset.Margin, Math.Max(preset.Distance, preset.Wall)) : preset.Margin;
                    var (a0, a1) = (bb.Min.X - e, bb.Max.X + e);
                    var (b0, b1) = (bb.Min.Y - e, bb.Max.Y + e);
                    raftType7s.Add((new(a0, b0, 0, h), new(a1, b0, 0, h), new(a1, b1, 0, h), sp));
                    raftType7s.Add((new(a0, b0, 0, h), new(a1, b1, 0, h), new(a0, b1, 0, h), sp));
                    break;
            }
        }
        _computedSupportPlatforms.Set(true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The carving pattern of each used carving, under the footprint of its mesh part at its
    /// lowest height: Checkerboard every other cell of Area, Hatching grooves turned by AnglePhase
    /// (degrees) one cell apart, Hilbert grooves along a Hilbert curve of that cell. Percentage is
    /// the carved share of a groove's cell width.
    /// </summary>
    private Task AddCarvingAsync(List<(Vector3 M, Vector2 D, Carving tag)> carvingType1s, List<(Vector3 A, Vector3 B, float D, Carving tag)> carvingType2s, List<CarvingPreset> runningPresets, SupportStructuresRequest req)
    {
        foreach (var carving in UsedCarvings)
        {
            if (CarvingPresetManager.Instance.Get(carving.Preset) is not CarvingPreset preset) continue;
            var bb = GetFootprint(carving.IndicesEx.Value);
            var s = MathF.Sqrt(preset.Area);
            if (bb.IsDegenerate || !(s > 0)) continue;
            if (runningPresets.IndexOf(p => string.Equals(p.Name, preset.Name)) == -1)
                runningPresets.Add(preset);

            var (min, size, z) = (bb.Min, bb.Size, bb.Min.Z);
            var w = s * preset.Percentage / 100;
            switch (preset.Kind)
            {
                case ECarving.Checkerboard:
                    for (var i = 0; i * s < size.X; i++)
                        for (var j = (i & 1); j * s < size.Y; j += 2)
                            carvingType1s.Add((new Vector3(min.X + (i + 0.5f) * s, min.Y + (j + 0.5f) * s, z), new Vector2(s), carving));
                    break;
                case ECarving.Hatching:
                    var a = preset.AnglePhase * MathF.PI / 180;
                    var (d, n) = (new Vector3(MathF.Cos(a), MathF.Sin(a), 0), new Vector3(-MathF.Sin(a), MathF.Cos(a), 0));
                    var half = new Vector2(size.X, size.Y).Length() / 2;
                    var c = new Vector3(bb.Center.X, bb.Center.Y, z);
                    for (var o = -half; o <= half; o += s)
                        carvingType2s.Add((c + n * o - d * half, c + n * o + d * half, w, carving));
                    break;
                case ECarving.Hilbert:
                    var edge = Math.Max(size.X, size.Y);
                    var level = Math.Clamp((int)MathF.Ceiling(MathF.Log2(edge / s)), 1, 8);
                    var pts = HilbertCurve.Compute(level, edge, new Vector2(min.X, min.Y));
                    for (var k = 1; k < pts.Count; k++)
                        carvingType2s.Add((new Vector3(pts[k - 1], z), new Vector3(pts[k], z), w, carving));
                    break;
            }
        }
        _computedCarvings.Set(true);
        return Task.CompletedTask;
    }
}
