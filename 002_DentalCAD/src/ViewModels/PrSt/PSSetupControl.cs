/*
 * Drives the print-setup choice chain of printer, then material, then profile, then parameters,
 * and moves that choice to and from the shared PrintStudioCore. Each selected-index property
 * triggers the next step: a printer change refills the materials and picks one, a material change
 * loads parameters and profile names and picks a default profile, and a profile change applies
 * that profile's values to the parameters. InitAsync must run first because it loads the library
 * and fills the printer list. ExecuteAsync and SavePresetsAsync push the result into the core,
 * CollectParameters and RestoreAsync write and read history, and SyncFromCoreAsync rebuilds the
 * selection from the core.
 */
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Logic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Pages;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VL = Dental.VisLib;
using static Dental.Utils.Extensions;
using static Dental.Utils.Resources;

namespace Dental.CAD.ViewModels.PrSt
{
    public partial class PSSetupControl : ViewModelBase
    {
        #region TAGS
        /// <summary>
        /// Keys in the history dictionary. CollectParameters writes them case-insensitively through
        /// AddOrReplaceNoCase and RestoreAsync reads them back. TagParam is a prefix joined to each
        /// parameter Id, so Id 7 is stored under "param7".
        /// </summary>
        private const string TagPrinterIndex = "printerindex";
        private const string TagPlatformIndex = "platformindex";
        private const string TagMaterialShortName = "materialshortname";
        private const string TagProfileIndex = "profileindex";
        private const string TagParam = "param";
        #endregion

        #region UNBINDED PROPERTIES & COLLECTIONS
        public readonly SizeableVMBase Root;
        public readonly UIPropertyS<double> WizardWidth;

        /// <summary>
        /// Index into Printers. The helper bound to it lets GetSelectedPrinter turn the index back
        /// into a WorkType, and a change of index runs OnChangeSelectedPrinterAsync.
        /// </summary>
        public readonly AsyncUIPropertyS<int> SelectedPrinterIndex;
        private readonly IndexCollectionHelperC<WorkType> _printerSelection;
        public readonly ObservableCollection<WorkType> Printers = new ObservableCollection<WorkType>();
        public readonly CollectionWatcher<WorkType> PrintersCW;

        /// <summary>
        /// This index points into FilteredContextedMaterials.Result.UI, the favorites-first order,
        /// not into _materials. It must therefore be resolved through _materialSelection.
        /// </summary>
        public readonly AsyncUIPropertyS<int> SelectedMaterialIndex;
        private readonly IndexCollectionHelperC<ContextedMaterial> _materialSelection;
        private readonly ObservableCollection<Material> _materials = new ObservableCollection<Material>();
        public readonly CollectionWatcher<Material> MaterialsCW;

        public readonly AsyncUIPropertyS<int> SelectedProfileIndex;
        private readonly IndexCollectionHelperC<string> _profileSelection;
        public readonly ObservableCollection<string> Profiles = new ObservableCollection<string>();
        /// <summary>
        /// Runs parallel to Profiles: entry i here is the short name of display entry i.
        /// OnChangeSelectedProfileAsync uses SelectedProfileIndex to look up the short name here.
        /// </summary>
        public readonly List<string> _profileShortNames = new List<string>();
        public readonly CollectionWatcher<string> ProfilesCW;

        /// <summary>
        /// Source list for FilteredParameters, which feeds GroupedParameters. ExecuteAsync,
        /// CollectParameters and profile parsing all work on this unfiltered list.
        /// </summary>
        public readonly ObservableCollection<DentalFieldBase> Parameters = new ObservableCollection<DentalFieldBase>();
        public readonly UIPropertyC<string> Filtering;
        public readonly FilteredObservableCollection<DentalFieldBase> FilteredParameters;
        public readonly GroupedObservableCollection<DentalFieldBase, string> GroupedParameters;
        #endregion

        #region CTOR
        /// <summary>
        /// Missing response callbacks are replaced by delegates that return a completed task, so
        /// later code can await them without null checks. canShowCustomMaterial is kept for
        /// GetMaterials.
        /// </summary>
        public PSSetupControl(SizeableVMBase root, bool canShowCustomMaterial, 
                              Func<PSSetupControl, Task> printerResponseAsync = null,
                              Func<PSSetupControl, Task> materialResponseAsync = null,
                              Func<PSSetupControl, Task> profileResponseAsync = null)
        {
            Root = root;
            _canShowCustomMaterial = canShowCustomMaterial;
            _printerResponseAsync = printerResponseAsync ?? new Func<PSSetupControl, Task>(x => Task.CompletedTask);
            _materialResponseAsync = materialResponseAsync ?? new Func<PSSetupControl, Task>(x => Task.CompletedTask);
            _profileResponseAsync = profileResponseAsync ?? new Func<PSSetupControl, Task>(x => Task.CompletedTask);

            WizardWidth = new UIPropertyS<double>(UID(nameof(WizardWidth)), UIAutoCompute.Get(root.WizardWidth));

            HideMaterialSetup = new UIPropertyS<bool>(UID(nameof(HideMaterialSetup)));
            HideMaterialIcons = new UIPropertyS<bool>(UID(nameof(HideMaterialIcons)));
            // The two material-layout flags are exclusive when setup is shown. For example,
            // HideMaterialSetup false and HideMaterialIcons true gives WithIcons false and
            // WithoutIcons true, and hiding the setup makes both false.
            MaterialSetupWithIcons = new UIPropertyS<bool>(UID(nameof(MaterialSetupWithIcons)), UIAutoCompute.Get(HideMaterialSetup, HideMaterialIcons, (a, b) => !a && !b));
            MaterialSetupWithoutIcons = new UIPropertyS<bool>(UID(nameof(MaterialSetupWithoutIcons)), UIAutoCompute.Get(HideMaterialSetup, HideMaterialIcons, (a, b) => !a && b));
            HideProfileSetup = new UIPropertyS<bool>(UID(nameof(HideProfileSetup)));

            PrintersCW = new CollectionWatcher<WorkType>(Printers);
            MaterialsCW = new CollectionWatcher<Material>(_materials);

            // Setting this index starts the whole chain through OnChangeSelectedPrinterAsync.
            SelectedPrinterIndex = new AsyncUIPropertyS<int>(UID(nameof(SelectedPrinterIndex)), Printers.GetCA(async (bool enforce, AsyncUIPropertyBase<int> self) => await OnChangeSelectedPrinterAsync()));
            _printerSelection = Printers.BindIndexAndCollectionC(SelectedPrinterIndex);

            // Wraps every Material in a ContextedMaterial and hands each wrapper the
            // SelectedMaterial property and the shared favorites store. The IsFavorite flag used
            // for sorting below comes from that wrapper.
            _contextedMaterials = new Contexter<Material, ViewModelBase, ContextedMaterial>(_materials, this, (a, b) => new ContextedMaterial(a, b, SelectedMaterial, _favorites));
            // HIER FAVORITEN SORTIEREN
            FilteredContextedMaterials = new FilteredObservableCollection<ContextedMaterial>(new FilteredObservableCollection<ContextedMaterial>.CtorArgs(m => true, null, new Func<ContextedMaterial, IProperty>[] { m => m.IsFavorite }, null, null, l =>
            {
                // The filter keeps everything, and IsFavorite is watched so a toggle re-sorts the
                // list. OrderBy is stable, so favorites (key 1) move to the front and keep their
                // order inside each group: [A, B*, C] becomes [B*, A, C].
                var reordered = l.OrderBy(m => m.IsFavorite.Value ? 1 : 2).ToList();

                l.Clear();
                l.AddRange(reordered);
            }, SelectedMaterial), this, _contextedMaterials);
            // The no-reset flag is computed once here from Root and the app mode at construction
            // time, so a later change of app mode does not change it.
            SelectedMaterialIndex = new AsyncUIPropertyS<int>(UID(nameof(SelectedMaterialIndex)), FilteredContextedMaterials.Result.UI.GetCA(async (bool enforce, AsyncUIPropertyBase<int> self) => await OnChangeSelectedMaterialAsync(), Root is PSSetupVM && PrintingWTDLPL.Transform(AppModeProperty.Value) == EAppMode.Expert_Cast));  // no reset on Expert Cast
            _materialSelection = FilteredContextedMaterials.Result.UI.BindIndexAndCollectionC(SelectedMaterialIndex, SelectedMaterial);

            SelectedProfileIndex = new AsyncUIPropertyS<int>(UID(nameof(SelectedProfileIndex)), Profiles.GetCA(async (bool enforce, AsyncUIPropertyBase<int> self) => await OnChangeSelectedProfileAsync()));
            _profileSelection = Profiles.BindIndexAndCollectionC(SelectedProfileIndex, SelectedProfile);
            ProfilesCW = new CollectionWatcher<string>(Profiles);

            Filtering = new UIPropertyC<string>(UID(nameof(Filtering)));

            // A parameter passes when it is not hidden from the user and the filter is empty or
            // appears in "translated group + space + display name", ignoring case. For example,
            // filter "temp" matches group "Print" with display name "Temperature". Filtering is
            // listed as a trigger, so typing re-runs the filter.
            FilteredParameters = new FilteredObservableCollection<DentalFieldBase>(new FilteredObservableCollection<DentalFieldBase>.CtorArgs(
                p => !p.IsHiddenFromUser && (string.IsNullOrEmpty(Filtering.Value) || (PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(p.GroupShortName) + " " + p.DisplayName).IndexOf(Filtering.Value, StringComparison.InvariantCultureIgnoreCase) != -1)
            , new IProperty[] { Filtering }, null, null, null, l =>
            {
                // Sorts by translated group name, then by display name, so entries come out
                // ordered within and across groups.
                var reordered = l.OrderBy(p => PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(p.GroupShortName)).ThenBy(p => p.DisplayName).ToList();

                l.Clear();
                l.AddRange(reordered);
            }), this, Parameters);
            // Groups on the translated group name and puts fields with no group short name under a
            // single-space key. The group short name is watched, so a field whose group changes in
            // ModifyParameterGroupName moves to its new group.
            GroupedParameters = new GroupedObservableCollection<DentalFieldBase, string>(this, FilteredParameters, o => string.IsNullOrEmpty(o.GroupShortName) ? " " : PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(o.GroupShortName), new Func<DentalFieldBase, IProperty>[] { p => p.Ex__GroupShortName }, null, null, null, null, false, false, true, true);

            // Computed as (several printers AND NOT hidden) OR Rectangular. With one printer and
            // Rectangular set the selector still shows, and with three printers and
            // HidePrinterSetup set it hides unless Rectangular is set.
            ShowPrinterSelection = new UIPropertyS<bool>(UID(nameof(ShowPrinterSelection)), UIAutoCompute.Get(PrintersCW.ContainsMultipleItems, HidePrinterSetup, PrintStudioCore.Instance.Rectangular, (a, b, c) => (a & !b) | c));

            ManageLPLsCmd = new RelayCommand(RCCA(nameof(ManageLPLsCmd)), null, ManageLPLsImpl);

            // Material choice stays enabled when there is more than one material, or while nothing
            // is selected (index -1).
            CanSelectMaterials = new UIPropertyS<bool>(UID(nameof(CanSelectMaterials)), UIAutoCompute.Get(MaterialsCW.ContainsMultipleItems, SelectedMaterialIndex, (a, b) => (a) || (-1 == b)));
            HasMaterials = new Property<bool>(AutoCompute.Get(MaterialsCW.ContainsItems));
            // ConfigureMaterial and ShortFlow share the expert-mode, app-mode and brand-flag
            // conditions and differ only on PreselectedEntities: ConfigureMaterial needs it false
            // and ShortFlow needs it true. They can therefore never both be true.
            ConfigureMaterial = new UIPropertyS<bool>(UID(nameof(ConfigureMaterial)), UIAutoCompute.Get(SettingsStoreCAD.ExpertModeProperty, AppModeProperty, PrintStudioCore.Instance.PreselectedEntities, (a, b, c) => a && b == PrintingWTDLPL.Transform(b) && !c && BrandConfig.GetBrandConfigBooleanValue("ConfigurePrintMaterial")));
            ShortFlow = new UIPropertyS<bool>(UID(nameof(ShortFlow)), UIAutoCompute.Get(SettingsStoreCAD.ExpertModeProperty, AppModeProperty, PrintStudioCore.Instance.PreselectedEntities, (a, b, c) => (a && b == PrintingWTDLPL.Transform(b)) & c && BrandConfig.GetBrandConfigBooleanValue("ConfigurePrintMaterial")));

            ShowSearchFilter = new UIPropertyS<bool>(UID(nameof(ShowSearchFilter)));
            // This is re-evaluated only when Parameters changes. A later change of
            // ConfigureMaterial alone does not update the filter box until the parameter list
            // changes again.
            Parameters.CollectionChanged += (s, e) => ShowSearchFilter.Set(Parameters.Count(p => !p.IsHiddenFromUser) > 20 && ConfigureMaterial.Value);  // show filter box only if more than 20 visible parameters
        }
        #endregion

        #region PROPERTIES

        #region VISLIB
        /// <summary>
        /// Loads the library once and records its runtime version, which
        /// OnReactivatingAfterSettingsAsync compares to detect a reload. It then clears the
        /// material preferences and fills the printer list.
        /// </summary>
        public async Task InitAsync()
        {
            var lib = PrintingWTDLPL.Instance;
            await lib.LoadOnceAsync();

            _libRuntimeVersion = lib.GetRuntimeVersion();

            // Clearing the preference first means the material picked during the fill falls back
            // to the first entry rather than an earlier preferred name.
            PreferredMaterial.Set(string.Empty);
            PreferredMaterialColor.Set(string.Empty);

            await FillEntriesAsync(lib);
        }
        #endregion

        #region VISIBILITY
        /// <summary>
        /// Favorites are read when the control is shown and written when it is hidden, and both are
        /// skipped while material setup is hidden.
        /// </summary>
        public Task ShowAsync() => HideMaterialSetup.Value ? Task.CompletedTask : _favorites.ReadAsync();
        public Task HideAsync() => HideMaterialSetup.Value ? Task.CompletedTask : _favorites.WriteAsync();
        #endregion

        #region WIZARD
        public readonly UIPropertyS<bool> HideMaterialSetup;
        public readonly UIPropertyS<bool> HideMaterialIcons;
        public readonly UIPropertyS<bool> MaterialSetupWithIcons;
        public readonly UIPropertyS<bool> MaterialSetupWithoutIcons;
        public readonly UIPropertyS<bool> HideProfileSetup;
        public readonly UIPropertyS<bool> ShowPrinterSelection;
        public readonly UIPropertyS<bool> ShowSearchFilter;
        public readonly UIPropertyS<bool> CanSelectMaterials;
        public readonly Property<bool> HasMaterials;
        public readonly UIPropertyS<bool> ConfigureMaterial;
        public readonly UIPropertyS<bool> ShortFlow;
        private readonly Func<PSSetupControl, Task> _printerResponseAsync;
        private readonly Func<PSSetupControl, Task> _materialResponseAsync;
        private readonly Func<PSSetupControl, Task> _profileResponseAsync;
        private readonly bool _canShowCustomMaterial;
        /// <summary>
        /// One store per field type, keyed by field. They are passed to
        /// ProfileUtils.ParseProfileString, and at the next profile change every stored value is
        /// written back as DefaultValue, its handler is removed, and the store is cleared.
        /// </summary>
        private readonly Dictionary<DentalBooleanField, bool> _savedValues0 = new Dictionary<DentalBooleanField, bool>();
        private readonly Dictionary<DentalNumericField, double?> _savedValues1 = new Dictionary<DentalNumericField, double?>();
        private readonly Dictionary<DentalNumericEnumerativeField, int?> _savedValues2 = new Dictionary<DentalNumericEnumerativeField, int?>();
        private readonly Dictionary<DentalTextField, string> _savedValues3 = new Dictionary<DentalTextField, string>();

        private readonly Contexter<Material, ViewModelBase, ContextedMaterial> _contextedMaterials;
        public readonly FilteredObservableCollection<ContextedMaterial> FilteredContextedMaterials;
        /// <summary>
        /// Library runtime version seen at the last fill. A differing value in
        /// OnReactivatingAfterSettingsAsync triggers a refill.
        /// </summary>
        private int _libRuntimeVersion;
        /// <summary>
        /// Also serves as the lock object in FillEntriesAsync while the printer list is enumerated
        /// and this list is rebuilt.
        /// </summary>
        public readonly List<string> AvailablePrintMaterials = new List<string>();  // to be filled by UI
        public readonly Property<string> PreferredMaterial = new Property<string>();
        public readonly Property<string> PreferredMaterialColor = new Property<string>();

        public readonly Property<bool> HidePrinterSetup = new Property<bool>();  // to be overridden by caller if necessary
        public readonly Property<bool> HidePlatformSetup = new Property<bool>();  // to be overridden by caller if necessary
        public readonly Property<ContextedMaterial> SelectedMaterial = new Property<ContextedMaterial>();
        public readonly Property<string> SelectedProfile = new Property<string>();
        public readonly Property<bool> ChangedProfile = new Property<bool>();

        private readonly Favorites<Guid> _favorites = new Favorites<Guid>();

        #endregion

        #region SETUP AND EXECUTION
        /// <summary>
        /// Extracts presets for the selected material, using the core's Z resolution as a string
        /// and the printer short name as query values. The three preselected collections are
        /// cleared first so only presets from this extraction remain.
        /// </summary>
        public async Task SavePresetsAsync()
        {
            var core = PrintStudioCore.Instance;
            var mode = PrintingWTDLPL.Transform(AppModeProperty.Value);
            var m = await GetSelectedMaterialAsync();

            var tq = core.ZResolutionUM.ToString();
            var pq = core.PrinterShortName.Value;

            core.PreselectedSSData.Clear();
            core.PreselectedSPData.Clear();
            core.PreselectedCData.Clear();
            PrintingWTDLPL.Instance.ExtractSSPresets(m, mode, tq, pq, m.Configuration.MaterialProperties, core.PreselectedSSData, core.PreselectedSPData, core.PreselectedCData);
        }
        /// <summary>
        /// Fills in a missing printer or material only when the choice is unambiguous: exactly one
        /// candidate is taken, and several candidates throw. A material filled in this way also has
        /// its parameters loaded so their defaults apply.
        /// </summary>
        public async Task ExecuteAsync()
        {
            var core = PrintStudioCore.Instance;

            var printer = GetSelectedPrinter();
            // If nothing is selected, a single printer is taken automatically, while two or more
            // throw. With no printers the printer stays null and nothing below is applied.
            if (printer == null && Printers.Any())
            {
                if (Printers.Count > 1) throw new InvalidOperationException("The printer must be selected by user if more than two are available.");
                printer = Printers.First();
            }
            if (printer != null) await core.PrinterShortName.SetAsync(printer?.ShortName ?? string.Empty);

            var material = await GetSelectedMaterialAsync();
            if (material == null && printer != null)
            {
                var materials = GetMaterials(printer);
                if (materials.Length > 1)
                {
                    throw new InvalidOperationException("The material must be selected by user if more than two are available.");
                }
                material = materials.First();

                // Loading parameters for the filled-in material leaves the parameter list with its
                // default values before they are merged below.
                await GetParametersAsync(printer, material);  // ... remain default
            }

            if (material != null)
            {
                core.PrintingMaterialShortName.Set(material?.ShortName);
                core.PrintingMaterialID.Set(material?.ShortName.AsInt() ?? 0);
                core.SelectedProfileID.Set(SelectedProfileIndex.Value);

                // Library fields whose Id already exists in Parameters are dropped, and Parameters
                // is then appended. With library Ids 1,2,3 and Parameters holding Id 2, the result
                // is 1,3 followed by the user's 2.
                var allParameters = PrintingWTDLPL.GetAssociatedDentalFields(printer, material, null).Where(f => Parameters.All(alreadyContained => alreadyContained.Id != f.Id)).ToList();
                allParameters.AddRange(Parameters);  // if duplicates, the user-defined always takes precedence
                core.Parameters.SyncCollection(allParameters);

                // Each value is the DefaultValue of the last field with that short name, ignoring
                // case. Because user parameters were appended last, they win. A missing field, a
                // field of another type, or a null DefaultValue falls back to 1.0 for scales and
                // 0.0 for offsets and compensations.
                var scaleToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "ShrinkingFactor", StringComparison.OrdinalIgnoreCase)) is DentalNumericField shrinkingFactor ? (shrinkingFactor.DefaultValue ?? 1.0) : 1.0);
                var scaleXYToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "ShrinkingFactorXY", StringComparison.OrdinalIgnoreCase)) is DentalNumericField shrinkingFactorXY ? (shrinkingFactorXY.DefaultValue ?? 1.0) : 1.0);
                var offsetXYToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "ShrinkingOffsetXY", StringComparison.OrdinalIgnoreCase)) is DentalNumericField shrinkingOffsetXY ? (shrinkingOffsetXY.DefaultValue ?? 0.0) : 0.0);
                var upperCompensationToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "ZCompensationUpper", StringComparison.OrdinalIgnoreCase)) is DentalNumericField zCompensationUpper ? (zCompensationUpper.DefaultValue ?? 0.0) : 0.0);
                var lowerCompensationToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "ZCompensationLower", StringComparison.OrdinalIgnoreCase)) is DentalNumericField zCompensationLower ? (zCompensationLower.DefaultValue ?? 0.0) : 0.0);      

                var scaleXToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "GlobalScalingX", StringComparison.OrdinalIgnoreCase)) is DentalNumericField globalScalingX ? (globalScalingX.DefaultValue ?? 1.0) : 1.0);
                var scaleYToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "GlobalScalingY", StringComparison.OrdinalIgnoreCase)) is DentalNumericField globalScalingY ? (globalScalingY.DefaultValue ?? 1.0) : 1.0);
                var scaleZToApply = (float)(core.Parameters.LastOrDefault(o => String.Equals(o.ShortName, "GlobalScalingZ", StringComparison.OrdinalIgnoreCase)) is DentalNumericField globalScalingZ ? (globalScalingZ.DefaultValue ?? 1.0) : 1.0);

                core.Scaling.Set(scaleToApply);

                core.ScalingXY.Set(scaleXYToApply);
                core.OffsetXY.Set(offsetXYToApply);
                                
                core.UpperCompensation.Set(upperCompensationToApply);
                core.LowerCompensation.Set(lowerCompensationToApply);

                core.GlobalScalingX.Set(scaleXToApply);
                core.GlobalScalingY.Set(scaleYToApply);
                core.GlobalScalingZ.Set(scaleZToApply);
            }
        }
        #endregion

        #region HISTORY
        /// <summary>
        /// Nothing is recorded when entities are preselected. Otherwise it stores the printer
        /// index, the material short name (empty if none), the profile index and every parameter's
        /// text under TagParam plus its Id.
        /// </summary>
        public void CollectParameters(Dictionary<string, object> dict)
        {
            if (PrintStudioCore.Instance.PreselectedEntities.Value) return;

            dict.AddOrReplaceNoCase(TagPrinterIndex, SelectedPrinterIndex.Value);
            dict.AddOrReplaceNoCase(TagMaterialShortName, GetSelectedMaterial()?.ShortName ?? string.Empty);
            dict.AddOrReplaceNoCase(TagProfileIndex, SelectedProfileIndex.Value);

            foreach (var p in Parameters)
            {
                dict.AddOrReplaceNoCase(TagParam + p.Id, p.TextValue);
            }
        }
        /// <summary>
        /// With preselected entities only the plate and configuration are refreshed. Otherwise the
        /// order matters: the printer change refills materials, the material change creates the
        /// parameters and profiles, the profile is then picked, and only after that do the
        /// parameter objects exist to receive their recorded texts.
        /// </summary>
        public async Task RestoreAsync(RestoreToolStateMessage e)
        {
            if (PrintStudioCore.Instance.PreselectedEntities.Value)
            {
                PrintStudioCore.Instance.ResetPlateTexture();
                await PrintStudioCore.Instance.SyncConfigurationAsync(true);
                return;
            }

            // printer/platform and material
            e.ParseSafely(TagPrinterIndex, out int printerIndex, defaultValue: -1, Conversions.AsInt);
            e.ParseSafely(TagPlatformIndex, out int platformIndex, defaultValue: -1, Conversions.AsInt);
            var materialShortName = e.OptionalData.GetSafelyC(TagMaterialShortName);

            // A missing material name is replaced by a fixed default that depends on whether the
            // app runs in a native mode.
            if (string.IsNullOrEmpty(materialShortName)) materialShortName = AppModeProperty.Value == EAppMode.Native || AppModeProperty.Value == EAppMode.Native_Cast ? "trix™CAST" : "trix™MODEL Dark";

            // profile
            e.ParseSafely(TagProfileIndex, out int profileIndex, defaultValue: -1, Conversions.AsInt);

            await SelectedPrinterIndex.SetAsync(printerIndex);

            // canSetNothing is true here, so an unknown material name leaves the index at -1
            // instead of silently picking the first material.
            await SelectMaterialAsync(materialShortName, canSetNothing: true);
            await SelectedProfileIndex.SetAsync(profileIndex);
            foreach (var p in Parameters)
            {
                var res = e.OptionalData.GetSafelyC(TagParam + p.Id);
                // A parameter with no recorded text keeps the value it got from the current
                // profile.
                if (res != null)
                {
                    p.TextValue = res;
                }
            }

            PrintStudioCore.Instance.ResetPlateTexture();
            await PrintStudioCore.Instance.SyncConfigurationAsync(true);

        }
        #endregion

        #region MODIFY ON THE FLY
        /// <summary>
        /// Leaves the field untouched for Dpf printers. Otherwise the group "Printer" maps to the
        /// Machine resource and every other group maps to the Print resource.
        /// </summary>
        public void ModifyParameterGroupName(DentalFieldBase field)
        {
            var printerFormat = GetSelectedPrintersFormat();
            var isDpf = printerFormat == null ? false : printerFormat.Value.Format == Dental.CAD.Logic.PrSt.EPrintExportFormat.Dpf;

            if (isDpf) return;

            string localizedName;
            if (field.GroupShortName == "Processing") localizedName = Dental.Utils.Resources.GetString("PSSetup_ParameterGroup_Print");
            else if (field.GroupShortName == "Printer") localizedName = Dental.Utils.Resources.GetString("PSSetup_ParameterGroup_Machine");
            else localizedName = Dental.Utils.Resources.GetString("PSSetup_ParameterGroup_Print");

            // the group attribute ShortName must not contain umlauts, hyphens or any other non-ASCII chars
            var key = localizedName.Replace(" ", string.Empty).Replace("ä", "a").Replace("ö", "o").Replace("ü", "u").Replace("ß", "ss");

            field.GroupShortName = key;

            var groupAttributes = PrintingWTDLPL.Instance.Item.GroupAttributes;
            // The group attribute is added only once per key. Later fields in the same group reuse
            // it, and it gives the library a display name for the new key.
            if (groupAttributes.Any(a => a.ShortName == field.GroupShortName)) return;  // already contains required entry

            groupAttributes.Add(new GroupAttribute { ShortName = key, DisplayName = localizedName });
        }
        #endregion

        #region MATERIAL REQUIRES INSTALLATION VIA PLUGINS
        public IRelayCommand ManageLPLsCmd { get; }
        /// <summary>
        /// Opens the settings page first, then switches it to the local-cache subpage.
        /// </summary>
        private void ManageLPLsImpl()
        {
            AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
            SettingsPage.NavigateTo<SettingsLocalCachePage>();
        }
        #endregion

        #region SELECTION
        /// <summary>
        /// Sets the core printer from the new selection (empty when none), then resets the plate
        /// and syncs the configuration. After that it refills and reselects materials, re-applies
        /// the profile, and finally calls the printer callback.
        /// </summary>
        public async Task OnChangeSelectedPrinterAsync()
        {
            var core = PrintStudioCore.Instance;

            var p = GetSelectedPrinter();
            // The two false arguments are passed on to the core property's SetAsync and differ
            // from the plain call used in ExecuteAsync.
            await core.PrinterShortName.SetAsync(p?.ShortName ?? string.Empty, false, false);
            core.ResetPlateTexture();
            await core.SyncConfigurationAsync(false);

            var I = PrintingWTDLPL.Instance;
            // A custom material with a configuration is reset and attached to the new printer
            // before GetMaterials runs, so the list can include it when _canShowCustomMaterial
            // allows.
            var areCustomMaterialsEnabled = I.CustomMaterial.Configuration != null;
            if (areCustomMaterialsEnabled)
            {
                I.ResetCustomMaterial();
                GetSelectedPrinter()?.AddWorkTypeMaterial(I.CustomMaterial, null);
            }

            await _materials.UIAddRangeAsync(GetMaterials());
            var preference = PreferredMaterial.Value;
            // An empty or unknown preference falls back to the first material, because
            // canSetNothing keeps its default of false.
            await SelectMaterialAsync(preference);
            await OnChangeSelectedProfileAsync();

            await _printerResponseAsync(this);            
        }
        /// <summary>
        /// With doNotReset, a material whose display name already matches is left alone. Otherwise
        /// both list pipelines are awaited so the index refers to the current favorites-first
        /// order.
        /// </summary>
        public async Task SelectMaterialAsync(string name, bool canSetNothing = false, bool doNotReset = false)
        {
            if (doNotReset && string.Equals(GetSelectedMaterial()?.DisplayName, name, StringComparison.OrdinalIgnoreCase)) return;

            await _contextedMaterials.WaitOperationsCompletionAsync();
            await FilteredContextedMaterials.WaitOperationsCompletionAsync();
            // Looks for a display-name match first, then a short-name match, ignoring case. A miss
            // gives 0, or -1 when canSetNothing is set: "xyz" selects the first material by
            // default but nothing with canSetNothing.
            var idx = _materialSelection.GetIndexOf(m => string.Equals(m.Data.DisplayName, name, StringComparison.OrdinalIgnoreCase));
            if (-1 == idx)
            {
                idx = _materialSelection.GetIndexOf(m => string.Equals(m.Data.ShortName, name, StringComparison.OrdinalIgnoreCase));
            }
            if (-1 == idx && !canSetNothing) idx = 0;

            await SelectedMaterialIndex.SetAsync(idx, true);
        }
        /// <summary>
        /// Same lookup as SelectMaterialAsync: display name, then short name, then first entry
        /// unless canSetNothing. No pipeline wait is needed because Printers is used directly.
        /// </summary>
        public async Task SelectPrinterAsync(string name, bool canSetNothing = false)
        {
            var idx = _printerSelection.GetIndexOf(p => string.Equals(p.DisplayName, name, StringComparison.OrdinalIgnoreCase));
            if (-1 == idx)
            {
                idx = _printerSelection.GetIndexOf(p => string.Equals(p.ShortName, name, StringComparison.OrdinalIgnoreCase));
            }
            if (-1 == idx && !canSetNothing) idx = 0;

            await SelectedPrinterIndex.SetAsync(idx, true);
        }
        public async Task ReloadMaterialListAsync()
        {
            await _materials.UIAddRangeAsync(GetMaterials());
        }
        /// <summary>
        /// Loads parameters and profiles for the current pair, then hides profile setup in
        /// Native_Cast, in Native with at most one profile, or whenever there are no profiles.
        /// Expert mode with one profile still shows it.
        /// </summary>
        public async Task OnChangeSelectedMaterialAsync()
        {
            var printer = GetPrinter();
            var material = await GetSelectedMaterialAsync();

            await GetParametersAsync(printer, material);

            var mode = Root is PSExportVM ? AppModeProperty.Value : AppModeProperty.Value;

            var hideProfiles = ((mode == EAppMode.Native_Cast) || (mode == EAppMode.Native && Profiles.Count <= 1) || !Profiles.Any());
            HideProfileSetup.Set(hideProfiles);
        }
        /// <summary>
        /// A missing printer or material clears the profiles, their short names and the parameters,
        /// which leaves nothing to select.
        /// </summary>
        private async Task GetParametersAsync(WorkType printer, Material material)
        {
            if (material == null || printer == null)
            {
                await Profiles.UIClearAsync();
                _profileShortNames.Clear();

                 await Parameters.UIClearAsync();
                return;
            }
            // Acquire parameters
            var printerFormat = PrintingWTDLPL.GetPrintersFormat(printer);
            var formatName = printerFormat == null ? null : printerFormat.Value.WorkTypeName;
            var allDentalFields = new List<DentalFieldBase>();
            // Starts with the fields tied to the printer's export format and adds the "Processing"
            // fields except when hosted by the exporter view model.
            allDentalFields.AddRange(PrintingWTDLPL.GetExportFormatAssociatedDentalFields(printer, material, formatName));

            var isInExporter = Root is PSExportVM;
            if (!isInExporter) allDentalFields.AddRange(PrintingWTDLPL.GetAssociatedDentalFields(printer, material, "Processing"));

            // Map profile parameters
            await GetProfileNamesAsync(material, Profiles, _profileShortNames);

            await Parameters.UIAddRangeAsync(allDentalFields);

            // Setting a default profile

            var match = "50" ;
            if (Root is PSExportVM)
            match = PrintStudioCore.Instance.ZResolutionUM.ToString();

            // if above-mentioned value is existent on the system then it will be use as default value
            var indexOf = _profileShortNames.IndexOf(p => string.Equals(p, match, StringComparison.OrdinalIgnoreCase));
            if (indexOf == -1 && _profileShortNames.Any()) indexOf = 0;
            await SelectedProfileIndex.SetAsync(indexOf, true);

            await _materialResponseAsync(this);
        }
        /// <summary>
        /// Adds the micrometer unit text only when the name ends in two digits. "50" gets the unit,
        /// while "5", "50x" and null come back unchanged.
        /// </summary>
        public string AddUnitExtension(string profileName)
        {
            bool hasUnit = profileName != null && profileName.Length >= 2 && Char.IsDigit(profileName[profileName.Length - 1]) && Char.IsDigit(profileName[profileName.Length - 2]);
            if (hasUnit)
            {
                return profileName + Resources.GetString("Unit_UM");
            }
            else return profileName;
        }
        public async Task SelectProfileAsync(string name, bool canSetNothing = false)
        {
            // Compares against the decorated, unit-suffixed form, which is how
            // GetProfileNamesAsync builds the entries of Profiles.
            var idx = _profileSelection.GetIndexOf(p => string.Equals(p, AddUnitExtension(ProfileUtils.Decorate(name)), StringComparison.OrdinalIgnoreCase));
            if (-1 == idx && !canSetNothing) idx = 0;

            await SelectedProfileIndex.SetAsync(idx, true);
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// First restores every default value overwritten by the previous profile and removes its
        /// handlers, so the new profile starts from the original defaults. An index outside the
        /// short-name list means no profile.
        /// </summary>
        public async Task OnChangeSelectedProfileAsync()
        {
            // unsubscribe
            foreach (var (key, value) in _savedValues0)
            {
                key.DefaultValue = value;
                key.FieldValueChanged -= OnFieldValueChanged;
            }
            _savedValues0.Clear();
            foreach (var (key, value) in _savedValues1)
            {
                key.DefaultValue = value;
                key.FieldValueChanged -= OnFieldValueChanged;
            }
            _savedValues1.Clear();
            foreach (var (key, value) in _savedValues2)
            {
                key.DefaultValue = value;
                key.FieldValueChanged -= OnFieldValueChanged;
            }
            _savedValues2.Clear();
            foreach (var (key, value) in _savedValues3)
            {
                key.DefaultValue = value;
                key.FieldValueChanged -= OnFieldValueChanged;
            }
            _savedValues3.Clear();

            // get profile
            var hasProfile = SelectedProfileIndex.Value >= 0 && SelectedProfileIndex.Value < _profileShortNames.Count;
            var profile = hasProfile ? _profileShortNames[SelectedProfileIndex.Value] : null;
            if (profile != null) profile = ProfileUtils.Decorate(profile);

            // get profile parameters
            var material = await GetSelectedMaterialAsync();
            var appMode = PrintingWTDLPL.Transform(AppModeProperty.Value);
            var pq = GetSelectedPrinter()?.ShortName;
            // a) Get Profile Setting
            var profileID = material?.Configuration.MaterialProperties.FirstOrDefault(p => string.Equals(p.ShortName, "Profile", StringComparison.OrdinalIgnoreCase))?.Id;
            var m1_1_1 = material?.Properties.FirstOrDefault(p => p.MaterialPropertyId == profileID);
            var m2_1_1 = ProfileUtils.Filter(m1_1_1, appMode, profile, null, pq).FirstOrDefault();  // use null, not empty string
            var m3_1_1 = m2_1_1?.Values?.FirstOrDefault();

            // b) Get Processing Setup ID
            var processingSetupID = material?.Configuration.MaterialProperties.FirstOrDefault(p => string.Equals(p.ShortName, "ProcessingSetup", StringComparison.OrdinalIgnoreCase))?.Id;
            var m1_2_1 = material?.Properties.FirstOrDefault(p => p.MaterialPropertyId == processingSetupID);
            var m2_2_1 = ProfileUtils.Filter(m1_2_1, appMode, null, profile, pq).FirstOrDefault();
            var m3_2_1 = m2_2_1?.Values.FirstOrDefault();

            // A missing part becomes an empty string on its side of the separator, so a profile
            // with no processing setup yields "A;".
            var combiString = m3_1_1 + ";" + m3_2_1;

            // add profile parameters
            ProfileUtils.ParseProfileString(combiString, Parameters, _savedValues0, _savedValues1, _savedValues2, _savedValues3);

            var fields = await Parameters.FromUIAsync();
            // The flag is cleared after parsing, and the handlers attached below set it again as
            // soon as the user edits any field.
            ChangedProfile.Set(false);
            foreach (var f in fields)
            {
                // Removing the handler before adding it keeps each field at one subscription when
                // profiles change repeatedly.
                f.FieldValueChanged -= OnFieldValueChanged;
                f.FieldValueChanged += OnFieldValueChanged;
            }

            await _profileResponseAsync(this);

        }
        private void OnFieldValueChanged(object a, DentalFieldBase p)
        {
            ChangedProfile.Set(true);
        }
        #endregion

        #region HELPERS
        /// <summary>
        /// An explicit printer wins, otherwise the current selection is used.
        /// </summary>
        private WorkType GetPrinter(WorkType p = null) => p ?? _printerSelection.GetValue();

        /// <summary>
        /// Hides CustomMaterial unless the constructor allowed it, and places it last when shown.
        /// The rest are ordered by OrderNr, then DisplayNameMUL. An empty array is returned when
        /// there is no printer.
        /// </summary>
        public Material[] GetMaterials(WorkType p = null) => GetPrinter(p)?.GetMaterialsAssociated(null)?.Where(x => !string.Equals(x.ShortName, "CustomMaterial", StringComparison.OrdinalIgnoreCase) || _canShowCustomMaterial).OrderBy(x => string.Equals(x.ShortName, "CustomMaterial", StringComparison.OrdinalIgnoreCase) ? 1 : 0).ThenBy(x => x.OrderNr).ThenBy(x => x.DisplayNameMUL).ToArray() ?? Array.Empty<Material>();
        public async Task<Material> GetSelectedMaterialAsync()
        {
            await _contextedMaterials.WaitOperationsCompletionAsync();
            await FilteredContextedMaterials.WaitOperationsCompletionAsync();
            return GetSelectedMaterial();
        }
        /// <summary>
        /// Takes the profile categories for the mode and printer, drops those with a null display
        /// name or short name "Any", and orders them by descending numeric value. Non-numeric names
        /// count as 0.
        /// </summary>
        public async Task GetProfileNamesAsync(Material material, ObservableCollection<string> displayNames, List<string> shortNames)
        {
            var printer = GetSelectedPrinter();

            var mode = PrintingWTDLPL.Transform(AppModeProperty.Value);
            var pq = printer.ShortName;
            var profileID = material.Configuration.MaterialProperties.FirstOrDefault(p => string.Equals(p.ShortName, "Profile", StringComparison.OrdinalIgnoreCase))?.Id;
            var um = Resources.GetString("Unit_UM");

            var props = material.Properties.FirstOrDefault(p => p.MaterialPropertyId == profileID);
            var profiles = ProfileUtils.Filter(props, mode, null, null, pq).Where(x => x.DisplayName != null && x.ShortName != "Any").OrderByDescending(x => ProfileUtils.Decorate(x.DisplayName).Replace(um, string.Empty, StringComparison.InvariantCultureIgnoreCase).AsInt() ?? 0).ToList();

            // files provided on file system 
            var lib = PrintingWTDLPL.Instance;
            // Integer-named files in the supplementary folder replace the library list completely.
            // Files "100", "50" and "readme" give profiles "100" then "50", while a folder with no
            // numeric names keeps the library list.
            var supplementaryFolder = await lib.GetSupplementaryFolderAsync(material.ShortName, pq);
            if (supplementaryFolder != null)
            {
                var newProfiles = new List<int>();
                var files = await supplementaryFolder.GetFilesAsync();
                foreach (var file in files)
                {
                    var profileHeight = Legacy.GetFileNameWithoutExtension(file.Name).AsInt();
                    if (!profileHeight.HasValue) continue;

                    newProfiles.Add(profileHeight.Value);
                }
                if (newProfiles.Any()) profiles = newProfiles.OrderByDescending(x => x).Select(profile =>
                {
                    var s = profile.ToString();
                    return new MaterialPropertyValuesCategory { DisplayName = s, ShortName = s};
                }).ToList();
            }

            // Display names and short names are filled in the same order, which keeps the two
            // lists index-aligned.
            await displayNames.UIAddRangeAsync(profiles.Select(o => AddUnitExtension(ProfileUtils.Decorate(o.DisplayName))));
            shortNames.Clear();
            shortNames.AddRange(profiles.Select(p => p.ShortName));
        }
        /// <summary>
        /// Unwraps the Material from the ContextedMaterial at the current index, or returns null
        /// when nothing is selected.
        /// </summary>
        public Material GetSelectedMaterial() => _materialSelection.GetValue()?.Data;
        public WorkType GetSelectedPrinter() => _printerSelection.GetValue();
        public string GetProfile() => _profileSelection.GetValue();

        public PrintFileFormat? GetSelectedPrintersFormat()
        {
            var p = GetSelectedPrinter();
            var printerFormat = PrintingWTDLPL.GetPrintersFormat(p);
            return printerFormat;
        }

        #endregion

        #endregion

        #region TEST FLOW WITH AUTOSELECTION
        /// <summary>
        /// Returns true when there is more than one printer, or one printer with more than one
        /// material. With one printer it also returns true when more than one profile is currently
        /// loaded.
        /// </summary>
        public bool UpdateHaveChoices()
        {
            var printers = PrintingWTDLPL.Instance.EnumeratePrinters(false);

            if (printers.Count == 1)
            {
                var mm = GetMaterials(printers[0]);

                if (mm != null && mm.Length > 1)
                {
                    return true;
                }

                if (Profiles.Count > 1)
                {
                    return true;
                }
            }
            else if (printers.Count > 1)
            {
                return true;
            }

            return false;
        }
        #endregion
    
        #region mvvm 190702
        /// <summary>
        /// Returns false when material setup is hidden or the library version has not changed.
        /// Otherwise it refills the lists, writes the favorites and reads them back, and returns
        /// true.
        /// </summary>
        public async Task<bool> OnReactivatingAfterSettingsAsync()
        {
            if (HideMaterialSetup.Value) return false;

            var lib = PrintingWTDLPL.Instance;

            await lib.LoadOnceAsync();

            if (_libRuntimeVersion == lib.GetRuntimeVersion()) return false;
            
            _libRuntimeVersion = lib.GetRuntimeVersion();
            await FillEntriesAsync(lib);

            await HideAsync();
            await ShowAsync();

            return true;
        }

        /// <summary>
        /// Captures the core's printer name before the refill so that printer can be reselected
        /// afterwards, or the first one when it is gone.
        /// </summary>
        private async Task FillEntriesAsync(PrintingWTDLPL lib)
        {
            var core = PrintStudioCore.Instance;

            var printerShortName = core.PrinterShortName.Value;

            List<WorkType> printers;
            
            lock (AvailablePrintMaterials)  //  lock to avoid loading process and reset process running at the same time
            {
                printers = lib.EnumeratePrinters(true)?.ToList();

                // Without the brand feature flag, only a fixed set of printer short names is
                // offered.
                if (!BrandConfig.GetBrandConfigBooleanValue("Feature_MorePrinters"))
                {
                    printers = printers?.Where(p => string.Equals(p.ShortName, "BuilderRectangular", StringComparison.OrdinalIgnoreCase) || string.Equals(p.ShortName, "TrixPressDoubleFull", StringComparison.OrdinalIgnoreCase) || string.Equals(p.ShortName, "BuilderRectangularFocused", StringComparison.OrdinalIgnoreCase) || string.Equals(p.ShortName, "TRX", StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // The material names come from every enumerated printer, hidden ones included,
                // deduplicated and ordered by OrderNr. Hidden printers are removed only
                // afterwards, from the list shown to the user.
                var allMaterials = printers?.SelectMany(p => p.GetMaterialsAssociated(null)).OrderBy(o => o.OrderNr).Distinct();

                AvailablePrintMaterials.Clear();
                AvailablePrintMaterials.AddRange(allMaterials?.Select(m => m.DisplayName) ?? Array.Empty<string>());
            }

            printers = printers.Where(h => !h.IsHidden).ToList();
            await Printers.UIAddRangeAsync(printers);

            var printerIdx = printers.IndexOf(p => string.Equals(printerShortName, p.ShortName, StringComparison.OrdinalIgnoreCase));
            if (printerIdx == -1) printerIdx = 0;

            await SelectedPrinterIndex.SetAsync(printerIdx, true);
        }

        /// <summary>
        /// Mirrors ExecuteAsync in reverse: it selects the printer, material and profile stored in
        /// the core, then copies parameter texts back.
        /// </summary>
        public async Task SyncFromCoreAsync()
        {
            var core = PrintStudioCore.Instance;

            var pName = core.PrinterShortName.Value;

            await SelectPrinterAsync(pName);

            var materialIsInstalled = core.GetPrintingMaterial() != null;

            // A material the core names but the library lacks is represented by the library's
            // custom material, renamed to that name and attached to the printer. The list is then
            // reloaded so SelectMaterialAsync can find it.
            if (!materialIsInstalled)
            {
                var printer = GetSelectedPrinter();
                var cMaterial = PrintingWTDLPL.Instance.CustomMaterial;
                cMaterial.ShortName = core.PrintingMaterialShortName.Value;
                cMaterial.DisplayName = core.PrintingMaterialShortName.Value;
                printer.AddWorkTypeMaterial(cMaterial, null);

                await ReloadMaterialListAsync();
            }

            var mName = core.PrintingMaterialShortName.Value;

            await SelectMaterialAsync(mName);

            var profId = core.SelectedProfileID.Value;

            await SelectedProfileIndex.SetAsync(profId, false, false);

            var pars = await Parameters.FromUIAsync();
            
            foreach (var src in core.Parameters)
            {
                // Values are copied by short name, ignoring case, and only when the text types
                // match. Core parameters with no counterpart or a different type are skipped.
                var dst = pars.FirstOrDefault(d => string.Equals(d.ShortName, src.ShortName, StringComparison.OrdinalIgnoreCase)); 
                if (dst == null) continue;

                if (!string.Equals(dst.TextType, src.TextType, StringComparison.OrdinalIgnoreCase)) continue;

                dst.TextValue = src.TextValue;
            }
        }
    }
    #endregion
}
