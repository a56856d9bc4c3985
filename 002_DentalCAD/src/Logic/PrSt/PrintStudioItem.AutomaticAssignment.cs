/*
 * Decides whether an item and its connector are visible, opens the mesh editor, reads and writes a
 * cache file beside the item's source file, and places the item on a platform or plunger
 * automatically. It also maps part types to an indication, clears analysis output, builds display
 * labels and releases the item's resources. Automatic assignment first tries the existing
 * platforms, checking mass limits and material, group and color. If nothing fits and the layout is
 * not rectangular, it adds a plunger or a platform and retries. The cache write can merge with an
 * existing file and push the merged values back into the properties.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Managing;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using Dental.Utils.JSONUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
    {
        /// <summary>
        /// A multi-teeth item takes its platform from OwnerPla and not from its plunger. Either
        /// way, the connector shows only when the platform shows the plunger and the platform's own
        /// parent shows the platform.
        /// </summary>
        private bool IsConnectorVisible()
        {
            PrintStudioPlunger plunger = OwnerPlu.Value;
            PrintStudioPlatform platform = plunger?.Parent;
            if (MultiTeeth.Value) platform = OwnerPla.Value;
            if (platform == null) return false;
            return platform.PlungerVisible(plunger) && platform.Parent.PlatformVisible(platform);
        }

        public bool IsItemVisible()
        {
            PrintStudioPlunger plunger = OwnerPlu.Value;
            // OwnerPla wins over the plunger's parent here. An item with no plunger depends only
            // on whether its platform is visible in the core.
            PrintStudioPlatform platform = OwnerPla.Value ?? plunger?.Parent;
            if (platform == null) return false;
            bool isVisible = PrintStudioCore.Instance.PlatformVisible(platform);
            if (plunger == null) return isVisible;
            return isVisible && platform.PlungerVisible(plunger);
        }

        private async Task OpenMeshEditorImplAsync()
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            // Nothing is changed unless AssignAsync succeeds.
            if (!await AssignAsync()) return;
            await core.StopBackgroundTasksAsync();
            await core.RefreshToStyleAsync(false);
            // The handle is read before MeshHandle is cleared below, so the editor still receives
            // the original mesh after the item lets go of it.
            eDentalObject originalHandle = MeshHandle.Value;
            core.QueueForFinalization(originalHandle);
            await MeshHandle.SetAsync(0L, false, false, true);
            D3DApp d3d = App.Current.D3DMain;
            await d3d.FetchObjectAsync(originalHandle);
            RendererBase renderer = d3d.GetRenderer<RendererBase>(originalHandle);
            await renderer.RefreshToStyle(new Style(true), false);
            await App.Current.MainViewModel.InvokeMeshEditorAsync(originalHandle);
        }

        /// <summary>Only reads the cached file without any other side effects, e.g. pre-assigning geometry to some rendering pipeline.</summary>
        private static async Task<CacheData> ReadPrecomputedFileAsync(LTSFile file)
        {
            return new(await DataStorage.ReadTextFileAsync(file));
        }

        public Task PublicWritePrecomputedFileAsync() => WritePrecomputedFileAsync(true);

        private async Task WritePrecomputedFileAsync(bool merge = false)
        {
            LTSFile? lazyFile = Source.Value;
            if (lazyFile == null) return;
            // The cache path is the source path with the precomputed extension added. With no
            // source, nothing is written.
            string fileName = lazyFile.Path + Constants.PRECOMPUTED_EXTENSION;
            CacheData f = new()
            {
                Volume = Volume.Value,
                Material = Material.Value,
                ToothColor = ToothColor.Value,
                M = M.Value?.Cvt(),
                CI_M = CI_M.Value?.Cvt(),
                V = InsertionDirection.Value,
                MultiTeeth = MultiTeeth.Value,
                Indication = Indication.Value.ToString()
            };
            // The null-forgiving operators assume a new CacheData already holds these lists.
            f.PreparationLine!.AddRange(PreparationLineA.Value);
            f.PreparationLineEx!.AddRange(PreparationLineExA.Value);
            f.ToothNumbers.AddRange(ToothNumbers.Source);
            LTSFile file = await LTSFile.TryGetFileFromPathAsync(fileName);
            // When merging into an existing file, the current values are merged into the stored
            // record. The merged result is then applied back to the properties, so the item
            // matches what gets written.
            if (merge && file != null)
            {
                CacheData merged = new(await DataStorage.ReadTextFileAsync(file));
                merged.Merge(f);
                f = merged;
                ApplyCacheData(f);
            }
            // The change notice for this path is registered before the write, covering removal,
            // addition and change of the file.
            PrintStudioCore.Instance.IgnoreChange(fileName, EFileChange.Removed | EFileChange.Added | EFileChange.Changed);
            await DataStorage.WriteFileAsync(fileName, f.Write());
        }

        /// <summary>
        /// Takes the cache record's values over into the item's properties.
        /// </summary>
        private void ApplyCacheData(CacheData f)
        {
            Volume.Set(f.Volume);
            Material.Set(f.Material);
            ToothColor.Set(f.ToothColor);
            M.Set(f.M?.NumCvt());
            CI_M.Set(f.CI_M?.NumCvt());
            // A record with no direction falls back to +Z, and one without the flag is not
            // multi-teeth.
            InsertionDirection.Set(f.V ?? Vector3.UnitZ);
            PreparationLineA.Set(f.PreparationLine?.ToArray());
            PreparationLineExA.Set(f.PreparationLineEx?.ToArray());
            MultiTeeth.Set(f.MultiTeeth ?? false);
            // An indication string that does not parse gives the enum's default value.
            Indication.Set(Dental.Utils.Conversions.AsEnum<EIndication>(f.Indication).GetValueOrDefault());
            ToothNumbers.SyncCollection(f.ToothNumbers);
        }

        /// <summary>
        /// Returns false at once when material or color is empty or the mass is unknown. Otherwise
        /// it loops until an assignment succeeds, or until no plunger or platform can be added.
        /// </summary>
        public async Task<bool> TryAutomaticAssignmentAsync(bool automatic)
        {
            if (string.IsNullOrEmpty(Material.Value)) return false;
            if (string.IsNullOrEmpty(ToothColor.Value)) return false;
            string material = Material.Value, color = ToothColor.Value, group = PressProgramsGroup.Value;
            var mass = MassWithConnector.Value;
            if (mass == null) return false;
            PrintStudioCore core = PrintStudioCore.Instance;
            bool tries = true;
            while (tries)
            {
                tries = false;
                foreach (PrintStudioPlatform pla in core.Platforms)
                {
                    int plungers = 0;
                    // Loads are capped at 99.9% of the maximum, and ExtraIngots raises a
                    // platform's cap. Example: a wax maximum of 10 with 2 plungers gives 20, so
                    // with no extra ingots the limit is 19.98.
                    const float pluLoad = .999f;
                    float plaLoad = pluLoad + pla.ExtraIngots.Value;
                    bool compatible;
                    float plaTotalMass;
                    if (MultiTeeth.Value)
                    {
                        // A platform that already allows one extra ingot gets a factor of 1.999,
                        // whatever ExtraIngots says.
                        if (pla.AllowOneExtraIngot.Value) plaLoad = pluLoad + 1f;
                        (plaTotalMass, _, compatible) = ValidatePlatform(pla, true, material, group, color);
                        if (compatible) (plungers, compatible, plaTotalMass) = ValidateAsyncPlatform(pla, true, plaTotalMass, material, group, color);
                        // If the maximum lookup yields null, the pattern fails and no mass limit
                        // applies.
                        if (compatible && MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(material) * plungers is { } maximum && plaTotalMass + mass >= maximum * plaLoad)
                        {
                            // Over the normal cap but under one extra ingot (20 × 1.999 = 39.98 in
                            // the example), the platform is switched to allow the extra ingot
                            // once. Past that, the platform is rejected.
                            if (plaTotalMass + mass < maximum * (pluLoad + 1) && !pla.AllowOneExtraIngot.Value)
                                pla.AllowOneExtraIngot.Set(true);
                            else
                                compatible = false;
                        }
                        // Multi-teeth items are assigned to the platform itself, not to a plunger.
                        if (compatible && await core.AssignItemAsync(pla, this, automatic)) return true;
                    }
                    else
                    {
                        (plaTotalMass, bool analyze, compatible) = ValidatePlatform(pla, false, material, group, color);
                        // The deeper check and the platform mass limit apply only when
                        // ValidatePlatform asks for analysis.
                        if (compatible && analyze) (plungers, compatible, plaTotalMass) = ValidateAsyncPlatform(pla, false, plaTotalMass, material, group, color);
                        if (compatible && analyze && MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(material) * plungers is { } maximum && plaTotalMass + mass >= maximum * plaLoad) compatible = false;
                        if (compatible)
                        {
                            foreach (PrintStudioPlunger plu in pla.Plungers)
                            {
                                var plungersItems = plu.Items.ToArray();
                                // Sum skips items whose mass is null.
                                var totalMass = plungersItems.Sum(pi => pi.MassWithConnector.Value);
                                // The plunger's own MassMaximum overrides the material maximum. A
                                // plunger that would reach 99.9% of it is skipped.
                                if ((plu.MassMaximum.Value ?? MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(material)) is { } pluMaximum && totalMass + mass >= pluMaximum * pluLoad) continue;
                                PrintStudioItem checkWith = plungersItems.FirstOrDefault();
                                // An empty plunger accepts any item. Otherwise the first item
                                // there must match material, group and color, ignoring case.
                                if (checkWith == null)
                                {
                                    if (!await core.AssignItemAsync(plu, this, automatic)) continue;
                                    return true;
                                }
                                if (checkWith.CheckPlungerCompatibility(material, group, color) && await core.AssignItemAsync(plu, this, automatic)) return true;
                            }
                        }
                    }
                }
                // In rectangular mode no plungers or platforms are added, so a single failed pass
                // ends the attempt.
                if (core.Rectangular.Value)
                {
                    return false;
                }
                foreach (PrintStudioPlatform pla in core.Platforms)
                {
                    var checkWith = pla.Plungers.SelectMany(plu => plu.Items).FirstOrDefault();
                    if (checkWith == null) checkWith = pla.Items.FirstOrDefault();
                    // An empty platform is used only for a multi-teeth item. A platform that
                    // already holds items is used only if its first item's group matches, looking
                    // at plunger items before platform items.
                    if ((checkWith != null || !MultiTeeth.Value) && (checkWith == null || !checkWith.CheckPlatformCompatibility(group))) continue;
                    // After a plunger is added, the configuration is synced and the whole
                    // placement pass runs again.
                    if (!await pla.AddPlungerImplAsync(true)) continue;
                    await core.SyncConfigurationAsync(true);
                    tries = true;
                    break;
                }
                // A new platform is added only when no plunger could be added. If that fails as
                // well, the loop ends and false is returned.
                if (!tries && await core.AddPlatformImplAsync(true))
                {
                    await core.SyncConfigurationAsync(true);
                    tries = true;
                }
            }
            return false;
        }

        public static EIndication MapToIndication(string? partType, string?[] recTypes, string fileName, bool? isMultiTeeth = null, bool? isSolid = null, bool? isFullJaw = null)
        {
            // The key is the part type followed by a comma and each rec type, with empty entries
            // left blank. For example, "A" with ["B", null] gives "A,B,". A result that does not
            // parse gives the default indication.
            StringBuilder sb = new();
            if (!string.IsNullOrEmpty(partType)) sb.Append(partType);
            foreach (string rt in recTypes)
            {
                sb.Append(',');
                if (!string.IsNullOrEmpty(rt)) sb.Append(rt);
            }
            return Dental.Utils.Conversions.AsEnum<EIndication>(IndicationsManager.Instance.Get(sb.ToString(), fileName, isMultiTeeth, isSolid, isFullJaw)).GetValueOrDefault();
        }

        /// <summary>
        /// Groups are compared without regard to case, and material and color are compared the same
        /// way.
        /// </summary>
        public bool CheckPlatformCompatibility(string group) => string.Equals(group, PressProgramsGroup.Value, StringComparison.OrdinalIgnoreCase);
        public bool CheckPlungerCompatibility(string material, string group, string color) => CheckPlatformCompatibility(group) && string.Equals(material, Material.Value, StringComparison.OrdinalIgnoreCase) && string.Equals(color, ToothColor.Value, StringComparison.OrdinalIgnoreCase);

        #region Analysis

        public Task PerformAnalysisAsync(bool applySettings = true, bool rare = true)
        {
            // When analysis is switched off, the earlier analysis output is cleared instead of
            // recomputed.
            return AnalysisIsPerformed.Value ? PerformAnalysisCoreAsync(Vector3.UnitZ, AnalysisPrintAngle.Value, Vector3.UnitZ, AnalysisMinD.Value, applySettings, rare) : CleanAnalysisAsync();
        }

        private async Task CleanAnalysisAsync()
        {
            // Clears both arrow sets and the overhang and air-bubble data, then updates the
            // renderer with true.
            await _arrows1.SetAsync(null);
            await _arrows2.SetAsync(null);
            _overhang.Clear();
            _airBubbles.Clear();
            UpdateRenderer(true);
        }

        #endregion Analysis

        #region Scaling

        public async Task DisposeAsync()
        {
            // The connector and every geometry handle are released by resetting them to 0 or null,
            // and then the mesh renderer is disposed if one exists.
            await _arrows1.SetAsync(null);
            await _arrows2.SetAsync(null);
            await DestroyConnectorAsync();
            await MeshHandle.SetAsync(0L);
            await CylinderHandle.SetAsync(0L);
            await CylindersHandles.SetAsync(null);
            await TransformedHandle.SetAsync(0L);
            RendererBase meshRenderer = MeshRenderer;
            if (meshRenderer != null) await meshRenderer.DisposeAsync();
            // ColliderVolume is set to -1.
            ColliderVolume = -1L;
        }

        /// <summary>
        /// Each read returns AsyncEventHandler&lt;object&gt;.Empty.
        /// </summary>
        public AsyncEventHandler<object> OnDisposingAsync => AsyncEventHandler<object>.Empty;

        public void ScaleGeometry(Geometry? geo)
        {
            // A null geometry is ignored.
            geo?.ScaleTo(OriginalOrActualScaling);
        }

        public void UpdateDataPaths()
        {
            RendererBase? r = MeshRenderer;
            if (r == null) return;
            PrintStudioPlunger plunger = OwnerPlu.Value;
            // The plunger's parent wins over OwnerPla here, which is the reverse of IsItemVisible.
            PrintStudioPlatform platform = plunger?.Parent ?? OwnerPla.Value;
            if (platform == null) return;
            PrintStudioCore core = platform.Parent;
            int item;
            if (plunger == null)
            {
                // Positions in the label are 1-based. For example, the third item on plunger 2 of
                // platform 1 gives (3, 2, 1). An item missing from its list gets 0.
                item = platform.Items.IndexOf(this) + 1;
                r.DataPath = Resources.GetString("PrintStudio_Text_ItemXOnPlatformY", item, core.Platforms.IndexOf(platform) + 1);
            }
            else
            {
                item = plunger.Items.IndexOf(this) + 1;
                r.DataPath = Resources.GetString("PrintStudio_Text_ItemXOnPlungerYOnPlatformZ", item, platform.Plungers.IndexOf(plunger) + 1, core.Platforms.IndexOf(platform) + 1);
            }
        }

        protected override void DisposeManaged()
        {
            // The counter field is reset under a lock on the property. The property is then reset,
            // and both owners are cleared before base disposal.
            lock (MultiTeethExactMassUsage)
                _multiTeethExactMassUsage = 0;
            MultiTeethExactMassUsage.Set(0);
            OwnerPla.Set(null);
            OwnerPlu.Set(null);
            base.DisposeManaged();
        }

        #endregion Scaling
    }
}
