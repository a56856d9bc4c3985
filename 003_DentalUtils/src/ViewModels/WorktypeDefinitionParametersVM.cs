/*
 * Backs a screen where the user picks a worktype and a material and then edits that material's
 * parameters. Worktypes and materials are wrapped into contexted items that carry favorite and
 * used flags, filtered, and sorted so that used items come first. The current worktype and
 * material are derived from these selections and reported through the callbacks passed to the
 * constructor. Parameters in AllParameters are split into simple and advanced lists and, when
 * GroupFeature is on, into grouped and ungrouped lists. Their validity, together with IsLocked,
 * decides whether saving is allowed.
 */
using Dental.Utils.Core;
using Dental.Utils.Logic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels
{
    public class WorktypeDefinitionParametersVM : ViewModelBase
    {
        public readonly UIPropertyC<Configuration> WorktypeDefinition;
        public readonly ObservableCollection<WorkType> WorkTypes = [];
        public readonly Contexter<WorkType, WorktypeDefinitionParametersVM, ContextedWorktype> ContextedWorktypes;
        public readonly FilteredObservableCollection<ContextedWorktype> FilteredContextedWorktypes;
        public readonly UIPropertyC<ContextedWorktype> SelectedWorktype;

        public readonly ObservableCollection<CamType> MaterialCategories = [];
        public readonly ObservableCollection<Material> Materials = [];
        public readonly ObservableCollection<MaterialAbutmentType> MaterialAbutmentTypeCategories = [];

        public readonly Contexter<Material, WorktypeDefinitionParametersVM, ContextedMaterial> ContextedMaterials;
        public readonly FilteredObservableCollection<ContextedMaterial> FilteredContextedMaterials;
        public readonly UIPropertyC<ContextedMaterial> SelectedMaterial;

        public readonly UIPropertyC<CamType> MaterialCategory;
        public readonly UIPropertyC<MaterialAbutmentType> MaterialAbutmentTypeCategory;
        public readonly Property<Material> Material;

        public readonly ObservableCollection<DentalFieldBase> AllParameters = [];
        public readonly FilteredObservableCollection<DentalFieldBase> ParametersSimple;
        public readonly FilteredObservableCollection<DentalFieldBase> ParametersAdvanced;
        public readonly UIPropertyS<bool> NoParameters;
        public readonly UIPropertyC<Tooth> Tooth;

        public readonly UIPropertyS<bool> IsMaterialAbutmentTypeFilterVisible;
        
        public readonly UIPropertyS<bool> AllParametersValid;
        public readonly CollectionWatcher<Material> MaterialsCW;

        private readonly Property<WorkType> _worktype;
        public readonly CollectionPropertyWatcher<DentalFieldBase> ParametersCPW;

        public readonly UIPropertyS<bool> IsLocked;
        public readonly UIPropertyS<bool> CanSave;
        public readonly UIPropertyC<string> BackSign;

        public readonly UIPropertyS<bool> GroupFeature;
        public readonly FilteredObservableCollection<DentalFieldBase> FilteredParameters;
        public readonly GroupedObservableCollection<DentalFieldBase, string> GroupedParameters;
        public readonly FilteredObservableCollection<DentalFieldBase> FilteredParametersNoGroup;
        public readonly UIPropertyS<bool> ExpanderVisible;
        public readonly UIPropertyC<string> CustomWorktypeTitle;
        public readonly UIPropertyS<bool> HasWorktypeChoice;
        public readonly UIPropertyS<bool> HasWorktypes;

        public readonly UIPropertyS<bool> HideParametersTab;
        public readonly UIPropertyS<bool> DisplayParametersTab;

        /// <summary>
        /// Passes null for every callback, so this instance has no Back or Save command, no
        /// favorites, and no used-ID watcher.
        /// </summary>
        public WorktypeDefinitionParametersVM() : this(null, null, null, null, null, null, null) { }
        public WorktypeDefinitionParametersVM(Property<WorkType>.OnChanged onWorktypeChanged, UIPropertyBase<CamType>.OnChanged onMaterialCategoryChanged, UIPropertyBase<MaterialAbutmentType>.OnChanged onMaterialCategoryAbutmentChanged, Property<Material>.OnChanged onMaterialChanged, Func<bool, Task> backAsync, Favorites<Guid> favorites, ObservableCollection<Guid> usedIDs)
        {
            // Created with no change handler and "Manufacturers" as its initial value, following
            // the argument order used for MaterialCategory below.
            CustomWorktypeTitle = new UIPropertyC<string>(UID(nameof(CustomWorktypeTitle)), new UIPropertyCA<string>(null, "Manufacturers"), false);

            GroupFeature = new UIPropertyS<bool>(UID(nameof(GroupFeature)));

            // Recomputed from the app mode: TRX, T4A and PRS share one glyph, and every other mode
            // gets the other glyph.
            BackSign = new UIPropertyC<string>(UID(nameof(BackSign)), UIAutoCompute.Get(Resources.AppModeProperty, (m) =>
            {
                switch (m)
                {
                    case EAppMode.TRX:
                    case EAppMode.T4A:
                    case EAppMode.PRS:
                        return "\uE711";
                    default:
                        return "\uE112";
                }
            }));

            HasWorktypeChoice = new(UID(nameof(HasWorktypeChoice)), new UIPropertyCA<bool>(null, true));
            HasWorktypes = new(UID(nameof(HasWorktypes)), new UIPropertyCA<bool>(null, true));

            HideParametersTab = new(UID(nameof(HideParametersTab)));

            // Stays null when no used-ID list is given, and each contexted item receives that
            // null.
            CollectionWatcher<Guid>? usedCW = usedIDs == null ? null : new(usedIDs);

            {
                // The lambda reads FilteredContextedWorktypes only when it runs, because that
                // field is assigned a few lines later. Selection is matched by worktype Id within
                // the filtered list.
                SelectedWorktype = new(UID(nameof(SelectedWorktype)), new UIPropertyCA<ContextedWorktype>(null, null, null, new IndexedOn<ContextedWorktype, Guid>(() => FilteredContextedWorktypes, (w) => w.Data.Id)));

                // SelectedWorktype must already exist here because every contexted worktype is
                // built with a reference to it.
                ContextedWorktypes = new(WorkTypes, this, (a, b) => new(a, b, SelectedWorktype, favorites, usedCW));
                // Every worktype passes the filter. Because IsFavorite and IsUsed are listed as
                // watched properties, the list is re-sorted when either flag changes. The sort key
                // is 0 for used, 1 for favorite and 2 for the rest, so an item that is both used
                // and favorite ranks 0, ahead of a favorite that is not used.
                FilteredContextedWorktypes = new FilteredObservableCollection<ContextedWorktype>(
                    new FilteredObservableCollection<ContextedWorktype>.CtorArgs(
                        (m) => true,
                        null,
                        new Func<ContextedWorktype, IProperty>[]
                        {
                            (w) => w.IsFavorite,
                            (w) => w.IsUsed
                        },
                        null,
                        null,
                        (l) => l.Sort(Extensions.Comparer<ContextedWorktype, int>((w) => w.IsUsed.Value ? 0 : (w.IsFavorite.Value ? 1 : 2))),
                        SelectedWorktype,
                        true
                ),
                    this, ContextedWorktypes);
            }
            {
                // Uses the same deferred lookup as the worktype selection, keyed by material Id
                // within FilteredContextedMaterials.
                SelectedMaterial = new(UID(nameof(SelectedMaterial)), new UIPropertyCA<ContextedMaterial>(null, null, null, new IndexedOn<ContextedMaterial, Guid>(() => FilteredContextedMaterials, (m) => m.Data.Id)));

                ContextedMaterials = new(Materials, this, (a, b) => new(a, b, SelectedMaterial, favorites, usedCW));
                // Uses the same ordering as the worktypes: used materials first, then favorites,
                // then the rest.
                FilteredContextedMaterials = new FilteredObservableCollection<ContextedMaterial>(
                    new FilteredObservableCollection<ContextedMaterial>.CtorArgs(
                        (m) => true,
                        null,
                        new Func<ContextedMaterial, IProperty>[]
                        {
                            (m) => m.IsFavorite,
                            (m) => m.IsUsed
                        },
                        null,
                        null,
                        (l) => l.Sort(Extensions.Comparer<ContextedMaterial, int>((m) => m.IsUsed.Value ? 0 : (m.IsFavorite.Value ? 1 : 2))),
                        SelectedMaterial,
                        true
                ),
                    this, ContextedMaterials);
            }

            WorktypeDefinition = new(UID(nameof(WorktypeDefinition)));
            MaterialsCW = new(Materials);

            // Holds the raw worktype of the current selection, or null when nothing is selected.
            // It notifies onWorktypeChanged when that value changes.
            _worktype = new(AutoCompute.Get(SelectedWorktype, (sw) => sw?.Data, onWorktypeChanged));

            // Category selections are matched by Id within their source collections, so a rebuilt
            // list can still resolve the same entry.
            MaterialCategory = new(UID(nameof(MaterialCategory)), new UIPropertyCA<CamType>(onMaterialCategoryChanged, null, null, null, new IndexedOn<CamType, Guid>(() => MaterialCategories, (c) => c.Id)));
            MaterialAbutmentTypeCategory = new(UID(nameof(MaterialAbutmentTypeCategory)), new UIPropertyCA<MaterialAbutmentType>(onMaterialCategoryAbutmentChanged, null, null, null, new IndexedOn<MaterialAbutmentType, Guid>(() => MaterialAbutmentTypeCategories, (m) => m.Id)));
            
            // Unwraps the selected contexted material to its data and reports changes through
            // onMaterialChanged.
            Material = new(AutoCompute.Get(SelectedMaterial, (sm) => sm?.Data, onMaterialChanged));

            // The two predicates are exact opposites, so each parameter in AllParameters appears
            // in exactly one of ParametersSimple and ParametersAdvanced.
            ParametersSimple = new FilteredObservableCollection<DentalFieldBase>(new FilteredObservableCollection<DentalFieldBase>.CtorArgs((o) => !o.IsAdvanced, [], [], null, null, null, null, false), this, AllParameters);
            ParametersAdvanced = new FilteredObservableCollection<DentalFieldBase>(new FilteredObservableCollection<DentalFieldBase>.CtorArgs((o) => o.IsAdvanced, [], [], null, null, null, null, false), this, AllParameters);
            var parameters = new CollectionWatcher<DentalFieldBase>(AllParameters);

            NoParameters = new(UID(nameof(NoParameters)), UIAutoCompute.Get(parameters.Empty));
            IsLocked = new(UID(nameof(IsLocked)));
            IsMaterialAbutmentTypeFilterVisible = new UIPropertyS<bool>(UID(nameof(IsMaterialAbutmentTypeFilterVisible)));

            // All returns true for an empty list, so a material with no parameters counts as
            // valid. The lambda declares no dependencies, so it is refreshed only by ParametersCPW
            // below.
            AllParametersValid = new(UID(nameof(AllParametersValid)), UIAutoCompute.Get(() => AllParameters.All(p => p.Valid.Value!.Value)));
            // Watches each parameter's Valid flag, and on any change forces AllParametersValid to
            // recompute. This update also flows on to CanSave.
            ParametersCPW = new(AllParameters, new CollectionPropertyWatcherBase<DentalFieldBase>.IBinder[]
            {
                new CollectionPropertyWatcherBase<DentalFieldBase>.Binder<bool>((b) => b.Valid.Value, (validFlags) =>
                {
                    AllParametersValid.UpdateSelfAndDependent();
                }),
            });

            // True only when the view is not locked and every parameter is valid. For example,
            // IsLocked false with all parameters valid gives true, and IsLocked true gives false
            // whatever the parameters are.
            CanSave = new(UID(nameof(CanSave)), UIAutoCompute.Get(IsLocked, AllParametersValid, (a, b) => !a && b));

            // Both commands call the same callback, with false for Back and true for Save. Save is
            // gated on CanSave.
            BackCommand = backAsync == null ? null : new AsyncRelayCommand(RCCA(nameof(BackCommand)), null, () => backAsync(false));
            SaveCommand = backAsync == null ? null : new AsyncRelayCommand(RCCA(nameof(SaveCommand)), new(true, CanSave), () => backAsync(true));
            DeleteCommand = new AsyncRelayCommand(RCCA(nameof(DeleteCommand)), new(false, IsLocked), () => Task.CompletedTask);

            {
                // GroupFeature is a shared dependency, so toggling it re-runs both filters. Each
                // item's Ex__GroupShortName is watched, so renaming a group moves that item
                // between the lists.
                var subs = new IProperty[] { GroupFeature };
                var grv = new Func<DentalFieldBase, IProperty>[]
                {
                    (p) => p.Ex__GroupShortName,
                };

                // Holds the parameters that have a non-blank group name. It stays empty while
                // GroupFeature is off.
                FilteredParameters = new FilteredObservableCollection<DentalFieldBase>(new FilteredObservableCollection<DentalFieldBase>.CtorArgs(
                    (p) => !string.IsNullOrWhiteSpace(p.Ex__GroupShortName.Value) && GroupFeature.Value,
                    subs,
                    grv,
                    null, null, null, null, false),
                    this, AllParameters);

                // Holds the parameters whose group name is blank. It also stays empty while
                // GroupFeature is off.
                FilteredParametersNoGroup = new FilteredObservableCollection<DentalFieldBase>(new FilteredObservableCollection<DentalFieldBase>.CtorArgs(
                    (p) => string.IsNullOrWhiteSpace(p.Ex__GroupShortName.Value) && GroupFeature.Value,
                    subs,
                    grv,
                    null, null, null, null, false),
                    this, AllParameters);

                // Groups the filtered parameters by GroupShortName, and a null or empty name
                // becomes the key " ". The filter above tests Ex__GroupShortName instead, so the
                // two names are read from different members.
                GroupedParameters = new GroupedObservableCollection<DentalFieldBase, string>(this, FilteredParameters, (o) => string.IsNullOrEmpty(o.GroupShortName) ? " " : o.GroupShortName!, grv);
            }
            // Shown only when there are advanced parameters and grouping is off. With grouping on,
            // the grouped lists take the place of the expander.
            ExpanderVisible = new(UID(nameof(ExpanderVisible)), UIAutoCompute.Get(ParametersAdvanced.CW.ContainsItems, GroupFeature, (a, b) => a && !b));

            // True when the tab is not hidden and a material is selected. For example,
            // HideParametersTab false with no selected material gives false.
            DisplayParametersTab = new(UID(nameof(DisplayParametersTab)), UIAutoCompute.Get(HideParametersTab, SelectedMaterial, (a, b) => !a && b != null));

            // Does nothing when run.
            EmptyCmd = new RelayCommand(RCCA(nameof(EmptyCmd)), null, () => { });
        }

        public IRelayCommand SaveCommand { get; }
        [Obsolete("FISH HERE")]
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand BackCommand { get; }
        public IRelayCommand EmptyCmd { get; }
    }
}
