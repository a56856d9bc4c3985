/*
 * Builds the final output mesh for the print studio and reconciles support-structure preset names.
 * RemapPresetsAsync checks the pending _remappingPresets table, under its lock, against the
 * presets read from the UI. When a target preset is gone, it rewrites point and curve presets on
 * every platform, and it keeps only entries whose two names both still exist. GetOutputMeshAsync
 * reuses _outputFinalMesh when it is set; otherwise it merges platform geometry, builds the output
 * mesh, and casts each support cone as a ray onto it to record per-platform SupportBackup entries.
 * It then appends the new renderers and negative volumes and zeroes the used offset and
 * compensation values.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Vortice.Mathematics;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
    {
        /// <summary>
        /// Resolves each key-to-value preset mapping against the presets that currently exist, and
        /// drops every entry that cannot be kept.
        /// </summary>
        private async Task RemapPresetsAsync()
        {
            // Reads the preset list through the UI helper so the checks below work on a snapshot.
            List<SupportStructurePreset> presets = await Dental.Utils.Extensions.FromUIAsync<SupportStructurePreset>(SupportStructurePresetManager.Instance.Entities);
            // The lock is held for the whole pass, so other code taking the same lock never sees
            // the table half rebuilt.
            lock (_remappingPresets)
            {
                Dictionary<string, string> kept = new Dictionary<string, string>();
                // fixups maps a missing preset name to its replacement and is shared across all
                // entries, so a later entry can chain through an earlier one.
                Dictionary<string, string> fixups = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in _remappingPresets)
                {
                    // The value names a preset that no longer exists, so the entry's key becomes
                    // the replacement name.
                    if (!presets.Any(preset => preset.Name == pair.Value))
                    {
                        string from = pair.Value;
                        string to = pair.Key;
                        // A name mapped to itself is not recorded, because the chain walk below
                        // would loop on it.
                        if (from != to)
                            fixups.TryAdd(from, to);
                        // The walk is capped at 32 hops. Example: with B→A already recorded, an
                        // entry with key B and missing value C records C→B, then follows B→A, so C
                        // is rewritten straight to A. A cycle such as A→B, B→A exhausts the
                        // budget; which entry is seen first depends on dictionary enumeration
                        // order.
                        int remaining = 32;
                        while (fixups.ContainsKey(to))
                        {
                            to = fixups[to];
                            remaining--;
                            if (remaining == 0)
                                break;
                        }
                        // When the budget runs out, no platform data is changed, and the entry is
                        // still dropped from the table.
                        if (remaining == 0)
                        {
                            RunningLog.Instance.WriteLine("Infinite remapping prevented.");
                        }
                        else
                        {
                            // Every used point and curve on each platform whose preset equals the
                            // missing name (ordinal comparison) takes the resolved name.
                            foreach (PrintStudioPlatform platform in Platforms.Source)
                            {
                                foreach (SupportPoint point in platform.UsedPoints)
                                {
                                    if (string.Equals(from, point.Preset))
                                        point.Preset = to;
                                }
                                foreach (SupportCurve curve in platform.UsedCurves)
                                {
                                    if (string.Equals(from, curve.Preset))
                                        curve.Preset = to;
                                }
                            }
                            RunningLog.Instance.WriteLine("Couldn't remap preset '{0}'. Fixed up '{1}' to '{2}'.", pair.Value, from, to);
                        }
                    }
                    else if (!presets.Any(preset => preset.Name == pair.Key))
                    {
                        // The value exists but the key does not, so the entry is logged and
                        // dropped.
                        RunningLog.Instance.WriteLine("Couldn't remap preset '{0}'", pair.Key);
                    }
                    else
                    {
                        // Only entries whose key and value both name existing presets survive.
                        kept.Add(pair.Key, pair.Value);
                    }
                }
                // The dictionary is refilled in place rather than replaced, so the object used as
                // the lock stays the same instance.
                _remappingPresets.Clear();
                foreach (KeyValuePair<string, string> pair in kept)
                    _remappingPresets.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Produces _united, the combined output mesh, and rebuilds the per-platform support
        /// backups from it.
        /// </summary>
        private async Task GetOutputMeshAsync()
        {
            CorelessMeshRenderer outputFinalMesh = _outputFinalMesh.Value;
            // A previously built mesh is reused as is; in that case the backups and renderer lists
            // are left untouched.
            if (outputFinalMesh != null)
            {
                _united = outputFinalMesh;
                return;
            }

            List<IInstancedRenderer> instances = new List<IInstancedRenderer>();
            List<RendererBase> additionalRenderers = new List<RendererBase>();
            List<INegativeVolume> negativeVolumes = new List<INegativeVolume>();
            // Platforms are snapshotted through the UI helper before any geometry is read.
            List<PrintStudioPlatform> platformList = await Dental.Utils.Extensions.FromUIAsync<PrintStudioPlatform>(Platforms.Source);
            PrintStudioPlatform[] platforms = platformList.ToArray();
            List<Vertex> vertices = new List<Vertex>();
            List<int> indices = new List<int>();
            // In late-merge mode, every platform's united mesh goes into one vertex/index list.
            // Supports and extras are gathered separately in world space.
            if (LatePlatformMerge.Value)
            {
                List<(Vector4 start, Vector4 end)> cones = new List<(Vector4 start, Vector4 end)>();
                List<(Vector4 start, Vector4 end)> cylinders = new List<(Vector4 start, Vector4 end)>();
                List<Vector4> spheres = new List<Vector4>();
                List<Vertex> extraVertices = new List<Vertex>();
                List<int> extraIndices = new List<int>();
                // tessellation ends up with the last platform's value; with no platforms it stays
                // null and becomes 0 through GetValueOrDefault.
                int? tessellation = null;
                foreach (PrintStudioPlatform platform in platforms)
                {
                    tessellation = platform.Tessellation;
                    AppendExtendedGeometry(platform.UnitedMesh.Value, vertices, indices);
                    // Each platform's visible world matrix bakes its support data and extra
                    // geometry into one shared space.
                    Matrix4x4 world = platform.UnitedMesh.Value.VisibleWorld;
                    MaterialConesRenderer conesRenderer = platform.SupportStructuresCones.Value;
                    if (conesRenderer != null)
                        cones.AddRange(conesRenderer.GetTransformedData(world));
                    MaterialCylindersRenderer cylindersRenderer = platform.SupportStructuresCylinders.Value;
                    if (cylindersRenderer != null)
                        cylinders.AddRange(cylindersRenderer.GetTransformedData(world));
                    MaterialSpheresRenderer spheresRenderer = platform.SupportStructuresSpheres.Value;
                    if (spheresRenderer != null)
                        spheres.AddRange(spheresRenderer.GetTransformedData(world));
                    AppendExtendedGeometry(platform.TextLabels.Value, extraVertices, extraIndices);
                    foreach (CorelessMeshRenderer ring in platform.PlungerRings.Value)
                        AppendExtendedGeometry(ring, extraVertices, extraIndices);
                    foreach (IInstancedRenderer supportPlatform in platform.SupportPlatforms.Value)
                        supportPlatform.ToLists(extraVertices, extraIndices, world);
                    foreach (IGeometryShaderRenderer supportPlatform in platform.SupportPlatforms2.Value)
                        supportPlatform.ToLists(extraVertices, extraIndices, world);
                    // Carvings that are negative volumes are collected aside instead of being
                    // merged into the extra geometry.
                    foreach (IInstancedRenderer carving in platform.Carvings.Value)
                    {
                        if (carving is INegativeVolume negativeVolume)
                            negativeVolumes.Add(negativeVolume);
                        else
                            carving.ToLists(extraVertices, extraIndices, world);
                    }
                    foreach (IGeometryShaderRenderer carving in platform.Carvings2.Value)
                    {
                        if (carving is INegativeVolume negativeVolume)
                            negativeVolumes.Add(negativeVolume);
                        else
                            carving.ToLists(extraVertices, extraIndices, world);
                    }
                }
                // One instanced renderer per primitive kind covers all platforms. It is created
                // only when there is data, and it is added both to the local list and to
                // _target.VList.
                if (spheres.Any())
                {
                    SpheresRenderer renderer = new SpheresRenderer(_target)
                    {
                        CurrentToolObject = eToolObject.PlaybackView,
                        Tessellation = tessellation.GetValueOrDefault()
                    };
                    renderer.SetInstances(spheres);
                    instances.Add(renderer);
                    _target.VList.Add(renderer);
                }
                if (cylinders.Any())
                {
                    CylindersRenderer renderer = new CylindersRenderer(_target)
                    {
                        CurrentToolObject = eToolObject.PlaybackView,
                        Tessellation = tessellation.GetValueOrDefault()
                    };
                    renderer.SetInstances(cylinders);
                    instances.Add(renderer);
                    _target.VList.Add(renderer);
                }
                if (cones.Any())
                {
                    ConesRenderer renderer = new ConesRenderer(_target)
                    {
                        CurrentToolObject = eToolObject.PlaybackView,
                        Tessellation = tessellation.GetValueOrDefault()
                    };
                    renderer.SetInstances(cones);
                    instances.Add(renderer);
                    _target.VList.Add(renderer);
                }
                if (extraIndices.Any())
                {
                    CorelessMeshRenderer renderer = new CorelessMeshRenderer(_target)
                    {
                        CurrentToolObject = eToolObject.PlaybackView,
                        ExtVertices = extraVertices.ToArray(),
                        ExtIndices = extraIndices.ToArray()
                    };
                    // Buffers are filled before the renderer is registered; MinuendBody is set
                    // after it is added to VList.
                    renderer.FillBuffers();
                    additionalRenderers.Add(renderer);
                    _target.VList.Add(renderer);
                    renderer.MinuendBody = true;
                }
            }
            else
            {
                // Without late merge, only the first platform's united mesh is used, so at least
                // one platform must exist.
                AppendExtendedGeometry(platforms[0].UnitedMesh.Value, vertices, indices);
            }

            // The merged lists become _outputFinalMesh, which is then read back as _united.
            await CreateAndSetRendererAsync(_outputFinalMesh, vertices, indices, null, null);
            _united = _outputFinalMesh.Value;
            // _meshBackup is taken from the new mesh, and the support backups are cleared before
            // being rebuilt.
            _meshBackup = new Geometry(_united, false);
            _supportsBackup.Clear();

            int platformIndex = 0;
            // This loop walks the live Platforms collection. Each platform gets its index key and
            // backup list before the early continue, so platforms without cones still have an
            // empty entry.
            foreach (PrintStudioPlatform platform in Platforms)
            {
                List<SupportBackup> backups = new List<SupportBackup>();
                _supportsBackup.Add(platformIndex++, backups);
                CorelessMeshRenderer mesh = platform.UnitedMesh.Value;
                Matrix4x4 world = mesh.VisibleWorld;
                MaterialConesRenderer conesRenderer = platform.SupportStructuresCones.Value;
                if (conesRenderer != null)
                {
                    // The cone renderer is restored from its stored binary backup first, so the
                    // rays below come from that saved state.
                    byte[] conesBackup = platform.SupportStructuresConesBackupEx.Value;
                    if (conesBackup != null)
                        conesRenderer.DeserializeFromBinary(conesBackup, 0);
                }
                MaterialInstancedRenderer<(Vector4 start, Vector4 end)>.MaterialT[] coneInstances = conesRenderer?.Instances;
                if (coneInstances == null)
                    continue;

                List<Ray> rays = new List<Ray>();
                foreach (MaterialInstancedRenderer<(Vector4 start, Vector4 end)>.MaterialT cone in coneInstances)
                {
                    // Each ray runs from the cone's world-space start toward its end; the
                    // direction is not normalized, so its length equals the cone's length.
                    Vector3 start = Vector3.Transform(cone.Data.Item1.XYZ(), world);
                    Vector3 end = Vector3.Transform(cone.Data.Item2.XYZ(), world);
                    Vector3 direction = end - start;
                    rays.Add(new Ray(ref start, ref direction));
                }
                // hits is indexed like coneInstances; a null element means that cone's ray did not
                // hit the output mesh.
                Tuple<int, float, float, Vector3>[] hits = _united.MeshRaysTest(rays);
                int unmapped = 0;
                for (int i = 0; i < hits.Length; i++)
                {
                    MaterialInstancedRenderer<(Vector4 start, Vector4 end)>.MaterialT cone = coneInstances[i];
                    Tuple<int, float, float, Vector3> hit = hits[i];
                    if (hit == null)
                    {
                        unmapped++;
                        // Unmapped cones keep only their original data and material fields.
                        backups.Add(new SupportBackup(cone.Data.Item1, cone.Data.Item2, cone.MaterialID, cone.RendererID, cone.ZBias, cone.YShrink));
                    }
                    else
                    {
                        Vector3 end = Vector3.Transform(cone.Data.Item2.XYZ(), world);
                        // Mapped cones also store the hit's integer and two float values and the
                        // distance from the world-space cone end to the hit point. Example: end
                        // (0,0,5) and hit (0,0,3) give 2. The stored start and end stay in the
                        // untransformed coordinates.
                        backups.Add(new SupportBackup(cone.Data.Item1, cone.Data.Item2, hit.Item1, hit.Item2, hit.Item3, (end - hit.Item4).Length(), cone.MaterialID, cone.RendererID, cone.ZBias, cone.YShrink));
                    }
                }
                if (unmapped > 0)
                    RunningLog.Instance.WriteLine("{0} *** Couldn't map {1} support structures back!", "GetOutputMeshAsync", unmapped);
            }

            // Existing instances are released first; only then are the freshly built lists
            // appended.
            await ReleaseInstancesAsync();
            _instances.AddRange(instances);
            _additionalRenderers.AddRange(additionalRenderers);
            _negativeVolumes.AddRange(negativeVolumes);
            // The used offset and both compensation values restart at zero for the new mesh.
            _usedOffset = 0f;
            _usedCompensationU = 0f;
            _usedCompensationL = 0f;
        }
    }
}
