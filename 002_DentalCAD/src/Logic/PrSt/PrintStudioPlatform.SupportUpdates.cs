/*
 * Keeps a print platform's support-structure state in step with its mesh, build request and
 * presets, and moves everything on the platform by a shift. Each update method hashes its inputs
 * and returns early when the hash equals the stored one. While it recomputes, the stored hash is
 * null, and the new hash is stored only after the core calls finish, so an interrupted update runs
 * again on the next call. The mesh update slices the mesh and hands it to PrintStudioCore, the
 * request update gives each preset name a numeric ID, and the overhang and stability updates
 * rebuild their parts of UsedPoints. MarkToUpdate and ForceToUpdateAsync clear hashes so the next
 * pass recomputes.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Core.Algorithm;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;
using Colors = System.Drawing.Color;


namespace Dental.CAD.Logic.PrSt;


/// <summary>
/// Provides logic of the printing platform.
/// </summary>
public partial class PrintStudioPlatform
   : SerializedPropertyChangedBase,
     IPrintStudioChecked
    {
        private async Task UpdateFromMeshAsync(HandleEx h)
        {
            // Test new hash
            Property<int?> hashProp = MeshHash;
            // The hash of the handle decides whether slicing and core registration are needed; an
            // unchanged hash skips the whole method.
            int newHash = h.GetNiceHash();
            if (newHash == hashProp.Value)
                return;

            // Set
            hashProp.Set(default(int?));
            // Releases the core support structure of the current mesh and empties the preset ID
            // tables and support renderers before the mesh is registered again.
            await ResetMeshAndSSInfoAsync();
            CorelessMeshRenderer r = MeshBeforeSupports;
            D3DApp d3d = Parent.Target;
            Decimal3 printDimensions = ComputePrintDimensions();
            // zMin and zMax start at the opposite float extremes and are passed by reference for
            // Parent.UpdateZRange to update from r.
            float zMin = float.MaxValue;
            float zMax = float.MinValue;
            Parent.UpdateZRange(r, ref zMin, ref zMax);
            // Leaves at least 0.1 above the top of the mesh before rounding up: a zMax of 12.95
            // gives ceiling(13.05) = 14, and 12.5 gives 13.
            int necessaryHeight = (int)Math.Ceiling(zMax + 0.1f);
            printDimensions.Z = necessaryHeight;
            SlicingRequest pars = d3d.ComputeParamsForSlicing(
                printDimensions,
                new Decimal3(100, 100, 100),
                null,
                null,
                null,
                null,
                null,
                false,
                false);
            // The slice keeps the mesh where it is and locks Z, uses this renderer, turns it by
            // -90 degrees about Z first and does not snap.
            pars.DoNotTranslate = true;
            pars.LockZ = true;
            pars.Renderer = r;
            pars.PreRotation = Matrix4x4.CreateRotationZ(-MathF.PI / 2f);
            pars.Snap = false;
            // Slicing runs on the thread pool; the method resumes with the resulting volume.
            SlicingRequest vol = await Task.Run(() => d3d.Slice(pars));
            int[] map = r.GetSegmentationMapFromRegions();
            int[] mapping = IndicesMeshMap;
            // When an index map exists, each region value moves to the position the map names. For
            // example, map [5,7,9] with mapping [2,0,1] becomes [7,9,5]. Entries past the end of
            // mapping are dropped, and positions no index maps to stay 0.
            if (mapping != null)
            {
                int[] result = new int[map.Length];
                for (int index = 0; index < map.Length; index++)
                {
                    int value = map[index];
                    if (index < mapping.Length)
                    {
                        result[mapping[index]] = value;
                    }
                }

                map = result;
            }

            // The volume is requested before the scene components are set with the remapped
            // segmentation, and the hash is stored only after both succeed.
            await PrintStudioCore.RequestSupportStructuresAsync(h.Handle, vol);
            await PrintStudioCore.SetSupportStructureSceneComponentsAsync(h.Handle, map);
            hashProp.Set(newHash);
        }

        private async Task UpdateFromRequestAsync(
            HandleEx h,
            SupportStructuresRequest req,
            List<SupportStructurePreset> presets)
        {
            Property<int?> hashProp = SupportStructuresHash;
            // The hash covers the handle, the request and the preset list, so a change to any of
            // them rebuilds all build parameters.
            int newHash = req.SupportsHash(h, presets);
            if (newHash == hashProp.Value)
                return;

            hashProp.Set(default(int?));
            
            // Enumerate the keys
            HashSet<uint> removeIDs = new HashSet<uint>(_coreReverse.Keys);
            foreach (SupportStructurePreset preset in presets)
            {
                // Apply to the request
                preset.ApplyToRequest(req);

                // Try to look up in table
                uint presetID;
                // A preset name keeps its ID across updates as long as it stays in the list.
                if (_corePresets.ContainsKey(preset.Name))
                {
                    presetID = _corePresets[preset.Name];
                }
                else
                {
                    // Find an allocatable ID
                    presetID = 0;
                    while (presetID <= _coreReverse.Count * 2) // Max cardinality
                    {
                        if (!_coreReverse.ContainsKey(presetID))
                        {
                            break;
                        }

                        ++presetID;
                    }

                    // _corePresets and _coreReverse are kept as exact inverses of each other: name
                    // to ID and ID to name.
                    _corePresets.Add(preset.Name, presetID);
                    _coreReverse.Add(presetID, preset.Name);
                }

                // Mark ID
                removeIDs.Remove(presetID);

                // Set the request
                await PrintStudioCore.SetSupportStructuresBuildParametersAsync(h.Handle, req, presetID);
            }
            
            // Remove non-needed IDs
            foreach (uint removeID in removeIDs)
            {
                // Still assigned?
                if (!_coreReverse.ContainsKey(removeID))
                    continue;

                // Remove
                string lookup = _coreReverse[removeID];
                // Removing from both maps together keeps them inverse.
                _coreReverse.Remove(removeID);
                _corePresets.Remove(lookup);
            }

            hashProp.Set(newHash);
        }

        /// <summary>
        /// Falls back from the requested preset to the parent's default point preset and then to
        /// the manager's default.
        /// </summary>
        private SupportStructurePreset GetPreset(string presetName)
            => SupportStructurePresetManager.Instance.Get(presetName) ??
                SupportStructurePresetManager.Instance.Get(Parent.DefaultPointPreset.Value) ??
                SupportStructurePresetManager.Instance.GetDefault();

        private async Task<(SupportPoint[] overhangs, Vector3[] overhangPos)>
            UpdateOverhangsAsync(HandleEx h, SupportStructuresRequest req)
        {
            // Check the case that nothing has changed
            Property<int?> hashProp = _cacheOverhangsHash;
            // The overhang hash also depends on the core's UseAvoidVertices setting, so toggling
            // it forces a recompute.
            int newHash = req.OverhangsHash(h, PrintStudioCore.Instance.UseAvoidVertices);
            SupportPoint[] overhangs;
            Vector3[] overhangPos;
            // On a cache hit the result is rebuilt from the stored state: the non-stability
            // entries of UsedPoints and the displayed overhang positions.
            if (newHash == hashProp.Value)
            {
                overhangs = UsedPoints.Where(p => !p.IsStability).ToArray();
                overhangPos = DisplayedOverhangs.ToArray();
            }
            else
            {
                hashProp.Set(default(int?));
                Dictionary<int, Vector3[]> ptsDict = new Dictionary<int, Vector3[]>();
                // Overhangs are computed separately for each attribute value, that is each
                // component of the request, and kept per value so each point can later carry its
                // preset name.
                foreach (int value in req.AttributesValues)
                {
                    Vector3[] pts = await PrintStudioCore.ComputeOverhangsAsync(
                        h.Handle,
                        req,
                        req.GetComponent(value),
                        req.AvoidVertices);
                    if (pts == null)
                        pts = Array.Empty<Vector3>();
                    
                    // Check plungers
                    foreach (PrintStudioPlunger plu in Plungers)
                    {
                        // The plunger cylinder is centred at the plunger shift plus the platform
                        // shift, with a null platform shift treated as zero. A point survives if
                        // it lies more than 1 above the plunger height or outside the radius in
                        // XY. For example, with height 5 and radius 2, a point at Z 5.5 and XY
                        // distance 1 is dropped.
                        Vector3 cylP = plu.Shift.Value + (Shift.Value ?? Vector3.Zero);
                        float cylR = plu.Radius.Value;
                        float cylH = plu.Height.Value;
                        pts = pts.Where(
                                p => p.Z > cylH + 1 ||
                                     (p - cylP).XY().Length() > cylR)
                            .ToArray();
                    }

                    // Check preparations
                    if (!Rectangular.Value)
                    {
                        // On round platforms, overhangs near each item's connector points are
                        // removed.
                        foreach (PrintStudioItem pi in EnumItems(false))
                        {
                            Matrix4x4 m1 = pi.MeshRendererWorld.Value.Cvt();
                            Matrix4x4 m2 = pi.MeshRendererPostWorld.Value.Cvt();
                            // With System.Numerics row vectors, m applies the item's world
                            // transform first and then its post-world transform.
                            Matrix4x4 m = m1 * m2;
                            // Points within 1.6 of a connector point, including those exactly at
                            // 1.6, are dropped. Squared lengths are compared to avoid a square
                            // root.
                            const float r = 0.8f * 2;
                            const float r2 = r * r;
                            if (pi.MultiTeeth.Value)
                            {
                                Vector3[] cps = pi.ConnectorPoints.Value;
                                // An item without connector points is skipped and the loop goes on
                                // with the next item.
                                if (cps == null) // just an iteration...
                                    continue;
                                foreach (Vector3 cp in cps)
                                {
                                    Vector3 cpm = Vector3.Transform(cp, m);
                                    pts = pts.Where(p => (p - cpm).LengthSquared() > r2)
                                        .ToArray();
                                }
                            }
                            else
                            {
                                Vector3? cp = pi.ConnectorPoint.Value;
                                if (cp == null) // just an iteration...
                                    continue;
                                Vector3 cpm = Vector3.Transform(cp.Value, m);
                                pts = pts.Where(p => (p - cpm).LengthSquared() > r2)
                                    .ToArray();
                            }
                        }
                    }

                    ptsDict.Add(value, pts);
                }

                // The displayed positions include every overhang whatever the platform shape.
                Vector3[] allPts = ptsDict.Values.SelectMany(v => v).ToArray();
                DisplayedOverhangs.SyncCollection(allPts);
                overhangPos = allPts;
                // On rectangular platforms the dictionary is emptied, so no overhang SupportPoints
                // are created. The returned overhangs are empty while the overhang positions are
                // still filled.
                if (Parent.Rectangular.Value) // saves RAM
                    ptsDict.Clear();
                SupportPoint[] spts = ptsDict.SelectMany(pair =>
                {
                    string preset = req.GetName(pair.Key);
                    return pair.Value.Select(p => new SupportPoint(p, false, preset));
                }).ToArray();
                overhangs = spts;

                // Only the non-stability entries are replaced; stability points stay for
                // UpdateStabilitiesAsync.
                UsedPoints.RemoveAll(p => !p.IsStability);
                UsedPoints.AddRange(spts);

                // A fresh computation resets the unsupported-overhang and user-modified flags.
                Parent.HasUnsupportedOverhangs.Set(false);
                Parent.ModifiedOverhangPointsSet.Set(false);
                hashProp.Set(newHash);
            }
            
            return (overhangs, overhangPos);
        }

        private async Task<List<SupportPoint>> UpdateStabilitiesAsync(
            HandleEx h,
            SupportStructuresRequest req)
        {
            // Check the case that nothing has changed
            List<SupportPoint> stabilities = new List<SupportPoint>();
            Property<int?> hashProp = _cacheStabilitiesHash;
            // Stability points exist only on rectangular platforms; elsewhere they are removed and
            // an empty list is returned.
            if (!Parent.Rectangular.Value)
            {
                UsedPoints.RemoveAll(p => p.IsStability);
                hashProp.Set(0);
                return stabilities;
            }

            // The preset hash starts from the component count and folds in each attribute value
            // plus that preset's distribution method, inclination angle and distance. Editing any
            // of these preset settings therefore changes the stability hash. A component without a
            // preset contributes only its value.
            int presetHash = req.AttributesValues.Length.GetHashCode();
            foreach (int value in req.AttributesValues)
            {
                presetHash = HashCodes.Create(presetHash, value).NiceHashCode;
                SupportStructurePreset preset = GetPreset(req.GetName(value));
                if (preset is null)
                    continue;
                presetHash = HashCodes.Create(
                    presetHash,
                    preset.ArealDistributionMethod,
                    preset.MaxInclinationAngle,
                    preset.DistanceInMethod).NiceHashCode;
            }

            int newHash = req.StabilitiesHash(
                h,
                presetHash,
                PrintStudioCore.Instance.UseAvoidVertices);
            if (newHash == hashProp.Value)
            {
                // On a cache hit the stability entries already in UsedPoints are returned.
                stabilities = UsedPoints.Where(p => p.IsStability).ToList();
            }
            else
            {
                hashProp.Set(default(int?));
                Dictionary<int, Vector3[]> ptsDict = new Dictionary<int, Vector3[]>();
                foreach (int value in req.AttributesValues)
                {
                    SupportStructurePreset preset = GetPreset(req.GetName(value));
                    // Stability points are suggested per component using that component's resolved
                    // preset.
                    Vector3[] pts = await PrintStudioCore.SuggestStabilityPointsAsync(
                        h.Handle,
                        req,
                        req.GetComponent(value),
                        req.AvoidVertices,
                        preset);
                    if (pts == null)
                        pts = Array.Empty<Vector3>();
                    
                    ptsDict.Add(value, pts);
                }

                List<SupportPoint> spts = ptsDict.SelectMany(pair =>
                {
                    string preset = req.GetName(pair.Key);
                    return pair.Value.Select(p => new SupportPoint(p, true, preset)).ToList();
                }).ToList();
                stabilities.AddRange(spts);

                // Replaces only the stability entries; overhang points are kept.
                UsedPoints.RemoveAll(p => p.IsStability);
                UsedPoints.AddRange(spts);
                Parent.ModifiedStabilitiesPointsSet.Set(false);
                hashProp.Set(newHash);
            }

            return stabilities;
        }

        public void MarkToUpdate()
        {
            // Clears only the overhang and stability caches and the computed-platform and carving
            // flags; the mesh and request hashes stay.
            _cacheOverhangsHash.Set(default(int?));
            _cacheStabilitiesHash.Set(default(int?));
            _computedSupportPlatforms.Set(false);
            _computedCarvings.Set(false);
        }
        
        public async Task ForceToUpdateAsync()
        {
            // The handle and maps are cleared before CreateMeshAsync builds the mesh again.
            await MeshHandle.SetAsync(eDentalObject.Null);
            MeshHandleMapEx.Set(null); // for enforcing...
            MeshIndicesMapEx.Set(null); // for enforcing...
            _indicesMeshMap = null;
            AvoidVerticesEx.Set(null); // for enforcing...
            await CreateMeshAsync();
            // Clearing the mesh hash after recreation makes the next UpdateFromMeshAsync slice and
            // register the new mesh.
            MeshHash.Set(default(int?)); // enforce

            MarkToUpdate();
            await ComputePreparationAreasAsync();
            HighlightPreparationAreas();
        }

        private async Task ResetMeshAndSSInfoAsync()
        {
            // Reset
            eDentalObject h = MeshHandle.Value;
            // The core structure is released while the handle is still known, and the ID tables
            // are then cleared because the core no longer holds those IDs.
            if (!h.IsNull()) 
                await PrintStudioCore.ReleaseSupportStructureAsync(h);
            _corePresets.Clear();
            _coreReverse.Clear();
            _corePoints.Clear();
            MeshHash.Set(default(int?));
            await ResetSSInfoAsync();
        }

        private async Task ResetSSInfoAsync()
        {
            // Support renderers are hidden rather than dropped.
            MaterialConesRenderer mcr = SupportStructuresCones.Value;
            if (mcr != null)
                await mcr.RefreshToStyle(Style.Invisible, true);

            MaterialCylindersRenderer mcyr = SupportStructuresCylinders.Value;
            if (mcyr != null)
                await mcyr.RefreshToStyle(Style.Invisible, true);

            MaterialSpheresRenderer msr = SupportStructuresSpheres.Value;
            if (msr != null)
                await msr.RefreshToStyle(Style.Invisible, true);
            
            _supportVertices = Array.Empty<Vector3>();
            _supportIDs = Array.Empty<uint>();
            _supportEdges = Array.Empty<PrintStudioCore.SupportEdge>();
            // Clearing this hash makes the next UpdateFromRequestAsync send all build parameters
            // again.
            SupportStructuresHash.Set(default(int?));
        }

        /// <summary>
        /// Compensates the platform meshes and the exceeding support structures.
        /// </summary>
        /// <param name="shift">Value to shift.</param>
        public async Task CompensateAsync(Vector3 shift)
        {
            // Moves the platform mesh, the renderers and every stored point, curve and line by the
            // same translation.
            await CompensateObjectAsync(shift, MeshHandle.Value);
            foreach (RendererBase r in UnitedMeshAndSupportStructures)
                CompensateRenderer(shift, r);
            CompensateRenderer(shift, UnitedMeshBackup.Value);
            CompensateRenderer(shift, SummatedMeshBackup.Value);

            Matrix4x4 m = Matrix4x4.CreateTranslation(shift);
            UsedOverhangs.SyncCollection(UsedOverhangs.ToArray().Select(p => p + shift));
            UsedStabilities.SyncCollection(UsedStabilities.ToArray().Select(p => p + shift));
            // Closed and open polylines are rebuilt with their closed flag set to true and false
            // respectively, keeping sampling rate and preset.
            UsedPolylines.SyncCollection(
                UsedPolylines.ToArray()
                    .Select(c => new SupportCurve(
                        c.SamplingRate,
                        c.Points.Select(p => p + shift),
                        true, c.Preset)));
            UsedOpenPolylines.SyncCollection(
                UsedOpenPolylines.ToArray()
                    .Select(c => new SupportCurve(
                        c.SamplingRate,
                        c.Points.Select(p => p + shift),
                        false, c.Preset)));
            UsedPoints.SyncCollection(UsedPoints.ToArray().Select(p => p.Transform(ref m)));
            UsedCurves.SyncCollection(UsedCurves.ToArray().Select(c => c.Transform(ref m)));

            SupportLines.SyncCollection(SupportLines.ToArray().Select(p => p + shift));
            // W is 0, so only the first three components of each thickening start move.
            ThickeningStarts.SyncCollection(ThickeningStarts.ToArray().Select(p => p + new Vector4(shift, 0)));

            // Handle plungers
            foreach (PrintStudioPlunger plu in Plungers)
                await plu.CompensateAsync(shift);

            // Handle items
            foreach (PrintStudioItem pi in Items)
                await pi.CompensateAsync(shift);

            // Handle connectors
            await UpdateConnectorsAsync();
        }

        public static async Task CompensateObjectAsync(Vector3 shift, eDentalObject h)
        {
            // A null handle is skipped; otherwise the method waits until the transform has
            // finished.
            if (h.IsNull()) return;
            Matrix4x4 m = Matrix4x4.CreateTranslation(shift);
            await Dental.VisLib.Core.Tools.Transform(m, new[] { h }).WaitUntilFinished();
        }

        public static void CompensateRenderer(Vector3 shift, RendererBase r)
        {
            Matrix4x4 m = Matrix4x4.CreateTranslation(shift);
            // A null renderer is ignored.
            r?.Transform(m);
        }

        public bool AcceptPoint(Vector3 p)
        {
            // Z must lie between 0 and the platform height, both inclusive.
            if (p.Z < 0 || p.Z > Height.Value) return false;
            Vector3 pos = p - (Shift.Value ?? Vector3.Zero);
            pos.Z = 0;
            if (Rectangular.Value)
            {
                // Doubling the offset compares it with the full width and depth, so the limits are
                // half extents. For example, with Width 10 an X offset of 5 is accepted and 5.1 is
                // rejected.
                pos *= 2;
                return Math.Abs(pos.X) <= Width.Value && Math.Abs(pos.Y) <= Depth.Value;
            }

            // Round platforms test the XY distance from the shifted centre against the radius.
            return pos.Length() <= Radius.Value;
        }
        
        public async Task<bool> UnassignAsync(PrintStudioItem pi)
        {
            // Returns true if any item equal to pi was removed; the filtered-items watcher is
            // triggered either way.
            bool ret = (await Items.UIRemoveAllAsync((check, _, _) => check == pi)).Any();
            PrintStudioCore.Instance.WatcherFilteredItems.TriggerUpdate();
            return ret;
        }

        public PrintStudioItem FindItemWithFile(LTSFile f)
        {
            // Paths are matched case-insensitively among the items first and then among the
            // plungers' items.
            return Items.FirstOrDefault(
                pi => string.Equals(pi.FullSourcePath, f.Path, StringComparison.OrdinalIgnoreCase)
            ) ?? Plungers.FirstNonNullOrDefault(plu => plu.FindItemWithFile(f));
        }

        public bool MatchRenderer(RendererBase r)
        {
            // _connectors is read under _connectorLock.
            using (_connectorLock.Lock())
            {
                return SelectedPlatformComponents.Any(x => x == r) || _connectors.Any(x => x == r);
            }
        }

        public override string ToString()
        {
            return DisplayName.Value;
        }

        public IEnumerable<eDentalObject> EnumDentalObjects()
        {
            // Yields lazily: the platform mesh if it is set, then the plungers' objects, then the
            // items' objects.
            eDentalObject h = MeshHandle.Value;
            if (!h.IsNull())
                yield return h;
            foreach (PrintStudioPlunger plu in Plungers)
                foreach (eDentalObject e in plu.EnumDentalObjects())
                    yield return e;
            foreach (PrintStudioItem pi in Items)
                foreach (eDentalObject e in pi.EnumDentalObjects())
                    yield return e;
        }

        public void SetPressProgram()
        {
            // Modify press program
            if (string.IsNullOrWhiteSpace(ActualPressProgram.Value))
                SetActualPressProgram();
        }

        public void SetConfiguration()
        {
            // Set ActualConfiguration
            if (string.IsNullOrWhiteSpace(ActualConfiguration.Value))
                ActualConfiguration.Set(Configuration.Value);
        }

        private void SetActualPressProgram()
        {
            // Starts from the selected press program. For a conservative program with more than
            // two tokens, the token at HeatingRateIndex is lowered by 5, so "60" becomes "55".
            // Heating rate and temperature then go back to their defaults before the tokens are
            // stored.
            string[] pars = ProvidePressProgramParameters(PressProgram.Value);
            if (pars != null &&
                pars.Length > 2 &&
                pars.Length > 1 &&
                IsPressProgramConservative.Value)
                pars[HeatingRateIndex] = (pars[HeatingRateIndex].AsInt().GetValueOrDefault() - 5).ToString();
            HeatingRate.Set(DefaultHeatingRate.Value);
            PressTemperature.Set(DefaultPressTemperature.Value);
            SetPressProgramParameters(pars);
        }

        private string[] ProvidePressProgramParameters(string over = null)
        {
            string s = over ?? ActualPressProgram.Value;
            // Splits on spaces, tabs and line breaks and drops empty tokens; a null program yields
            // null.
            return s?.Split(
                new[] { ' ', '\t', '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries);
        }

        private void SetPressProgramParameters(string[] pars) 
            => ActualPressProgram.Set(
                pars
                    ?.Aggregate(string.Empty, (a, b) => a + " " + b).Trim()
               ?? string.Empty);
    }
