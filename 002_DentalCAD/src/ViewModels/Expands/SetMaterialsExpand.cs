/*
 * Lets the user pick materials and colours for one jaw: a base or gingiva material with its
 * colour, and a separate teeth material with its colour, or in loads mode a single material with
 * colours taken from that material's own "Color" property. The inherited AvailableMaterials,
 * SelectedMaterial, Colors and SelectedColor members carry the first choice, and the members
 * ending in 2 form a parallel chain for the teeth. Whether loads mode applies comes from
 * BalticCore's base configuration for this jaw: any value other than Printed or MilledGeneric
 * turns it on. FillEntriesAsync fills both material lists by parsing choice names of the gingiva
 * and tooth text fields, which have the form "...Color_<colour>_<material>". A change of material
 * rebuilds the matching colour list, and ApplyCmd stores the chosen names in DataManager and the
 * field values in SettingsManager, then reruns the first selection handler.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static Dental.Utils.Extensions;

namespace Dental.CAD.ViewModels.Expands
{
    public class SetMaterialsExpand : MaterialSettingsExpand
    {
        /// <summary>
        /// Short name of the one field handled apart from the others: AttachValues moves its stored
        /// and default values into the two thickness properties and drops it from the field list,
        /// and DetachValuesAsync never saves it.
        /// </summary>
        public const string MaterialMinimumThickness = "MaterialMinimumThickness";

        private readonly FreeFormingViewModel _root;

        public readonly bool IsUpper;

        /// <summary>
        /// True when the jaw's base configuration is neither Printed nor MilledGeneric; set by
        /// FillEntriesAsync and read by ApplyImplAsync, SetColor and ShowMaterialInfo.
        /// </summary>
        public readonly UIPropertyS<bool> LoadsMode;

        /// <summary>
        /// Stored minimum thickness from SettingsManager; AttachValues resets it to 0 before
        /// reading, so a missing setting leaves 0.
        /// </summary>
        public readonly Property<double> MinBaseThicknessBefore = new();

        /// <summary>
        /// Default value of the minimum thickness field; a stored value smaller than it (for
        /// example 1.5 against 2.0) raises ShowThicknessWarning.
        /// </summary>
        public readonly Property<double> MinBaseThicknessAfter = new();

        public readonly UIPropertyS<bool> ShowThicknessWarning;

        public readonly UIPropertyS <bool> ShowMaterialInfo;

        public readonly UIPropertyC<string> ThicknessWarningText;

        /// <summary>
        /// Teeth materials; filled from tooth colour choices outside loads mode and emptied in
        /// loads mode.
        /// </summary>
        public readonly ObservableCollection<Material> AvailableMaterials2 = [];

        public readonly CollectionWatcher<Material> AvailableMaterialsCW2;

        /// <summary>
        /// Wraps each teeth material together with this expand, SelectedMaterial2 and Favorites, so
        /// each entry can report its own selection and favourite state.
        /// </summary>
        private readonly Contexter<Material, IExpandVM, ContextedMaterial> _contextedMaterials2;

        public readonly FilteredObservableCollection<ContextedMaterial> FilteredContextedMaterials2;

        public readonly AsyncUIPropertyS<int> SelectedMaterialIndex2;

        public readonly Property<ContextedMaterial?> SelectedMaterial2 = new();

        private readonly IndexCollectionHelperC<ContextedMaterial> _materialSelection2;

        public readonly UIPropertyC<string> SelectedColor2;

        public readonly ObservableCollection<string> Colors2 = [];

        public SetMaterialsExpand() : this(Wrapper<FreeFormingViewModel>.DefaultInstance, false)
        {
        }

        /// <summary>
        /// The base is given a flag that is the negation of the antagonist condition for this jaw,
        /// so it is true exactly when that condition is false.
        /// </summary>
        public SetMaterialsExpand(FreeFormingViewModel root, bool isUpper) : base(AutoCompute.Get<bool, bool>(DataManager.Instance.GetConditionalProperty(isUpper ? "antagonistupperjaw" : "antagonistlowerjaw"), a => !a))
        {
            _root = root;
            IsUpper = isUpper;

            // Each UI property gets an id built by UID from its member name, so names must stay
            // distinct within this expand.
            LoadsMode = new(UID(nameof(LoadsMode)));

            AvailableMaterialsCW2 = new(AvailableMaterials2);

            _contextedMaterials2 = new(AvailableMaterials2, this, (a, b) => new(a, b, SelectedMaterial2, Favorites));

            // Every entry passes the filter; the IsFavorite watcher re-runs the sort below
            // whenever an entry's favourite state changes.
            FilteredContextedMaterials2 = new(
                new(
                    (m) => true,
                    null,
                    [m => m.IsFavorite],
                    null,
                    null,
                    (l) =>
                    {
                        // OrderBy is stable, so favourites move to the front and keep their order;
                        // for example [A, B*, C, D*] becomes [B*, D*, A, C]. The list is cleared
                        // and refilled in place rather than replaced.
                        var newL = l.OrderBy(m => m.IsFavorite.Value ? 1 : 2).ToList();
                        l.Clear();
                        l.AddRange(newL);
                    },
                    selection: SelectedMaterial),
                this,
                _contextedMaterials2);

            // A change of this index runs OnChangeSelectedMaterial2Async, which rebuilds Colors2
            // for the newly chosen teeth material.
            SelectedMaterialIndex2 =
                new(UID(nameof(SelectedMaterialIndex2)),
                    FilteredContextedMaterials2.Result.UI.GetCA<ContextedMaterial>((enforce, self) => OnChangeSelectedMaterial2Async(), true));

            // Keeps SelectedMaterialIndex2 and SelectedMaterial2 tied to the same entry of the
            // filtered result.
            _materialSelection2 =
                FilteredContextedMaterials2.Result.UI.BindIndexAndCollectionC(
                    SelectedMaterialIndex2,
                    SelectedMaterial2);

            // The teeth colour is indexed on Colors2, so it follows the list that
            // OnChangeSelectedMaterial2Async fills.
            SelectedColor2 =
                new(
                    UID(nameof(SelectedColor2)),
                    new UIPropertyCA<string>(
                        null,
                        null,
                        null,
                        new IndexedOn<string>(() => Colors2)));

            ApplyCmd = new AsyncRelayCommand(RCCA(nameof(ApplyCmd)), null, ApplyImplAsync);

            // Warns only when the stored thickness is strictly below the field default; equal
            // values show no warning.
            ShowThicknessWarning = new(UID(nameof(ShowThicknessWarning)),
                UIAutoCompute.Get<bool, double, double>(MinBaseThicknessBefore, MinBaseThicknessAfter, (a, b) => a < b));

            ThicknessWarningText = new(UID(nameof(ThicknessWarningText)),
                UIAutoCompute.Get<string, double, double>(MinBaseThicknessBefore,  MinBaseThicknessAfter, (a, b) => Resources.GetString("Zan_BadThickness_WarningLabel", a, b)));

            // True while a choice is still open. With a = LoadsMode, b and c the first index and
            // colour, d and e the second: the first half is true when no first material is chosen,
            // or, outside loads mode, when its colour is empty or "---". The second half, only
            // outside loads mode, is true when the teeth material or its colour is missing or the
            // colour is "---". Example: loads mode with index 2 gives false whatever the colours
            // are.
            ShowMaterialInfo = new(UID(nameof(ShowMaterialInfo)),
                UIAutoCompute.Get<bool, bool, int, string, int, string>(LoadsMode, SelectedMaterialIndex, SelectedColor, SelectedMaterialIndex2, SelectedColor2, (a, b, c, d, e) => !(b != -1 && (a || !string.IsNullOrEmpty(c) && !string.Equals(c, "---"))) || (!a && (!(d != -1 && !string.IsNullOrEmpty(e)) || string.Equals(e, "---")))));
        }

        /// <summary>
        /// Gives distinct names per jaw, such as "Expand_SetMaterialsExpand_Upper".
        /// </summary>
        public override string ExpandType => "Expand_SetMaterialsExpand_" + (IsUpper ? "Upper" : "Lower");

        /// <summary>
        /// Picks the jaw's settings from BalticCore, then fills AvailableMaterials and
        /// AvailableMaterials2 from the library's work-type materials, deduplicated with Distinct.
        /// </summary>
        protected override async Task FillEntriesAsync(CadWTDLPL lib)
        {
            var teethMaterialToFilter = string.Empty;
            var balticCore = BalticCore.Instance;
            bool loadsMode = false;
            bool skipPrintedBase = false;
            bool skipPrintedTeeth = false;
            if (IsUpper)
            {
                // Printed and MilledGeneric bases use the jaw material from BalticCore to look up
                // the material whose id narrows the colour fields; every other base configuration
                // switches to loads mode.
                switch (balticCore.UpperBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        teethMaterialToFilter = balticCore.GetUpperMaterial();
                        break;
                    default:
                        loadsMode = true;
                        break;
                }
                // Choices for printed bases are dropped unless the base itself is printed; teeth
                // are handled the same way by their own configuration below.
                if (balticCore.UpperBaseConfiguration.Value != EBaseConfiguration.Printed)
                    skipPrintedBase = true;
                if (balticCore.UpperTeethConfiguration.Value != ETeethConfiguration.Printed)
                    skipPrintedTeeth = true;
            }
            else
            {
                switch (balticCore.LowerBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        teethMaterialToFilter = balticCore.GetLowerMaterial();
                        break;
                    default:
                        loadsMode = true;
                        break;
                }
                if (balticCore.LowerBaseConfiguration.Value != EBaseConfiguration.Printed)
                    skipPrintedBase = true;
                if (balticCore.LowerTeethConfiguration.Value != ETeethConfiguration.Printed)
                    skipPrintedTeeth = true;
            }

            LoadsMode.Set(loadsMode);

            var sortedWorkTypes = lib.Item?.GetSortedWorkTypes();
            var availableMaterials = sortedWorkTypes?.SelectMany(p => p.GetMaterialsAssociated()).Distinct().ToList();

            if (loadsMode)
            {
                // In loads mode only materials whose short name contains "load", in any letter
                // case, are offered, and the teeth list is emptied.
                await AvailableMaterials.UIAddRangeAsync(availableMaterials?.Where(m => m.ShortName.Contains("load", StringComparison.OrdinalIgnoreCase)));
                await AvailableMaterials2.UIClearAsync();
            }
            else
            {
                // The first material whose short name matches the jaw material; its id, or null,
                // is passed when wrapping both text fields.
                var originalMaterial = availableMaterials?.FirstOrDefault(m => string.Equals(m.ShortName, teethMaterialToFilter, StringComparison.OrdinalIgnoreCase));
                var keywordG = BalticCore.Instance.GetGingivaKey();
                var textFieldGingiva = lib.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keywordG, StringComparison.OrdinalIgnoreCase));
                var keywordT = BalticCore.Instance.GetToothKey();
                var textFieldTeeth = lib.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keywordT, StringComparison.OrdinalIgnoreCase));
                var dentalTextFieldGingiva = textFieldGingiva == null ? null : new DentalTextField(textFieldGingiva, originalMaterial?.Id, null);
                var colorsG = dentalTextFieldGingiva?.AllChoices?.Select(choice => choice.ShortName.Trim());

                var filteredMaterialNames = new List<string>();

                if (colorsG is not null)
                {
                    foreach (var colorG in colorsG)
                    {
                        // StartsWith here uses the default comparison, so the prefix must match in
                        // letter case.
                        if (colorG.StartsWith("3DPrint_Base_") && skipPrintedBase) continue;

                        // Takes what follows "Color_" and then everything after its first
                        // underscore as the material name: "3DPrint_Base_Color_Pink_Resin" gives
                        // "Pink_Resin", then "Resin". Choices without "Color_" or without an
                        // underscore after it are skipped.
                        var colorIndex = colorG.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                        if (-1 == colorIndex)
                        {
                            continue;
                        }

                        var colorG2 = colorG[(colorIndex + 6)..];
                        var materialNameIndex = colorG2.IndexOf("_", StringComparison.OrdinalIgnoreCase);
                        if (-1 == materialNameIndex)
                        {
                            continue;
                        }

                        filteredMaterialNames.Add(colorG2[(materialNameIndex + 1)..]);
                    }
                }
                // Only materials named by at least one gingiva choice are kept, compared without
                // regard to case; repeated names add nothing, since each material is tested once.
                await AvailableMaterials.UIAddRangeAsync(availableMaterials?.Where(m => filteredMaterialNames.Any(f => string.Equals(m.ShortName, f, StringComparison.OrdinalIgnoreCase))));

                var dentalTextFieldTooth = textFieldTeeth == null ? null : new DentalTextField(textFieldTeeth, originalMaterial?.Id, null);
                var colorsT = dentalTextFieldTooth?.AllChoices?.Select(choice => choice.ShortName.Trim());

                var filteredMaterialNamesT = new List<string>();

                if (colorsT is not null)
                {
                    foreach (var colorT in colorsT)
                    {
                        // Same parsing as the gingiva loop, applied to tooth choices, with
                        // printed-tooth choices dropped unless the teeth are printed.
                        if (colorT.StartsWith("3DPrint_Tooth_") && skipPrintedTeeth) continue;

                        var colorIndex = colorT.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                        if (-1 == colorIndex)
                        {
                            continue;
                        }

                        var colorT2 = colorT[(colorIndex + 6)..];
                        var materialNameIndex = colorT2.IndexOf("_", StringComparison.OrdinalIgnoreCase);
                        if (-1 == materialNameIndex)
                        {
                            continue;
                        }

                        filteredMaterialNamesT.Add(colorT2[(materialNameIndex + 1)..]);
                    }
                }
                await AvailableMaterials2.UIAddRangeAsync(availableMaterials?.Where(m => filteredMaterialNamesT.Any(f => string.Equals(m.ShortName, f, StringComparison.OrdinalIgnoreCase))));
            }

        }

        /// <summary>
        /// Finds the jaw material among the library's own materials, not the work-type materials,
        /// and returns null when nothing matches or the library has no item.
        /// </summary>
        protected override Material? GetSecondaryMaterial(CadWTDLPL lib)
        {
            var keyword = string.Empty;
            var balticCore = BalticCore.Instance;
            if (IsUpper)
            {
                switch (balticCore.UpperBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        keyword = balticCore.GetUpperMaterial();
                        break;
                }
            }
            else
            {
                switch (balticCore.LowerBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        keyword = balticCore.GetLowerMaterial();
                        break;
                }
            }
            var materialOther = lib?.Item?.Materials?.FirstOrDefault(m => string.Equals(m.ShortName, keyword, StringComparison.OrdinalIgnoreCase));

            return materialOther;
        }

        /// <summary>
        /// Rebuilds Colors after the first material changes and picks a default colour, preferring
        /// the one stored globally for this jaw if it is still offered.
        /// </summary>
        protected override async Task AfterChangingSelectedMaterialAsync()
        {
            var keyword = string.Empty;
            var loadsMode = false;
            var balticCore = BalticCore.Instance;
            if (IsUpper)
            {
                switch (balticCore.UpperBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        keyword = balticCore.GetUpperMaterial();
                        break;
                    default:
                        loadsMode = true;
                        break;
                }

            }
            else
            {
                switch (balticCore.LowerBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        keyword = balticCore.GetLowerMaterial();
                        break;
                    default:
                        loadsMode = true;
                        break;
                }
            }

            var sortedWorkTypes = CadWTDLPL.Instance.Item?.GetSortedWorkTypes();
            var availableMaterials = sortedWorkTypes?.SelectMany(p => p.GetMaterialsAssociated()).Distinct().ToList();
            var savedMaterial = SelectedMaterial.Value?.Data;

            if (loadsMode)
            {
                var choices = new List<string>();
                if (savedMaterial != null)
                {
                    // Loads mode takes the colours from the selected material's "Color" property,
                    // matched by name in any letter case; with no material or no such property the
                    // list stays empty and no colour is set.
                    if (savedMaterial.MaterialProperties.FirstOrDefault(p => string.Equals(p.ShortName, "Color", StringComparison.OrdinalIgnoreCase)) is { } colorProp)
                    {
                        foreach (var choice in colorProp.AllChoices)
                        {
                            choices.Add(choice.Trim());
                        }
                    }
                }
                await Colors.UIAddRangeAsync(choices);
                if (choices.Any())
                {
                    var defaultColor = choices.FirstOrDefault();
                    var colorInManager = DataManager.Instance.GetData(IsUpper ? EDataManagerDataType.MaterialUpperColorSetGlobal : EDataManagerDataType.MaterialLowerColorSetGlobal);
                    // The stored global colour replaces the first choice only when it is non-empty
                    // and present in the list exactly.
                    if (!string.IsNullOrEmpty(colorInManager) && choices.Contains(colorInManager))
                        defaultColor = colorInManager;

                    SelectedColor.Set(defaultColor);
                }
            }
            else
            {
                // Outside loads mode colours come from gingiva choices whose text ends in
                // "_<selected material>". For "Color_Pink_Resin" with "Resin" selected, the
                // remainder "Pink_Resin" has "_Resin" at index 4, the rest equals "Resin", and
                // "Pink" is added.
                var materialOther = availableMaterials?.FirstOrDefault(m => string.Equals(m.ShortName, keyword, StringComparison.OrdinalIgnoreCase));
                var keywordG = BalticCore.Instance.GetGingivaKey();
                var textFieldGingiva = CadWTDLPL.Instance.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keywordG, StringComparison.OrdinalIgnoreCase));
                var dentalTextFieldGingiva = textFieldGingiva == null ? null : new DentalTextField(textFieldGingiva, materialOther?.Id, null);
                var colorsG = dentalTextFieldGingiva?.AllChoices?.Select(choice => choice.ShortName.Trim());

                var selectedMaterialName = savedMaterial?.ShortName;

                var filteredMaterialNames = new List<string>();

                if (colorsG is not null)
                {
                    foreach (var colorG in colorsG)
                    {
                        var colorIndex = colorG.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                        if (-1 == colorIndex)
                        {
                            continue;
                        }

                        var colorG2 = colorG[(colorIndex + 6)..];
                        var materialNameIndex = colorG2.IndexOf("_" + selectedMaterialName, StringComparison.OrdinalIgnoreCase);
                        if (-1 == materialNameIndex)
                        {
                            continue;
                        }

                        // Rejects matches where more text follows the material name, such as
                        // "Pink_ResinX" for "Resin". With no material selected the search text is
                        // just "_" and this test never passes, so no colours are listed.
                        if (!string.Equals(colorG2[(materialNameIndex + 1)..], selectedMaterialName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        filteredMaterialNames.Add(colorG2[..materialNameIndex]);
                    }
                }
                await Colors.UIAddRangeAsync(filteredMaterialNames);
                if (filteredMaterialNames.Any())
                {
                    var defaultColor = filteredMaterialNames.FirstOrDefault();
                    // The stored value is a full choice name, so its colour part is cut out the
                    // same way before it is compared; if it cannot be cut, the whole string is
                    // compared as it is.
                    var colorInManager = DataManager.Instance.GetData(IsUpper ? EDataManagerDataType.MaterialUpperGingivaAndBaseColorSetGlobal : EDataManagerDataType.MaterialLowerGingivaAndBaseColorSetGlobal) ?? string.Empty;
                    var colorIndex = colorInManager.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                    if (-1 != colorIndex)
                    {
                        var colorInManager2 = colorInManager[(colorIndex + 6)..];
                        var materialNameIndex = colorInManager2.IndexOf("_" + selectedMaterialName, StringComparison.OrdinalIgnoreCase);
                        if (-1 != materialNameIndex)
                        {
                            colorInManager = colorInManager2[..materialNameIndex];
                        }
                    }
                    if (!string.IsNullOrEmpty(colorInManager) && filteredMaterialNames.Contains(colorInManager))
                        defaultColor = colorInManager;

                    SelectedColor.Set(defaultColor);
                }
            }
        }

        /// <summary>
        /// Copies stored per-jaw settings into the fields' default values by field type; fields
        /// with no stored value keep their own defaults.
        /// </summary>
        protected override void AttachValues(List<DentalFieldBase> l)
        {
            MinBaseThicknessBefore.Set(0d);
            MinBaseThicknessAfter.Set(0d);

            foreach (var field in l)
            {
                if (!SettingsManager.Instance.GetData(field.ShortName, IsUpper, out var value))
                {
                    continue;
                }

                switch (field)
                {
                    case DentalNumericField numericField:
                        // A stored value that does not parse leaves the thickness at 0 through
                        // GetValueOrDefault.
                        var number = value?.AsFileDouble();
                        if (string.Equals(field.ShortName, MaterialMinimumThickness, StringComparison.OrdinalIgnoreCase))
                        {
                            MinBaseThicknessBefore.Set(number.GetValueOrDefault());
                            MinBaseThicknessAfter.Set(numericField.DefaultValue.GetValueOrDefault());
                        }
                        else
                        {
                            numericField.DefaultValue = number;
                        }
                        break;
                    case DentalNumericEnumerativeField enumerativeField:
                        enumerativeField.DefaultValue = value?.AsInt32();
                        break;
                    case DentalBooleanField booleanField:
                        booleanField.DefaultValue = value?.AsBool();
                        break;
                    case DentalTextField textField:
                        textField.DefaultValue = value;
                        break;
                }
            }

            // The thickness field is removed after the loop, so the list handed back never
            // contains it and the user cannot edit it.
            l.RemoveAll(item => string.Equals(item.ShortName, MaterialMinimumThickness, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the current field values from the UI and saves each one for this jaw under its
        /// short name, the reverse of AttachValues.
        /// </summary>
        private async Task DetachValuesAsync()
        {
            var values = await WTDParameters.FromUIAsync();
            foreach (var item in values)
            {
                switch (item)
                {
                    case DentalNumericField numericField:
                        if (string.Equals(item.ShortName, MaterialMinimumThickness, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        SettingsManager.Instance.SetData(item.ShortName, IsUpper, numericField.DefaultValue);
                        break;
                    case DentalNumericEnumerativeField enumerativeField:
                        SettingsManager.Instance.SetData(item.ShortName, IsUpper, enumerativeField.DefaultValue);
                        break;
                    case DentalBooleanField booleanField:
                        SettingsManager.Instance.SetData(item.ShortName, IsUpper, booleanField.DefaultValue);
                        break;
                    case DentalTextField textField:
                        SettingsManager.Instance.SetData(item.ShortName, IsUpper, textField.DefaultValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds Colors2 for the chosen teeth material and selects its first colour; in loads
        /// mode the teeth colour list is only emptied.
        /// </summary>
        private async Task OnChangeSelectedMaterial2Async()
        {
            var keyword = string.Empty;
            var loadsMode = false;
            var balticCore = BalticCore.Instance;
            if (IsUpper)
            {
                switch (balticCore.UpperBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        keyword = balticCore.GetUpperMaterial();
                        break;
                    default:
                        loadsMode = true;
                        break;
                }
            }
            else
            {
                switch (balticCore.LowerBaseConfiguration.Value)
                {
                    case EBaseConfiguration.Printed:
                    case EBaseConfiguration.MilledGeneric:
                        keyword = balticCore.GetLowerMaterial();
                        break;
                    default:
                        loadsMode = true;
                        break;
                }
            }

            var sortedWorkTypes = CadWTDLPL.Instance.Item?.GetSortedWorkTypes();
            var availableMaterials = sortedWorkTypes?.SelectMany(p => p.GetMaterialsAssociated()).Distinct().ToList();

            if (loadsMode)
            {
                await Colors2.UIClearAsync();
                return;
            }

            var selectedTeethMaterial = SelectedMaterial2.Value?.Data;
            // Uses the same jaw-material lookup as FillEntriesAsync, so the tooth field is
            // narrowed the same way it was when the teeth list was filled.
            var materialOther = availableMaterials?.FirstOrDefault(m => string.Equals(m.ShortName, keyword, StringComparison.OrdinalIgnoreCase));
            var keywordT = BalticCore.Instance.GetToothKey();
            var textFieldTeeth = CadWTDLPL.Instance.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keywordT, StringComparison.OrdinalIgnoreCase));
            var dentalTextFieldTooth = textFieldTeeth == null ? null : new DentalTextField(textFieldTeeth, materialOther?.Id, null);
            var colorsT = dentalTextFieldTooth?.AllChoices?.Select(choice => choice.ShortName.Trim());

            var selectedMaterialName = selectedTeethMaterial?.ShortName;

            var filteredColors = new List<string>();

            if (colorsT is not null)
            {
                foreach (var colorT in colorsT)
                {
                    var colorIndex = colorT.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                    if (-1 == colorIndex)
                    {
                        continue;
                    }

                    var colorT2 = colorT[(colorIndex + 6)..];
                    // Same suffix matching as the gingiva colours: "Color_A2_Acrylic" with
                    // "Acrylic" selected gives "A2".
                    var materialNameIndex = colorT2.IndexOf("_" + selectedMaterialName, StringComparison.OrdinalIgnoreCase);
                    if (-1 == materialNameIndex)
                    {
                        continue;
                    }

                    if (!string.Equals(colorT2[(materialNameIndex + 1)..], selectedMaterialName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    filteredColors.Add(colorT2[..materialNameIndex]);
                }
            }
            await Colors2.UIAddRangeAsync(filteredColors);
            if (filteredColors.Any())
            {
                SelectedColor2.Set(filteredColors.FirstOrDefault());
            }
        }

        /// <summary>
        /// Selects a teeth material from either a bare material name or a full choice name such as
        /// "Color_A2_Acrylic", and sets its colour, or "---" when none is found.
        /// </summary>
        public async Task SelectMaterial2Async(string shortName)
        {
            shortName ??= string.Empty;
            // Pending work on the wrapped materials is awaited first, so the snapshot reflects the
            // current teeth list.
            await _contextedMaterials2.WaitOperationsCompletionAsync();

            // SelectedMaterial is saved before the snapshot and set back afterwards, so the first
            // selection is kept as it was.
            var rescueMaterial1 = SelectedMaterial.Value;

            var snapshot = await FilteredContextedMaterials2.GetSnapshotAsync();

            SelectedMaterial.Set(rescueMaterial1);

            string? color = null;
            var idx = -1;
            for (var i = 0; i < snapshot.Count; i++)
            {
                var m = snapshot[i];
                string? c = null;
                // Once a split succeeds, shortName is reduced to the bare material name, so later
                // entries are compared with that name. Example with [Resin, Acrylic] and
                // "Color_A2_Acrylic": "_Resin" is not found, then "_Acrylic" sits at 2, giving
                // colour "A2", name "Acrylic" and index 1. If several entries match, the last one
                // wins.
                var colorIndex = shortName.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                if (-1 != colorIndex)
                {
                    var sub = shortName[(colorIndex + 6)..];
                    var subIndex = sub.IndexOf("_" + m.Data.ShortName, StringComparison.OrdinalIgnoreCase);
                    if (-1 != subIndex)
                    {
                        c = sub[..subIndex];
                        shortName = sub[(subIndex + 1)..];
                    }
                }
                if (string.Equals(shortName, m.Data.ShortName, StringComparison.OrdinalIgnoreCase))
                {
                    idx = i;
                    color = c;
                }
            }

            // The colour is set only after OnChangeSelectedMaterial2Async, because that call
            // selects the first colour of the rebuilt list and would otherwise overwrite the
            // parsed one.
            await SelectedMaterialIndex2.SetAsync(idx);
            await OnChangeSelectedMaterial2Async();

            if (-1 == idx)
            {
                color = null;
            }
            SelectedColor2.Set(color ?? "---");
        }

        public IRelayCommand ApplyCmd { get; }

        /// <summary>
        /// Stores the current choices in DataManager for this jaw, saves the field values when the
        /// user may change them, and then reruns the first material handler.
        /// </summary>
        async Task ApplyImplAsync()
        {
            if (LoadsMode.Value)
            {
                // Loads mode stores the material short name and the colour as they are; either may
                // be null when nothing is selected.
                var shortName = SelectedMaterial.Value?.Data?.ShortName;
                var color = SelectedColor.Value;

                DataManager.Instance.AddData(IsUpper ? EDataManagerDataType.Material_UpperJaw : EDataManagerDataType.Material_LowerJaw, shortName);
                DataManager.Instance.AddData(IsUpper ? EDataManagerDataType.MaterialUpperColorSetGlobal : EDataManagerDataType.MaterialLowerColorSetGlobal, color);
            }
            else
            {
                // The selection is rebuilt as "Color_<colour>_<material>" and matched as the ending
                // of the full choice names, which may have a prefix such as "3DPrint_Base_".
                // The first match is stored, or null if none.
                var setGingiva = $"Color_{SelectedColor.Value}_{SelectedMaterial.Value?.Data?.ShortName}";
                var setTeeth = $"Color_{SelectedColor2.Value}_{SelectedMaterial2.Value?.Data?.ShortName}";
                var lib = CadWTDLPL.Instance;
                // The library is loaded before its text fields are read, so the lookups below see
                // its item.
                await lib.LoadOnceAsync();
                var keywordG = BalticCore.Instance.GetGingivaKey();
                var textFieldGingiva = lib.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keywordG, StringComparison.OrdinalIgnoreCase));
                var keywordT = BalticCore.Instance.GetToothKey();
                var textFieldTeeth = lib.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keywordT, StringComparison.OrdinalIgnoreCase));
                DataManager.Instance.AddData(IsUpper ? EDataManagerDataType.MaterialUpperGingivaAndBaseColorSetGlobal : EDataManagerDataType.MaterialLowerGingivaAndBaseColorSetGlobal, textFieldGingiva?.Choices?.FirstOrDefault(choice => choice.ShortName.Trim().EndsWith(setGingiva, StringComparison.OrdinalIgnoreCase))?.ShortName);
                DataManager.Instance.AddData(IsUpper ? EDataManagerDataType.MaterialUpperToothColorSetGlobal : EDataManagerDataType.MaterialLowerToothColorSetGlobal, textFieldTeeth?.Choices?.FirstOrDefault(choice => choice.ShortName.Trim().EndsWith(setTeeth, StringComparison.OrdinalIgnoreCase))?.ShortName);
            }

            // Field values are saved and the offset pushed only when the user may change
            // parameters; otherwise the stored settings stay untouched.
            if (UserCanChangeParameters)
            {
                await DetachValuesAsync();

                // The stored global thickness for this jaw, parsed as a float, becomes the teeth
                // removal offset on the root's tools expand; with no value the offset keeps its
                // current setting.
                var shouldUseToothRemovalAsOffset = DataManager.Instance.GetData(IsUpper ? EDataManagerDataType.MaterialUpperMinimumThicknessSetGlobal : EDataManagerDataType.MaterialLowerMinimumThicknessSetGlobal);

                var minimumThickness = shouldUseToothRemovalAsOffset?.AsFileFloat();

                if (minimumThickness.HasValue)
                {

                    if (IsUpper)
                        await _root.AdditionalToolsExpand.TeethRemovalOffsetParameterU.SetValueAsync(minimumThickness.Value);
                    else
                        await _root.AdditionalToolsExpand.TeethRemovalOffsetParameterL.SetValueAsync(minimumThickness.Value);

                }
            }

            // Rerunning the handler rebuilds the colour list and selection from the values just
            // stored.
            await OnChangeSelectedMaterialAsync();
        }

        /// <summary>
        /// Colour selection for the first material is reported as on only outside loads mode.
        /// </summary>
        protected override bool SetColor => !LoadsMode.Value;
    }
}
