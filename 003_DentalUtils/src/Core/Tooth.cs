/*
 * Models one tooth of a dental chart as a bindable object: its number and display name, the
 * treatments assigned to it, a connector whose colour and opacity come from a treatment, and a
 * multi-level implant picker. The picker is a chain of UI properties (supplier name, supplier
 * system, library entry, type, subtype). Their callbacks clear or set the next level, while three
 * filtered views of ImplantSelection supply the choices for each level. ReorderImplantSelection
 * switches the chain between starting at the supplier and starting at the library entry, and the
 * visibility flags, captions and column number are auto-computed from it. A copy constructor
 * clones a tooth, and InitializeAsync then copies its description asynchronously.
 */
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using Dental.Utils.WorkTypes;
using Dental.Utils.WorkTypes.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WorkType = Dental.Utils.WorkTypes.Json.WorkType;
using System.Threading.Tasks;
using Dental.Utils.MVVM;
using System.Diagnostics;
using Dental.Utils.Core.Async;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Plain properties notify through the base class's Set and CoreRaisePropertyChanged, while
    /// most UI state lives in the UIProperty fields built in the constructor.
    /// </summary>
    public class Tooth : PropertyChangedBase
    {
        /// <summary>
        /// Async property whose callback, built in the constructor, awaits the static
        /// DescriptionChangedEvent with this tooth as argument.
        /// </summary>
        public readonly AsyncUIPropertyC<string> Description;
        public readonly Property<string> ShiftedName;
        public readonly Property<int> ShiftedNumber;
        /// <summary>
        /// Change this list through AddTreatment, RemoveTreatment or RemoveTreatmentByIndex, since
        /// only they raise the HasTreatments notification.
        /// </summary>
        public readonly ObservableCollection<Treatment> Treatments = [];

        public event EventHandler ConnectorChanged = null!;
        public event EventHandler UpdateView = null!;

        public int Number { get; set; } // Tooth number 11-18 21-28 31-38 41-48
        public bool NumberHasBorder { get; set; } = false;
        private string? _translation;
        public string? Translation
        {
            get => _translation;
            // Name is recomputed from ShiftedName only, yet ToString also reads Translation, so
            // the setter pushes a recompute of Name by hand.
            set { Set(ref _translation, value); Name.UpdateSelfAndDependent(); }
        }
        public AsyncUIPropertyC<string> UIDescription => Description;
        public string? GroupName { get; set; }
        /// <summary>
        /// Computed on each read and has no notification of its own, which is why the treatment
        /// methods raise it explicitly.
        /// </summary>
        public bool HasTreatments => Treatments.Any();
        /// <summary>
        /// Finds the treatment whose work type id equals the one stored by SelectTreatment; when
        /// none matches, FirstOrDefault yields null and the ! only silences the nullable warning.
        /// </summary>
        public Treatment SelectedTreatment => Treatments.FirstOrDefault(o => o.WorkType.Id == _selectedWorktypeID)!;
        public Treatment? LastTreatment => Treatments?.LastOrDefault();
        private Guid _selectedWorktypeID;
        /// <summary>
        /// Only stores the id; SelectedTreatment looks the treatment up again on each read.
        /// </summary>
        public void SelectTreatment(Guid worktypeID) => _selectedWorktypeID = worktypeID;
        public string? ImplantPositionFile { get; set; }
        public readonly ObservableCollection<ImplantSelectionItem> ImplantSelection = new();
        /// <summary>
        /// Comparers shared by every tooth; the filtered views use them with Distinct to drop
        /// duplicates by library entry, supplier name and supplier system.
        /// </summary>
        private static ImplantSelectionEqualityComparer _implantSelectionEqualityComparer = new();
        private static SupplierNameEqualityComparer _supplierNameEqualityComparer = new();
        private static SupplierSystemEqualityComparer _supplierSystemEqualityComparer = new();
        public static readonly AsyncEventHandler<Tooth> DescriptionChangedEvent = new();
        /// <summary>
        /// Filtered views over ImplantSelection, one per picker level; their filters, dependency
        /// lists and dedup steps are set up near the end of the constructor.
        /// </summary>
        public readonly FilteredObservableCollection<ImplantSelectionItem> ImplantSupplierNames;
        public readonly FilteredObservableCollection<ImplantSelectionItem> ImplantSupplierSystems;
        public readonly FilteredObservableCollection<ImplantSelectionItem> FilteredImplantSelection;
        public readonly CollectionWatcher<ImplantSelectionItem> ImplantSelectionCW;
        public readonly UIPropertyS<bool> HasImplantSelection; // Can be used to show a default of no implant selection
        /// <summary>
        /// With no selected item it falls back to the value of ImplantSelectionLibraryFilter, so a
        /// tooth that only has a filter text still yields a name.
        /// </summary>
        public string? GetImplantSelectionDisplayName() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.ToString() ?? ImplantSelectionLibraryFilter.Value;
        /// <summary>
        /// Walks three levels, each taking the first item with IsSelected set: the selected library
        /// item, then its selected subtype (the type), then that type's selected subtype; a null at
        /// any level gives null.
        /// </summary>
        public ImplantSelectionItem? GetImplantSelectionSubType() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.SubTypes.FirstOrDefault(o => o.IsSelected.Value)?.SubTypes.FirstOrDefault(o => o.IsSelected.Value);
        /// <summary>
        /// Second level of the same walk as GetImplantSelectionSubType.
        /// </summary>
        public ImplantSelectionItem? GetImplantSelectionType() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.SubTypes.FirstOrDefault(o => o.IsSelected.Value);
        public string? GetImplantSelectionSupplierName() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.SupplierName.Value;
        public string? GetImplantSelectionSupplierSystem() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.SupplierSystem.Value;
        public string? GetImplantSelectionLibraryName() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.LibraryName.Value;
        /// <summary>
        /// Geometry of the third-level item, reached by the same walk as
        /// GetImplantSelectionSubType.
        /// </summary>
        public string? GetImplantSelectionGeometry() => ImplantSelection.FirstOrDefault(o => o.IsSelected.Value)?.SubTypes.FirstOrDefault(o => o.IsSelected.Value)?.SubTypes.FirstOrDefault(o => o.IsSelected.Value)?.Geometry.Value;
        /// <summary>
        /// Delegates to each item currently in ImplantSelection; RestoreImplantSelection is the
        /// counterpart that calls back into the items present at that time.
        /// </summary>
        public void PreserveImplantSelection()
        {
            foreach (var selectionItem in ImplantSelection)
            {
                selectionItem.PreserveImplantSelection();
            }
        }

        public void RestoreImplantSelection()
        {
            foreach (var selectionItem in ImplantSelection)
            {
                selectionItem.RestoreImplantSelection();
            }
        }

        /// <summary>
        /// Empties the choices and resets every text mirror, selection level and mode flag;
        /// RemoveTreatment calls it when an implant-based treatment is removed.
        /// </summary>
        public void ClearImplantSelection()
        {
            // The source list is emptied first and the selections are reset afterwards, so none of
            // them is left pointing at an item no longer in ImplantSelection.
            ImplantSelection.Clear();

            // The two Key properties are reset to null, the other text properties to the empty
            // string.
            ImplantSelectionLibraryFilter.Set(string.Empty);
            ImplantSelectionDisplayName.Set(string.Empty);
            ImplantSelectionSubType.Set(string.Empty);
            ImplantSelectionSubTypeKey.Set(null);
            ImplantSelectionType.Set(string.Empty);
            ImplantSelectionTypeKey.Set(null);
            ImplantSelectionSupplierName.Set(string.Empty);
            ImplantSelectionSupplierSystem.Set(string.Empty);
            ImplantSelectionLibraryName.Set(string.Empty);
            ImplantSelectionGeometry.Set(string.Empty);

            SelectedImplantSelection.Set(null);
            SelectedImplantSubType.Set(null);
            SelectedImplantType.Set(null);
            SelectedImplantSupplierName.Set(null);
            SelectedImplantSupplierSystem.Set(null);
            SelectedImplantLibraryName.Set(null);

            // Reset to an empty string, not to null.
            ImplantPositionFile = string.Empty;

            // Both flags go back to false; ReorderImplantSelection keeps its value.
            IsManualImplantSelection.Set(false);
            IsReadOnlyImplantSelection.Set(false);
        }

        /// <summary>
        /// Numbers in the 10s and 20s count as upper, 30s and 40s as lower: 18 gives true, 31 gives
        /// false. GetIsOnUpperJaw answers the same question from Teeth.TOOTH_NUMBERS_UPPER instead.
        /// </summary>
        public bool IsOnUpperJaw => Number < 30;
        public readonly UIPropertyS<bool> IsConnectorPossible;
        private bool _isConnectorSet;
        
        public readonly UIPropertyC<string> Name;
        /// <summary>
        /// ConnectorChanged fires on every assignment, after Set, even when the assigned value
        /// equals the current one.
        /// </summary>
        public bool IsConnectorSet { get => _isConnectorSet; set { Set(ref _isConnectorSet, value); ConnectorChanged?.Invoke(this, EventArgs.Empty); } }
        private string? _connectorColor;          /// Null if not set - Hex-String isARGB #AARRGGBB  
        public string? ConnectorColor { get => _connectorColor; set => Set(ref _connectorColor, value); }
        private int _connectorOpacity = 100;      /// Between 0-100  
        public int ConnectorOpacity { get => _connectorOpacity; set => Set(ref _connectorOpacity, value); }

        // TreatmentVis handles only treatments that are shown &  when ToothShownMinimized is set to true it does'nt show it 
        public bool IsToothShownMinimized { get { foreach (var treatment in Treatments) { if (treatment.WorkType?.ToothShownMinimized == true) return true; } return false; } }

        public readonly UIPropertyS<bool> IsEnabled;

        /// <summary>
        /// Picker levels. In the normal order the user picks supplier name, supplier system,
        /// library entry, type, subtype; with ReorderImplantSelection the library entry comes
        /// first, then supplier name and system.
        /// </summary>
        public readonly UIPropertyC<ImplantSelectionItem> SelectedImplantSelection;
        public readonly UIPropertyC<ImplantSelectionItem> SelectedImplantType;
        public readonly UIPropertyC<ImplantSelectionItem> SelectedImplantSubType;
        public readonly UIPropertyC<ImplantSelectionItem> SelectedImplantSupplierName;
        public readonly UIPropertyC<ImplantSelectionItem> SelectedImplantSupplierSystem;
        public readonly UIPropertyC<ImplantSelectionItem> SelectedImplantLibraryName;
        public readonly UIPropertyS<bool> IsEveryImplantSeleced;
        public readonly UIPropertyS<int> ImplantRowNumber;
        public readonly UIPropertyS<bool> ShowDefineImplantPositionButton;

        public readonly UIPropertyS<bool> IsManualImplantSelection;
        /// <summary>
        /// Picks the picker order read by the selection callbacks, the three filters, the Show
        /// flags, the captions and ManufacturerSystemColumn.
        /// </summary>
        public UIPropertyS<bool> ReorderImplantSelection;
        public readonly UIPropertyS<bool> IsReadOnlyImplantSelection;
        /// <summary>
        /// Text mirrors of the chosen implant, created with javascriptUpdates off and reset by
        /// ClearImplantSelection.
        /// </summary>
        public readonly UIPropertyC<string?> ImplantSelectionDisplayName;
        public UIPropertyC<string?> ImplantSelectionType;
        public UIPropertyC<string?> ImplantSelectionTypeKey;
        public UIPropertyC<string?> ImplantSelectionSubType;
        public UIPropertyC<string?> ImplantSelectionSubTypeKey;
        public UIPropertyC<string?> ImplantSelectionSupplierName;
        public UIPropertyC<string?> ImplantSelectionSupplierSystem;
        public UIPropertyC<string?> ImplantSelectionLibraryFilter;
        public UIPropertyC<string?> ImplantSelectionLibraryName;
        public UIPropertyC<string?> ImplantSelectionGeometry;
        /// <summary>
        /// Visibility flags and captions, all auto-computed from the selections and
        /// ReorderImplantSelection.
        /// </summary>
        public readonly UIPropertyS<bool> ShowManufacturerName;
        public readonly UIPropertyS<bool> ShowManufacturerSystem;
        public readonly UIPropertyS<bool> ShowLibraryType;
        public readonly UIPropertyS<bool> ShowProtheticType;
        public readonly UIPropertyS<bool> ShowProtheticSubType;
        public readonly UIPropertyS<bool> ShowFirstManufacturerName;
        public readonly UIPropertyS<bool> ShowFirstLibraryType;
        public readonly UIPropertyC<string?> ManufacturerNameUiText;
        public readonly UIPropertyC<string?> ManufacturerSystemUiText;
        public readonly UIPropertyC<string?> LibraryTypeUiText;
        public readonly UIPropertyC<string?> ProtheticTypeUiText;
        public readonly UIPropertyC<string?> ProtheticSubTypeUiText;
        public readonly UIPropertyS<int> ManufacturerSystemColumn;
        /// <summary>
        /// Construction order matters where a property is passed directly rather than inside a
        /// lambda: the auto-computed flags and the filters' dependency lists need the selection
        /// properties built first, and ShowFirstManufacturerName needs ImplantSupplierNames. The
        /// IndexedOn lambdas defer their reads, so they may name views built later.
        /// </summary>
        public Tooth()
        {
            // Because DescriptionChangedEvent is static, one subscriber receives the description
            // changes of every tooth.
            Description = new AsyncUIPropertyC<string>(UID(nameof(Description)), new AsyncUIPropertyCA<string>((enforce, _self) => DescriptionChangedEvent.InvokeAsync(this)), false);
            IsConnectorPossible = new(UID(nameof(IsConnectorPossible)));
            IsEnabled = new(UID(nameof(IsEnabled)), new UIPropertyCA<bool>(null, true));
            // Its callback drops the chosen type, which in turn drops the subtype through
            // SelectedImplantType's callback. IndexedOn is given FilteredImplantSelection with
            // ShortName as key.
            SelectedImplantSelection = new(UID(nameof(SelectedImplantSelection)), new UIPropertyCA<ImplantSelectionItem>(
                (enforce, self) => { SelectedImplantType.Set(null); },
                null, null, null, new IndexedOn<ImplantSelectionItem, string>(() => FilteredImplantSelection, a => a.ShortName.Value)
            )) { Trace = true };
            SelectedImplantType = new(UID(nameof(SelectedImplantType)), new UIPropertyCA<ImplantSelectionItem>(
                (enforce, self) => { SelectedImplantSubType.Set(null); }
            )) { Trace = true };
            // Last level: no callback, as there is nothing below it to reset.
            SelectedImplantSubType = new(UID(nameof(SelectedImplantSubType)), javascriptUpdates: false);
            // Its callback drops the supplier system; IndexedOn is given ImplantSupplierNames with
            // SupplierName as key.
            SelectedImplantSupplierName = new(UID(nameof(SelectedImplantSupplierName)), new UIPropertyCA<ImplantSelectionItem>(
                (enforce, self) => { SelectedImplantSupplierSystem.Set(null); },
                null, null, null, new IndexedOn<ImplantSelectionItem, string>(() => ImplantSupplierNames, a => a.SupplierName.Value)
            ));
            SelectedImplantSupplierSystem = new(UID(nameof(SelectedImplantSupplierSystem)), new UIPropertyCA<ImplantSelectionItem>(
                (enforce, self) =>
                {
                    // In reordered mode the supplier system is the last pick, so the library item
                    // is resolved here from the three chosen values; in the normal order the
                    // library entry is still to come, so the selection is only cleared.
                    if (ReorderImplantSelection.Value)
                    {
                        // A match needs ShortName, SupplierName and SupplierSystem all equal; with
                        // no match the selection is set to null.
                        SelectedImplantSelection.Set(ImplantSelection.FirstOrDefault(
                            f => string.Equals(f.ShortName.Value, SelectedImplantLibraryName.Value?.ShortName.Value) &&
                                string.Equals(f.SupplierName.Value, SelectedImplantSupplierName.Value?.SupplierName.Value) &&
                                string.Equals(f.SupplierSystem.Value, SelectedImplantSupplierSystem.Value?.SupplierSystem.Value)));
                        SelectedImplantType.Set(null);
                    }
                    else
                    {
                        SelectedImplantSelection.Set(null);
                    }
                },
                null, null, null, new IndexedOn<ImplantSelectionItem, string>(() => ImplantSupplierSystems, a => a.SupplierSystem.Value)
            ));
            SelectedImplantLibraryName = new(UID(nameof(SelectedImplantLibraryName)), new UIPropertyCA<ImplantSelectionItem>(
                (enforce, self) =>
                {
                    // Only the normal order resolves the item here, since in reordered mode
                    // SelectedImplantSupplierSystem does it. self is this property, so its own
                    // chosen ShortName is compared.
                    if (!ReorderImplantSelection.Value)
                    {
                        SelectedImplantSelection.Set(ImplantSelection.FirstOrDefault(
                        f => string.Equals(f.ShortName.Value, self.Value?.ShortName.Value) &&
                            string.Equals(f.SupplierName.Value, SelectedImplantSupplierName.Value?.SupplierName.Value) &&
                            string.Equals(f.SupplierSystem.Value, SelectedImplantSupplierSystem.Value?.SupplierSystem.Value)));
                    }
                },
                null, null, null, new IndexedOn<ImplantSelectionItem, string>(() => FilteredImplantSelection, a => a.ShortName.Value)
            ));
            ImplantSelectionDisplayName = new(UID(nameof(ImplantSelectionDisplayName)), javascriptUpdates: false);
            ImplantSelectionLibraryFilter = new(UID(nameof(ImplantSelectionLibraryFilter)), javascriptUpdates: false);
            ImplantSelectionSubType = new(UID(nameof(ImplantSelectionSubType)), javascriptUpdates: false);
            ImplantSelectionSubTypeKey = new(UID(nameof(ImplantSelectionSubTypeKey)), javascriptUpdates: false);
            ImplantSelectionType = new(UID(nameof(ImplantSelectionType)), javascriptUpdates: false);
            ImplantSelectionTypeKey = new(UID(nameof(ImplantSelectionTypeKey)), javascriptUpdates: false);
            ImplantSelectionSupplierName = new(UID(nameof(ImplantSelectionSupplierName)), javascriptUpdates: false);
            ImplantSelectionSupplierSystem = new(UID(nameof(ImplantSelectionSupplierSystem)), javascriptUpdates: false);
            ImplantSelectionLibraryName = new(UID(nameof(ImplantSelectionLibraryName)), javascriptUpdates: false);
            ImplantSelectionGeometry = new(UID(nameof(ImplantSelectionGeometry)), javascriptUpdates: false);
            ShiftedNumber = new();
            ShiftedName = new();
            // Recomputed when ShiftedName changes; the value comes from ToString, which also reads
            // Translation and Number.
            Name = new(UID(nameof(Name)), UIAutoCompute.Get(ShiftedName, s => ToString()), javascriptUpdates: false);
            ImplantRowNumber = new(UID(nameof(ImplantRowNumber)));
            // Example: entry and type chosen, type without subtypes, subtype null gives true; if
            // the type had subtypes it stays false until one is chosen.
            IsEveryImplantSeleced = new(UID(nameof(IsEveryImplantSeleced)), UIAutoCompute.Get(SelectedImplantSelection, SelectedImplantType, SelectedImplantSubType, (a, b, c) => a != null && b != null && (!b.SubTypes.Any() || c != null)));
            ShowDefineImplantPositionButton = new(UID(nameof(ShowDefineImplantPositionButton)));
            // Exposes the item count of ImplantSelection as an observable value for
            // HasImplantSelection.
            ImplantSelectionCW = new CollectionWatcher<ImplantSelectionItem>(ImplantSelection);
            // True with at least one item or a non-blank display name: zero items and a display
            // name of " " give false.
            HasImplantSelection = new(UID(nameof(HasImplantSelection)), UIAutoCompute.Get(ImplantSelectionCW.Count, ImplantSelectionDisplayName, (c, dn) => c > 0 || !string.IsNullOrWhiteSpace(dn)));
            IsManualImplantSelection = new(UID(nameof(IsManualImplantSelection)));
            ReorderImplantSelection = new(UID(nameof(ReorderImplantSelection)));
            IsReadOnlyImplantSelection = new(UID(nameof(IsReadOnlyImplantSelection)));
            // Each caption uses the resource key with the _SM suffix in reordered mode and the
            // plain key otherwise.
            ManufacturerNameUiText = new(UID(nameof(ManufacturerNameUiText)), UIAutoCompute.Get(ReorderImplantSelection, r => r? Resources.GetString("Caption_SupplierName_Text_SM") : Resources.GetString("Caption_SupplierName_Text")), javascriptUpdates: false);
            ManufacturerSystemUiText = new(UID(nameof(ManufacturerSystemUiText)), UIAutoCompute.Get(ReorderImplantSelection, r => r ? Resources.GetString("Caption_SupplierSystem_Text_SM") : Resources.GetString("Caption_SupplierSystem_Text")), javascriptUpdates: false);
            LibraryTypeUiText = new(UID(nameof(LibraryTypeUiText)), UIAutoCompute.Get(ReorderImplantSelection, r => r ? Resources.GetString("Caption_LibraryType_Text_SM") : Resources.GetString("Caption_LibraryType_Text")), javascriptUpdates: false);
            ProtheticTypeUiText = new(UID(nameof(ProtheticTypeUiText)), UIAutoCompute.Get(ReorderImplantSelection, r => r ? Resources.GetString("Caption_ProtheticType_Text_SM") : Resources.GetString("Caption_ProtheticType_Text")), javascriptUpdates: false);
            ProtheticSubTypeUiText = new(UID(nameof(ProtheticSubTypeUiText)), UIAutoCompute.Get(ReorderImplantSelection, r => r ? Resources.GetString("Caption_ProtheticSubType_Text_SM") : Resources.GetString("Caption_ProtheticSubType_Text")), javascriptUpdates: false);

            // Supplier-name choices: every item when manual in normal order, only items of the
            // chosen library entry in reordered mode, none when neither holds. Afterwards
            // duplicates by supplier name are dropped and the rest sorted by SupplierOrderingNr,
            // then name. ToList runs before Clear because Distinct is lazy and would otherwise
            // read the emptied list.
            ImplantSupplierNames = new FilteredObservableCollection<ImplantSelectionItem>(
                new FilteredObservableCollection<ImplantSelectionItem>.CtorArgs(
                    u => (IsManualImplantSelection.Value && !ReorderImplantSelection.Value) || (ReorderImplantSelection.Value && u.ShortName.Value == SelectedImplantLibraryName.Value?.ShortName.Value),
                    [IsManualImplantSelection, SelectedImplantLibraryName],
                    [p => p.SupplierName, p => p.SupplierOrderingNr],
                    null,
                    null,
                    o => { var x = o.Distinct(_supplierNameEqualityComparer).OrderBy(j => j.SupplierOrderingNr.Value).ThenBy(i => i.SupplierName.Value).ToList(); o.Clear(); o.AddRange(x); },
                    null,
                    false), this, ImplantSelection);

            // Supplier-system choices: items of the chosen supplier name, and in reordered mode
            // also of the chosen library entry; deduplicated by system and sorted by system name.
            ImplantSupplierSystems = new (
                new FilteredObservableCollection<ImplantSelectionItem>.CtorArgs(
                    i => (i.SupplierName.Value == SelectedImplantSupplierName.Value?.SupplierName.Value && !ReorderImplantSelection.Value) || (ReorderImplantSelection.Value && i.ShortName.Value == SelectedImplantLibraryName.Value?.ShortName.Value && i.SupplierName.Value == SelectedImplantSupplierName.Value?.SupplierName.Value),
                    [SelectedImplantSupplierName],
                    [p => p.SupplierName],
                    null,
                    null,
                    x => { var y = x.Distinct(_supplierSystemEqualityComparer).OrderBy(i => i.SupplierSystem.Value).ToList(); x.Clear(); x.AddRange(y); },
                    null,
                    false), this, ImplantSelection);

            // Library choices: every item unless manual in normal order, where only items whose
            // supplier name and system match the chosen supplier system pass; deduplicated and
            // sorted by ShortName.
            FilteredImplantSelection = new (
                new FilteredObservableCollection<ImplantSelectionItem>.CtorArgs(
                    i => (!IsManualImplantSelection.Value || ReorderImplantSelection.Value) || (i.SupplierName.Value == SelectedImplantSupplierSystem.Value?.SupplierName.Value && i.SupplierSystem.Value == SelectedImplantSupplierSystem.Value?.SupplierSystem.Value),
                    [IsManualImplantSelection, SelectedImplantSupplierSystem, SelectedImplantLibraryName],
                    [p => p.SupplierName, p => p.SupplierSystem, p => p.ShortName],
                    null,
                    null,
                    o => { var x = o.Distinct(_implantSelectionEqualityComparer).OrderBy(i => i.ShortName.Value).ToList(); o.Clear(); o.AddRange(x); },
                    null,
                    false), this, ImplantSelection);
            // The bools are combined with the non-short-circuit &, which gives the same result as
            // && here.
            ShowManufacturerName = new(UID(nameof(ShowManufacturerName)), UIAutoCompute.Get(ReorderImplantSelection, SelectedImplantLibraryName, (r ,i) => (i != null) & r));
            ShowManufacturerSystem = new(UID(nameof(ShowManufacturerSystem)), UIAutoCompute.Get(SelectedImplantSupplierName, (i) => i != null));
            ShowLibraryType = new(UID(nameof(ShowLibraryType)), UIAutoCompute.Get(ReorderImplantSelection, SelectedImplantSupplierSystem, (r,i) => i != null && !r));
            // && binds tighter than ||: shown for a chosen library entry in normal order, or in
            // reordered mode for a chosen supplier system whose SupplierSystem is not null.
            ShowProtheticType = new(UID(nameof(ShowProtheticType)), UIAutoCompute.Get(ReorderImplantSelection, SelectedImplantSelection, SelectedImplantSupplierSystem, (bool r, ImplantSelectionItem? i, ImplantSelectionItem? s) => i != null && !r || s?.SupplierSystem.Value != null && r));
            // Shown only when the chosen type has subtypes.
            ShowProtheticSubType = new (UID(nameof(ShowProtheticSubType)), UIAutoCompute.Get(SelectedImplantType, i => i != null && i.SubTypes.Any()));
            // Reads ContainsItems of ImplantSupplierNames; shown in normal order when at least one
            // supplier name is offered.
            ShowFirstManufacturerName = new(UID(nameof(ShowFirstManufacturerName)), UIAutoCompute.Get(ReorderImplantSelection, ImplantSupplierNames.CW.ContainsItems, (bool r, bool i) => i && !r));
            ShowFirstLibraryType = new(UID(nameof(ShowFirstLibraryType)), UIAutoCompute.Get(ReorderImplantSelection, (r) => r));
            // Reordered mode moves the supplier-system column to 2; normal order keeps it at 1.
            ManufacturerSystemColumn = new(UID(nameof(ManufacturerSystemColumn)), UIAutoCompute.Get(ReorderImplantSelection, r => r? 2 : 1));
        }

        /// <summary>
        /// Description, Translation, ImplantPositionFile and the mode flags are not copied here;
        /// InitializeAsync copies the description afterwards.
        /// </summary>
        public Tooth(Tooth tooth) : this()
        {
            IsConnectorPossible.Set(tooth.IsConnectorPossible.Value);
            IsEnabled.Set(tooth.IsEnabled.Value);
            Number = tooth.Number;
            // Parents are set before children because each level's callback clears or overwrites
            // the level below. For instance, in normal order SupplierSystem's callback nulls
            // SelectedImplantSelection, which the next line then sets.
            SelectedImplantSupplierName.Set(tooth.SelectedImplantSupplierName.Value);
            SelectedImplantSupplierSystem.Set(tooth.SelectedImplantSupplierSystem.Value);
            SelectedImplantSelection.Set(tooth.SelectedImplantSelection.Value);
            SelectedImplantType.Set(tooth.SelectedImplantType.Value);
            SelectedImplantSubType.Set(tooth.SelectedImplantSubType.Value);
            ImplantSelectionDisplayName.Set(tooth.ImplantSelectionDisplayName.Value);
            ImplantSelectionLibraryFilter.Set(tooth.ImplantSelectionLibraryFilter.Value);
            ImplantSelectionSubType.Set(tooth.ImplantSelectionSubType.Value);
            ImplantSelectionSubTypeKey.Set(tooth.ImplantSelectionSubTypeKey.Value);
            ImplantSelectionType.Set(tooth.ImplantSelectionType.Value);
            ImplantSelectionTypeKey.Set(tooth.ImplantSelectionTypeKey.Value);
            ImplantSelectionSupplierName.Set(tooth.ImplantSelectionSupplierName.Value);
            ImplantSelectionSupplierSystem.Set(tooth.ImplantSelectionSupplierSystem.Value);
            ImplantSelectionLibraryName.Set(tooth.ImplantSelectionLibraryName.Value);
            ImplantSelectionGeometry.Set(tooth.ImplantSelectionGeometry.Value);
            ShiftedNumber.Set(tooth.ShiftedNumber.Value);
            ShiftedName.Set(tooth.ShiftedName.Value);
            ImplantRowNumber.Set(tooth.ImplantRowNumber.Value);
            GroupName = tooth.GroupName;
            // Treatments and implant items are copied through their own copy constructors, after
            // the scalar state.
            foreach (var treatment in tooth.Treatments) Treatments.Add(new Treatment(treatment));
            foreach (var selection in tooth.ImplantSelection) ImplantSelection.Add(new ImplantSelectionItem(selection));
        }

        /// <summary>
        /// Kept apart from the copy constructor because setting Description is asynchronous and a
        /// constructor cannot await.
        /// </summary>
        public async Task InitializeAsync(Tooth tooth) => await Description.SetAsync(tooth.Description.Value);

        /// <summary>
        /// Colour comes from the treatment's material, falling back to the work type's colour when
        /// the material's colour is null or empty.
        /// </summary>
        public void UpdateConnectorColorAndOpacity(Treatment? treatmentUsedForConnector)
        {
            var color = treatmentUsedForConnector?.Material?.Color?.Value;
            if (string.IsNullOrEmpty(color)) color = treatmentUsedForConnector?.WorkType?.Color?.Value;
            ConnectorColor = color;
            // Among layers with no DependenceBooleanFieldShortName, the one with the highest
            // Opacity wins: opacities 40 and 80 give 80. No such layer, or no treatment, leaves
            // layer null and the opacity at 100.
            var layer = treatmentUsedForConnector?.WorkType?.Layers?.Where(l => string.IsNullOrEmpty(l.Value.DependenceBooleanFieldShortName)).OrderBy(l => l.Value.Opacity).LastOrDefault().Value;
            ConnectorOpacity = layer == null ? 100 : layer.Opacity;
        }

        public void AddTreatment(Treatment treatment)
        {
            // Treatments are matched by Id, not by reference.
            var existing = Treatments.FirstOrDefault(x => x.Id == treatment.Id);
            if (existing != null)
            {
                // The new treatment is inserted at the old one's index before the old one is
                // removed, so a replacement keeps its position in the list. The implant selection
                // is cleared only if the replaced treatment was implant based and the replacement
                // is not.
                Treatments.Insert(Treatments.IndexOf(existing), treatment);
                if (treatment.WorkType.IsImplantBased) Treatments.Remove(existing); else RemoveTreatment(existing);
            }
            else
            {
                Treatments.Add(treatment);
            }
            CoreRaisePropertyChanged(nameof(HasTreatments));
        }

        public void RemoveTreatment(Treatment treatment)
        {
            Treatments.Remove(treatment);
            // Removing an implant-based treatment resets the whole implant picker.
            if (treatment.WorkType.IsImplantBased) ClearImplantSelection();
            CoreRaisePropertyChanged(nameof(HasTreatments));
        }

        /// <summary>
        /// Unlike RemoveTreatment it never clears the implant selection; an index outside the list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveTreatmentByIndex(int index)
        {
            Treatments.RemoveAt(index);
            CoreRaisePropertyChanged(nameof(HasTreatments));
        }

        public static bool GetIsOnUpperJaw(int toothNumber) => Teeth.TOOTH_NUMBERS_UPPER.Contains(toothNumber);
        /// <summary>
        /// First non-null of ShiftedName, Translation and Number: with neither name set, tooth 36
        /// gives "36".
        /// </summary>
        public override string ToString() => ShiftedName.Value ?? Translation ?? Number.ToString();
        /// <summary>
        /// Not enforced: setting the text the tooth already has changes nothing.
        /// </summary>
        public async Task SetDescriptionDirectlyAsync(string text) => await Description.SetAsync(text, enforce: false);

        /// <summary>
        /// IsToothShownMinimized is computed on read, so its change is raised here after treatments
        /// or their work types change.
        /// </summary>
        public void UpdateToothBindings()
        {
            CoreRaisePropertyChanged(nameof(IsToothShownMinimized));
            UpdateView?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// ShiftedNumber is used when positive: ShiftedNumber 0 with Number 21 gives 21,
        /// ShiftedNumber 22 gives 22.
        /// </summary>
        public int CalcNumber() => ShiftedNumber.Value > 0 ? ShiftedNumber.Value : Number;
    }
}
