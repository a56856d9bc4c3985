/*
 * Rebuilds the support-platform renderers for this platform from a supports request.
 * ComputeSPAsync first has AddSupportPlatformAsync fill one list per raft shape. Each non-empty
 * list becomes a renderer: the first existing renderer of that type in SupportPlatforms or
 * SupportPlatforms2 is reused, otherwise a new one is made for the parent's target. Each renderer
 * is then styled and passed to GetPlatformData. Each group is published through its property, or
 * the property is set to null when the group is empty.
 */
using Dental;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        #region Properties

        public async Task ComputeSPAsync(List<SupportPlatformPreset> runningPresets, SupportStructuresRequest req)
        {
            var src = MeshBeforeSupports;
            var dst = UnitedMesh.Value;

            // Returning here skips the PlatformToOutline.Clear below, so existing renderers and
            // outlines stay as they were.
            if (src == null) return;
            if (dst == null) return;

            // Each list pairs per-instance geometry with the SupportPlatform it came from; the
            // lists stay empty unless AddSupportPlatformAsync fills them.
            var raftType1s = new List<(System.Numerics.Vector4 point, System.Numerics.Vector4 normal, SupportPlatform support)>();
            var raftType2s = new List<(System.Numerics.Vector4 point, SupportPlatform support)>();
            var raftType3s = new List<(System.Numerics.Vector3 pointA, Vector3 pointB, SupportPlatform support)>();
            var raftType4s = new List<(Vector4 point, SupportPlatform support)>();
            var raftType5s = new List<(Vector4 point, Vector4 normal, SupportPlatform support)>();
            var raftType6s = new List<(Vector4 point, Vector2 cr, Vector3 normal, SupportPlatform support)>();
            // Index list for type 6, handed to that renderer as SubIndices rather than stored per
            // instance.
            var raftType6i = new List<int>();
            var raftType7s = new List<(Vector4 a, Vector4 b, Vector4 c, SupportPlatform support)>();
            var target = Parent.Target;

            PlatformToOutline.Clear();

            // When the request is disabled every list stays empty, so both renderer properties end
            // up null and the platforms disappear.
            if (req.Enabled)
                await AddSupportPlatformAsync(raftType1s, raftType2s, raftType3s, raftType4s, raftType5s, raftType6s, raftType6i, raftType7s, runningPresets, req);

            var supportPlatforms = new List<IInstancedRenderer>();
            var supportPlatforms2 = new List<IGeometryShaderRenderer>();
            if (raftType1s.Any())
            {
                // If SupportPlatforms.Value is null, the null-conditional yields null and a new
                // renderer is created for the target.
                var r = SupportPlatforms.Value?.OfType<RaftType1Renderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(raftType1s.Select(t => (t.point, t.normal)));
                // Built from the same list and order as SetInstances, so instance i maps back to
                // support i.
                r.InstanceMap = raftType1s.Select(t => t.support).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms.Add(r);
            }
            if (raftType2s.Any())
            {
                var r = SupportPlatforms.Value?.OfType<RaftType2Renderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(raftType2s.Select(t => t.point));
                r.InstanceMap = raftType2s.Select(t => t.support).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms.Add(r);
            }
            if (raftType3s.Any())
            {
                var r = SupportPlatforms.Value?.OfType<RaftType3Renderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(raftType3s.Select(t => (t.pointA, t.pointB)));
                r.InstanceMap = raftType3s.Select(t => t.support).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms.Add(r);
            }
            if (raftType4s.Any())
            {
                var r = SupportPlatforms.Value?.OfType<RaftType4Renderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(raftType4s.Select(t => t.point));
                r.InstanceMap = raftType4s.Select(t => t.support).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms.Add(r);
            }
            if (raftType5s.Any())
            {
                var r = SupportPlatforms.Value?.OfType<ConesRenderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(raftType5s.Select(t => (t.point, t.normal)));
                r.InstanceMap = raftType5s.Select(t => t.support).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms.Add(r);
            }

            // Types 6 and 7 use geometry-shader renderers and go to SupportPlatforms2 instead of
            // SupportPlatforms.
            if (raftType6s.Any())
            {
                var r = SupportPlatforms2.Value?.OfType<RaftType6Renderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(raftType6s.Select(t => (t.point, t.cr, t.normal)));
                r.SubIndices = [.. raftType6i];
                r.InstanceMap = raftType6s.Select(t => t.support).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms2.Add(r);
            }

            if (raftType7s.Any())
            {
                // Each triangle expands into three vertices, each tagged with its support; two
                // triangles give six entries.
                var vs = raftType7s.SelectMany(t => new[] { (t.a, (object)t.support), (t.b, (object)t.support), (t.c, (object)t.support) }).ToList();
                var es = new List<int>();
                // Fills es with indices over vs; instances and the map are read from vs after this
                // call.
                Geometry.RecreateIndices(vs, es);

                var r = SupportPlatforms2.Value?.OfType<RaftType7Renderer>().FirstOrDefault() ?? new(target);
                r.SetInstances(vs.Select(t => t.Item1));
                r.SubIndices = [.. es];
                // The map holds one support per vertex, not per triangle, boxed as object.
                r.InstanceMap = vs.Select(t => t.Item2).ToArray();
                r.InstanceInformation = InstanceInformation;
                supportPlatforms2.Add(r);
            }

            // Styling and data collection are awaited one renderer at a time, before the array is
            // set on the property.
            if (supportPlatforms.Any())
            {
                foreach (var r in supportPlatforms)
                {
                    // Every renderer in this group is marked as a minuend body before styling.
                    r.MinuendBody = true;
                    await r.RefreshToStyle(new Style(true), true);
                    GetPlatformData(r);
                }
                await SupportPlatforms.SetAsync(supportPlatforms.ToArray(), false, true, true);
            }
            else
            {
                // An empty group clears the property instead of leaving stale renderers.
                await SupportPlatforms.SetAsync(null, false, true, true);
            }

            if (supportPlatforms2.Any())
            {
                foreach (var r in supportPlatforms2)
                {
                    r.MinuendBody = true;
                    await r.RefreshToStyle(new Style(true), true);
                    GetPlatformData(r);
                }
                // Same publishing step as for the first group, with the geometry-shader renderers.
                await SupportPlatforms2.SetAsync(supportPlatforms2.ToArray(), false, true, true);
            }
            else
            {
                await SupportPlatforms2.SetAsync(null, false, true, true);
            }
        }

        #endregion

    }
}
