/*
 * A view model that edits a single custom printer definition: when the panel gains focus it loads
 * the printer's "Printer" and "Processing" fields, any pending history profile and the fields and
 * materials tied to the chosen supported format. When focus is lost it writes the edited values
 * back into the printer configuration and stored parameters, then resyncs the setup control.
 * Changing the "SupportedFormat" field reloads the format-dependent fields and materials. Export
 * renames the printer for a while, packs a trimmed copy of the configuration into a ".ziplib"
 * archive, restores the built-in names and installs the package. Reset clears every field override
 * and reloads. Name collisions against existing work types gate the export command.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using ColorCode;
using System.Runtime.CompilerServices;
using Dental.Utils.Managing;
using Dental.CAD.ViewModels.PrSt;
using Dental.VisLib;
using Windows.ApplicationModel;
using Windows.UI;
using Microsoft.UI;
using Dental.Utils.JSONUtils;

namespace Dental.CAD.ViewModels.Expands
{
    public class CustomPrinterExpand: SizeableVMBase, IExpandVM
    {
        /// <summary>
        /// Setup panel that owns this expand; it is told to refresh after changes are applied and
        /// after an exported package is installed.
        /// </summary>
        public readonly PSSetupControl SetupControl;

        /// <summary>
        /// Source list of editable fields; the filtered and grouped views below are built on top of
        /// it.
        /// </summary>
        public readonly ObservableCollection<DentalFieldBase> Parameters = new ObservableCollection<DentalFieldBase>();
        
        public readonly UIPropertyC<string> Filtering;
        
        /// <summary>
        /// Shows only fields not hidden from the user whose "group short display" text contains the
        /// filter text, case-insensitively; e.g. filter "temp" keeps a field whose ShortName is
        /// "LayerTemp".
        /// </summary>
        public readonly FilteredObservableCollection<DentalFieldBase> FilteredParameters;
        
        public readonly GroupedObservableCollection<DentalFieldBase, string> GroupedParameters;

        public CustomPrinterExpand(PSSetupControl setupControl)
        {
            SetupControl = setupControl;
            
            DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)));
            ShortName = new UIPropertyC<string>(UID(nameof(ShortName)));
            // Re-evaluated whenever the name or the version counter changes; since _takenNames is
            // a plain list, bumping the counter is what forces a recompute after the list is
            // refilled or cleared.
            DisplayNameCollision = new UIPropertyS<bool>(UID(nameof(DisplayNameCollision)), UIAutoCompute.Get<bool, string, int>(DisplayName, _takenNamesVersion, (n, _) => _takenNames.Any(t => string.Equals(t, n, StringComparison.OrdinalIgnoreCase))));
            ShortNameCollision = new UIPropertyS<bool>(UID(nameof(ShortNameCollision)), UIAutoCompute.Get<bool, string, int>(ShortName, _takenNamesVersion, (n, _) => _takenNames.Any(t => string.Equals(t, n, StringComparison.OrdinalIgnoreCase))));
            // True only when neither the display name nor the short name matches a taken name; it
            // feeds the export command's arguments.
            var noCollision = new Property<bool>(AutoCompute.Get<bool, bool, bool>(DisplayNameCollision, ShortNameCollision, (a, b) => !a && !b));
            // Gaining focus loads the entries and hooks the format handler; losing focus saves and
            // unhooks. Each branch looks the field up again because Parameters may have been
            // rebuilt in between.
            Focused = new AsyncUIPropertyS<bool>(UID(nameof(Focused)), new AsyncUIPropertyCA<bool>(async (enforce, self) =>
            {
                if (self.Value)
                {
                    await FillEntriesAsync();
                    var supportedFormat = Parameters.FirstOrDefault(p => p.ShortName == "SupportedFormat");
                    if (supportedFormat != null)
                        supportedFormat.FieldValueChanged += OnSupportedFormatChanged;
                }
                else
                {
                    // Saves before the handler is removed and the taken names are cleared, so
                    // collisions read false while the panel is not focused.
                    await ApplyChangesAsync();
                    var supportedFormat = Parameters.FirstOrDefault(p => p.ShortName == "SupportedFormat");
                    if (supportedFormat != null)
                        supportedFormat.FieldValueChanged -= OnSupportedFormatChanged;
                    _takenNames.Clear();
                }
                // Bumped on both branches so both collision flags recompute against the updated
                // list.
                _takenNamesVersion.Set(_takenNamesVersion.Value+1);
            }));

            ExportCmd = new AsyncRelayCommand(RCCA(nameof(ExportCmd)), new AsyncRelayCommand.CA(true, noCollision), ExportImplAsync);

            Filtering = new UIPropertyC<string>(UID(nameof(Filtering)));
            FilteredParameters = new FilteredObservableCollection<DentalFieldBase>(
                new FilteredObservableCollection<DentalFieldBase>.CtorArgs(p => !p.IsHiddenFromUser && (string.IsNullOrEmpty(Filtering.Value) || (p.GroupShortName + " " + p.ShortName + " " + p.DisplayName).IndexOf(Filtering.Value, StringComparison.InvariantCultureIgnoreCase) != -1), new IProperty[] { Filtering },
                    orderAfter: l =>
                    {
                        // false sorts before true, so "SupportedFormat" always comes first, then
                        // fields by translated group name, then by display name.
                        var a = l.OrderBy(p => p.ShortName != "SupportedFormat").ThenBy(p => PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(p.GroupShortName)).ThenBy(p => p.DisplayName).ToList();
                        // The ordered copy is put back into the same list because orderAfter works
                        // in place.
                        l.Clear();
                        l.AddRange(a);
                    }
                ), this, Parameters);
            ShowSearchFilter = new UIPropertyS<bool>(UID(nameof(ShowSearchFilter)));
            // The search box is shown only when more than 20 visible fields exist; with 20 or
            // fewer it stays hidden.
            Parameters.CollectionChanged += (s, e) => ShowSearchFilter.Set(Parameters.Count(p => !p.IsHiddenFromUser)>20);
            var j = this;
            var k = FilteredParameters;
            // Groups by translated group name, with a single space as the key for fields that have
            // no group; a change of a field's group short name moves it between groups.
            GroupedParameters = new GroupedObservableCollection<DentalFieldBase, string>(j, k, o => string.IsNullOrEmpty(o.GroupShortName)?" ":PrintingWTDLPL.Instance.Item.GetGroupAttributeTranslation(o.GroupShortName),new Func<DentalFieldBase, IProperty>[] { p => p.Ex__GroupShortName });
            ResetCmd = new AsyncRelayCommand(RCCA(nameof(ResetCmd)), null, ResetImplAsync);
        }

        /// <summary>
        /// Not awaited, so the field's change event returns at once while the reload runs in the
        /// background.
        /// </summary>
        private void OnSupportedFormatChanged(object a, DentalFieldBase field)
        {
            Task.Run(async () => await FillFormatRelatedEntriesAsync());
        }

        /// <summary>
        /// Replaces the format-specific fields and the material choices with those for the
        /// currently selected supported format.
        /// </summary>
        private async Task FillFormatRelatedEntriesAsync()
        {
            // Limpiar entradas relacionadas con el formato anterior
            await Parameters.UIRemoveAllAsync((o, _, _) => _customParameters.Any(item => item.ShortName == o.ShortName));
            // The old format's fields are dropped before the null check, so with no
            // "SupportedFormat" field the previous custom fields are removed and nothing is added
            // back.
            _customParameters.Clear();

            var formatParameter = Parameters.FirstOrDefault(p => p.ShortName == "SupportedFormat");
            if (formatParameter == null)
                return;

            string formatName = formatParameter.TextValue;

            var core = PrintingWTDLPL.Instance;

            // Updates the configuration's custom fields for the new format before they are read
            // from the custom printer below.
            core.UpdateCustomFields(core.Item, formatName);

            var customPrinter = PrintingWTDLPL.Instance.CustomPrinter;
            
            // Remembered in _customParameters so the next format change can remove exactly these
            // fields by ShortName.
            _customParameters.AddRange(PrintingWTDLPL.GetExportFormatAssociatedDentalFields(customPrinter, null, formatName));
            await Parameters.UIAddRangeAsync(_customParameters, false);

            var l2 = new List<PrinterMaterialAssociation>();

            IEnumerable<WorkType> printersWithSameFormat = core.GetPrintersWithFormat(formatName);

            // Materials from every printer sharing the format, deduplicated by Id with the first
            // occurrence kept; e.g. two printers both listing Id 7 give one entry.
            var materialsWithSuitedFormat = printersWithSameFormat
                .SelectMany(pr => pr.GetMaterialsAssociated())
                .GroupBy(material => material.Id)
                .Select(group => group.First())
                .ToList();

            foreach (var material in materialsWithSuitedFormat)
            {
                // Material "CustomMaterial" must not be shown
                if (material.ShortName.Equals("CustomMaterial", StringComparison.OrdinalIgnoreCase))
                    continue;

                var pma = new PrinterMaterialAssociation(material);
                l2.Add(pma);
            }

            await SupportedMaterials.UIAddRangeAsync(l2, true);
        }

        public readonly UIPropertyC<string> DisplayName;
        
        public readonly UIPropertyC<string> ShortName;
        
        public readonly UIPropertyS<bool> ShortNameCollision;
        
        public readonly UIPropertyS<bool> DisplayNameCollision;
        
        /// <summary>
        /// Profile string handed over by RestoreStateAsync; FillEntriesAsync applies it once and
        /// then clears it.
        /// </summary>
        private string _historyProfile;
        
        public readonly UIPropertyS<bool> ShowSearchFilter;
        
        #region IExpandVM implementation
        public Task InitializeAsync() => Task.CompletedTask;
        public Task OnHidingAsync() => Task.CompletedTask;
        public Task OnShowingAsync() => Task.CompletedTask;
        public Task RestoreStateAsync(RestoreToolStateMessage e)
        {
            // Missing message or missing data leaves null, which FillEntriesAsync passes to the
            // profile parser.
            _historyProfile = e?.OptionalData?.GetSafelyC<string>("CustomPrinterExpand");
            return Task.CompletedTask;
        }
        public void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            // Stored under the same key RestoreStateAsync reads; Dictionary.Add throws if the key
            // is already present.
            parameters.Add("CustomPrinterExpand", ProfileUtils.ComposeProfileString(Parameters, true));
        }
        public Task<bool> ExecuteAsync() => Task.FromResult(true);
        public Task UndoExecuteAsync() => Task.CompletedTask;
        public void SaveSettings()
        {
            
        }
        public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;
        #endregion
        
        #region Properties required
        public ISyncPropertyByType<bool> Active => null;
        #endregion
        
        public AsyncUIPropertyS<bool> Focused { get; }

        public string ExpandType => "Expand_CustomPrinterExpand";
        public EAppMode? License => null;
        public string ExpandIcon => null;
        
        /// <summary>
        /// Display and short names of every work type in the configuration, filled on focus and
        /// cleared on unfocus.
        /// </summary>
        private readonly List<string> _takenNames = new List<string>();
        
        /// <summary>
        /// Version counter watched by the collision flags; its value itself is unused.
        /// </summary>
        private readonly Property<int> _takenNamesVersion = new Property<int>();
        
        /// <summary>
        /// Loads the printer's names into the name boxes, builds the field list from the "Printer"
        /// and "Processing" groups and overlays the pending history profile before publishing the
        /// list.
        /// </summary>
        private async Task FillEntriesAsync()
        {
            var core = PrintingWTDLPL.Instance;
            var p = core.CustomPrinter;
            var cfg = core.Item;
            
            var l = new List<DentalFieldBase>();
                
            DisplayName.Set(p.DisplayName);
            ShortName.Set(p.ShortName);
            l.AddRange(PrintingWTDLPL.GetAssociatedDentalFields(p, null, "Printer"));
            l.AddRange(PrintingWTDLPL.GetAssociatedDentalFields(p, null, "Processing"));
            var h = _historyProfile;
            // Cleared before parsing so a later refill, such as a reset, does not reapply the same
            // history.
            _historyProfile = null;
            ProfileUtils.ParseProfileString(h, l, null, null, null, null);

            await Parameters.UIAddRangeAsync(l, true);
            // Runs after the base fields are published so that the "SupportedFormat" field it
            // reads is already in Parameters.
            await FillFormatRelatedEntriesAsync();
            
            _takenNames.Clear();
            // Null names become empty strings so the case-insensitive comparisons in the collision
            // checks never receive null.
            _takenNames.AddRange(cfg.WorkTypes.SelectMany(w=>new[]{w.DisplayName?? string.Empty, w.ShortName?? string.Empty}));
        }
        
        /// <summary>
        /// Copies each field's edited value into the printer's matching field as its work type
        /// value, replaces the stored parameter copy, rewrites the material list, then syncs the
        /// configuration.
        /// </summary>
        private async Task ApplyChangesAsync()
        {
            var printer = PrintingWTDLPL.Instance.CustomPrinter;
            var core = PrintStudioCore.Instance;
            var converter = new IDentalFieldJSON();
            foreach (var param in Parameters)
            {
                if (param is DentalNumericField numericField)
                {
                    // Only the first field with a matching ShortName is updated; fields with no
                    // match on the printer are skipped.
                    var original = printer.GetNumericFieldsAssociated(EOverrideFilter.All, null, numericField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        printer.Configuration.UpdateNumericLink(printer, new NumericField(original) { WorkTypeValue = numericField.DefaultValue });
                    }
                }

                if (param is DentalBooleanField booleanField)
                {
                    var original = printer.GetBooleanFieldsAssociated(EOverrideFilter.All, null, booleanField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        printer.Configuration.UpdateBooleanLink(printer, new BooleanField(original) { WorkTypeValue = booleanField.DefaultValue });
                    }
                }

                if (param is DentalTextField textField)
                {
                    var original = printer.GetTextFieldsAssociated(EOverrideFilter.All, null, textField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        printer.Configuration.UpdateTextLink(printer, new TextField(original) { WorkTypeValue = textField.DefaultValueObject });
                    }
                }

                if (param is DentalNumericEnumerativeField numericEnumField)
                {
                    var original = printer.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.All, null, numericEnumField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        printer.Configuration.UpdateNumericEnumerativeLink(printer, new NumericEnumerativeField(original) { WorkTypeValue = numericEnumField.DefaultValueObject });
                    }
                }

                // Only parameters already stored in the core are replaced; new ones are not added.
                var storedP = core.Parameters.FirstOrDefault(px => string.Equals(px.ShortName, param.ShortName, StringComparison.Ordinal));
                if (storedP != null)
                {
                    // Removal by reference drops just the entry found above.
                    core.Parameters.RemoveAll(px => px == storedP);
                    // A JSON round-trip through the field converter stores an independent object,
                    // so later edits in the UI do not change the stored parameter.
                    var json = JsonConvert.SerializeObject(param, converter);
                    var copy = JsonConvert.DeserializeObject<IDentalField>(json, converter);
                    core.Parameters.Add(copy);
                }
            }
            var materialAssociations = (await SupportedMaterials.FromUIAsync()).Where(p => p.Selected.Value).ToArray();
            // Every associated material except "CustomMaterial" is removed, then only the selected
            // ones are added back, so deselected materials drop out.
            foreach (var m in printer.GetMaterialsAssociated().Where(m => m.ShortName != "CustomMaterial"))
            {
                printer.RemoveWorkTypeMaterial(m);
            }
            foreach (var ma in materialAssociations)
            {
                printer.AddWorkTypeMaterial(ma.Material);
            }
            core.ResetPlateTexture();
            await core.SyncConfigurationAsync();
            await SetupControl.OnChangeSelectedPrinterAsync();
        }

        public IRelayCommand ExportCmd { get; }
        
        /// <summary>
        /// The user picks the output file first; a cancelled dialog or a missing temporary folder
        /// ends the export before anything is saved or renamed.
        /// </summary>
        private async Task ExportImplAsync()
        {
            var core = PrintStudioCore.Instance;
            
            var shortName = ShortName.Value;
            var displayName = DisplayName.Value;
            var output = await DataStorage.PickSaveFileAsync(new DialogID(0), new List<FileTypeChoice> { new FileTypeChoice { Caption = Resources.GetString("Package_FF"), FileTypes = { ".ziplib" } } }, shortName + ".ziplib");
            if (output == null)
                return;
            var srcFolder = await DataStorage.TemporaryFolder.GetLTSAsync();
            if (srcFolder == null)
                return;
            
            // Saves the current edits so the serialized configuration includes them.
            await ApplyChangesAsync();
            

            var customPrinter = PrintingWTDLPL.Instance.CustomPrinter;
            try
            {
                // The live custom printer is renamed while the copy is made; the outer finally
                // restores the built-in names even when packing fails.
                customPrinter.ShortName = shortName;
                customPrinter.DisplayName = displayName;
                customPrinter.DisplayNameJson = displayName;
                var temp = JsonConvert.SerializeObject(PrintingWTDLPL.Instance.Item);
                var copy = JsonConvert.DeserializeObject<Configuration>(temp, new VersionConverter());
                // Since the printer was just renamed, it is the only work type whose name matches
                // and it survives this pass; every other work type is removed from the copy.
                var printers2Delete = copy.GetWorkTypes().Where(p => !string.Equals(p.ShortName, shortName, StringComparison.OrdinalIgnoreCase)).ToArray();
                foreach (var p in printers2Delete)
                {
                    copy.RemoveWorkType(p);
                }

                var l = (await SupportedMaterials.FromUIAsync()).ToList();

                var materials2Keep = l.Where(p => p.Selected.Value).ToArray();
                // Keeps only materials whose ShortName matches a selected association, compared
                // case-insensitively.
                var materials2Delete = copy.GetMaterials().Where(m1 => materials2Keep.All(m2 => !string.Equals(m1.ShortName, m2.Material.ShortName, StringComparison.OrdinalIgnoreCase))).ToArray();
                foreach (var m in materials2Delete)
                {
                    copy.RemoveMaterial(m);
                }
                foreach (var m in materials2Keep)
                {
                    customPrinter.AddWorkTypeMaterial(m.Material);
                }

                // Any leftover "Packing" folder from a previous export is replaced.
                srcFolder = await srcFolder.CreateFolderAsync("Packing", CreationCollisionOption.ReplaceExisting);
                try
                {
                    // The archive holds Platforms/Printing/<shortName> plus the definition
                    // extension and a ".version.json" header carrying the app package version and
                    // the "PRS" mode.
                    var subFolder = await srcFolder.CreateFolderAsync("Platforms");
                    subFolder = await subFolder.CreateFolderAsync("Printing");
                    await DataStorage.WriteFileAsync(subFolder, shortName + Constants.WORKTYPE_DEFINITION_EXTENSION, JsonConvert.SerializeObject(copy), UnicodeEncoding.Utf8);
                    var version = Package.Current.Id.Version;
                    var header = new LPLHeader { DisplayName = displayName, Modes = "PRS", Major = version.Major, Minor = version.Minor, Build = version.Build, Revision = version.Revision };
                    await DataStorage.WriteFileAsync(subFolder, shortName + Constants.WORKTYPE_DEFINITION_EXTENSION + ".version.json", JsonConvert.SerializeObject(header), UnicodeEncoding.Utf8);
                    await srcFolder.ZipAsync(output.Path);
                }
                finally
                {
                    // Failure to delete the temporary folder is swallowed so it neither hides a
                    // packing error nor blocks the name restore.
                    try
                    {
                        await srcFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
            finally
            {
                customPrinter.ShortName = "CustomPrinter";
                customPrinter.DisplayName = Resources.GetString("CustomPrinter_DisplayName");
            }
            LocalCacheDataService local = LocalCacheDataService.Instance;
            // After a successful install the app returns to the first tab, refreshes its cache and
            // selects the new printer by its short name.
            if (await local.InstallPackageAsync(output))
            {
                await App.Current.MainViewModel.FocusToTabAsync(0);
                await local.TriggerUpdateAsync();
                await core.PrinterShortName.SetAsync(shortName);
                await SetupControl.OnReactivatingAfterSettingsAsync();
            }
        }
        public IRelayCommand ResetCmd { get; }

        /// <summary>
        /// Sets every matching field's work type value back to null, clearing the overrides on the
        /// printer, then rebuilds the entries.
        /// </summary>
        private async Task ResetImplAsync()
        {
            var p = PrintingWTDLPL.Instance.CustomPrinter;
            foreach (var param in Parameters)
            {
                if (param is DentalNumericField numericField)
                {
                    var original = p.GetNumericFieldsAssociated(EOverrideFilter.All, null, numericField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        p.Configuration.UpdateNumericLink(p, new NumericField(original) { WorkTypeValue = null });
                    }
                }

                if (param is DentalBooleanField booleanField)
                {
                    var original = p.GetBooleanFieldsAssociated(EOverrideFilter.All, null, booleanField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        p.Configuration.UpdateBooleanLink(p, new BooleanField(original) { WorkTypeValue = null });
                    }
                }

                if (param is DentalTextField textField)
                {
                    var original = p.GetTextFieldsAssociated(EOverrideFilter.All, null, textField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        p.Configuration.UpdateTextLink(p, new TextField(original) { WorkTypeValue = null });
                    }
                }

                if (param is DentalNumericEnumerativeField numericEnumField)
                {
                    var original = p.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.All, null, numericEnumField.ShortName).ToArray().FirstOrDefault();
                    if (original != null)
                    {
                        p.Configuration.UpdateNumericEnumerativeLink(p, new NumericEnumerativeField(original) { WorkTypeValue = null });
                    }
                }
            }

            var oldFormat = Parameters.FirstOrDefault(x => x.ShortName == "SupportedFormat");
            if (oldFormat != null)
                oldFormat.FieldValueChanged -= OnSupportedFormatChanged;
            await FillEntriesAsync();
            if (Focused.Value)
            {
                var newFormat = Parameters.FirstOrDefault(x => x.ShortName == "SupportedFormat");
                if (newFormat != null)
                    newFormat.FieldValueChanged += OnSupportedFormatChanged;
            }
        }

        private static int CompareExpands(IExpandVM a, IExpandVM b)
        {
            // Negated ordinal comparison sorts expands by ExpandType in descending order; e.g.
            // "Expand_B" comes before "Expand_A".
            return -string.Compare(a.ExpandType, b.ExpandType, StringComparison.Ordinal);
        }

        private static readonly Comparer<IExpandVM> Cmp = Comparer<IExpandVM>.Create(CompareExpands);
        
        /// <summary>
        /// Shows this expand only while the selected printer's short name is "CustomPrinter"
        /// (case-insensitive) and hides it otherwise.
        /// </summary>
        public async Task ResponseAsync(PSSetupControl src, ToolViewModelBase root)
        {
            var shortName = src.GetSelectedPrinter()?.ShortName;
            if (string.Equals(shortName, "CustomPrinter", StringComparison.OrdinalIgnoreCase))
            {
                // Removed before the sorted insert so repeated calls never show it twice.
                await root.VisibleExpands.UIRemoveAllAsync((e, _, __) => e == this);
                await root.VisibleExpands.UIAddSortedAsync(this, Cmp);
            }
            else
            {
                // Unfocusing first runs the save path before the expand is removed.
                await Focused.SetAsync(false);
                await root.VisibleExpands.UIRemoveAllAsync((e, _, __) => e == this);
            }
        }

        /// <summary>
        /// Material choices for the current format; the ones selected are applied to the printer
        /// and kept in exported packages.
        /// </summary>
        public readonly ObservableCollection<PrinterMaterialAssociation> SupportedMaterials = new ObservableCollection<PrinterMaterialAssociation>();
        private List<DentalFieldBase> _customParameters = new List<DentalFieldBase>();
    }
}
