/*
 * Edits one custom printing material, PrintingWTDLPL.Instance.CustomMaterial, in an expand panel.
 * It holds the material's names and icon, its printer parameters, a profile selector, the printers
 * it applies to, and a favorites-sorted list of existing materials to copy from. Gaining Focused
 * reloads these from the setup control. Losing it, leaving the panel (ResponseAsync) or exporting
 * writes them back through ApplyChangesAsync. PatchMaterial stores parameter values under the
 * profile key _selectedProfile, and UpdateProfile loads them back. Export trims a JSON copy of the
 * configuration to this material and the chosen printers, zips it and tries to install it.
 * CollectOptionalParameters and RestoreStateAsync save and restore the edit state through history
 * optional data.
 */
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Graphics;
using Dental.Utils.Logic;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using DentalFieldBase = Dental.Utils.WorkTypes.Json.DentalFieldBase;
using WorkTypes = Dental.Utils.WorkTypes;
using Dental.Utils.JSONUtils;

namespace Dental.CAD.ViewModels.Expands
{
    public class CustomMaterialExpand : SizeableVMBase, IExpandVM, Utils.MVVM.ManagedProperties.IPropertyChanged
    {
        /// <summary>
        /// Filled by FillEntriesAsync from the selected printer's export-format fields plus its
        /// "Processing" fields. FilteredParameters and GroupedParameters are built on it, and
        /// PatchMaterial and CollectOptionalParameters compose profile strings from it.
        /// </summary>
        public readonly ObservableCollection<DentalFieldBase> Parameters = new ObservableCollection<DentalFieldBase>();
        /// <summary>
        /// Profiles holds what is shown in the selector; GetProfileNamesAsync fills it together
        /// with _profileShortNames, and UpdateProfile reads _profileShortNames at the same index as
        /// SelectedProfileIndex.
        /// </summary>
        public readonly ObservableCollection<string> Profiles = new ObservableCollection<string>();
        private readonly List<string> _profileShortNames = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Key under which parameter values are stored in the material; null means no profile yet.
        /// PatchMaterial does nothing while it is null, and ApplyChangesAsync gives it a default
        /// first.
        /// </summary>
        private string _selectedProfile = null;
        public readonly PSSetupControl SetupControl;
        /// <summary>
        /// Display and short names of every configured material, used by both collision checks. It
        /// is a plain List, so _takenNamesVersion is the observable input that makes those checks
        /// recompute when it is bumped.
        /// </summary>
        private readonly List<string> _takenNames = new List<string>();
        private readonly Property<int> _takenNamesVersion = new Property<int>();
        /// <summary>
        /// One entry per printer sharing the selected printer's format. The Selected flags decide
        /// which printers receive the material in ApplyChangesAsync and which work types survive in
        /// an export.
        /// </summary>
        public readonly ObservableCollection<PrinterMaterialAssociation> SupportedPrinters = new ObservableCollection<PrinterMaterialAssociation>();

        public readonly UIPropertyC<string> Filtering;
        public readonly FilteredObservableCollection<DentalFieldBase> FilteredParameters;
        public readonly GroupedObservableCollection<DentalFieldBase, string> GroupedParameters;

        public CustomMaterialExpand(PSSetupControl setupControl)
        {
            SetupControl = setupControl;
            DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)));
            ShortName = new UIPropertyC<string>(UID(nameof(ShortName)));
            // Wraps each material in _materials as a ContextedMaterial bound to this view model,
            // to SelectedMaterial and to the shared _favorites set.
            _contextedMaterials = new Contexter<WorkTypes.Json.Material, ViewModelBase, ContextedMaterial>(_materials, this,
                delegate(WorkTypes.Json.Material a, ViewModelBase b)
                {
                    return new ContextedMaterial(a, b, SelectedMaterial, _favorites);
                });

            // Accepts every material but reacts to each item's IsFavorite property. The post-sort
            // puts favorites first, and OrderBy is stable, so [A, B*, C] becomes [B*, A, C].
            FilteredContextedMaterials = new FilteredObservableCollection<ContextedMaterial>(
                new FilteredObservableCollection<ContextedMaterial>.CtorArgs(
                    _ => true,
                    null,
                    new Func<ContextedMaterial, IProperty>[] { m => m.IsFavorite },
                    null,
                    null,
                    l =>
                    {
                        // make 1st position for favorite materials, keep rest positions unchanged
                        var stable = l.OrderBy(m => m.IsFavorite.Value ? 1 : 2).ToList();
                        // The callback returns nothing, so the sorted copy is written back into
                        // the same list it received.
                        l.Clear();
                        l.AddRange(stable);
                    },
                    SelectedMaterial,
                    false),
                this, 
                _contextedMaterials);

            // SelectedMaterialIndex indexes into the filtered result; a change runs
            // OnChangeSelectedMaterialAsync.
            SelectedMaterialIndex = new AsyncUIPropertyS<int>(UID(nameof(SelectedMaterialIndex)), FilteredContextedMaterials.Result.UI.GetCA((enforce, self) => OnChangeSelectedMaterialAsync(), true));
            _materialSelection = FilteredContextedMaterials.Result.UI.BindIndexAndCollectionC(SelectedMaterialIndex, SelectedMaterial);

            // True when the typed display name equals any taken name, ignoring case, unless it
            // equals the selected material's own display name. Example: with taken ["Resin A",
            // "RA"], typing "resin a" gives true, but false while Resin A is the selected
            // material. A material without Data compares as an empty string.
            DisplayNameCollision = new UIPropertyS<bool>(UID(nameof(DisplayNameCollision)), UIAutoCompute.Get(DisplayName, _takenNamesVersion, SelectedMaterial, (n, a, m) =>
                {
                    if (m != null && string.Equals(m.Data?.DisplayName ?? string.Empty, n, StringComparison.OrdinalIgnoreCase))
                        return false;
                    return _takenNames.Any(t => string.Equals(t, n, StringComparison.OrdinalIgnoreCase));
                }));
            // Same rule for the short name. It checks the same combined list, so a short name
            // equal to another material's display name also counts as a collision.
            ShortNameCollision = new UIPropertyS<bool>(UID(nameof(ShortNameCollision)), UIAutoCompute.Get(ShortName, _takenNamesVersion, SelectedMaterial, (n, a, m) =>
            {
                if (m != null && string.Equals(m.Data?.ShortName ?? string.Empty, n, StringComparison.OrdinalIgnoreCase))
                    return false;
                return _takenNames.Any(t => string.Equals(t, n, StringComparison.OrdinalIgnoreCase));
            }));

            // Every index change runs OnChangeSelectedProfileAsync, which saves the current values
            // and then loads the newly chosen profile.
            SelectedProfileIndex = new AsyncUIPropertyS<int>(UID(nameof(SelectedProfileIndex)), Profiles.GetCA((enforce, self) => OnChangeSelectedProfileAsync(), false));
            _profileSelection = Profiles.BindIndexAndCollectionC(SelectedProfileIndex);
            ProfilesCW = new CollectionWatcher<string>(Profiles);

            // Hides the profile setup while the index is -1, which FillEntriesAsync sets when
            // there are no profiles.
            ShowProfileSetup = new UIPropertyS<bool>(UID(nameof(ShowProfileSetup)), UIAutoCompute.Get(SelectedProfileIndex, idx => idx >= 0));

            // True only while neither name collides; it gates ExportCmd.
            var ucond = new Property<bool>(AutoCompute.Get(DisplayNameCollision, ShortNameCollision, (a, b) => !a && !b));

            Focused = new AsyncUIPropertyS<bool>(UID(nameof(Focused)), new AsyncUIPropertyCA<bool>(async delegate (bool enforce, AsyncUIPropertyBase<bool> self)
            {
                if (self.Value)
                {
                    // Entries are rebuilt only when the printer format or the setup control's
                    // selected material differs from the last focus. Refocusing with both
                    // unchanged keeps the user's unsaved edits.
                    var newFormat = SetupControl.GetSelectedPrintersFormat()?.Format ?? EPrintExportFormat.Undefined;
                    var newMaterialShortName = SetupControl.SelectedMaterial.Value?.Data.ShortName ?? string.Empty;
                    if (_lastSelectedFormat != newFormat || _lastMaterial != newMaterialShortName)
                    {
                        // The custom material and the icon are reset before FillEntriesAsync, so
                        // the rebuilt entries start from the material's defaults.
                        PrintingWTDLPL.Instance.ResetCustomMaterial();
                        ResetIconCmd.Execute(null);

                        await FillEntriesAsync();

                        // _lastSelectedFormat changes only in this branch, but _lastMaterial below
                        // is updated on every gain of focus.
                        _lastSelectedFormat = newFormat;
                    }

                    // The copy-from list is refilled on every gain of focus, because printers of
                    // the current format may have changed.
                    await FillMaterialsAsync();

                    _lastMaterial = SetupControl.SelectedMaterial.Value?.Data.ShortName ?? string.Empty;
                }
                else
                {
                    // Losing focus writes the panel's state back into the custom material and the
                    // setup control.
                    await ApplyChangesAsync();
                }

                // The version is bumped with enforce after either branch, so both collision flags
                // recompute against the names FillEntriesAsync may have reloaded.
                _takenNamesVersion.Set(_takenNamesVersion.Value + 1, enforce: true);
            }));

            // Export is enabled only while neither name collides.
            ExportCmd = new AsyncRelayCommand(RCCA(nameof(ExportCmd)), new AsyncRelayCommand.CA(true, ucond), ExportImplAsync);

            Filtering = new UIPropertyC<string>(UID(nameof(Filtering)));

            // Hidden fields never show. A non-empty filter matches, ignoring case, anywhere in
            // "<translated group> <display name>", so "sure t" matches group "Exposure" with field
            // "Time". The filter re-runs whenever Filtering changes.
            FilteredParameters = new FilteredObservableCollection<DentalFieldBase>(
                new FilteredObservableCollection<DentalFieldBase>.CtorArgs(
                    p =>
                    !p.IsHiddenFromUser && (string.IsNullOrEmpty(Filtering.Value) ||
                    (PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(p.GroupShortName) + " " + p.DisplayName).IndexOf(Filtering.Value, StringComparison.InvariantCultureIgnoreCase) != -1),
                    new IProperty[] { Filtering },
                    null,
                    null,
                    null,
                    l =>
                    {
                        // Sorts by translated group name first, then by field display name within
                        // the group.
                        var stable = l.OrderBy(p => PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(p.GroupShortName)).ThenBy(p => p.DisplayName).ToList();
                        l.Clear();
                        l.AddRange(stable);
                    },
                    null,
                    false),
                this,
                Parameters
            );

            ShowSearchFilter = new UIPropertyS<bool>(UID(nameof(ShowSearchFilter)));
            // Recounted on each change of Parameters: 16 visible fields show the search box, 15 do
            // not.
            Parameters.CollectionChanged += (s, e) => ShowSearchFilter.Set(Parameters.Count(p => !p.IsHiddenFromUser) > 15);

            // Groups by translated group name. Fields with no group share the key " ". A field is
            // regrouped when its Ex__GroupShortName property changes.
            GroupedParameters = new GroupedObservableCollection<DentalFieldBase, string>(
                    this, 
                    FilteredParameters,
                    p => string.IsNullOrEmpty(p.GroupShortName) ? " " : PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(p.GroupShortName),
                    new Func<DentalFieldBase, IProperty>[] { p => p.Ex__GroupShortName },
                    null,
                    null,
                    null,
                    null,
                    false,
                    false,
                    true,
                    true
				);

            // Base64 image data for the material icon; null means no icon.
            Icon = new UIPropertyC<string>(UID(nameof(Icon)));

            SetIconCmd = new AsyncRelayCommand(RCCA(nameof(SetIconCmd)), SetIconImplAsync);

            ResetIconCmd = new RelayCommand(RCCA(nameof(ResetIconCmd)), delegate
            {
                Icon.Set(null);
            });

            // Returns the custom material to its defaults and clears the profile state before
            // refilling. Because _selectedProfile is null here, the ApplyChangesAsync at the end
            // of FillEntriesAsync assigns it a default key again.
            ResetCmd = new AsyncRelayCommand(RCCA(nameof(ResetCmd)), async delegate
            {
                PrintingWTDLPL.Instance.ResetCustomMaterial();
                _profileShortNames.Clear();
                _selectedProfile = null;
                // Not awaited; FillEntriesAsync sets the index again once the profiles are
                // reloaded.
                _ = SelectedProfileIndex.SetAsync(-1, false, false);

                ResetIconCmd.Execute(null);
                await FillEntriesAsync();
            });

            // Enabled only while a material is selected in the copy-from list.
            CopyMaterialCmd = new AsyncRelayCommand(RCCA(nameof(CopyMaterialCmd)), new AsyncRelayCommand.CA(true, new Property<bool>(AutoCompute.Get(SelectedMaterial, cm => cm != null))), CopyMaterialImplAsync);
        }

        public IRelayCommand SetIconCmd { get; }

        public IRelayCommand ResetIconCmd { get; }

        public IRelayCommand ResetCmd { get; }

        public IRelayCommand CopyMaterialCmd { get; }

        private async Task SetIconImplAsync()
        {
            // Cancelling the picker leaves the icon unchanged.
            var f = await DataStorage.PickFileAsync(dialogID: new DialogID(), exts: new List<string>() { ".png", ".jpg", ".jpeg", ".gif" });
            if (f == null)
                return;
            byte[] content = await DataStorage.ReadBinaryFileAsync(f, false, true);
            var result = BitmapHelper.Shrink(content);
            // The picked image is shrunk before storing; if Shrink returns null, the icon is
            // cleared instead.
            Icon.Set(result == null ? null : Convert.ToBase64String(result));
        }

        /// <summary>
        /// Clones the selected material in the configuration and makes the clone the custom
        /// material being edited, then copies its printer choices, names and icon into the panel.
        /// </summary>
        private async Task CopyMaterialImplAsync()
        {
            // Clone material
            var cm = SelectedMaterial.Value;
            if (cm == null)
                return;

            var m = cm.Data;
            if (m == null)
                return;

            var cfg = PrintingWTDLPL.Instance.Item;

            WorkTypes.Json.Configuration.SetCurrent(cfg);
            Guid newId = cfg.CopyMaterial(cm.Data);
            // The clone is looked up by the id CopyMaterial returned. If it is not found, the
            // panel and the custom material stay unchanged.
            var cpy = cfg.Materials.FirstOrDefault(x => x.Id == newId);
            if (cpy == null)
                return;

            PrintingWTDLPL.Instance.CustomMaterial = cpy;

            // Now associate this clone with any printer material associations
            var associatedPrinters = cpy.Configuration.GetWorkTypes().Where(w => w.GetMaterialsAssociated(null).Contains(m)).ToList();

            // Reset all association settings
            var dsts = await SupportedPrinters.FromUIAsync();
            // All flags are cleared first, so only printers associated with the original end up
            // selected.
            foreach (var dst in dsts)
            {
                dst.Selected.Set(false);
            }

            // Set the new association settings
            foreach (var p in associatedPrinters)
            {
                // Matches by short name, ignoring case; associated printers without an entry in
                // SupportedPrinters are skipped.
                var dst = dsts.FirstOrDefault(pr => string.Equals(pr.Printer.ShortName, p.ShortName, StringComparison.OrdinalIgnoreCase));
                if (dst == null)
                    continue;

                dst.Selected.Set(true);
            }

            DisplayName.Set(cpy.DisplayName);
            ShortName.Set(cpy.ShortName);
            Icon.Set(cpy.Image);

            await FillEntriesAsync();
        }

        public ISyncPropertyByType<bool> Active => null;
        public AsyncUIPropertyS<bool> Focused { get; private set; }

        /// <summary>
        /// Loads the custom material's names, the parameter fields of the selected printer, its
        /// profiles and the printers of the same format. It then runs ApplyChangesAsync so the
        /// custom material and the setup control reflect the loaded state.
        /// </summary>
        private async Task FillEntriesAsync()
        {
            var customM = PrintingWTDLPL.Instance.CustomMaterial;

            DisplayName.Set(customM.DisplayName);
            ShortName.Set(customM.ShortName);

            var selectedPrinter = SetupControl.GetSelectedPrinter();
            var selectedFormat = PrintingWTDLPL.GetPrintersFormat(selectedPrinter)?.WorkTypeName;

            // Appends all fields of the selected file format
            var paramsList = new List<DentalFieldBase>();
            paramsList.AddRange(PrintingWTDLPL.GetExportFormatAssociatedDentalFields(selectedPrinter, null, selectedFormat));

            // Appends all processing fields of the selected printer
            paramsList.AddRange(PrintingWTDLPL.GetAssociatedDentalFields(selectedPrinter, null, "Processing"));

            await SetupControl.GetProfileNamesAsync(customM, Profiles, _profileShortNames);
            // The first profile is selected when any exist, otherwise -1, which hides the profile
            // setup.
            await SelectedProfileIndex.SetAsync(Profiles.Any() ? 0 : -1);

            // A restored history profile string is used once: it is cleared here so later refills
            // start from the field defaults.
            var prof = _historyProfile;
            _historyProfile = null;

            // The history values are parsed into the new field objects before they reach
            // Parameters.
            WorkTypes.Json.ProfileUtils.ParseProfileString(prof, paramsList);

            await Parameters.UIAddRangeAsync(paramsList, true);

            var cfg = PrintingWTDLPL.Instance.Item;

            _takenNames.Clear();
            // Both names of every material are taken, with null names stored as empty strings.
            _takenNames.AddRange(cfg.Materials.SelectMany(w => new string[] { w.DisplayName ?? string.Empty, w.ShortName ?? string.Empty }));

            var associatedPrinters = new List<PrinterMaterialAssociation>();
            var formatName = PrintingWTDLPL.GetPrintersFormat(SetupControl.GetSelectedPrinter())?.WorkTypeName;
            var printers = PrintingWTDLPL.Instance.GetPrintersWithFormat(formatName);
            foreach (var printer in printers)
            {
                // The printer with short name "CustomPrinter" is left out of the list.
                if (string.Equals(printer.ShortName, "CustomPrinter", StringComparison.OrdinalIgnoreCase))
                {
                    // drop the customprinter from the see all list
                    continue;
                }

                var pma = new PrinterMaterialAssociation(printer);
                // Only the printer currently chosen in the setup control starts out selected.
                pma.Selected.Set(string.Equals(printer.ShortName, SetupControl.GetSelectedPrinter()?.ShortName, StringComparison.OrdinalIgnoreCase));
                associatedPrinters.Add(pma);
            }
            await SupportedPrinters.UIAddRangeAsync(associatedPrinters, true);

            await ApplyChangesAsync();
        }

        private readonly ObservableCollection<WorkTypes.Json.Material> _materials = new ObservableCollection<WorkTypes.Json.Material>();
        private readonly Dental.Utils.Extensions.IndexCollectionHelperC<Dental.CAD.Logic.PrSt.ContextedMaterial> _materialSelection;
        private readonly Dental.Utils.Extensions.IndexCollectionHelperC<string> _profileSelection;
        public readonly CollectionWatcher<WorkTypes.Json.Material> MaterialsCW;

        private readonly Dental.Utils.MVVM.Contexter<Dental.Utils.WorkTypes.Json.Material, Dental.Utils.MVVM.ViewModelBase, Dental.CAD.Logic.PrSt.ContextedMaterial> _contextedMaterials;
        public readonly Dental.Utils.MVVM.ManagedProperties.Property<Dental.CAD.Logic.PrSt.ContextedMaterial> SelectedMaterial = new Property<ContextedMaterial>();
        private readonly Favorites<Guid> _favorites = new Favorites<Guid>();
        public readonly FilteredObservableCollection<ContextedMaterial> FilteredContextedMaterials;
        public readonly AsyncUIPropertyS<int> SelectedMaterialIndex;

        /// <summary>
        /// Collects the materials of all printers sharing the selected printer's format, leaving
        /// out the "CustomMaterial" placeholder. It orders them by OrderNr, then DisplayNameMUL,
        /// and removes duplicates with Distinct.
        /// </summary>
        private async Task FillMaterialsAsync()
        {
            var formatName = PrintingWTDLPL.GetPrintersFormat(SetupControl.GetSelectedPrinter())?.WorkTypeName;
            var printersWithSameFormat = PrintingWTDLPL.Instance.GetPrintersWithFormat(formatName);
            var materials = printersWithSameFormat.SelectMany(wt => wt.GetMaterialsAssociated(null)).Where(x => !string.Equals(x.ShortName, "CustomMaterial", StringComparison.OrdinalIgnoreCase)).OrderBy(x => string.Equals(x.ShortName, "CustomMaterial", StringComparison.OrdinalIgnoreCase) ? 1 : 0).ThenBy(x => x.OrderNr).ThenBy(x => x.DisplayNameMUL).Distinct().ToArray();
            await _materials.UIAddRangeAsync(materials, true);
        }

        private async Task OnChangeSelectedMaterialAsync() { }

        /// <summary>
        /// Writes the panel into the custom material: it stores profile values, names and icon, and
        /// adds the material to each selected printer. It then reloads the setup control's material
        /// list, selects the material by its new short name and copies the profile index across.
        /// The names must be set before SelectMaterialAsync, which looks the material up by
        /// cMaterial.ShortName.
        /// </summary>
        public async Task ApplyChangesAsync()
        {
            if (_selectedProfile == null)
            {
                // Without a profile the key defaults to the ModelThickness field's text: a field
                // whose text is "100" gives "100". With no such field the key is "Any".
                var heightField = Parameters.FirstOrDefault(p => p.ShortName == "ModelThickness");
                _selectedProfile = heightField == null ? "Any" : heightField.TextValue;
            }

            PatchMaterial();

            var cMaterial = PrintingWTDLPL.Instance.CustomMaterial;
            cMaterial.ShortName = ShortName.Value;
            cMaterial.DisplayName = DisplayName.Value;
            cMaterial.DisplayNameJson = DisplayName.Value;
            cMaterial.ImageHack(Icon.Value);

            var associatedPrinters = (await SupportedPrinters.FromUIAsync()).Where(p => p.Selected.Value).ToArray();
            // The material is only added to the selected printers; this loop removes nothing from
            // unselected ones.
            foreach (var ass in associatedPrinters)
            {
                var printer = ass.Printer;
                printer.AddWorkTypeMaterial(cMaterial);
            }

            await SetupControl.ReloadMaterialListAsync();
            await SetupControl.SelectMaterialAsync(cMaterial.ShortName, false, false);
            await SetupControl.OnChangeSelectedMaterialAsync();

            await SetupControl.SelectedProfileIndex.SetAsync(SelectedProfileIndex.Value, true);
        }

        /// <summary>
        /// Does nothing while _selectedProfile is null. Otherwise it stores two profile strings
        /// under that key. The "Profile" property gets every field outside the "Material" and
        /// "Processing" groups, and "ProcessingSetup" gets the "Processing" fields; "Material"
        /// fields go into neither. Group names are compared ignoring case.
        /// </summary>
        private void PatchMaterial()
        {
            if (_selectedProfile != null)
            {
                // identifying string for profile information
                string profile = WorkTypes.Json.ProfileUtils.ComposeProfileString(Parameters.Where(p => !string.Equals(p.GroupShortName, "Material", StringComparison.OrdinalIgnoreCase) && !string.Equals(p.GroupShortName, "Processing", StringComparison.OrdinalIgnoreCase)).ToArray(), true);
                string parameterProfile = WorkTypes.Json.ProfileUtils.ComposeProfileString(Parameters.Where(p => string.Equals(p.GroupShortName, "Processing", StringComparison.OrdinalIgnoreCase)).ToArray(), true);

                var customM = PrintingWTDLPL.Instance.CustomMaterial;
                PrintingWTDLPL.PatchMaterialProperty(customM, "Profile", _selectedProfile, profile);
                PrintingWTDLPL.PatchMaterialProperty(customM, "ProcessingSetup", _selectedProfile, parameterProfile);
            }
        }

        public async Task OnChangeSelectedProfileAsync()
        {
            // The values are saved before UpdateProfile changes _selectedProfile, so they land
            // under the outgoing profile's key.
            PatchMaterial();

            await UpdateProfile();
        }

        public async Task UpdateProfile()
        {
            // An index of -1 or one past _profileShortNames gives null, and nothing is loaded.
            _selectedProfile = SelectedProfileIndex.Value >= 0 && SelectedProfileIndex.Value < _profileShortNames.Count ? _profileShortNames[SelectedProfileIndex.Value] : null;
            if (_selectedProfile != null)
            {
                var cm = PrintingWTDLPL.Instance.CustomMaterial;

                // The ids of the "Profile" and "ProcessingSetup" material properties are used to
                // find the custom material's values for each.
                Guid? profileID = cm?.Configuration.MaterialProperties.FirstOrDefault(p => string.Equals(p.ShortName, "Profile", StringComparison.OrdinalIgnoreCase))?.Id;
                Guid? processingSetupID = cm?.Configuration.MaterialProperties.FirstOrDefault(p => string.Equals(p.ShortName, "ProcessingSetup", StringComparison.OrdinalIgnoreCase))?.Id;

                var appMode = PrintingWTDLPL.Transform(Resources.AppModeProperty.Value);
                var printerID = SetupControl.GetSelectedPrinter()?.ShortName;

                var p1 = cm?.Properties.FirstOrDefault(p => p.MaterialPropertyId == profileID);
                // The profile key is passed in the third position for "Profile" and in the fourth
                // for "ProcessingSetup"; the first value of the first match is taken.
                var p1v = WorkTypes.Json.ProfileUtils.Filter(p1, appMode, _selectedProfile, null, printerID)?.FirstOrDefault()?.Values?.FirstOrDefault();
                var p2 = cm?.Properties.FirstOrDefault(p => p.MaterialPropertyId == processingSetupID);
                var p2v = WorkTypes.Json.ProfileUtils.Filter(p2, appMode, null, _selectedProfile, printerID)?.FirstOrDefault()?.Values?.FirstOrDefault();
                // Both parts are joined with ';' before parsing; if p1v is "a" and p2v is null,
                // the string is "a;".
                var initParams = $"{p1v};{p2v}";
                // parse Profile into bool, number, enumerativeNumber and text
                WorkTypes.Json.ProfileUtils.ParseProfileString(initParams, Parameters);

                var parameters = await Parameters.FromUIAsync();
            }
        }

		/// <summary>
		/// Safes the settings.
		/// </summary>
		public void SaveSettings()
        {
        }

        public async Task OnReactivatingAfterSettingsAsync()
        {
        }

        public async Task RestoreStateAsync(RestoreToolStateMessage e)
        {
            // Both values are written by CollectOptionalParameters; a missing message or entry
            // yields null.
            _historyProfile = e?.OptionalData?.GetSafelyC<string>(nameof(CustomMaterialExpand));
            _selectedProfile = e?.OptionalData?.GetSafelyC<string>(HistoryTagSelectedProfile);

            bool hasHistoryProfile = !string.IsNullOrEmpty(_historyProfile);
            bool hasSelectedProfile = !string.IsNullOrEmpty(_selectedProfile);

            // _selectedProfile is set before this fill, so the ApplyChangesAsync at its end does
            // not replace the restored key with the ModelThickness default.
            if (hasHistoryProfile || hasSelectedProfile)
                await FillEntriesAsync();

            if (hasSelectedProfile)
            {
                // IndexOf is exact and case-sensitive; a profile not in the reloaded list is
                // dropped.
                int idx = _profileShortNames.IndexOf(_selectedProfile);
                if (idx >= 0)
                    await SelectedProfileIndex.SetAsync(idx);
                else
                    _selectedProfile = null;
            }

            if (hasHistoryProfile && _selectedProfile == null)
                PatchMaterial();
        }

        public void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            // Every parameter, hidden ones included, is saved under the class name key, which
            // RestoreStateAsync reads back as _historyProfile.
            parameters.AddOrReplace(nameof(CustomMaterialExpand), WorkTypes.Json.ProfileUtils.ComposeProfileString(Parameters, true));

            if (_selectedProfile != null)
                parameters.AddOrReplace(HistoryTagSelectedProfile, _selectedProfile);
        }

        public Task<bool> ExecuteAsync() => Task.FromResult(true);

        public Task UndoExecuteAsync() => Task.CompletedTask;

        public Task InitializeAsync() => Task.CompletedTask;

        public Task OnHidingAsync() => Task.CompletedTask;

        public Task OnShowingAsync() => Task.CompletedTask;

        /// <summary>
        /// Negating the ordinal comparison sorts expands in descending ExpandType order, so "B"
        /// comes before "A".
        /// </summary>
        private static int CompareExpands(IExpandVM a, IExpandVM b) => -string.Compare(a.ExpandType, b.ExpandType, StringComparison.Ordinal);

        private static readonly Comparer<IExpandVM> Cmp = Comparer<IExpandVM>.Create(CompareExpands);

        /// <summary>
        /// The panel is kept when the setup control's selected material is the current custom
        /// material, matched by short name, or the "CustomMaterial" placeholder; otherwise it is
        /// removed.
        /// </summary>
        public async Task ResponseAsync(PSSetupControl src, ToolViewModelBase root)
        {
            var shortName = (await src.GetSelectedMaterialAsync())?.ShortName;
            bool wasCustom = string.Equals(shortName, PrintingWTDLPL.Instance.CustomMaterial.ShortName, StringComparison.OrdinalIgnoreCase);
            bool isNewCustom = string.Equals(shortName, "CustomMaterial", StringComparison.OrdinalIgnoreCase);
            if (wasCustom || isNewCustom)
            {
                // only replace expand if material is changed
                await root.VisibleExpands.UIRemoveAllAsync((e, _, __) => e == this);
                await root.VisibleExpands.UIAddSortedAsync(this, Cmp);
            }
            else
            {
                // when not replacing, set focus to false, then remove from tools view
                await Focused.SetAsync(false);
                await root.VisibleExpands.UIRemoveAllAsync((e, _, __) => e == this);
            }

            // The reset happens only on switching to the placeholder from another material. With a
            // custom material named "Resin X", choosing "CustomMaterial" gives wasCustom false and
            // isNewCustom true, so it resets.
            if (!wasCustom && isNewCustom)
            {
                // Reset results object from previous Custom Material selection
                PrintingWTDLPL.Instance.ResetCustomMaterial();
            }
        }

        public string ExpandType => "Expand_CustomMaterialExpand";

        public EAppMode? License => null;

        public string ExpandIcon => null;

        public IRelayCommand ExportCmd { get; }

        /// <summary>
        /// Packs the edited material and its selected printers into a ".ziplib" file, suggested as
        /// "&lt;short name&gt;.ziplib". Cancelling the save dialog, or having no temporary folder,
        /// stops before any change is made.
        /// </summary>
        private async Task ExportImplAsync()
        {
            string dn = ShortName.Value;
            string displayName = DisplayName.Value;
            LTSFile f = await DataStorage.PickSaveFileAsync(
                new DialogID(),
                choices: new List<FileTypeChoice>{
                        new FileTypeChoice { Caption = Resources.GetString("Package_FF"), FileTypes = { ".ziplib" } }
                },
                suggestion: dn + ".ziplib");
            if (f == null)
                return;

            LTSFolder dir2 = await DataStorage.TemporaryFolder.GetLTSAsync();
            if (dir2 == null)
                return;

            // Changes are applied first, so the exported copy holds the current edits.
            await ApplyChangesAsync();

            var customM = PrintingWTDLPL.Instance.CustomMaterial;

            // Clear out members to create a "clean" ExportDeps file
            // we do not want to define or delete any other customer's material
            try
            {
                // Each value category's DisplayNameJson is set from DisplayName before
                // serializing.
                customM.Properties.ForEach(p => p.PropertyValueCategories.ForEach(c => c.DisplayNameJson = c.DisplayName));
                // Serializing and deserializing yields a separate Configuration object, which is
                // trimmed below while the live configuration keeps all its entries.
                string ser = JsonConvert.SerializeObject(PrintingWTDLPL.Instance.Item);
                var defs = JsonConvert.DeserializeObject<WorkTypes.Json.Configuration>(ser, new Dental.Utils.JSONUtils.VersionConverter());

                // Fields in groups that RemoveByGroup selects are removed from the copy, for each
                // of the four field kinds.
                var boolDel = defs.Fields.BooleanFields.Where(x => PrintingWTDLPL.Instance.RemoveByGroup(x.GroupShortName)).ToArray();
                foreach (var d in boolDel)
                    defs.RemoveBooleanField(d);
                var numericDel = defs.Fields.NumericFields.Where(x => PrintingWTDLPL.Instance.RemoveByGroup(x.GroupShortName)).ToArray();
                foreach (var d in numericDel)
                    defs.RemoveNumericField(d);
                var enumDel = defs.Fields.NumericEnumerativeFields.Where(x => PrintingWTDLPL.Instance.RemoveByGroup(x.GroupShortName)).ToArray();
                foreach (var d in enumDel)
                    defs.RemoveNumericEnumerativeField(d);
                var textDel = defs.Fields.TextFields.Where(x => PrintingWTDLPL.Instance.RemoveByGroup(x.GroupShortName)).ToArray();
                foreach (var d in textDel)
                    defs.RemoveTextField(d);

                // Every material except the one with the edited short name is removed from the
                // copy.
                var mat2Del = defs.GetMaterials().Where(m => !string.Equals(m.ShortName, dn, StringComparison.OrdinalIgnoreCase)).ToArray();
                foreach (var m2 in mat2Del)
                    defs.RemoveMaterial(m2);

                var printers2Keep = (await SupportedPrinters.FromUIAsync()).Where(p => p.Selected.Value).ToArray();

                // Only work types whose short name matches a selected printer are kept.
                var wt2Del = defs.GetWorkTypes().Where(p1 => printers2Keep.All(p2 => !string.Equals(p1.ShortName, p2.Printer.ShortName, StringComparison.OrdinalIgnoreCase))).ToArray();
                foreach (var wt2 in wt2Del)
                    defs.RemoveWorkType(wt2);

                var thisM = defs.Materials.FirstOrDefault(m => string.Equals(m.ShortName, dn));
                foreach (var p in printers2Keep)
                {
                    var wt = defs.WorkTypes.FirstOrDefault(w => string.Equals(w.ShortName, p.Printer.ShortName, StringComparison.OrdinalIgnoreCase));
                    if (wt == null)
                        continue;

                    // Each kept work type is pointed at the trimmed copy before the material is
                    // attached to it.
                    wt.Configuration = defs;
                    wt.AddWorkTypeMaterial(thisM);
                }

                // The package is laid out as Packing/Platforms/Printing inside the temporary
                // folder, and the Packing folder is zipped.
                dir2 = await dir2.CreateFolderAsync("Packing");

                try
                {
                    var dir4 = await dir2.CreateFolderAsync("Platforms", CreationCollisionOption.OpenIfExists);
                    var dir5 = await dir4.CreateFolderAsync("Printing", CreationCollisionOption.OpenIfExists);
                    // write package definition file
                    await DataStorage.WriteFileAsync(@this: dir5, file: dn + Constants.WORKTYPE_DEFINITION_EXTENSION, content: JsonConvert.SerializeObject(defs, Newtonsoft.Json.Formatting.None));

                    // The version header records the running app package's version next to the
                    // definition file.
                    var version = Windows.ApplicationModel.Package.Current.Id.Version;
                    var lplHeader = new LPLHeader()
                    {
                        DisplayName = displayName,
                        Modes = "PRS",
                        Major = version.Major,
                        Minor = version.Minor,
                        Build = version.Build,
                        Revision = version.Revision
                    };
                    await DataStorage.WriteFileAsync(@this: dir5, file: dn + Constants.WORKTYPE_DEFINITION_EXTENSION + ".version.json", content: JsonConvert.SerializeObject(lplHeader));

                    await dir2.ZipAsync(f.Path);
                }
                finally
                {
                    // The temporary folder is deleted whether or not zipping succeeded; a failed
                    // delete is ignored.
                    try
                    {
                        await dir2.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // Whether or not packing succeeded, the live custom material goes back to the
                // "CustomMaterial" placeholder name, the localized display name and no icon.
                customM.ShortName = "CustomMaterial";
                customM.DisplayName = Resources.GetString("CustomMaterial_DisplayName");
                customM.ImageHack(string.Empty);
            }

            // Try installing the package on this client
            var dataService = LocalCacheDataService.Instance;
            // Installation is attempted only when no exception escaped above; on success it
            // refreshes data and reactivates the setup control.
            if (await dataService.InstallPackageAsync(f))
            {
                await App.Current.MainViewModel.FocusToTabAsync(0);
                await dataService.TriggerUpdateAsync();
                // Trigger "Active" to notify e.g. SetupControl "OnReactivatingAfterSettingsAsync"
                await SetupControl.OnReactivatingAfterSettingsAsync();
            }
        }

        public readonly UIPropertyC<string> DisplayName;
        public readonly UIPropertyC<string> ShortName;
        public readonly UIPropertyS<bool> ShortNameCollision;
        public readonly UIPropertyS<bool> DisplayNameCollision;
        public readonly AsyncUIPropertyS<int> SelectedProfileIndex;
        public readonly CollectionWatcher<string> ProfilesCW;
        public readonly UIPropertyS<bool> ShowProfileSetup;

        /// <summary>
        /// Optional data key for the selected profile, paired with the class-name key used for the
        /// parameter string.
        /// </summary>
        private const string HistoryTagSelectedProfile = "CMSelectedProfile";
        private string _historyProfile;
        public readonly UIPropertyS<bool> ShowSearchFilter;

        public readonly UIPropertyC<string> Icon;

        /// <summary>
        /// Format and material short name seen at the last gain of focus, compared there to decide
        /// whether to rebuild the entries.
        /// </summary>
        private EPrintExportFormat _lastSelectedFormat = EPrintExportFormat.Undefined;
        private string _lastMaterial = string.Empty;
    }
}
