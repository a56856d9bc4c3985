/*
 * Manages the printing work-type configuration: it lists the printers (work types) and materials
 * of the loaded configuration, chooses printers for the current app mode, and gathers a printer's
 * fields for export formats. It also maintains a custom printer and a custom material, which are
 * injected into or removed from the configuration according to brand feature flags. The base class
 * supplies Item, the loaded configuration. AfterUpdate, an override of a base-class hook, fills
 * GroupsToCopy and, through UpdateCustomFields, GroupsToKeep; RemoveByGroup later reads both.
 * Traverse results are cached by lower-cased material name until CleanUpAsync clears them, and a
 * change of app mode triggers ForceReload.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.DataServices;
using Dental.Utils.Library.WorkTypes;
using Dental.Utils.Library;
using Dental.Utils.Managing;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.MVVM.ManagedCollections;

namespace Dental.CAD.Logic.PrSt
{
    [Singleton]
    public class PrintingWTDLPL : BaseWTDLPL
    {
        /// <summary>
        /// Short names identifying the custom entries; EnumeratePrinters compares against
        /// CustomPrinterShortName, ignoring case, to sort the custom printer last.
        /// </summary>
        public const string CustomPrinterShortName = "CustomPrinter";
        public const string CustomMaterialShortName = "CustomMaterial";

        /// <summary>
        /// Stays null until AfterUpdate reaches a non-null configuration in BDS mode. RemoveByGroup
        /// enumerates it, so that update must have run before RemoveByGroup is called.
        /// </summary>
        public string[] GroupsToCopy;  // filled out at runtime, based on fieldgroups with no output formats
        /// <summary>
        /// Starts empty and is replaced on each UpdateCustomFields call, so RemoveByGroup can read
        /// it before any update.
        /// </summary>
        public string[] GroupsToKeep = System.Array.Empty<string>();

        /// <summary>
        /// Created once; the same instance is added to or removed from the configuration's
        /// WorkTypes on each update, and its Id is regenerated each time.
        /// </summary>
        private readonly WorkType _customPrinter;
        /// <summary>
        /// Starts as the template object itself; ResetCustomMaterial later replaces it with a copy
        /// that lives in the configuration.
        /// </summary>
        private Material _customMaterial;
        private readonly Material _customMaterialTemplate;
        /// <summary>
        /// Keyed by lower-cased material name and holding misses as well as hits, so a name is
        /// resolved only once until CleanUpAsync runs.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<Material, MaterialProperty[], NumericField[]>> _traversalCache = new();

        public WorkType CustomPrinter => _customPrinter;
        /// <summary>
        /// The first work type in configuration order, regardless of app mode or Requirements, or
        /// null when there are none.
        /// </summary>
        public WorkType AnyPrinter => Item.GetWorkTypes().FirstOrDefault();
        public Material CustomMaterial { get => _customMaterial; set => _customMaterial = value; }

        /// <summary>
        /// Values the base class reads to find, filter and load the printing library.
        /// </summary>
        protected override WorkTypeLibrary GetLibrary() => LibraryLoader.Current.PrinterWorktypeLibrary;
        protected override string GetShortNameFilter() => "Printing";
        protected override bool MergeItems() => true;
        protected override string GetPackageName() => "RALTAREN.Libraries.Platforms";
        protected override string GetLibraryName() => "Platforms";
        protected override string GetSubTypeName() => "Printing";
        protected override EAppMode? GetMode() => EAppMode.BDS;

        public PrintingWTDLPL()
        {
            // Each instance gets fresh Guids, so the custom entries never share an Id with library
            // items; display names come from localized resources.
            _customPrinter = new WorkType { ShortName = CustomPrinterShortName, DisplayName = Dental.Utils.Resources.GetString("CustomPrinter_DisplayName"), Id = Guid.NewGuid() };
            _customMaterialTemplate = new Material { ShortName = CustomMaterialShortName, DisplayName = Dental.Utils.Resources.GetString("CustomMaterial_DisplayName"), Id = Guid.NewGuid() };
            _customMaterial = _customMaterialTemplate;

            // Printer filtering and the custom entries depend on the app mode, so every mode
            // change forces a reload of the configuration.
            Dental.Utils.Resources.ChangeAppModePropertyEvent.Add(() => { ForceReload(); return Task.CompletedTask; });
        }

        /// <summary>
        /// Given a material name, returns the material with its assigned properties and the numeric fields
        /// of the first work type it is associated with
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public Tuple<Material, MaterialProperty[], NumericField[]> Traverse(string s)
        {
            // Reads Item once, so the checks and lookups below all use the same configuration even
            // if the base class swaps it.
            var cfg = Item;

            // This empty result is not cached, so a later call with a loaded configuration still
            // does the full lookup.
            if (cfg == null || string.IsNullOrEmpty(s))
                return new Tuple<Material, MaterialProperty[], NumericField[]>(null, Array.Empty<MaterialProperty>(), Array.Empty<NumericField>());

            // Lower-casing makes the cache case-insensitive: "Resin-A" and "resin-a" share one
            // entry.
            var key = s.ToLowerInvariant();
            // A cached miss is returned too, so a material added later is not found until
            // CleanUpAsync clears the cache.
            if (_traversalCache.TryGetValue(key, out var cached))
                return cached;

            var wtList = cfg.GetWorkTypes();
            Tuple<Material, MaterialProperty[], NumericField[]> result;
            if (wtList != null)
            {
                var baseMat = cfg.GetMaterial(s);
                if (baseMat != null)
                {
                    foreach (var wt in wtList)
                    {
                        // The first work type in GetWorkTypes order whose associated materials
                        // include this material supplies the numeric fields; later matches are
                        // ignored.
                        if (!wt.GetMaterialsAssociated().Contains(baseMat))
                            continue;

                        result = new Tuple<Material, MaterialProperty[], NumericField[]>(
                            baseMat,
                            cfg.GetAssignedPropertiesForMaterial(baseMat).ToArray(),
                            wt.GetNumericFieldsAssociated(EOverrideFilter.All, baseMat).ToArray());
                        // If another thread stored this key first, TryAdd keeps that entry and
                        // this call still returns its own, equally built result.
                        _traversalCache.TryAdd(key, result);
                        return result;
                    }
                }
            }

            // No configured material of that name, or no work type using it: the empty result is
            // cached like a hit.
            result = new Tuple<Material, MaterialProperty[], NumericField[]>(null, Array.Empty<MaterialProperty>(), Array.Empty<NumericField>());
            _traversalCache.TryAdd(key, result);
            return result;
        }

        protected override Task CleanUpAsync()
        {
            // The cache is cleared before the base cleanup, so lookups after a reload are resolved
            // against the new configuration.
            _traversalCache.Clear();
            return base.CleanUpAsync();
        }

        /// <summary>
        /// Transforms appMode into a mode suitable for Printer identification/WTD comparison
        /// DESIGN mode goes to BDS mode
        /// </summary>
        /// <param name="m"></param>
        public static EAppMode Transform(EAppMode m) => m == EAppMode.DESIGN
                                                        || m == EAppMode.DESIGN_URM ||
                                                        m == EAppMode.NULL
                                                            ? EAppMode.BDS
                                                            : m;

        public IReadOnlyList<WorkType> EnumeratePrinters(bool includeHidden = true)
        {
            // DESIGN, DESIGN_URM and NULL become BDS; for example, in DESIGN mode only printers
            // whose Requirements value is BDS are listed.
            var currentAppMode = Transform(Dental.Utils.Resources.AppModeProperty.Value);
            string appModeS = currentAppMode.ToString();
            // A printer qualifies when any of its text fields is named Requirements and that
            // field's override value has a ShortName equal to the mode name, both compared
            // ignoring case. When Item is null, the result is an empty list.
            var printers = Item?.GetSortedWorkTypes()
                ?.Where(wt => wt.GetTextFieldsAssociated(EOverrideFilter.All).Any(f => string.Equals(f.ShortName, "Requirements", StringComparison.OrdinalIgnoreCase) &&
                    (f.GetValueOverride())?.ShortName is { } tShortName &&
                    string.Equals(tShortName, appModeS, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(x => string.Equals(x.ShortName, CustomPrinterShortName, StringComparison.OrdinalIgnoreCase) ? 1 : 0)
                .ThenBy(x => x.OrderNr)
                .ToList() ?? new List<WorkType>();

            // Hidden printers are removed only after sorting, so the relative order of the
            // remaining printers is unchanged.
            return includeHidden ? printers : printers.Where(h => !h.IsHidden).ToList();
        }

        /// <summary>
        /// Returns the first printer matching the given short name filtered to the current app mode.
        /// Falls back to the first printer in `Requirements = current mode`, then to any printer.
        /// </summary>
        /// <param name="printerShortName"></param>
        /// <param name="includeHidden"></param>
        public WorkType GetDefaultPrinter(string printerShortName, bool includeHidden = true)
        {
            // The mode is transformed exactly as in EnumeratePrinters, so the candidate list and
            // the default test agree on the mode name.
            var currentAppMode = Dental.Utils.Resources.AppModeProperty.Value;
            var sanitisedMode = Transform(currentAppMode);
            var wtdCmp = StringComparison.OrdinalIgnoreCase;
            string appModeS = sanitisedMode.ToString();
            var printers = EnumeratePrinters(includeHidden);
            // Unlike EnumeratePrinters, this test reads the override's Value, not its ShortName,
            // when picking the default printer.
            var defaultPrinter = printers.FirstOrDefault(pr => pr.GetTextFieldsAssociated(EOverrideFilter.All).Any(p => string.Equals(p.ShortName, "Requirements", wtdCmp) &&
                string.Equals(p.GetValueOverride()?.Value, appModeS, wtdCmp)));
            // Precedence: exact short-name match (ignoring case), then the Requirements default,
            // then the first listed printer. The result is null only when the list is empty.
            var selectedPrinter = printers.FirstOrDefault(pr => string.Equals(pr.ShortName, printerShortName, wtdCmp)) ??
                                  defaultPrinter ??
                                  printers.FirstOrDefault(); // last resort
            return selectedPrinter;
        }

        /// <summary>
        /// Returns printer matching given name from printing worktype configuration loaded into memory
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns>WorkType</returns>
        public WorkType GetPrinter(string printerName)
        {
            // The first lookup searches every work type, with no mode filter, and matches the name
            // with case-sensitive ordinal comparison.
            var heap = Item?.GetWorkTypes().FirstOrDefault(wtg => string.Equals(wtg.ShortName, printerName));
            if (heap != null)
                return heap;

            // Uses the raw app mode without Transform, so DESIGN does not map to BDS
            // here, unlike in EnumeratePrinters.
            string appMode = Dental.Utils.Resources.AppModeProperty.Value.ToString();
            // If no printer matches the mode's Requirements, the first work type is returned; null
            // results only when Item is null or holds no work types.
            return Item?.GetWorkTypes().FirstOrDefault(f => f.GetTextFieldsAssociated(EOverrideFilter.All).Any(p =>
                    string.Equals(p.ShortName, "Requirements", StringComparison.OrdinalIgnoreCase) &&
                    (p.GetValueOverride())?.ShortName is { } tShortName &&
                    string.Equals(tShortName, appMode, StringComparison.OrdinalIgnoreCase))) ??
                   Item?.GetWorkTypes().FirstOrDefault();
        }

        /// <summary>
        /// filter printers that support given format
        /// </summary>
        /// <param name="formatName"></param>
        /// <returns>List of WorkType</returns>
        public IEnumerable<WorkType> GetPrintersWithFormat(string formatName)
        {
            // The query is lazy, so EnumeratePrinters and the format lookup run again on each
            // enumeration. Printers named exactly "Standard" are excluded, and a printer without a
            // resolvable format is skipped.
            return EnumeratePrinters()
                .Where(pr => pr.ShortName != "Standard" && GetPrintersFormat(pr) is { } format && format.WorkTypeName.Equals(formatName, StringComparison.OrdinalIgnoreCase));
        }

        public static PrintFileFormat? GetPrintersFormat(WorkType printer)
        {
            if (printer == null)
                return null;

            // Materialized once, so the emptiness check and the search below do not enumerate the
            // fields twice.
            var tFields = printer.GetTextFieldsAssociated(EOverrideFilter.All).ToArray();
            if (!tFields.Any())
                return null;

            // at the printer, a single property only needed => the Format the printer 'expects'
            var dataFormat = tFields.FirstOrDefault(p => p.ShortName.Equals("SupportedFormat"));
            // The field name "SupportedFormat" is matched case-sensitively; a printer without that
            // field has no format.
            if (dataFormat == null)
                return null;
            string formatName = new DentalTextField(dataFormat).TextValue;
            // Matches the text value against each known format's WorkTypeName, ignoring case;
            // yields null when the factory has no format list or none matches.
            var format = FormatFactory.Instance.Formats?.FirstOrDefault(f => formatName.Equals(f.WorkTypeName, StringComparison.InvariantCultureIgnoreCase));
            return format;
        }

        /// <summary>
        /// get the printer's fields associated with printer-exported formats
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="material"></param>
        /// <param name="formatName"></param>
        /// <returns></returns>
        public static List<DentalFieldBase> GetExportFormatAssociatedDentalFields(Dental.Utils.WorkTypes.Json.WorkType printer, Dental.Utils.WorkTypes.Json.Material material, string formatName)
        {
            List<DentalFieldBase> dfb = new();
            // A null or empty format name returns an empty list without touching the
            // configuration.
            if (string.IsNullOrEmpty(formatName)) return dfb;

            // Groups come from the singleton's loaded configuration, not from the printer's own
            // configuration.
            var config = Instance.Item;
            var groups = config.GetGroupAttributes();
            // OutputFormats is split on semicolons and compared token by token, ignoring case:
            // "STL;3MF" matches "stl", while a token with surrounding spaces such as " STL" does
            // not.
            var format = groups.Where(g => g.OutputFormats.Split(";").Any(token => string.Equals(token, formatName, StringComparison.OrdinalIgnoreCase)));
            foreach (var g in format)
            {
                // Fields from several groups are appended in group order; duplicate removal
                // happens only within each per-group call, not across groups.
                dfb.AddRange(GetAssociatedDentalFields(printer, material, g.ShortName));
            }

            return dfb;
        }

        /// <summary>
        /// get the printer's fields under a given fieldgroup optionally; passing null for 'group' - get everything
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="material"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public static List<DentalFieldBase> GetAssociatedDentalFields(Dental.Utils.WorkTypes.Json.WorkType printer, Dental.Utils.WorkTypes.Json.Material material, string group)
        {
            // The result holds the four field kinds in a fixed order: text, boolean, numeric,
            // numeric enumerative.
            List<DentalFieldBase> dl = new();

            // text fields
            var printerTextFields = printer.GetTextFieldsAssociated(EOverrideFilter.All, material)
                .Where(f => string.IsNullOrEmpty(group) || f.GroupShortName.Equals(group, StringComparison.OrdinalIgnoreCase))
                .DistinctBy(f => f.Id)
                .Select(f => new DentalTextField(f, material?.Id));
            // Only text fields receive the material's Id in their wrapper; when material is null,
            // null is passed.
            dl.AddRange(printerTextFields);

            // boolean fields
            var printerBoolFields = printer.GetBooleanFieldsAssociated(EOverrideFilter.All, material)
                .Where(f => string.IsNullOrEmpty(group) || f.GroupShortName.Equals(group, StringComparison.OrdinalIgnoreCase))
                .DistinctBy(f => f.Id)
                .Select(f => new DentalBooleanField(f));
            dl.AddRange(printerBoolFields);

            // numeric fields
            var printerNumFields = printer.GetNumericFieldsAssociated(EOverrideFilter.All, material)
                .Where(f => string.IsNullOrEmpty(group) || f.GroupShortName.Equals(group, StringComparison.OrdinalIgnoreCase))
                .DistinctBy(f => f.Id)
                .Select(f => new DentalNumericField(f));
            dl.AddRange(printerNumFields);

            // numeric enumerative fields
            var printerNumEnumFields = printer.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.All, material)
                .Where(f => string.IsNullOrEmpty(group) || f.GroupShortName.Equals(group, StringComparison.OrdinalIgnoreCase))
                .DistinctBy(f => f.Id)
                .Select(f => new DentalNumericEnumerativeField(f));
            dl.AddRange(printerNumEnumFields);

            return dl;
        }

        protected override void AfterUpdate()
        {
            // cares for macro materials
            base.AfterUpdate();
            // Runs before the mode check, so printing materials are merged into the CAD
            // configuration in every app mode.
            CadWTDLPL.AugmentWithPrintingMaterials(Item, CadWTDLPL.Instance.Item);

            // cares for custom printer
            var currentAppMode = Transform(Dental.Utils.Resources.AppModeProperty.Value);
            // In other modes the custom entries, GroupsToCopy and GroupsToKeep keep whatever the
            // last BDS update left in them.
            if (currentAppMode != EAppMode.BDS)
                return;     // the disposable printer/material should be available only in digital denture mode

            var cfg = Item;
            // STL is the output format whose groups UpdateCustomFields records in GroupsToKeep.
            string stlS = "STL";
            // custom printer
            var newCustomPrintEnabled = BrandConfig.GetBrandConfigBooleanValue("Feature_NewPrinterSetup");
            if (newCustomPrintEnabled)
            {
                // The Configuration reference is set or cleared before the null check below, so it
                // follows cfg even when cfg is null.
                _customPrinter.Configuration = cfg;
            }
            else
            {
                _customPrinter.Configuration = null; // "remove" by removing the reference
            }

            // custom material
            var newCustomMatEnabled = BrandConfig.GetBrandConfigBooleanValue("Feature_NewMaterialSetup");
            if (newCustomMatEnabled)
            {
                _customMaterial.Configuration = cfg;
            }
            else
            {
                _customMaterial.Configuration = null; // "remove" by removing the reference
            }

            if (cfg == null)
                return;
            
            // Every group with a null or empty OutputFormats is listed for copying to the custom
            // printer.
            GroupsToCopy = cfg.GroupAttributes.Where(w => string.IsNullOrEmpty(w.OutputFormats)).Select(s => s.ShortName).ToArray(); // groups with empty OutputFormats are auto-copied

            // we need to get a new ID to avoid Configuration collision while traversing
            _customPrinter.Id = Guid.NewGuid();
            // The custom printer joins the first work-type group, or Guid.Empty when the
            // configuration has no groups.
            _customPrinter.Group = cfg.WorkTypeGroups.FirstOrDefault()?.Id ?? Guid.Empty;
            if (newCustomPrintEnabled)
            {
                // Repeated updates reuse the same instance, so the Contains check keeps it from
                // being added twice.
                if (!cfg.WorkTypes.Contains(_customPrinter))
                    cfg.WorkTypes.Add(_customPrinter);
            }
            else
            {
                cfg.WorkTypes.Remove(_customPrinter);
            }

            // custom material
            _customMaterial.Id = Guid.NewGuid();
            if (newCustomMatEnabled)
            {
                if (!cfg.Materials.Contains(_customMaterial))
                    cfg.Materials.Add(_customMaterial);
            }
            else
            {
                cfg.Materials.Remove(_customMaterial);
            }

            // in order to be able to apply to the custom printer, we inject the attributes into one of the customs
            if (newCustomPrintEnabled)
            {
                // Runs after the printer has been placed in cfg.WorkTypes, so the fields land on
                // the instance the configuration holds.
                UpdateCustomFields(cfg, stlS);
            }
            if (newCustomMatEnabled)
            {
                // Gives the custom material every material property of the configuration.
                cfg.ChangeMaterialProperties(_customMaterial, cfg.MaterialProperties);

                // inject to work Type
                foreach (var wt in cfg.WorkTypes)
                {
                    // Every work type, including the custom printer when it was added above, gets
                    // the custom material.
                    wt.AddWorkTypeMaterial(_customMaterial);
                }
            }

            // Name mangling leaves the custom material untouched and rewrites the display names of
            // all other materials.
            if (BrandConfig.GetBrandConfigBooleanValue("Feature_NameMangling"))
            {
                foreach (var m in cfg.Materials)
                {
                    if (m == _customMaterial)
                        continue;

                    var displayName = m.DisplayName;
                    // already mangled
                    if (displayName.StartsWith("custom", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    m.DisplayName = RemoteCacheDataService.Instance.Mangle(displayName);
                    // Runs for each material whose display name was just rewritten.
                    m.ImageHack(string.Empty);
                }
            }
        }

        /// <summary>
        /// Adds all fields of the configuration to the custom printer and remembers the groups used by the given output format
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="outputFormat"></param>
        public void UpdateCustomFields(Dental.Utils.WorkTypes.Json.Configuration cfg, string outputFormat)
        {
            // Groups that have their attributes in any export format and also need to be copied into the custom printer
            GroupsToKeep = cfg.GroupAttributes.Where(w => w.OutputFormats.Contains(outputFormat)).Select(s => s.ShortName).ToArray();

            // Every configuration field of each kind is offered to the custom printer, whatever
            // group it belongs to.
            foreach (var boolField in cfg.Fields.BooleanFields) { _customPrinter.AddBooleanField(boolField); }
            foreach (var numField in cfg.Fields.NumericFields) { _customPrinter.AddNumericField(numField); }
            foreach (var textField in cfg.Fields.TextFields) { _customPrinter.AddTextField(textField); }
            foreach (var numEnumField in cfg.Fields.NumericEnumerativeFields) { _customPrinter.AddNumericEnumerativeField(numEnumField); }
        }

        /// <summary>
        /// Tells whether the given fieldgroup may be removed, i.e. it is neither auto-copied nor kept for an export format
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public bool RemoveByGroup(string groupName)
        {
            // True only for a non-empty name absent from both lists, compared ignoring case. For
            // example, with GroupsToCopy holding "General", the name "general" returns false.
            return GroupsToCopy.All(g => !string.Equals(groupName, g, StringComparison.OrdinalIgnoreCase))
                   &&
                   GroupsToKeep.All(g => !string.Equals(groupName, g, StringComparison.OrdinalIgnoreCase))
                   &&
                   !string.IsNullOrEmpty(groupName);
        }

        public static void PatchMaterialProperty(Dental.Utils.WorkTypes.Json.Material material, string propertyName, string categoryName, string values)
        {
            // A null material or empty values makes the call a no-op. Otherwise
            // material.Configuration must be set, because it is used for the lookup and for
            // applying the change.
            if (material == null || string.IsNullOrEmpty(values))
                return;

            var properties = material.Configuration.GetAssignedPropertiesForMaterial(material).ToList();
            // The property name is compared ignoring case, but the category name below uses plain
            // ==, so it is case-sensitive.
            var prop = properties.FirstOrDefault(prop => string.Equals(prop.ShortName, propertyName, StringComparison.OrdinalIgnoreCase));
            if (prop == null)
            {
                return;
            }

            var categories = prop.PropertyValueCategories;
            var category = categories.FirstOrDefault(vc => vc.ShortName == categoryName);
            if (category == null)
            {
                // A missing category is created with categoryName as all three of its names and
                // the single value.
                categories.Add(new MaterialPropertyValuesCategory() { ShortName = categoryName, DisplayName = categoryName, DisplayNameJson = categoryName, Values = new List<string>() { values }, });
            }
            else
            {
                // An existing category's value list is replaced, not appended to, so exactly one
                // value remains.
                category.Values = new List<string>() { values };
            }

            // The edited property is pushed back through the configuration, which applies the new
            // values to the material.
            material.Configuration.ChangeMaterialPropertyValues(material, prop);
        }

        public void PatchCustomMaterial(string profilePStr, string processingPStr)
        {
            // Requires CustomMaterial.Configuration to be set; AfterUpdate sets it only when
            // Feature_NewMaterialSetup is on in BDS mode.
            var m = CustomMaterial;
            var properties = m.Configuration.GetAssignedPropertiesForMaterial(m).ToList();
            var prop = properties.FirstOrDefault(prop => string.Equals(prop.ShortName, "Profile", StringComparison.OrdinalIgnoreCase));
            if (prop != null && !string.IsNullOrEmpty(profilePStr))
            {
                // a lil bit of spaghetti here - the 'ChangeMaterialPropertyValues' checks for the Values not being equal, and reloads 
                if (!prop.PropertyValueCategories.Any())
                {
                    prop.PropertyValueCategories.Add(new MaterialPropertyValuesCategory() { ShortName = "Any", DisplayName = "Any", DisplayNameJson = "Any", Values = new List<string>() { profilePStr }, });    
                }
                else
                {
                    // Only the first category is replaced; any further categories keep their
                    // values.
                    prop.PropertyValueCategories.FirstOrDefault().Values = new List<string>() { profilePStr };
                }
                // A new list instance was assigned above rather than editing the old one in place.
                m.Configuration.ChangeMaterialPropertyValues(m, prop);
            }

            var propP = properties.FirstOrDefault(prop => string.Equals(prop.ShortName, "ProcessingSetup", StringComparison.OrdinalIgnoreCase));
            if (propP != null && !string.IsNullOrEmpty(processingPStr))
            {
                // ProcessingSetup loses all of its categories and ends up with a single Any
                // category, unlike Profile above.
                propP.PropertyValueCategories.Clear();
                propP.PropertyValueCategories.Add(new MaterialPropertyValuesCategory() { ShortName = "Any", DisplayName = "Any", DisplayNameJson = "Any", Values = new List<string>() { processingPStr }, });
                m.Configuration.ChangeMaterialPropertyValues(m, propP);
            }
        }

        /// <summary>
        /// Resets the custom material by performing a complete 'swap'
        /// </summary>
        public void ResetCustomMaterial()
        {
            // Item is made the current configuration before the copy and the removals below run.
            Dental.Utils.WorkTypes.Json.Configuration.SetCurrent(Item);

            // The copy is added to Item, and its Id is what finds it again after the old material
            // is removed.
            var newId = Item.CopyMaterial(_customMaterialTemplate); // replace with identical copy
            // remove the old one
            if (_customMaterial is { })
            {
                // The old material is detached from every work type before it leaves the material
                // list, so no work type keeps a reference to it.
                foreach (var wt in Item.WorkTypes)
                    wt.RemoveWorkTypeMaterial(_customMaterial);
                Item.RemoveMaterial(_customMaterial);
            }

            // This method does not attach the new copy to work types; that happens in
            // AfterUpdate's AddWorkTypeMaterial loop.
            _customMaterial = Item.Materials.FirstOrDefault(x => x.Id == newId);
            // The template's names are copied back onto the new material, so it keeps the custom
            // short name and display names.
            _customMaterial.ShortName = _customMaterialTemplate.ShortName;
            _customMaterial.DisplayName = _customMaterialTemplate.DisplayName;
            _customMaterial.DisplayNameJson = _customMaterialTemplate.DisplayNameJson;
        }

        /// <summary>
        /// Collects the first value of each SS, SP and C preset category of the material, filtered by mode and qualities
        /// </summary>
        /// <param name="m"></param>
        /// <param name="mode"></param>
        /// <param name="tq"></param>
        /// <param name="pq"></param>
        /// <param name="presetsSource"></param>
        /// <param name="ssDst"></param>
        /// <param name="spDst"></param>
        /// <param name="cDst"></param>
        public void ExtractSSPresets(Material m, EAppMode mode, string tq, string pq, CompatibleSynchronizedCollection<MaterialProperty> presetsSource, Dictionary<string, string> ssDst, Dictionary<string, string> spDst, Dictionary<string, string> cDst)
        {
            // Each preset setup is found by short name, ignoring case; when one is missing its Id
            // is null and that category set is looked up with a null Id.
            var ssPresetsSetupID = presetsSource.FirstOrDefault(p => string.Equals(p.ShortName, "SSPresetSetup", StringComparison.OrdinalIgnoreCase))?.Id;
            var spPresetsSetupID = presetsSource.FirstOrDefault(p => string.Equals(p.ShortName, "SPPresetSetup", StringComparison.OrdinalIgnoreCase))?.Id;
            var cPresetsSetupID = presetsSource.FirstOrDefault(p => string.Equals(p.ShortName, "CPresetSetup", StringComparison.OrdinalIgnoreCase))?.Id;

            // enumerates values, filtered by mode and qualities
            var ssPresets = ProfileUtils.Filter(m?.Properties.FirstOrDefault(p => p.MaterialPropertyId == ssPresetsSetupID), mode, null, tq, pq);
            // Filter may return null, in which case this destination is left unchanged.
            if (ssPresets != null)
            {
                foreach (var pset in ssPresets)
                {
                    // Only the first value of each category is used; categories with a null or
                    // empty first value are skipped.
                    var _v = pset.Values?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(_v))
                    {
                        // TryAdd never overwrites, so keys already in the destination, or repeated
                        // decorated names, keep their earlier value.
                        ssDst.TryAdd(ProfileUtils.Decorate(pset.ShortName), _v);
                    }
                }
            }

            // enumerates values, filtered by mode and qualities
            var spPresets = ProfileUtils.Filter(m?.Properties.FirstOrDefault(p => p.MaterialPropertyId == spPresetsSetupID), mode, null, tq , pq);
            // Same steps as for SS presets, writing into spDst.
            if (spPresets != null)
            {
                foreach (var pset in spPresets)
                {
                    var _v = pset.Values?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(_v))
                    {
                        spDst.TryAdd(ProfileUtils.Decorate(pset.ShortName), _v);
                    }
                }
            }

            // enumerates values, filtered by mode and qualities
            var cPresets = ProfileUtils.Filter(m?.Properties.FirstOrDefault(p => p.MaterialPropertyId == cPresetsSetupID), mode, null, tq, pq);
            // Same steps again for C presets, writing into cDst.
            if (cPresets != null)
            {
                foreach (var pset in cPresets)
                {
                    var _v = pset.Values?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(_v))
                    {
                        cDst.TryAdd(ProfileUtils.Decorate(pset.ShortName), _v);
                    }
                }
            }
        }

        /// <summary>
        /// Every caller, including the static helpers above that read Instance.Item, shares this
        /// one object.
        /// </summary>
        public static PrintingWTDLPL Instance => Nested.SingletonInstance;

        /// <summary>
        /// The holder's static constructor runs on first access to Instance, and the runtime runs
        /// it only once, so exactly one instance is created.
        /// </summary>
        private class Nested
        {
            internal static readonly PrintingWTDLPL SingletonInstance;

            static Nested() => SingletonInstance = new PrintingWTDLPL();
        }
    }
}
