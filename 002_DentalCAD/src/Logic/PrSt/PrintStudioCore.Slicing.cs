/*
 * Slices a platform's print volume, tracks the slicing state it leaves on the render target, and
 * resets or restores the core's settings around deserialization. SliceVolumeAsync returns early
 * when the print dimensions, Z step, loaded volume and united mesh all still match and in-house
 * slicing is in use. Otherwise it clears earlier results through DeleteSlicedVolume, rebuilds the
 * output mesh, stores the new settings and runs either the external or the in-house slicing
 * service. The renderers from EnumSlicedRenderers keep an identity world matrix while slicing runs
 * and get the interactive scale afterwards. BeforeDeserializingAsync puts parameters back to
 * defaults before loading, and AfterUpdateAsync migrates and refreshes platforms after it.
 */
using Dental.VisLibPP;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP.FileFormats;
using Dental.Utils.License;
using Dental.VisLibPP.DirectX;
using System.Runtime.InteropServices.ComTypes;
using static Dental.Utils.Resources;

#pragma warning disable IDE1006 // Naming Styles

// ReSharper disable InconsistentNaming
// ReSharper disable ConvertToUsingDeclaration
#pragma warning disable CA2252 // This API requires opting into preview features

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
    {
        #region SLICING

        public async Task SliceVolumeAsync(PrintStudioPlatform platform, SingleRangeParameter slicePosition, decimal desiredStepZ, bool isAdvancedPreview = false)
        {
            var printDimensions = platform.ComputePrintDimensions();
            // The early return needs every condition to hold, so external slicing always slices
            // again even when the dimensions and step are unchanged.
            bool slicedBeforeWithSameSettings = PrintDimensionsX.Value == printDimensions.X &&
                                                PrintDimensionsY.Value == printDimensions.Y &&
                                                PrintDimensionsZ.Value == printDimensions.Z &&
                                                PrintStepZ.Value == desiredStepZ &&
                                                _volume?.Volume != null &&
                                                _united != null &&
                                                UseExternalSlicing() == false;

            if (slicedBeforeWithSameSettings)
            {
                return;
            }

            // Clearing first drops the old texture, slice data and volume, so nothing from an
            // earlier slice survives if the steps below produce no united mesh.
            DeleteSlicedVolume();
            SetSlicePositionParameter(slicePosition);

            // The id goes both to the target and to _textureID, and DeleteSlicedVolume later
            // releases the texture through _textureID.
            _target.VolumeTFID = _textureID = (await _target.TextureManager.LoadOnceAndGetAsync(Legacy.PrependIfNotRooted("AppResources\\icons\\VolumeTF.png"))).ToSingleId();

            await GetAndCompensateOutputMeshAsync();

            // When no united mesh comes back, the settings below are not stored, and the slice
            // position set above stays in place.
            if (_united != null)
            {
                // Renderers go back to an identity world before slicing, and only get the
                // interactive scale once SliceAsync has finished.
                _united.ResetVertexColors();
                foreach (var r in EnumSlicedRenderers())
                {
                    r.World = Matrix4x4.Identity;
                }

                // These values are stored before slicing runs, so the next call compares against
                // them even if no slicer is created or slicing fails.
                PrintDimensionsX.Set(printDimensions.X);
                PrintDimensionsY.Set(printDimensions.Y);
                PrintDimensionsZ.Set(printDimensions.Z);
                PrintStepZ.Set(desiredStepZ);
                Slicer?.Dispose();
                if (UseExternalSlicing())
                {
                    var license = AppLicenseProperty.Value.ActualLicense.Value;

                    // Only licenses other than PrintStudioOffOnly create the external slicing
                    // service here.
                    if (license != ELicense.PrintStudioOffOnly)
                        Slicer = new WelvirelSlicingService(withSupports: true);
                }
                else
                {
                    // The in-house slicer receives the current margins, resolutions, compression
                    // range and flags, plus the same renderer collections that EnumSlicedRenderers
                    // walks.
                    Slicer = new InhouseSlicingService(xMarginPx: XMarginPX.Value,
                                                       yMarginPx: YMarginPX.Value,
                                                       printStepZ: PrintStepZ.Value,
                                                       snap: Snap.Value,
                                                       xResolutionUm: XResolutionUM,
                                                       yResolutionUm: YResolutionUM,
                                                       noFloodFill: NoFloodFill.Value,
                                                       rectangular: Rectangular.Value,
                                                       compressionStart: CompressionStart.Value,
                                                       compressionEnd: CompressionEnd.Value,
                                                       fastLayerStepZ: FastLayerStepZ,
                                                       united: _united,
                                                       instances: _instances,
                                                       additionalRenderers: _additionalRenderers,
                                                       negativeVolumes: _negativeVolumes,
                                                       pla: platform,
                                                       printDimensions: printDimensions,
                                                       preview: isAdvancedPreview);
                }

                if (Slicer != null)
                {
                    await Slicer.SliceAsync();
                }

                // The scale from GetInteractiveScaleVector goes onto every sliced renderer, so the
                // view shows the interactive scaling while the slice itself was taken at identity.
                Matrix4x4 mat = Matrix4x4.CreateScale(GetInteractiveScaleVector());
                foreach (var r in EnumSlicedRenderers())
                {
                    r.World = mat;
                }
            }
        }

        /// <summary>
        /// Undoes what slicing set up: world matrices, the slice position, the volume texture and
        /// the slice data. Because _volume becomes null, the next SliceVolumeAsync call cannot take
        /// its early return.
        /// </summary>
        public void DeleteSlicedVolume()
        {
            foreach (var r in EnumSlicedRenderers())
            {
                r.World = Matrix4x4.Identity;
            }
            SetSlicePositionParameter(null);
            _target.VolumeTFID = 0;
            // Passed by ref, so the stored texture id is handed to Delete itself and not as a
            // copy.
            _target.TextureManager.Delete(ref _textureID);
            _target.SetSlicesData(null);
            _volume = null;
        }

        /// <summary>
        /// Yields the united mesh first, then the non-null entries of the instance, additional and
        /// negative volume collections. The iterator is lazy, so the collections are read only
        /// during enumeration and must not be null at that time.
        /// </summary>
        private IEnumerable<IRenderer> EnumSlicedRenderers()
        {
            if (_united != null)
                yield return _united;
            foreach (var v in _instances)
            {
                if (v == null) continue;
                yield return v;
            }
            foreach (var v in _additionalRenderers)
            {
                if (v == null)
                    continue;
                yield return v;
            }
            foreach (var v in _negativeVolumes)
            {
                if (v == null)
                    continue;
                yield return v;
            }
        }

        private Task OnSliderValueChanged(IValueParameter val)
        {
            // Maps the slider onto a slice index. For example, with _actualSliceRange 200, value
            // 50 and maximum 100, the result is 200 * 50 / 100 = 100, and subtracting 1 gives 99.
            _target.SliceDistance = (int)(_actualSliceRange * _slicePosition.Value / _slicePosition.Max) - 1;
            return Task.CompletedTask;
        }
        #endregion SLICING

        #region Lifetime

        protected override async Task AfterUpdateAsync()
        {
            await base.AfterUpdateAsync();
            // The radius widget is shown only when the layout is not rectangular.
            Dental.VisLibPP.Renderers.RendererBase.ShowRadiusWidget.Set(!Rectangular.Value);

            await MigrateAsync();
            // to be sure
            _destroyQueue.Clear();

            foreach (var pla in Platforms)
            {
                // Each platform refreshes after deserialization, and its items are then marked as
                // computed.
                await pla.UpdateAfterDeserializationAsync();
                foreach (var pi in pla.EnumItems(false))
                {
                    pi.Computed.Set(true);
                }
            }

            if (RemoveEmpty.Value)
            {
                // Empty entities are removed only when the RemoveEmpty option is set.
                await RemoveEmptyEntitiesAsync(false);
            }

            // A project that already has a layout is treated as imported.
            if (LayoutCreated.Value) AfterImport.Set(true);

            await PrintStudioStatics.GetWatchedFolderAsync();
            await PrintStudioStatics.GetWorkingFolderAsync();
        }

        /// <summary>
        /// Clears deleted-file tracking, lets every platform prepare, runs the base step and
        /// releases renewable resources before it resets the settings below. Any value the loaded
        /// data does not contain keeps these defaults.
        /// </summary>
        public override async Task BeforeDeserializingAsync(bool flag)
        {
            _deletedFiles.Clear();
            foreach (var pla in this.Platforms)
            {
                await pla.BeforeDeserializingAsync(flag);
            }

            await base.BeforeDeserializingAsync(flag);

            await ReleaseRenewableResourcesAsync();

            HistoryVersion.Set(null);
            ScalingInteractive.Set(1);
            ScalingXYInteractive.Set(1);
            GlobalScalingXInteractive.Set(1);
            GlobalScalingYInteractive.Set(1);
            OffsetXYInteractive.Set(0);
            UpperCompensationInteractive.Set(0);
            LowerCompensationInteractive.Set(0);
            HasUnsupportedOverhangs.Set(false);
            ModifiedOverhangPointsSet.Set(false);
            ModifiedStabilitiesPointsSet.Set(false);
            SupportPlatform = false;
            AfterImport.Set(false);
            SparseSupportPlatform = null;

            await PrintStudioStatics.GetWorkingFolderAsync();
            await PrintStudioStatics.GetWatchedFolderAsync();
            await PrinterShortName.SetAsync(null);
            Scaling.Set(1);
            ScalingXY.Set(1);
            OffsetXY.Set(0);
            UpperCompensation.Set(0);
            LowerCompensation.Set(0);
            GlobalScalingX.Set(1);
            GlobalScalingY.Set(1);
            GlobalScalingZ.Set(1);
            Snap.Set(false);
            NoFloodFill.Set(false);
            DefaultPointPreset.Set(DefaultPointPresetName);
            DefaultCurvePreset.Set(DefaultCurvePresetName);
            SupportPlatformOuterRadius = 3;
            SupportPlatformInnerRadius = 2;
            SupportPlatformOuterHeight = ConnectorR;
            SupportPlatformInnerHeight = 0.8f;
            SupportPlatformShift = 0;
            UnlockedPresets.Clear();
            UnlockedSPPresets.Clear();
            UnlockedCPresets.Clear();
            // Locked because PatchRequest reads _remappingPresets under the same lock.
            lock (_remappingPresets)
            {
                _remappingPresets.Clear();
            }
            RingsHeight.Set(CollisionCellsize);
            PrintingMaterialShortName.Set(string.Empty);
            HasMissingPackages.Set(false);
            ItemsOrientation.Set(PrintStudioItem.EOrientation.Automatic);
            PrintOnSurface.Set(false);
            Platform1Imbalanced.Set(false);
            Platform2Imbalanced.Set(false);
            FirstPlatform.Set(null);

            PreselectedEntities.Set(false);
            ParentProjectID.Set(Guid.Empty);
            PreselectedSSData = new Dictionary<string, string>();
            PreselectedSPData = new Dictionary<string, string>();
            PreselectedCData = new Dictionary<string, string>();
            Parameters.Clear();

            UseAvoidVertices.Set(true);
        }

        /// <summary>
        /// Replaces each attribute's preset name with the end of its remapping chain, so requests
        /// refer to the current preset names.
        /// </summary>
        public void PatchRequest(SupportStructuresRequest req)
        {
            var newDict = new Dictionary<int, string>();
            foreach (var pair in req.AttributesNames)
            {
                string presetName = pair.Value;
                lock (_remappingPresets)
                {
                    // Follows the remapping until a name has no further entry. For example, with A
                    // mapped to B and B mapped to C, the name A becomes C.
                    for (; _remappingPresets.ContainsKey(presetName); presetName = _remappingPresets[presetName]) { }
                }
                newDict.Add(pair.Key, presetName);
            }
            // The new names are collected in a separate dictionary first because AttributesNames
            // cannot be changed while it is being enumerated.
            req.AttributesNames.Clear();
            foreach (var val in newDict)
            {
                req.AttributesNames.Add(val.Key, val.Value);
            }
        }
        #endregion Lifetime
    }
}
#pragma warning restore IDE1006 // Naming Styles
#pragma warning restore CA2252 // This API requires opting into preview features
