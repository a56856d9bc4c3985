/*
 * Backs the print-studio import step. It lists the importable print items held by PrintStudioCore
 * and lets the user filter, group, select and assign them to platforms or plungers. It also edits
 * their material, color and scaling through a shared WorktypeDefinitionParametersVM. The
 * constructor wires most behavior as derived properties and collection watchers that recompute
 * when the selection, the item list or the core's Rectangular flag change. Material editing has
 * two phases: MaterialModificationAsync stores the target items in _modify and preselects worktype
 * and material, then EndMaterialModificationAsync, handed to ParametersVM as its completion
 * callback, writes the choices back. OnVisibilityChanged attaches core handlers and the material
 * validator hook on show and detaches them on hide, while the Rectangular flag switches material
 * naming between DisplayName and ShortName and picks the work type definition.
 */
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.UserControls;
using Dental.CAD.UserControls.PrSt;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.Logic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.ViewModels;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLibPP;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.System;
using Dental.CAD.ViewModels.BaseClasses;
using EViewProjection = Dental.VisLibPP.Application3D.D3DApp.EViewProjection;

namespace Dental.CAD.ViewModels.PrSt
{
    /// <summary>
    /// The generic arguments bind the item type and the list, top and side controls; the base class
    /// supplies SelectedProjectsCW, ProjectsFiltered, DropChoice, SearchText and the other
    /// collections and properties used below.
    /// </summary>
    public class PSImportVM : ProjectListViewModel<PrintStudioItem, ProjectListUserControl, PSImportTopControl, PSImportSideControl>
    {
        /// <summary>
        /// Every material-name and ShrinkingFactor comparison in this class uses this, so "Resin"
        /// and "resin" count as the same material.
        /// </summary>
        public const StringComparison MaterialComparison = StringComparison.OrdinalIgnoreCase;
        /// <summary>
        /// These five hex strings are resolved once in the constructor from style keys, and the
        /// filter buttons and Filter compare each item's ColorHex against them as plain strings.
        /// </summary>
        public string ReadyColorHex { get; }
        public string MissingMaterialColorHex { get; }
        public string NotReadyColorHex { get; }
        public string ComputingColorHex { get; }
        public string ArchivedColorHex { get; }
        /// <summary>
        /// Assigned in the constructor to the core's own Platforms.Source collection, so platforms
        /// added or removed in the core show up here without copying.
        /// </summary>
        public readonly ObservableCollection<PrintStudioPlatform> Platforms;
        public IRelayCommand ItemsToMultiTeeth { get; }
        public IRelayCommand ItemsToSingleTooth { get; }
        public IRelayCommand AutoAssignCmd { get; }
        /// <summary>
        /// Watches the UI side of FilteredDestination; its ContainsMultipleItems feeds
        /// IsBulkAssignmentEnabled and its Count feeds ShowDestinationSelection.
        /// </summary>
        public readonly CollectionWatcher<IPrintStudioChecked> DestinationsCW;
        public readonly CollectionWatcher<PrintStudioPlatform> PlatformsCW;
        /// <summary>
        /// Not created in the constructor but in GetVMProperties, with an empty default; it holds
        /// either an empty string (no color filter) or one of the color hex strings, and Filter
        /// reads it.
        /// </summary>
        public UIPropertyC<string> FilterParameter;
        /// <summary>
        /// Mirrors the core's Progress; a null value means no work is running, and HasValue drives
        /// Working and CanAssign.
        /// </summary>
        public readonly UIPropertyN<float> Progress;
        public readonly UIPropertyS<bool> CanAssign;
        /// <summary>
        /// True from the end of MaterialModificationAsync until EndMaterialModificationAsync hides
        /// the parameter panel again.
        /// </summary>
        public readonly UIPropertyS<bool> ShowParameters;
        public readonly UIPropertyS<bool> ShowAdditionalInfo;
        public readonly UIPropertyS<bool> IsAddPlatformEnabled;
        public readonly UIPropertyS<bool> IsSinglePlatform;
        /// <summary>
        /// Flat list holding each platform followed by its plungers, rebuilt by
        /// SyncDestinationsAsync whenever items, plungers or platforms change.
        /// </summary>
        public readonly ObservableCollection<IPrintStudioChecked> Destinations;
        public readonly CollectionWatcher<PrintStudioItem> AllItemsCW;

        /// <summary>
        /// Single-item entry point; it is added to PrintStudioItem.ModifyMaterialImplAsync only
        /// while the view is shown.
        /// </summary>
        public async Task StartMaterialModificationAsync(PrintStudioItem i)
        {
            await MaterialModificationAsync(new List<PrintStudioItem> { i });
        }

        /// <summary>
        /// Prepares the parameter editor for the given items: records them in _modify, registers
        /// every material in use, preselects worktype and material when all items share one
        /// material, then opens the panel. The editor's later completion calls
        /// EndMaterialModificationAsync.
        /// </summary>
        private async Task MaterialModificationAsync(List<PrintStudioItem> items)
        {
            var core = PrintStudioCore.Instance;
            var rectangular = core.Rectangular.Value;

            // Kept until EndMaterialModificationAsync takes it; meanwhile
            // OnWorktypeOrMaterialChanged reads it to prefill the color when exactly one item is
            // edited.
            _modify = items;

            // Null material or color is mapped to an empty string so that missing values count as
            // one distinct value; for materials "A" and null, mats becomes ["A", ""] with count 2,
            // so the mixed branch below is taken.
            var mats = items.Select(m => m.Material.Value ?? string.Empty).Distinct().ToList();
            var colors = items.Select(m => m.ToothColor.Value ?? string.Empty).Distinct().ToList();

            // Gathers the ids of materials used by every core item, not only the edited ones. In
            // rectangular mode they are matched by DisplayName in the printing definition;
            // otherwise each name is resolved through MoldingWTDLPL.Traverse, and a name that does
            // not resolve yields Guid.Empty.
            var allItems = core.EnumItems().ToArray();
            var allMts = allItems.Select(m => m.Material.Value).Distinct().ToList();
            List<Guid> allMtsID = rectangular ?
                                [.. PrintingWTDLPL.Instance.Item.GetMaterials().Where(m =>
                                                                           allMts.Any(am => rectangular ?
                                                                           string.Equals(m.DisplayName, am, MaterialComparison) :
                                                                           string.Equals(m.ShortName, am, MaterialComparison))).Select(m => m.Id)] :
                                [.. allMts.Select(m => MoldingWTDLPL.Instance.Traverse(m)?.Item1.Id ?? Guid.Empty)];
            // In molding mode each material id is mapped to the worktype linked to it through
            // WorkTypeMaterials, or Guid.Empty when none is; rectangular mode contributes no
            // worktype ids. Both id sets go into _usedIDs, which ParametersVM also holds.
            List<Guid> allMnsID = rectangular ?
                                   new List<Guid>(0) :
                                   [.. allMtsID.Select(m => MoldingWTDLPL.Instance.Item.WorkTypeMaterials.FirstOrDefault(mx => mx.MaterialId == m)?.WorkTypeId ?? Guid.Empty)];
            await _usedIDs.UIAddRangeAsync(allMtsID.Union(allMnsID));

            var cwts = new List<ContextedWorktype>();
            // Preselection only happens when every edited item has the same material; the first
            // filtered worktype whose associated materials contain that name is chosen.
            if (mats.Count == 1)
            {
                var mat = mats.First();
                cwts = await ParametersVM.FilteredContextedWorktypes.GetSnapshotAsync();
                var setW = cwts.FirstOrDefault(w => w.Data.GetMaterialsAssociated().Any(m => rectangular ?
                                                                                        string.Equals(m.DisplayName, mat, MaterialComparison) :
                                                                                        string.Equals(m.ShortName, mat, MaterialComparison)));
                await AsyncTasks.RunInUIAsync(() => ParametersVM.SelectedWorktype.Set(setW));
                // Snapshotted again after the worktype is set, since the filtered worktype and
                // material lists are recomputed from the selected worktype.
                cwts = await ParametersVM.FilteredContextedWorktypes.GetSnapshotAsync();
                var cmats = await ParametersVM.FilteredContextedMaterials.GetSnapshotAsync();
                var setM = cmats.FirstOrDefault(m => rectangular ?
                    string.Equals(m.Data.DisplayName, mat, MaterialComparison) :
                    string.Equals(m.Data.ShortName, mat, MaterialComparison));
                await AsyncTasks.RunInUIAsync(() => ParametersVM.SelectedMaterial.Set(setM));
                // Reads back what the property holds after the UI-thread set, so the color default
                // is only touched when a material really ended up selected.
                setM = ParametersVM.SelectedMaterial.Value;
                if (setM != null)
                {
                    var allParameters = ParametersVM.AllParameters;
                    var color = allParameters?.FirstOrDefault(o => o.ShortName == "Color") as DentalMaterialProperty;
                    if (color != null)
                    {
                        // One shared color becomes the default; mixed colors show "-". For colors
                        // ["A1", "A2"] the default is "-", for ["A1"] it is "A1".
                        color.DefaultValue = colors.Count == 1 ?
                                                   colors[0] :
                                                   "-";
                    }
                }
            }
            else
            {
                // With mixed or no materials both selections are cleared so the user starts from
                // scratch.
                await AsyncTasks.RunInUIAsync(() => ParametersVM.SelectedWorktype.Set(null));
                await AsyncTasks.RunInUIAsync(() => ParametersVM.SelectedMaterial.Set(null));
            }
            // When the worktype list offers no real choice, the first filtered worktype is
            // selected automatically so the user is not asked for it.
            if (!ParametersVM.HasWorktypeChoice.Value)
            {
                cwts = await ParametersVM.FilteredContextedWorktypes.GetSnapshotAsync();
                await AsyncTasks.RunInUIAsync(() => ParametersVM.SelectedWorktype.Set(cwts.FirstOrDefault()));
            }
            ShowParameters.Set(true);
            // Molding mode with no worktype available informs the user; the panel is already shown
            // at this point.
            if (!ParametersVM.HasWorktypes.Value && !rectangular)
            {
                await MainViewModel.InformationDialog(Resources.GetString("NoFabricationMaterials_Title"), Resources.GetString("NoFabricationMaterials"));
            }
        }

        /// <summary>
        /// Completes a modification. Interlocked.Exchange takes _modify and leaves null, so a
        /// repeated call finds no items and writes nothing. With applyChanges false only the
        /// favorites are written and the panel is hidden.
        /// </summary>
        public async Task EndMaterialModificationAsync(bool applyChanges)
        {
            var core = PrintStudioCore.Instance;
            var rectangular = core.Rectangular.Value;
            var items = Interlocked.Exchange(ref _modify, null);

            if (applyChanges && items != null)
            {
                // The undo backup is taken before any item is changed, so one undo restores the
                // whole batch.
                core.UndoRedo1.BackupData(items, Resources.GetString("UndoRedo_Items_Setup", items.Count));

                await core.InSafeSectionAsync(async () =>
                {
                    foreach (var i in items)
                    {
                        if (i == null)
                        {
                            continue;
                        }
                        // Selection and parameters are read inside the loop but do not change
                        // between items, so every item gets the same material, color and scale.
                        var mat = ParametersVM.SelectedMaterial.Value?.Data;
                        var selectedMaterial = (rectangular ? mat?.DisplayName : mat?.ShortName) ?? string.Empty;
                        var allParameters = ParametersVM.AllParameters;
                        var color = allParameters?.FirstOrDefault(o => o.ShortName == "Color") as DentalMaterialProperty;
                        var scale = allParameters?.FirstOrDefault(o => string.Equals(o.ShortName, "ShrinkingFactor", MaterialComparison)) as DentalNumericField;
                        if (color != null)
                        {
                            // A color that fails its mandatory-field check is stored as null
                            // instead of the failing value.
                            i.ToothColor.Set(color.CheckMandatoryFieldFailure() ? null : color.DefaultValue);
                        }
                        i.Material.Set(selectedMaterial);

                        // The precomputed file is written right after material and color are set;
                        // scaling is applied afterwards only when a ShrinkingFactor parameter
                        // exists, otherwise Scaling stays as it was.
                        await i.PublicWritePrecomputedFileAsync();

                        if (scale == null)
                        {
                            continue;
                        }
                        // A missing factor counts as 1; a DefaultValue of 1.02 sets both Scaling
                        // and DefaultScaling to 1.02f.
                        var sc = (float)(scale.DefaultValue ?? 1d);
                        i.Scaling.Set(sc);
                        i.DefaultScaling.Set(sc);
                    }
                });
            }
            // Favorites are written whether or not the changes were applied.
            await _favorites.WriteAsync();
            ShowParameters.Set(false);
        }

        /// <summary>
        /// Deletes every selected item, deselecting each before its delete. It works on a list
        /// copied from the selection, so the loop runs over a fixed set; an empty selection returns
        /// at once.
        /// </summary>
        private async Task BulkDeleteImplAsync()
        {
            var items = SelectedItems.ToList();
            if (items.Count == 0)
            {
                return;
            }
            await PrintStudioCore.Instance.InSafeSectionAsync(async () =>
            {
                foreach (var pi in items)
                {
                    pi.IsSelected.Set(false);
                    await pi.DeleteImplAsync(true);
                }
            });
        }

        /// <summary>
        /// Gates BulkAssignCmd; its formula is set up in the constructor.
        /// </summary>
        public readonly UIPropertyS<bool> IsBulkAssignmentEnabled;

        public PSImportVM() : this(CtorArgs.Default)
        {
        }

        /// <summary>
        /// Builds the whole reactive graph: derived properties, collection watchers, commands,
        /// filters and the ParametersVM with its callbacks. Members created in GetVMProperties or
        /// in the base constructor, such as FilterParameter and SelectedItems, are used here.
        /// </summary>
        public PSImportVM(CtorArgs args) : base(args)
        {
            Destinations = [];
            _materialColorChoices = [];
            SetupControl = null;
            NumericFields = [];
            BooleanFields = [];
            TextFields = [];
            MaterialProperties = [];
            // Starts as an empty list rather than null; the first EndMaterialModificationAsync
            // with applyChanges true therefore runs over no items.
            _modify = [];
            ReadyColorHex = StyleManager.Instance.GetColor("Builder:PrintItem:Ready").ToHexString();
            MissingMaterialColorHex = StyleManager.Instance.GetColor("Builder:PrintItem:MissingMaterial").ToHexString();
            NotReadyColorHex = StyleManager.Instance.GetColor("Builder:PrintItem:NotReady").ToHexString();
            ComputingColorHex = StyleManager.Instance.GetColor("Builder:PrintItem:Computing").ToHexString();
            ArchivedColorHex = StyleManager.Instance.GetColor("Builder:PrintItem:Printed").ToHexString();
            _favorites = new();
            _usedIDs = [];
            // Shares the core's command instead of creating one, so both places trigger the same
            // platform creation.
            AddPlatform = PrintStudioCore.Instance.AddPlatformCmd;
            var selectionMultiTeeth = new Property<bool>();
            var core = PrintStudioCore.Instance;
            var isSelectionMultiMaterial = new Property<bool>();
            var isSelectionMultiGroup = new Property<bool>();
            var isSelectionMultiColor = new Property<bool>();
            // selectionMultiTeeth is true only when every selected item is multi-teeth; with an
            // empty selection LINQ All returns true, so an empty selection reads as multi-teeth.
            _ = new CollectionPropertyWatcher<PrintStudioItem>(SelectedItems,
                    [
                        new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<bool>(pi => pi.MultiTeeth, list => selectionMultiTeeth.Set(list.All(v => v))),
                    ]);
            Platforms = PrintStudioCore.Instance.Platforms.Source;
            ItemsAreMultiTeeth = new UIPropertyS<bool>(UID(nameof(ItemsAreMultiTeeth)), UIAutoCompute.Get(selectionMultiTeeth, a => a));
            ItemsAreSingleTooth = new UIPropertyS<bool>(UID(nameof(ItemsAreSingleTooth)), UIAutoCompute.Get(selectionMultiTeeth, a => !a));
            // In rectangular mode every destination passes. Otherwise the test is (dst is
            // PrintStudioPlunger) == ItemsAreSingleTooth, so single-tooth selections see only
            // plungers and multi-teeth selections only non-plunger destinations. The list is
            // recomputed when either listed property changes.
            FilteredDestination = new FilteredObservableCollection<IPrintStudioChecked>(
                new FilteredObservableCollection<IPrintStudioChecked>.CtorArgs(dst => core.Rectangular.Value || dst is PrintStudioPlunger == ItemsAreSingleTooth.Value,
                [
                        ItemsAreSingleTooth,
                        core.Rectangular,
                ])
            ,
                    this,
                    Destinations);
            // The setup control exists only outside Trix4All mode, and its printer, platform,
            // material-icon and profile sections are hidden; later code checks SetupControl for
            // null.
            if (!PrintStudioCore.Trix4AllMode())
            {
                SetupControl = new PSSetupControl(this, true);

                SetupControl.HidePrinterSetup.Set(true);
                SetupControl.HidePlatformSetup.Set(true);
                SetupControl.HideMaterialIcons.Set(true);
                SetupControl.HideProfileSetup.Set(true);
            }
            // Drag and drop is offered only when the core is not rectangular, because this value
            // is just the negated Rectangular flag.
            var selectionEmpty = new Property<bool>(AutoCompute.Get(core.Rectangular, m => !m));
            _ = new PropertyOneWaySetter<bool>(selectionEmpty, SupportDragNDrop);
            DragNDropText.Set(Resources.GetString("PrintStudio_DND_Message"));
            DragNDropImageURI.Set("ms-appx:///Theme/Default/Images/Icons/DragDrop.png");
            DestinationsCW = new CollectionWatcher<IPrintStudioChecked>(FilteredDestination.Result.UI);
            // The selected destination is indexed by each destination's Address value within
            // FilteredDestination.
            SelectedAssignItem = new UIPropertyC<IPrintStudioChecked>(UID(nameof(SelectedAssignItem)),
                                                            new UIPropertyCA<IPrintStudioChecked>(indexedOn: new IndexedOn<IPrintStudioChecked, string>(() => FilteredDestination, r => r.Address.Value)));
            Progress = new UIPropertyN<float>(UID(nameof(Progress)), UIAutoCompute.Get(PrintStudioCore.Instance.Progress));
            _ = new PropertyOneWaySetter<float?, bool>(Progress, Working, f => f.HasValue);
            FilterFeature.Set(true);
            // The drop-choice feature follows the same rule as drag and drop: on only outside
            // rectangular mode.
            _ = new PropertyOneWaySetter<bool, bool>(core.Rectangular, DropFeature, f => !f);
            FilterCmd = new RelayCommand<string>(RCCA(nameof(FilterCmd)), null, param =>
            {
                FilterParameter.Set(param);
            });
            // Each flag is true in molding mode when the selected items do not share exactly one
            // value or any value is blank: ["A","A"] gives false, ["A",""] or ["A","B"] give true.
            // In rectangular mode all three are false, and the color flag also requires
            // MakeColorChecks. Listing Rectangular makes them recompute on a mode switch.
            _ = new CollectionPropertyWatcher<PrintStudioItem>(SelectedItems,
                    [
                        new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<string?>(pi => pi.Material, list => isSelectionMultiMaterial.Set(!core.Rectangular.Value && (list.Distinct().Count() != 1 || list.Any(string.IsNullOrWhiteSpace))), false, [core.Rectangular]),
                        new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<string?>(pi => pi.PressProgramsGroup, list => isSelectionMultiGroup.Set(!core.Rectangular.Value && (list.Distinct().Count() != 1 || list.Any(string.IsNullOrWhiteSpace))), false, [core.Rectangular]),
                        new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<string?>(pi => pi.ToothColor, list => isSelectionMultiColor.Set(!core.Rectangular.Value && (list.Distinct().Count() != 1 || list.Any(string.IsNullOrWhiteSpace)) && core.MakeColorChecks), false, [core.Rectangular]),
                    ]);

            var isRectangular = core.Rectangular;
            // Arguments are multi-color, multi-group, multi-material, rectangular, several
            // destinations, selected destination. Colors must be uniform, and either rectangular
            // mode with one material or molding mode with one group. When there is more than one
            // destination one must be selected. A molding selection with uniform color and group,
            // three destinations and none selected gives false.
            IsBulkAssignmentEnabled = new UIPropertyS<bool>(UID(nameof(IsBulkAssignmentEnabled)), UIAutoCompute.Get(isSelectionMultiColor, isSelectionMultiGroup, isSelectionMultiMaterial, isRectangular, DestinationsCW.ContainsMultipleItems, SelectedAssignItem, (a, b, c, d, e, f) => (!a && ((!c && d) || (!b && !d))) && (!e || f != null)));
            AutoAssignCmd = new AsyncRelayCommand(RCCA(nameof(AutoAssignCmd)), null, () => core.TryAutomaticAssignmentAsync());
            ShowParameters = new UIPropertyS<bool>(UID(nameof(ShowParameters)));
            // The two category callbacks both ignore their arguments and rerun
            // OnMaterialCategoryChanged. EndMaterialModificationAsync is passed so the editor's
            // apply or cancel ends the modification, and _favorites and _usedIDs are the same
            // instances this class reads and writes.
            ParametersVM = new WorktypeDefinitionParametersVM(OnWorkTypeChanged,
                                                              (enforce, self) => OnMaterialCategoryChanged(),
                                                              (enforce, self) => OnMaterialCategoryChanged(),
                                                              OnWorktypeOrMaterialChanged,
                                                              EndMaterialModificationAsync,
                                                              _favorites,
                                                              _usedIDs);
            _ = new PropertyOneWaySetter<bool>(isRectangular, ParametersVM.HideParametersTab);
            AllItemsCW = core.AssignableItems.CW;
            // Assignment is possible only while no progress is reported and the core is in molding
            // mode.
            CanAssign = new UIPropertyS<bool>(UID(nameof(CanAssign)), UIAutoCompute.Get(Progress, core.Rectangular, (a, b) => !a.HasValue && !b));
            ShowAdditionalInfo = new UIPropertyS<bool>(UID(nameof(ShowAdditionalInfo)), new UIPropertyCA<bool>(null, true));
            BulkAssignCmd = new AsyncRelayCommand<IPrintStudioChecked>(RCCA(nameof(BulkAssignCmd)), new(true, IsBulkAssignmentEnabled), BulkAssignImplAsync);
            // Adding platforms requires molding mode and expert mode together.
            IsAddPlatformEnabled = new UIPropertyS<bool>(UID(nameof(IsAddPlatformEnabled)), UIAutoCompute.Get(core.Rectangular, ExpertMode, (a, b) => !a && b));
            // Depends on AfterImport as well, so it is re-evaluated when that changes, but the
            // result is only the negated Rectangular flag.
            ShowModifyButton = new UIPropertyS<bool>(UID(nameof(ShowModifyButton)), UIAutoCompute.Get(core.Rectangular, core.AfterImport, (a, b) => !a));
            // Automatic assignment is offered when no project is selected and the filtered list is
            // not empty; the non-short-circuit & gives the same result as && for booleans.
            IsAutomaticAssignmentEnabled = new UIPropertyS<bool>(UID(nameof(IsAutomaticAssignmentEnabled)),
                UIAutoCompute.Get(SelectedProjectsCW.Empty,
                                  ProjectsFiltered.CW.ContainsItems,
                                  (a, b) => a & b));
            PlatformsCW = new CollectionWatcher<PrintStudioPlatform>(Platforms);
            // The destination picker appears in expert mode only when more than one destination
            // passes the filter.
            ShowDestinationSelection = new UIPropertyS<bool>(UID(nameof(ShowDestinationSelection)), UIAutoCompute.Get(DestinationsCW.Count, ExpertMode, (a, b) => a > 1 & b));
            IsSinglePlatform = new UIPropertyS<bool>(UID(nameof(IsSinglePlatform)), UIAutoCompute.Get(PlatformsCW.Count, core.Rectangular, (a, b) => a == 1 && !b));
            // The step may execute when items are assigned and, with a setup control present,
            // materials are configured; rectangular mode allows it regardless. The expression
            // reads as (a && c) || b.
            Property<bool> executeCondition;
            if (SetupControl != null)
            {
                executeCondition = new Property<bool>(AutoCompute.Get(core.AssignedItems, core.Rectangular, SetupControl.HasMaterials, (a, b, c) => a && c || b));
            }
            else
            {
                executeCondition = new Property<bool>(AutoCompute.Get(core.AssignedItems, core.Rectangular, (a, b) => a || b));
            }

            AddCondition(executeCondition);
            BulkDeleteCmd = new AsyncRelayCommand(RCCA(nameof(BulkDeleteCmd)), null, BulkDeleteImplAsync);
            SelectionTotalMass = new Property<float>();
            // Sums MassWithConnector over the selection, ignoring items without a mass: 1.5, null
            // and 2.0 give 3.5.
            var cwSelection = new CollectionPropertyWatcher<PrintStudioItem>(SelectedItems, [
                new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<float?>(pi => pi.MassWithConnector, list => SelectionTotalMass.Set(list.Where(m => m.HasValue).Sum(m => m!.Value)))
            ]);
            // The mass text is empty in rectangular mode; otherwise it is a formatted resource
            // string holding the total.
            SelectionTotalMassText = new UIPropertyC<string>(UID(nameof(SelectionTotalMassText)), UIAutoCompute.Get(SelectionTotalMass, core.Rectangular, (f, b) => b ? string.Empty : Resources.GetString("PrintStudio_TotalSelectionMass", f)), false);
            var allItems = core.AssignableItems.Result.UI;
            // Builds the drop choices from all assignable items. Items without a material are
            // skipped; groups are collected only in molding mode and "material color" pairs only
            // when color checks are on and a color exists. Each list is sorted separately, with
            // the reset entry sorted among the groups, and the union keeps that order while
            // dropping duplicates. Items (A, A1, G1), (A, A2, G1) and (B, empty color, G2) give
            // groups G1 and G2 plus the reset entry, then A, B, then "A A1", "A A2".
            var cwMaterialColor = new CollectionPropertyWatcher<PrintStudioItem>(allItems, [
                                new CollectionPropertyWatcherBase<PrintStudioItem>.Binder3<string?, string?, string?>(pi => pi.MaterialUI, pi => pi.ToothColor, pi => pi.Group, list =>
                                {
                                    var ml = new List<string>();
                                    var cl = new List<string>();
                                    var gl = new List<string>();
                                    foreach (var l in list)
                                    {
                                        var (m, c, g) = l;
                                        if (string.IsNullOrEmpty(m))
                                        {
                                            continue;
                                        }
                                        if (!ml.Contains(m))
                                        {
                                            ml.Add(m);
                                        }
                                        if (!core.Rectangular.Value && !gl.Contains(g))
                                        {
                                            gl.Add(g);
                                        }
                                        if (!core.MakeColorChecks)
                                        {
                                            continue;
                                        }
                                        if (string.IsNullOrEmpty(c))
                                        {
                                            continue;
                                        }
                                        var s = m + " " + c;
                                        if (!cl.Contains(s))
                                        {
                                            cl.Add(s);
                                        }
                                    }
                                    if (core.Rectangular.Value)
                                    {
                                        // No groups are collected in rectangular mode, so clearing
                                        // leaves only the reset entry added next.
                                        gl.Clear();
                                    }
                                    gl.Insert(0, Resources.GetString("ResetGroupMaterialColor"));
                                    gl.Sort();
                                    ml.Sort();
                                    cl.Sort();
                                    _materialColorChoices.SyncCollection(gl.Union(ml).Union(cl));
                })
                    ]);

            _ = ShowSetupControls = new(UID(nameof(ShowSetupControls)), UIAutoCompute.Get(core.Rectangular, r => !r && SetupControl != null));
            // Four filter buttons write a color hex or an empty string into FilterParameter, which
            // Filter then applies. The missing-material button also resets the drop choice, and
            // its visibility and the archived button's follow ShowAdditionalInfo.
            var filters = new List<FilterItemVM>
            {
                new(UniqueID + "_all", "Filter_Apps_All", "#777777",
                    () =>
                    {
                        FilterParameter.Set(string.Empty);
                        return Task.CompletedTask;
                    }, new UIPropertyCA<bool>(null, true), true),
                new(UniqueID + "_ready", "Ready", ReadyColorHex,
                    () =>
                    {
                        FilterParameter.Set(ReadyColorHex);
                        return Task.CompletedTask;
                    }, new UIPropertyCA<bool>(null, true), false),
                new(UniqueID + "_missingMaterial", "MissingMaterial", MissingMaterialColorHex,
                    () =>
                    {
                        FilterParameter.Set(MissingMaterialColorHex);
                        DropChoice.Set(Resources.GetString("ResetGroupMaterialColor"));
                        return Task.CompletedTask;
                    }, UIAutoCompute.Get(ShowAdditionalInfo), false),
                new(UniqueID + "_archived", "Archived", ArchivedColorHex,
                    () =>
                    {
                        FilterParameter.Set(ArchivedColorHex);
                        return Task.CompletedTask;
                    }, UIAutoCompute.Get(ShowAdditionalInfo), false)
            };
            AllFilters.UIAddRange(filters, false, null, true);

            // Flattens platforms into plungers and plungers into their items, then unions those
            // assigned items with all assignable items, so group numbers cover both sets.
            var platform = new HierarchyCollection<PrintStudioPlatform, PrintStudioPlunger>(Platforms, p => p.Plungers.Source);
            var plunger = new HierarchyCollection<PrintStudioPlunger, PrintStudioItem>(platform.Result.UI, plu => plu.Items.Source);
            var platformsTarget = new ObservableCollectionAdapter<PrintStudioItem>(this, plunger.Result.UI);
            var multiSelectionPP = new ObservableCollectionAdapter<PrintStudioItem>(this, allItems);
            var superset = new LogicObservableCollection<PrintStudioItem>(this, platformsTarget, multiSelectionPP, (a, b) => a.Union(b).ToList());
            // Numbers press-program groups by their sorted position among distinct non-empty
            // values. For ["P2","P1","P2"] the order is [P1, P2] and an item in P2 gets group 2.
            // Items lacking a material or a group get null, which GroupValue shows as the no-group
            // text.
            var cwPressPrograms = new CollectionPropertyWatcher<PrintStudioItem>(superset.Result.UI, [
                                new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<string?>(pi => pi.PressProgramsGroup, (pressPrograms, pis) =>
                                {
                                    var ordered = pressPrograms.Distinct().Except([string.Empty, null]).OrderBy(id => id).ToArray();
                                    foreach (var pi in pis)
                                    {
                                        pi.Group.Set(!string.IsNullOrEmpty(pi.Material.Value) && !string.IsNullOrEmpty(pi.PressProgramsGroup.Value) ? Resources.GetString("PrintStudio_Group", ordered.IndexOf(pi.PressProgramsGroup.Value) + 1) : null);
                                    }
                                })
                ]);

            ShowExtraSettingsButton = new UIPropertyS<bool>(UID(nameof(ShowExtraSettingsButton)), UIAutoCompute.Get(core.Rectangular, a => !a));
            ItemsMultiTeethState = new UIPropertyC<string>(UID(nameof(ItemsMultiTeethState)), UIAutoCompute.Get(selectionMultiTeeth, a =>
            {
                return Resources.GetString(a ? "AreMultiTeethItems" : "AreSingleToothItems");
            }), false);
            // Switches every selected item to single tooth: backs up under UndoRedo6, then sets
            // the flag and writes each precomputed file through the core's InSafeSectionAsync
            // wrapper.
            ItemsToSingleTooth = new AsyncRelayCommand(RCCA(nameof(ItemsToSingleTooth)), null, async () =>
            {
                var items = SelectedItems.ToArray();
                core.UndoRedo6.BackupData(items, Resources.GetString("UndoRedo_Item_SetSingleTooth", items.Length));

                await core.InSafeSectionAsync(async () =>
                {
                    foreach (var item in items)
                    {
                        item.MultiTeeth.Set(false);

                        await item.PublicWritePrecomputedFileAsync();
                    }
                });
            });
            // Same as the single-tooth command, with the flag set to true and its own undo label.
            ItemsToMultiTeeth = new AsyncRelayCommand(RCCA(nameof(ItemsToMultiTeeth)), null, async () =>
            {
                var items = SelectedItems.ToArray();
                core.UndoRedo6.BackupData(items, Resources.GetString("UndoRedo_Item_SetMultiTeeth", items.Length));

                await core.InSafeSectionAsync(async () =>
                {
                    foreach (var item in items)
                    {
                        item.MultiTeeth.Set(true);

                        await item.PublicWritePrecomputedFileAsync();
                    }
                });
            });
            ShowImportInfo = new UIPropertyS<bool>(UID(nameof(ShowImportInfo)), UIAutoCompute.Get(core.Rectangular));
            // Bulk modify is enabled only while the selected-projects watcher has items.
            BulkModifyCmd = new AsyncRelayCommand(RCCA(nameof(BulkModifyCmd)), new(true, SelectedProjectsCW.ContainsItems), BulkModifyImplAsync);
        }

        /// <summary>
        /// After the base reset, the preferred camera for this step is the front view.
        /// </summary>
        public override void ResetToStandardView()
        {
            base.ResetToStandardView();

            PreferredView = EViewProjection.FrontView;
        }

        /// <summary>
        /// When the module sequence has no "PSSetup" step, this step initializes and syncs the core
        /// itself and moves all files from the storage folder into the watched folder. Paths are
        /// compared case-insensitively, so the move is skipped when both resolve to the same
        /// folder, and errors during it are logged without stopping initialization. The work type
        /// definition then follows the mode before worktypes are loaded and the undo providers are
        /// registered.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            var core = PrintStudioCore.Instance;

            var hasSetupStep = StepSequence.Instance.ModuleSteps.Any(s => s.DisplayInformation.Value == "PSSetup");
            if (!hasSetupStep)
            {
                await core.InitializeAsync();
                await core.SyncConfigurationAsync(restoreCustomPrinter: false);
                try
                {
                    var from = await PrintStudioStatics.GetStorageFolderAsync ();
                    var to = await PrintStudioStatics.GetWatchedFolderAsync ();
                    if(from != null && to != null && 
                       !string.Equals(from.Path, to.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        var files = await from.GetFilesAsync();
                        foreach (var file in files)
                        {
                            await file.MoveAsync(to);
                        }
                    }
                }
                catch(Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
            }

            await base.InitializeAsync();

            if (SetupControl != null)
            {
                await SetupControl.InitAsync();
            }

            ParametersVM.WorktypeDefinition.Set(core.Rectangular.Value ? PrintingWTDLPL.Instance.Item : MoldingWTDLPL.Instance.Item);

            await InitWTsAsync();

            var vm = App.Current.MainViewModel;

            vm.AddUndoRedoProvider(core.UndoRedo1);
            vm.AddUndoRedoProvider(core.UndoRedo6);
        }

        /// <summary>
        /// The undo providers registered in InitializeAsync are removed before the base teardown.
        /// </summary>
        public override async Task UninitializeAsync(bool cleanupVisualization)
        {
            var core = PrintStudioCore.Instance;

            var vm = App.Current.MainViewModel;

            vm.RemoveUndoRedoProvider(core.UndoRedo1);
            vm.RemoveUndoRedoProvider(core.UndoRedo6);

            await base.UninitializeAsync(cleanupVisualization);
        }

        /// <summary>
        /// Pairs every setup done on show with a teardown on hide: arrows, setup control, material
        /// validator hook, progress dependency, file discovery and core event handlers. The skip
        /// state is recomputed first because both branches read it.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            var d3dMain = App.Current.D3DMain;

            d3dMain.HideArrows.Set(show);

            var core = PrintStudioCore.Instance;
            if (show)
            {
                // Only in PRS app mode does showing the step release the core's renewable
                // resources; AfterImport is reset here and set again by ExecuteCoreAsync.
                if (Resources.AppModeProperty.Value == EAppMode.PRS)
                {
                    await core.ReleaseRenewableResourcesAsync();
                }
                core.AfterImport.Set(false);
            }

            await UpdateSkipStateAsync();

            var skip = SkipExpertInteraction.Value;
            if (show)
            {
                if ((!skip || ShowSetupControls.Value) && SetupControl != null)
                {
                    await SetupControl.ShowAsync();
                    await SetupControl.SelectMaterialAsync(core.GetPrintingMaterial()?.ShortName ?? string.Empty);
                    await SetupControl.SelectedProfileIndex.SetAsync(core.SelectedProfileID.Value);
                }

                await core.FinalizeQueueAsync();

                // Validates material names while shown. Empty names give an empty string and
                // rectangular mode accepts any name. In molding mode the name must resolve through
                // Traverse or is replaced by an empty string, and its ShrinkingFactor, defaulting
                // to 1 when the value is not numeric, sets the item's scaling.
                PrintStudioItem.MaterialValidatorHook = (i, s) =>
                {
                    if (string.IsNullOrEmpty(s))
                    {
                        return string.Empty;
                    }
                    if (core.Rectangular.Value)
                    {
                        return s;
                    }
                    var matSetup = MoldingWTDLPL.Instance.Traverse(s);
                    var mat = matSetup?.Item1;
                    if (mat == null)
                    {
                        return string.Empty;
                    }
                    var props = matSetup?.Item2;
                    var o = props?.FirstOrDefault(o => string.Equals(o.ShortName, "ShrinkingFactor", MaterialComparison));
                    if (o != null)
                    {
                        var v = (float)(o.Value.AsDouble() ?? 1d);
                        i.Scaling.Set(v);
                        i.DefaultScaling.Set(v);
                    }
                    return s;
                };
                
                core.Progress.AddDependentProperty(Progress);
                Progress.UpdateSelfAndDependent();
                // File discovery runs only when expert interaction is not skipped.
                await core.FileDiscovery.SetAsync(!skip);

                await SyncDestinationsAsync();

                await _favorites.ReadAsync();

                ParametersVM.CustomWorktypeTitle.Set(core.Rectangular.Value ? "Products" : "Manufacturers");
            }
            else
            {
                if ((!skip || ShowSetupControls.Value) && SetupControl != null)
                {
                    await SetupControl.HideAsync();
                }
                PrintStudioItem.MaterialValidatorHook = null;
                core.Progress.RemoveDependentProperty(Progress);
                Progress.UpdateSelfAndDependent();

                await core.FileDiscovery.SetAsync(false);
            }
            // The same method groups are added on show and removed on hide, so the handlers are
            // attached only while the view is visible.
            if (show)
            {
                PrintStudioItem.ModifyMaterialImplAsync.Add(StartMaterialModificationAsync);
                core.ItemsChangedAsync.Add(OnCoreOnItemsChangedAsync);
                core.PlungersChangedAsync.Add(OnCoreOnPlungersChangedAsync);
                core.PlatformsChangedAsync.Add(OnCoreOnPlatformsChangedAsync);
            }
            else
            {
                PrintStudioItem.ModifyMaterialImplAsync.Remove(StartMaterialModificationAsync);
                core.ItemsChangedAsync.Remove(OnCoreOnItemsChangedAsync);
                core.PlungersChangedAsync.Remove(OnCoreOnPlungersChangedAsync);
                core.PlatformsChangedAsync.Remove(OnCoreOnPlatformsChangedAsync);
            }
            if (show)
            {
                await UpdateMaterialSelectionAsync();

                // The drop choice is reset to the first entry, which is the sorted list's first
                // item rather than necessarily the reset entry.
                DropChoice.Set(DropChoices.FirstOrDefault());
            }
        }

        /// <summary>
        /// In rectangular mode with expert interaction, the setup control is told to select the
        /// first non-empty material found across all platforms' items in platform order, or an
        /// empty string when none exists.
        /// </summary>
        private async Task UpdateMaterialSelectionAsync()
        {
            var core = PrintStudioCore.Instance;

            if (core.Rectangular.Value && !SkipExpertInteraction.Value)
            {
                var mat = string.Empty;
                foreach (var pla in core.Platforms.Source)
                {
                    foreach (var pi in pla.EnumItems())
                    {
                        var piMat = pi.Material.Value;
                        if (string.IsNullOrEmpty(mat))
                        {
                            mat = piMat;
                        }
                    }
                }
                await SetupControl.SelectMaterialAsync(mat, true);
            }
        }

        /// <summary>
        /// In rectangular mode interaction is skipped when the watched folder holds no file with a
        /// supported geometry extension at its top level; molding mode never skips on that test.
        /// PreselectedEntities forces skipping in both modes.
        /// </summary>
        public override async Task UpdateSkipStateAsync()
        {
            var core = PrintStudioCore.Instance;
            var skip = core.Rectangular.Value;
            if (skip)
            {
                var geos = GeometryManager.EnumSupportedExtensions();
                var folder = await PrintStudioStatics.GetWatchedFolderAsync();
                var files = await folder.GetFilesAsync(FolderDepth.Shallow, [.. geos]);
                skip = !files.Any();
            }
            if (PrintStudioCore.Instance.PreselectedEntities.Value)
            {
                skip = true;
            }
            SkipExpertInteraction.Set(skip);
        }

        public override Style GetStyle(eToolObject o) => PrintStudioCore.Instance.GetStyle(o);

        public override Style GetStyle(RendererBase o) => PrintStudioCore.Instance.GetStyle(o);

        /// <summary>
        /// The setup control and ParametersVM are disposed before the base, since both were created
        /// by this class.
        /// </summary>
        protected override void DisposeManaged()
        {
            SetupControl?.Dispose();
            ParametersVM.Dispose();
            base.DisposeManaged();
        }

        /// <summary>
        /// Destinations are ordered platform by platform, each followed by its plungers: P1, P1a,
        /// P1b, P2.
        /// </summary>
        private async Task SyncDestinationsAsync()
        {
            var core = PrintStudioCore.Instance;
            var l = new List<IPrintStudioChecked>();
            foreach (var pla in core.Platforms)
            {
                l.Add(pla);

                l.AddRange(pla.Plungers);
            }
            await Destinations.SyncCollectionAsync(l);
        }

        /// <summary>
        /// Each core change adds a history entry with an add or remove key and rebuilds the
        /// destinations; item changes also refresh the material selection.
        /// </summary>
        private async Task OnCoreOnItemsChangedAsync(bool addedOrRemoved)
        {
            await HistoryManager.AddHistoryItemAsync(this, addedOrRemoved ? "HistoryItem_AddItem" : "HistoryItem_RemoveItem");
            await SyncDestinationsAsync();
            await UpdateMaterialSelectionAsync();
        }

        private async Task OnCoreOnPlungersChangedAsync(bool addedOrRemoved)
        {
            await HistoryManager.AddHistoryItemAsync(this, addedOrRemoved ? "HistoryItem_AddPlunger" : "HistoryItem_RemovePlunger");
            await SyncDestinationsAsync();
        }

        private async Task OnCoreOnPlatformsChangedAsync(bool addedOrRemoved)
        {
            await HistoryManager.AddHistoryItemAsync(this, addedOrRemoved ? "HistoryItem_AddPlatform" : "HistoryItem_RemovePlatform");
            await SyncDestinationsAsync();
        }

        /// <summary>
        /// Lets the user pick geometry files and hands them to the core; an empty pick returns
        /// early. The per-item callback does nothing, and ResponseAsync runs with the created
        /// items.
        /// </summary>
        public override async Task GlobalActionAsync()
        {
            var core = PrintStudioCore.Instance;

            var files = await DataStorage.PickFilesAsync(new DialogID(),
                                                         null,
                                                         [.. GeometryManager.EnumSupportedExtensions()],
                                                         PickerViewMode.List,
                                                         PickerLocationId.ComputerFolder,
                                                         "PrintStudioImportId",
                                                         false);

            if (!files.Any())
            {
                return;
            }

            await core.AddFilesAsync([.. files],
                                     item =>
                                     {
                                         return Task.CompletedTask;
                                     },
                                     ResponseAsync);
        }

        /// <summary>
        /// Clears SkipItem on every new item, then waits until both the filtered and grouped lists
        /// have finished processing so they include the new items.
        /// </summary>
        private async Task ResponseAsync(List<PrintStudioItem> items)
        {
            foreach (var i in items)
            {
                i.SkipItem.Set(false);
            }

            await ProjectsFiltered.WaitOperationsCompletionAsync();
            await ProjectsFilteredGrouped.WaitOperationsCompletionAsync();
        }

        /// <summary>
        /// A null destination falls back to the first filtered one. Assignment is automatic when
        /// more than one item is assigned outside expert mode, and each successful item is
        /// deselected. One success is enough to run the after-setup step and the item-changed
        /// handling. When nothing succeeded a warning appears only if no destination exists at all;
        /// failed assignments to a real destination show nothing.
        /// </summary>
        private async Task BulkAssignImplAsync(IPrintStudioChecked? dst)
        {
            dst ??= (await FilteredDestination.GetSnapshotAsync()).FirstOrDefault();
            var pla = dst as PrintStudioPlatform;
            var plu = dst as PrintStudioPlunger;
            var success = false;

            var core = PrintStudioCore.Instance;
            var items = SelectedItems.ToList();
            var automatic = items.Count > 1 && !ExpertMode.Value;
            foreach (var pi in items)
            {
                if (pla != null)
                {
                    var lSelect = await core.AssignItemAsync(pla, pi, automatic);
                    if (lSelect)
                    {
                        pi.IsSelected.Set(false);
                    }
                    success |= lSelect;
                }
                if (plu != null)
                {
                    var lSelect = await core.AssignItemAsync(plu, pi, automatic);
                    if (lSelect)
                    {
                        pi.IsSelected.Set(false);
                    }
                    success |= lSelect;
                }
            }
            if (success)
            {
                await core.AfterSetupManipulationAsync();
                await OnCoreOnItemsChangedAsync(true);
            }
            else
            {
                if (pla == null && plu == null)
                {
                    await MainViewModel.InformationDialog(Resources.GetString("Warning_PS_NoPlatform_Title"), Resources.GetString("Warning_PS_NoPlatform"));
                }
            }
        }

        /// <summary>
        /// Read on show and written at the end of every modification; the same instance is handed
        /// to ParametersVM.
        /// </summary>
        private readonly Favorites<Guid> _favorites;
        /// <summary>
        /// Holds material and worktype ids filled by MaterialModificationAsync and shared with
        /// ParametersVM.
        /// </summary>
        private readonly ObservableCollection<Guid> _usedIDs;

        /// <summary>
        /// Loads worktypes, CAM types and abutment types from the current work type definition,
        /// which may be null and then yields empty lists. A selected worktype missing from the
        /// visible sorted list is appended. Rectangular mode keeps only worktypes whose ShortName
        /// equals the app mode's name, compared case-insensitively.
        /// </summary>
        protected async Task InitWTsAsync()
        {
            var core = PrintStudioCore.Instance;
            var wtdl = ParametersVM.WorktypeDefinition.Value;
            var supportedCAMTypes = wtdl?.GetCamTypes()?.ToList() ?? [];
            var materials = wtdl?.Materials?.ToList() ?? [];

            var wts = wtdl?.GetSortedWorkTypes()?.Where(x => !x.IsHidden)?.ToList() ?? [];

            var defWT = ParametersVM.SelectedWorktype.Value?.Data;
            if (defWT != null)
            {
                if (wts.All(wt => wt.Id != defWT.Id))
                {
                    wts.Add(defWT);
                }
            }
            if(core.Rectangular.Value)
            {
                var appMode = Resources.AppModeProperty.Value.ToString();
                wts = wts.Where(wt => string.Equals(wt.ShortName, appMode, MaterialComparison)).ToList();
            }
            // More than one worktype means a real choice; MaterialModificationAsync selects
            // automatically when there is none.
            ParametersVM.HasWorktypeChoice.Set(wts.Count > 1);
            ParametersVM.HasWorktypes.Set(wts.Any());
            await ParametersVM.WorkTypes.UIAddRangeAsync(wts);

            // The first filtered worktype is selected only after the material list has finished
            // updating.
            var cwts = await ParametersVM.FilteredContextedWorktypes.GetSnapshotAsync();
            await ParametersVM.FilteredContextedMaterials.WaitOperationsCompletionAsync();

            ParametersVM.SelectedWorktype.Set(cwts.FirstOrDefault());

            // A CAM type is kept only if some material decomposes into it: materials with {X, Y}
            // and {Y} keep X and Y and drop a third type Z.
            var supportedCAMTypeIDs = new List<Guid>();
            foreach (var m in materials)
            {
                foreach (var camType in m.CamTypeDecomposedIDs)
                {
                    if (!supportedCAMTypeIDs.Contains(camType))
                    {
                        supportedCAMTypeIDs.Add(camType);
                    }
                }
            }
            supportedCAMTypes.RemoveAll(materialCategory => !supportedCAMTypeIDs.Contains(materialCategory.Id));

            await ParametersVM.MaterialCategories.UIAddRangeAsync (supportedCAMTypes);

            ParametersVM.MaterialCategory.Set(supportedCAMTypes.FirstOrDefault());

            // Abutment types are kept only if at least one material lists their id; materials with
            // no abutment ids contribute nothing.
            var materialAbutmentTypes = wtdl?.GetMaterialAbutmentTypes()?.ToList() ?? [];
            materialAbutmentTypes.RemoveAll(materialAbutmentTypeCategory => !materials.Any(material => material.MaterialAbutmentTypeIds?.ToList().Exists(mat => mat == materialAbutmentTypeCategory.Id) ?? false));
            await ParametersVM.MaterialAbutmentTypeCategories.UIAddRangeAsync (materialAbutmentTypes);
            ParametersVM.MaterialAbutmentTypeCategory.Set(materialAbutmentTypes.FirstOrDefault());

        }

        /// <summary>
        /// Editor shared with the view. Its callbacks run the worktype and material handlers below,
        /// and its completion ends a modification.
        /// </summary>
        public readonly WorktypeDefinitionParametersVM ParametersVM;
        private List<PrintStudioItem> _modify;
        public readonly UIPropertyS<bool> ShowSetupControls;
        /// <summary>
        /// Null in Trix4All mode, so every use must check for it.
        /// </summary>
        public readonly PSSetupControl SetupControl;

        /// <summary>
        /// Needs both a worktype and a material, otherwise nothing changes. It rebuilds the
        /// numeric, boolean, text and material-property lists with all overrides for that material
        /// and adds the visible, editable ones to AllParameters. When exactly one item is being
        /// edited and its color is among the Color property's choices while that property fails its
        /// mandatory check, the item's color becomes the default.
        /// </summary>
        private void OnWorktypeOrMaterialChanged()
        {
            var wt = ParametersVM.SelectedWorktype.Value?.Data;
            var material = ParametersVM.SelectedMaterial.Value?.Data;
            if (wt == null || material == null)
            {
                return;
            }

            NumericFields.Clear();
            NumericFields.AddRange(wt.GetNumericFieldsAssociated(EOverrideFilter.All, material).Select(x => new DentalNumericField(x)));
            BooleanFields.Clear();
            BooleanFields.AddRange(wt.GetBooleanFieldsAssociated(EOverrideFilter.All, material).Select(x => DentalBooleanField.Create(x, null)));
            TextFields.Clear();
            TextFields.AddRange(wt.GetTextFieldsAssociated(EOverrideFilter.All, material).Select(x => new DentalTextField(x, material?.Id)));
            MaterialProperties.Clear();
            MaterialProperties.AddRange(ParametersVM.WorktypeDefinition.Value.GetAssignedPropertiesForMaterial(material).Select(x => new DentalMaterialProperty(x)));

            ParametersVM.AllParameters.UIAddRange(NumericFields.OfType<DentalFieldBase>().Union(BooleanFields).Union(TextFields).Union(MaterialProperties).Where(o => !o.IsHiddenFromUser && !o.IsReadonly));
            var color = string.Empty;
            if (_modify != null)
            {
                if (_modify.Count == 1)
                {
                    color = _modify.First().ToothColor.Value;
                }
            }
            if (!string.IsNullOrEmpty(color))
            {
                var col = ParametersVM.AllParameters.FirstOrDefault(o => o.ShortName == "Color") as DentalMaterialProperty;
                if (col != null && col.CheckMandatoryFieldFailure() && col.AllChoices.Any(o => o.ShortName == color))
                {
                    col.DefaultValue = color;
                }
            }
        }

        /// <summary>
        /// Narrows the worktype's materials by CAM category and, for implant-based worktypes with
        /// an abutment category, by abutment type; with neither category set, all associated
        /// materials are kept.
        /// </summary>
        private void OnMaterialCategoryChanged()
        {
            var worktype = ParametersVM.SelectedWorktype.Value?.Data;
            if (worktype == null)
            {
                return;
            }
            var materialCategory = ParametersVM.MaterialCategory.Value;
            var materialAbutmentTypeCategory = ParametersVM.MaterialAbutmentTypeCategory.Value;
            var previousMaterial = ParametersVM.SelectedMaterial.Value?.Data;

            List<Material> allowedFabricationMaterialsAllowed;
            if (materialCategory == null && materialAbutmentTypeCategory == null)
            {
                allowedFabricationMaterialsAllowed = worktype.GetMaterialsAssociated().ToList();
            }
            else
            {
                allowedFabricationMaterialsAllowed = worktype.GetMaterialsAssociated()
                                                             .Where(x =>
                                                                    (materialCategory == null || x.CamTypeDecomposedIDs.Contains(materialCategory.Id)) &&
                                                                   ((materialAbutmentTypeCategory != null && worktype.IsImplantBased) ?
                                                                        x.MaterialAbutmentTypeIds?.ToList().Exists(mat => mat == materialAbutmentTypeCategory.Id) ?? false :
                                                                        true)
                                                                           ).ToList();
            }
            ParametersVM.Materials.UIAddRange(allowedFabricationMaterialsAllowed, true);
            // Reselects on the UI thread after the list is replaced: a single remaining material
            // is selected, otherwise the previous one by Id, or null when it is gone.
            AsyncTasks.RunInUI(() =>
            {
                var cMaterials = ParametersVM.ContextedMaterials.Output;
                ParametersVM.SelectedMaterial.Set(cMaterials.Count == 1 ?
                                                              cMaterials.First() :
                                                              cMaterials.FirstOrDefault(m => m.Data.Id == previousMaterial?.Id));
            });
        }

        /// <summary>
        /// Loads all materials of the new worktype and reselects like OnMaterialCategoryChanged.
        /// The abutment filter is visible only for implant-based worktypes when abutment categories
        /// exist, and the parameter lists refresh afterwards in the same UI callback.
        /// </summary>
        private void OnWorkTypeChanged()
        {
            var worktype = ParametersVM.SelectedWorktype.Value?.Data;
            if (worktype == null)
            {
                return;
            }
            var previousMaterial = ParametersVM.SelectedMaterial.Value?.Data;

            var allowedFabricationMaterialsAllowed = worktype.GetMaterialsAssociated().ToList();

            ParametersVM.Materials.UIAddRange(allowedFabricationMaterialsAllowed, true);
            AsyncTasks.RunInUI(() =>
            {
                var cMaterials = ParametersVM.ContextedMaterials.Output;
                ParametersVM.SelectedMaterial.Set(cMaterials.Count == 1 ?
                                                              cMaterials.First() :
                                                              cMaterials.FirstOrDefault(m => m.Data.Id == previousMaterial?.Id));
                ParametersVM.IsMaterialAbutmentTypeFilterVisible.Set(worktype.IsImplantBased && ParametersVM.MaterialAbutmentTypeCategories.Any());
                OnWorktypeOrMaterialChanged();
            });
        }

        #region Bulk modify

        public IRelayCommand BulkModifyCmd { get; }

        #endregion

        /// <summary>
        /// After the base restores tool state, item data is refreshed from the core and the
        /// material selection re-derived from it.
        /// </summary>
        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            await base.RestoreToolStateAsync(e);
            await PrintStudioCore.Instance.RefreshItemsDataAsync();
            await UpdateMaterialSelectionAsync();
        }

        public override Task SaveMostRecentStateAsync(string evt)
        {
            return HistoryManager.AddHistoryItemAsync(this, evt);
        }

        /// <summary>
        /// FilterParameter is created here with an empty default and returned with SearchText and
        /// DropChoice.
        /// </summary>
        protected override IProperty[] GetVMProperties()
        {
            FilterParameter = new UIPropertyC<string>(UID(nameof(FilterParameter)), new UIPropertyCA<string>(null, string.Empty), false);
            return [SearchText, FilterParameter, DropChoice];
        }

        protected override IPropertyByType<string> GetQueryProperty()
        {
            return SearchText;
        }

        protected override IObservableDataCollection<PrintStudioItem> GetSourceCollection()
        {
            return PrintStudioCore.Instance.AssignableItems;
        }

        public override ObservableCollection<PrintStudioItem> SelectedItems => PrintStudioCore.Instance.SelectedItems.Result.UI;

        /// <summary>
        /// The reset entry counts as no drop filter. An item must match drop and search, and then
        /// its color must equal the filter, or the filter is empty and the color differs from the
        /// excluded literal, or the archived filter is active and the item was printed. With the
        /// archived filter, a printed item whose color is the ready color still passes.
        /// </summary>
        protected override bool Filter(PrintStudioItem item, Dental.Utils.MVVM.SearchHost.ISearchHost host)
        {
            var ppCol = item.ColorHex.SearchValue(host);
            var archived = item.AlreadyPrinted.SearchValue(host);
            var pFilter = FilterParameter.Value;
            var drop = DropChoice.Value;
            if (string.Equals(drop, Resources.GetString("ResetGroupMaterialColor"), StringComparison.Ordinal))
            {
                drop = string.Empty;
            }
            return item.MatchDrop(host, drop) && item.MatchSearch(host) &&
                   ((ppCol == pFilter ||
                    (pFilter == string.Empty && ppCol != "#8751FF")) ||
                     pFilter == ArchivedColorHex && archived);
        }

        /// <summary>
        /// A count of 1 uses the singular text; every other count, 0 included, uses the plural
        /// text.
        /// </summary>
        protected override string FormatSelectionText(int count)
        {
            return count == 1 ? $"{count} {Resources.GetString("SingleSelectedPrintItem")}" : $"{count} {Resources.GetString("MultipleSelectedPrintItems")}";
        }

        #region Bulk modify

        /// <summary>
        /// Opens the editor for every selected item at once; with an empty selection nothing
        /// happens.
        /// </summary>
        private async Task BulkModifyImplAsync()
        {
            var items = SelectedItems.ToList();
            if (items.Count == 0)
            {
                return;
            }

            await MaterialModificationAsync(items);
        }

        #endregion

        /// <summary>
        /// Only PRS and T4A app modes show the import suggestion; other modes show the disabled
        /// label.
        /// </summary>
        protected override string GetImportSuggestionLabelTextKey()
        {
            return Resources.AppModeProperty.Value == EAppMode.PRS || Resources.AppModeProperty.Value == EAppMode.T4A ? "PrintStudio_Label_ImportSuggestion" : "PrintStudio_Label_ImportDisabled";
        }

        protected override string GetImportSuggestionButtonCaptionKey()
        {
            return "Button_AddPrintItem_Content";
        }

        protected override string GetImportSuggestionButtonHelpKey()
        {
            return "ToolTip_AddPrintItem_Content";
        }

        public override ObservableCollection<string> DropChoices => _materialColorChoices;
        private readonly ObservableCollection<string> _materialColorChoices;

        /// <summary>
        /// Dropped files follow the same path as picked files in GlobalActionAsync.
        /// </summary>
        public override Task DragNDropAsync(List<LTSFile> files)
        {
            return PrintStudioCore.Instance.AddFilesAsync(files,
                                                          item =>
                                                          {
                                                              return Task.CompletedTask;
                                                          },
                                                          ResponseAsync);
        }

        /// <summary>
        /// Marks AfterImport and makes sure the working and watched folders exist. In rectangular
        /// mode with skipped interaction, each supported geometry file in the working folder
        /// becomes an item assigned automatically to the first platform. Files carrying the
        /// user-imported prefix are skipped unless the license is Demo. Molding mode with setup
        /// controls runs the setup control and records history before the base runs.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            var core = PrintStudioCore.Instance;
            core.AfterImport.Set(true);

            await PrintStudioStatics.GetWorkingFolderAsync();
            await PrintStudioStatics.GetWatchedFolderAsync();

            if (core.Rectangular.Value)
            {
                if (SkipExpertInteraction.Value)
                {
                    var pla = core.Platforms.FirstOrDefault();
                    var geos = GeometryManager.EnumSupportedExtensions().ToArray();
                    var folder = await PrintStudioStatics.GetWorkingFolderAsync();
                    if (folder != null)
                    {
                        var files = await folder.GetFilesAsync(FolderDepth.Shallow, [.. geos]);
                        foreach (var file in files)
                        {
                            var isDemoMode = Resources.AppLicense == ELicense.Demo;
                            if (file.Name.Contains(Constants.USER_IMPORTED_PREFIX) && !isDemoMode)
                            {
                                continue;
                            }

                            var pi = new PrintStudioItem(file);

                            // Ext files are discovered without recomputing, and the preparation
                            // area is computed only after assignment.
                            await pi.DiscoverExtFilesAsync(recompute: false);

                            _ = await core.AssignItemAsync(pla, pi, true);
                            await pi.ComputePreparationAreaAsync();
                        }
                    }
                }
            }

            if (!core.Rectangular.Value && ShowSetupControls.Value)
            {
                await SetupControl.ExecuteAsync();

                await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_FinishedImport");
            }

            return await base.ExecuteCoreAsync();
        }

        /// <summary>
        /// Items without a group are listed under the no-group text.
        /// </summary>
        protected override string GroupValue(PrintStudioItem o) => o.Group.Value ?? Resources.GetString("PrintStudio_NoGroup");

        protected override IPropertyByType<string> GroupProperty(PrintStudioItem o) => o.Group;

        protected override string GetNoGroupString() => Resources.GetString("PrintStudio_NoGroup");

        /// <summary>
        /// Grouping is used only outside rectangular mode.
        /// </summary>
        protected override UIPropertyCA<bool> UseGrouping() => UIAutoCompute.Get(PrintStudioCore.Instance.Rectangular, r => !r);

        #region Bulk delete

        /// <summary>
        /// Deselects using a copy of the selection taken on the UI thread, not the live collection.
        /// </summary>
        protected override async Task ClearSelectedItemsAsync()
        {
            var items = await SelectedItems.FromUIAsync();
            foreach (var pi in items)
            {
                pi.IsSelected.Set(false);
            }
        }

        #endregion

        /// <summary>
        /// Escape deselects and Ctrl+A selects only the items in the filtered list, and both report
        /// the key as handled; other keys go to the base.
        /// </summary>
        public override bool ProcessKey(VirtualKey k, bool ctrl)
        {
            if (k == VirtualKey.Escape)
            {
                foreach (var c in ProjectsFiltered.Result.UI)
                {
                    c.IsSelected.Set(false);
                }
                return true;
            }
            else if (k == VirtualKey.A && ctrl)
            {
                foreach (var c in ProjectsFiltered.Result.UI)
                {
                    c.IsSelected.Set(true);
                }
                return true;
            }
            return base.ProcessKey(k, ctrl);
        }

        /// <summary>
        /// When the setup control reports a change after settings, the work type definition is
        /// reloaded for the current mode and worktypes are initialized again.
        /// </summary>
        public override async Task OnReactivatingAfterSettingsAsync()
        {
            await base.OnReactivatingAfterSettingsAsync();

            if (SetupControl != null && await SetupControl.OnReactivatingAfterSettingsAsync())
            {
                ParametersVM.WorktypeDefinition.Set(PrintStudioCore.Instance.Rectangular.Value ? PrintingWTDLPL.Instance.Item : MoldingWTDLPL.Instance.Item);
                await InitWTsAsync();
            }
        }

        public readonly UIPropertyS<bool> ShowExtraSettingsButton;
        public readonly UIPropertyS<bool> ShowModifyButton;
        public readonly UIPropertyS<bool> ShowDestinationSelection;
        public readonly UIPropertyS<bool> IsAutomaticAssignmentEnabled;
        /// <summary>
        /// Destination chosen for bulk assignment; when several destinations exist, bulk assignment
        /// stays disabled until one is chosen.
        /// </summary>
        public readonly UIPropertyC<IPrintStudioChecked> SelectedAssignItem;
        public readonly UIPropertyC<string> ItemsMultiTeethState;
        public readonly UIPropertyS<bool> ItemsAreMultiTeeth;
        public readonly UIPropertyS<bool> ItemsAreSingleTooth;
        public IRelayCommand FilterCmd;
        public IRelayCommand BulkAssignCmd;
        public IRelayCommand BulkDeleteCmd;
        public readonly UIPropertyS<bool> ShowImportInfo;
        public IRelayCommand AddPlatform;
        /// <summary>
        /// Destinations narrowed by mode and by the selection's single-tooth state.
        /// </summary>
        public readonly FilteredObservableCollection<IPrintStudioChecked> FilteredDestination;
        public readonly Property<float> SelectionTotalMass;
        public readonly UIPropertyC<string> SelectionTotalMassText;
        /// <summary>
        /// These four lists are rebuilt by OnWorktypeOrMaterialChanged and feed AllParameters.
        /// </summary>
        public readonly List<DentalNumericField> NumericFields;
        public readonly List<DentalBooleanField> BooleanFields;
        public readonly List<DentalTextField> TextFields;
        public readonly List<DentalMaterialProperty> MaterialProperties;
    }
}
