/*
 * Lists ToothItem entries from LibraryEditorCore with search, a ready/unready filter and a
 * project-or-group drop choice, and drives a 32-button tooth chart built from the geometry files
 * in the current project's UpperJaw and LowerJaw folders. UpdateStateAsync is the central refresh:
 * it scans those folders, colours every tooth button, collects up to three neighbour preview
 * images per jaw row around the tooth held in _activeID, and recomputes the setup-complete
 * condition. ToothPressedCmd sets _activeID, and the delete, join, bulk-assign and visibility
 * paths change files or selection and then call UpdateStateAsync again, so the chart follows what
 * is on disk. CutIntoTeethImplAsync splits jaw scans into numbered parts and writes .tfm placement
 * files into the current project. In its full flow it also creates a new Occlusal-mode project
 * holding .stl parts, screenshots and a fresh history.
 */
using Dental.CAD.History.Migration;
using Dental.CAD.Logic.LibEd;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.UserControls;
using Dental.CAD.Views.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI;
using Dental.CAD.ViewModels.BaseClasses;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels.LibEd;

/// <summary>
/// The selection shown by this list lives in LibraryEditorCore (see SelectedItems), so other views
/// sharing the core see the same selected ToothItem objects.
/// </summary>
public class TeethSelectionVM : ProjectListViewModel<ToothItem, ProjectListUserControl, TeethSelectionTopControl, TeethSelectionSideControl>
{
    /// <summary>
    /// One brush per chart button, addressed as side 1 to 4 and position 1 to 8; each starts
    /// transparent, and step 3 of UpdateStateAsync sets it to the selected, normal, mirrored or
    /// transparent brush.
    /// </summary>
    public readonly UIPropertyC<Brush> T11Brush;
    public readonly UIPropertyC<Brush> T12Brush;
    public readonly UIPropertyC<Brush> T13Brush;
    public readonly UIPropertyC<Brush> T14Brush;
    public readonly UIPropertyC<Brush> T15Brush;
    public readonly UIPropertyC<Brush> T16Brush;
    public readonly UIPropertyC<Brush> T17Brush;
    public readonly UIPropertyC<Brush> T18Brush;
    public readonly UIPropertyC<Brush> T21Brush;
    public readonly UIPropertyC<Brush> T22Brush;
    public readonly UIPropertyC<Brush> T23Brush;
    public readonly UIPropertyC<Brush> T24Brush;
    public readonly UIPropertyC<Brush> T25Brush;
    public readonly UIPropertyC<Brush> T26Brush;
    public readonly UIPropertyC<Brush> T27Brush;
    public readonly UIPropertyC<Brush> T28Brush;
    public readonly UIPropertyC<Brush> T31Brush;
    public readonly UIPropertyC<Brush> T32Brush;
    public readonly UIPropertyC<Brush> T33Brush;
    public readonly UIPropertyC<Brush> T34Brush;
    public readonly UIPropertyC<Brush> T35Brush;
    public readonly UIPropertyC<Brush> T36Brush;
    public readonly UIPropertyC<Brush> T37Brush;
    public readonly UIPropertyC<Brush> T38Brush;
    public readonly UIPropertyC<Brush> T41Brush;
    public readonly UIPropertyC<Brush> T42Brush;
    public readonly UIPropertyC<Brush> T43Brush;
    public readonly UIPropertyC<Brush> T44Brush;
    public readonly UIPropertyC<Brush> T45Brush;
    public readonly UIPropertyC<Brush> T46Brush;
    public readonly UIPropertyC<Brush> T47Brush;
    public readonly UIPropertyC<Brush> T48Brush;

    /// <summary>
    /// True only when the per-position file counts found by UpdateStateAsync match the complete
    /// layout; the constructor registers it with the base through AddCondition.
    /// </summary>
    private readonly Property<bool> _setupComplete;

    /// <summary>
    /// Preview image paths for two rows of three slots, row 1 for the upper jaw and row 2 for the
    /// lower; UpdateStateAsync fills them from the active tooth and its direct neighbours, or sets
    /// them all empty when no tooth is active.
    /// </summary>
    public readonly UIPropertyC<string> Preview11;
    public readonly UIPropertyC<string> Preview12;
    public readonly UIPropertyC<string> Preview13;
    public readonly UIPropertyC<string> Preview21;
    public readonly UIPropertyC<string> Preview22;
    public readonly UIPropertyC<string> Preview23;

    /// <summary>
    /// Marks which preview row holds the active tooth: row 1 for ids below 30, row 2 otherwise, and
    /// neither when nothing is active.
    /// </summary>
    public readonly UIPropertyC<Brush> Selection12Brush;
    public readonly UIPropertyC<Brush> Selection22Brush;

    /// <summary>
    /// Active tooth as a two-digit id, tens digit the side (1 to 4) and ones digit the position (1
    /// to 8), or -1 for none; the delete, join and join-all commands are enabled from its sign.
    /// </summary>
    private readonly Property<int> _activeID;
    /// <summary>
    /// Holds empty, "1" or "2" as set by the three filter items; it is assigned in GetVMProperties
    /// rather than in the constructor, and Filter reads it for every item.
    /// </summary>
    public UIPropertyC<string> FilterParameter;

    /// <summary>
    /// Mirror flags paired with the six preview slots, computed together with the image paths in
    /// UpdateStateAsync.
    /// </summary>
    public readonly UIPropertyS<bool> Flip11;
    public readonly UIPropertyS<bool> Flip12;
    public readonly UIPropertyS<bool> Flip13;
    public readonly UIPropertyS<bool> Flip21;
    public readonly UIPropertyS<bool> Flip22;
    public readonly UIPropertyS<bool> Flip23;

    public TeethSelectionVM(CtorArgs ctorArgs) : base(ctorArgs)
    {
        _setupComplete = new Property<bool>();
        // Starts with no active tooth, so DeleteSelectionCmd and JoinCmd start disabled and
        // JoinAllCmd enabled.
        _activeID = new Property<int>(-1);

        FilterFeature.Set(true);
        DropFeature.Set(true);

        var core = LibraryEditorCore.Instance;
        // Registers this instance with the shared LibraryEditorCore singleton, which also supplies
        // the tooth items, the selection and the mode flags used below.
        core.RootVM1.Set(this);

        // Created before the watcher below, because the watcher's callback writes into this
        // collection.
        _dropChoices = new ObservableCollection<string>();

        AddCondition(_setupComplete);
        // Watches Group and Project of every tooth item and rebuilds the drop choices from the
        // collected pairs whenever they change; in each pair Item1 is the group and Item2 the
        // project.
        var helper = new CollectionPropertyWatcher<ToothItem>(core.ToothItems.Result.UI,
            [new CollectionPropertyWatcherBase<ToothItem>.Binder2<string, string>(ti => ti.Group, ti => ti.Project,
                data =>
                {
                    // Group values, sorted so that they follow the projects in a stable order.
                    var alephs = new List<string> (data.Select(d => d.Item1));
                    alephs.Sort();
                    // Project values, sorted; the reset entry is then placed in front of them.
                    var teths = new List<string>(data.Select(d => d.Item2));
                    teths.Sort();
                    teths.Insert(0, Resources.GetString("SetupEditor_ResetDropChoice"));
                    // Union keeps the first occurrence of each string, so the list becomes the
                    // reset entry, the sorted projects, then the sorted groups that are not
                    // already listed; SyncCollection brings the bound collection in line with that
                    // sequence.
                    _dropChoices.SyncCollection(teths.Union(alephs));
                })]);

        _transparent = new SolidColorBrush(Microsoft.UI.Colors.Transparent);

        // Style colours are float channels in the range 0 to 1; each is scaled by 255 and cast to
        // a byte, which truncates, so 0.5 becomes 127 rather than 128.
        var normalColor = StyleManager.Instance["Tooth:Default"].Diffuse.Vector3;
        var mirroredColor = StyleManager.Instance["*:Unused"].Diffuse.Vector3;
        var selectedColor = StyleManager.Instance["Tooth:Interactive"].DiffuseBlend.Color.ToVector3();
        _normal = new SolidColorBrush(Color.FromArgb(
            255,
            (byte)(255 * normalColor.X),
            (byte)(255 * normalColor.Y),
            (byte)(255 * normalColor.Z)));
        // The mirrored brush marks a position that a side-less file covers on the opposite side
        // (ETernary.Maybe in UpdateStateAsync).
        _mirrored = new SolidColorBrush(Color.FromArgb(
            255,
            (byte)(255 * mirroredColor.X),
            (byte)(255 * mirroredColor.Y),
            (byte)(255 * mirroredColor.Z)));
        // The selected brush overrides every other state for the button whose id equals _activeID.
        _selected = new SolidColorBrush(Color.FromArgb(
            255,
            (byte)(255 * selectedColor.X),
            (byte)(255 * selectedColor.Y),
            (byte)(255 * selectedColor.Z)));

        // Every button starts transparent, so a chart that was never refreshed shows no teeth.
        T11Brush = new UIPropertyC<Brush>(UID(nameof(T11Brush)), new(defaultValue: _transparent));
        T12Brush = new UIPropertyC<Brush>(UID(nameof(T12Brush)), new(defaultValue: _transparent));
        T13Brush = new UIPropertyC<Brush>(UID(nameof(T13Brush)), new(defaultValue: _transparent));
        T14Brush = new UIPropertyC<Brush>(UID(nameof(T14Brush)), new(defaultValue: _transparent));
        T15Brush = new UIPropertyC<Brush>(UID(nameof(T15Brush)), new(defaultValue: _transparent));
        T16Brush = new UIPropertyC<Brush>(UID(nameof(T16Brush)), new(defaultValue: _transparent));
        T17Brush = new UIPropertyC<Brush>(UID(nameof(T17Brush)), new(defaultValue: _transparent));
        T18Brush = new UIPropertyC<Brush>(UID(nameof(T18Brush)), new(defaultValue: _transparent));
        T21Brush = new UIPropertyC<Brush>(UID(nameof(T21Brush)), new(defaultValue: _transparent));
        T22Brush = new UIPropertyC<Brush>(UID(nameof(T22Brush)), new(defaultValue: _transparent));
        T23Brush = new UIPropertyC<Brush>(UID(nameof(T23Brush)), new(defaultValue: _transparent));
        T24Brush = new UIPropertyC<Brush>(UID(nameof(T24Brush)), new(defaultValue: _transparent));
        T25Brush = new UIPropertyC<Brush>(UID(nameof(T25Brush)), new(defaultValue: _transparent));
        T26Brush = new UIPropertyC<Brush>(UID(nameof(T26Brush)), new(defaultValue: _transparent));
        T27Brush = new UIPropertyC<Brush>(UID(nameof(T27Brush)), new(defaultValue: _transparent));
        T28Brush = new UIPropertyC<Brush>(UID(nameof(T28Brush)), new(defaultValue: _transparent));
        T31Brush = new UIPropertyC<Brush>(UID(nameof(T31Brush)), new(defaultValue: _transparent));
        T32Brush = new UIPropertyC<Brush>(UID(nameof(T32Brush)), new(defaultValue: _transparent));
        T33Brush = new UIPropertyC<Brush>(UID(nameof(T33Brush)), new(defaultValue: _transparent));
        T34Brush = new UIPropertyC<Brush>(UID(nameof(T34Brush)), new(defaultValue: _transparent));
        T35Brush = new UIPropertyC<Brush>(UID(nameof(T35Brush)), new(defaultValue: _transparent));
        T36Brush = new UIPropertyC<Brush>(UID(nameof(T36Brush)), new(defaultValue: _transparent));
        T37Brush = new UIPropertyC<Brush>(UID(nameof(T37Brush)), new(defaultValue: _transparent));
        T38Brush = new UIPropertyC<Brush>(UID(nameof(T38Brush)), new(defaultValue: _transparent));
        T41Brush = new UIPropertyC<Brush>(UID(nameof(T41Brush)), new(defaultValue: _transparent));
        T42Brush = new UIPropertyC<Brush>(UID(nameof(T42Brush)), new(defaultValue: _transparent));
        T43Brush = new UIPropertyC<Brush>(UID(nameof(T43Brush)), new(defaultValue: _transparent));
        T44Brush = new UIPropertyC<Brush>(UID(nameof(T44Brush)), new(defaultValue: _transparent));
        T45Brush = new UIPropertyC<Brush>(UID(nameof(T45Brush)), new(defaultValue: _transparent));
        T46Brush = new UIPropertyC<Brush>(UID(nameof(T46Brush)), new(defaultValue: _transparent));
        T47Brush = new UIPropertyC<Brush>(UID(nameof(T47Brush)), new(defaultValue: _transparent));
        T48Brush = new UIPropertyC<Brush>(UID(nameof(T48Brush)), new(defaultValue: _transparent));
        // No enabling condition is passed, so bulk assign is always available; an empty selection
        // makes it return without doing anything.
        BulkAssignCmd = new AsyncRelayCommand(RCCA(nameof(BulkAssignCmd), false, false, false, false), null, BulkAssignImplAsync);

        // Preview paths start without a value and flips start false until UpdateStateAsync sets
        // them.
        Preview11 = new UIPropertyC<string>(UID(nameof(Preview11)));
        Preview12 = new UIPropertyC<string>(UID(nameof(Preview12)));
        Preview13 = new UIPropertyC<string>(UID(nameof(Preview13)));
        Preview21 = new UIPropertyC<string>(UID(nameof(Preview21)));
        Preview22 = new UIPropertyC<string>(UID(nameof(Preview22)));
        Preview23 = new UIPropertyC<string>(UID(nameof(Preview23)));
        Flip11 = new UIPropertyS<bool>(UID(nameof(Flip11)));
        Flip12 = new UIPropertyS<bool>(UID(nameof(Flip12)));
        Flip13 = new UIPropertyS<bool>(UID(nameof(Flip13)));
        Flip21 = new UIPropertyS<bool>(UID(nameof(Flip21)));
        Flip22 = new UIPropertyS<bool>(UID(nameof(Flip22)));
        Flip23 = new UIPropertyS<bool>(UID(nameof(Flip23)));
        // Receives the button index as a string; ToothPressedImplAsync turns it into a two-digit
        // tooth id.
        ToothPressedCmd = new AsyncRelayCommand<string>(RCCA(nameof(ToothPressedCmd), false, false, false, false), null, ToothPressedImplAsync);

        Selection12Brush = new UIPropertyC<Brush>(UID(nameof(Selection12Brush)), new(defaultValue: _transparent));
        Selection22Brush = new UIPropertyC<Brush>(UID(nameof(Selection22Brush)), new(defaultValue: _transparent));

        // Recomputed from _activeID, so deleting is allowed only while a tooth is active.
        var deleteConditionProviding = new Property<bool>(AutoCompute.Get<bool, int>(_activeID, id => id >= 0));
        DeleteSelectionCmd = new AsyncRelayCommand(RCCA(nameof(DeleteSelectionCmd), false, false, false, false), new AsyncRelayCommand.CA(true, deleteConditionProviding), DeleteSelectionImplAsync);
        // Refresh reloads the tooth item list from the core; it does not touch the chart, which
        // changes only through UpdateStateAsync.
        RefreshCmd = new AsyncRelayCommand(RCCA(nameof(RefreshCmd), false, false, false, false), null, core.FetchToothItemsAsync);

        // Three filter items that only write FilterParameter; Filter turns the written value into
        // all items, active items or inactive items.
        var filters = new List<FilterItemVM>
        {
            new(
                $"{UniqueID}_all",
                "SetupEditor_Category_All",
                "#4549B2",
                () =>
                {
                    // Empty means no activity filter.
                    FilterParameter.Set(string.Empty);
                    return Task.CompletedTask;
                },
                new(defaultValue: true), true),
            new(
                $"{UniqueID}_ready",
                "SetupEditor_Category_Ready",
                "#5DB53D",
                () =>
                {
                    // Matched in Filter against items whose Active flag is true.
                    FilterParameter.Set("1");
                    return Task.CompletedTask;
                },
                new(defaultValue: true)),
            new(
                $"{UniqueID}unready",
                "SetupEditor_Category_Unready",
                "#AF444D",
                () =>
                {
                    // Matched in Filter against items whose Active flag is false.
                    FilterParameter.Set("2");
                    return Task.CompletedTask;
                },
                new(defaultValue: true))
        };
        AllFilters.UIAddRange(filters);

        // Cutting is offered when the core is in either occlusal or combined mode.
        var cutConditionProviding = new Property<bool>(AutoCompute.Get<bool, bool, bool>(core.OcclusalMode, core.CombinedMode, (a, b) => a || b));
        CutIntoTeethCmd = new AsyncRelayCommand(RCCA(nameof(CutIntoTeethCmd), false, false, false, false), new AsyncRelayCommand.CA(true, cutConditionProviding), () => CutIntoTeethImplAsync());

        // Joining one tooth needs an active tooth.
        var joinConditionProviding = new Property<bool>(AutoCompute.Get<bool, int>(_activeID, id => id >= 0));
        JoinCmd = new AsyncRelayCommand(RCCA(nameof(JoinCmd), false, false, false, false), new AsyncRelayCommand.CA(true, joinConditionProviding), JoinImplAsync);

        // The inverse of the join condition: join-all is offered only when no tooth is active, so
        // exactly one of the two join commands is enabled at a time.
        var joinAllConditionProviding = new Property<bool>(AutoCompute.Get<bool, int>(_activeID, id => id < 0));
        JoinAllCmd = new AsyncRelayCommand(RCCA(nameof(JoinAllCmd), false, false, false, false), new AsyncRelayCommand.CA(true, joinAllConditionProviding), JoinAllImplAsync);
    }

    /// <summary>
    /// The three returned properties are the ones the base class treats as inputs of this view;
    /// FilterParameter is created here so it exists when it is returned.
    /// </summary>
    protected override IProperty[] GetVMProperties ()
    {
        FilterParameter = new UIPropertyC<string> (UID(nameof(FilterParameter)), new(defaultValue: string.Empty));
        return [
            SearchText,
            FilterParameter,
            DropChoice
        ];
    }

    /// <summary>
    /// The free-text query comes from the base class's SearchText.
    /// </summary>
    protected override IPropertyByType<string> GetQueryProperty ()
        => SearchText;

    /// <summary>
    /// The list's source is the core's shared tooth item collection, also watched in the
    /// constructor for drop choices.
    /// </summary>
    protected override IObservableDataCollection<ToothItem> GetSourceCollection ()
        => LibraryEditorCore.Instance.ToothItems;

    /// <summary>
    /// Selection is read straight from the core's UI-side collection instead of being kept by this
    /// view model.
    /// </summary>
    public override ObservableCollection<ToothItem> SelectedItems
        => LibraryEditorCore.Instance.SelectedToothItems.Result.UI;

    /// <summary>
    /// An item passes when its SourcePath matches the search, its Project or Group matches the
    /// search together with the drop choice, and its Active flag agrees with FilterParameter.
    /// </summary>
    protected override bool Filter (ToothItem item, ISearchHost host)
    {
        // The reset entry is shown first in the drop list; selecting it means no drop filter, so
        // it is turned into an empty string before matching.
        var drop = DropChoice.Value;
        if (string.Equals(drop, Resources.GetString("SetupEditor_ResetDropChoice"), StringComparison.Ordinal))
        {
            drop = string.Empty;
        }
        // Any non-empty value other than "1" or "2" matches no item, because the last part of the
        // condition then fails for every item.
        var param = FilterParameter.Value;

        return item.SourcePath.MatchSearch(host) && (item.Project.MatchSearch(host, drop) || item.Group.MatchSearch(host, drop)) &&
               (string.IsNullOrEmpty(param) ||
                (param == "1" && item.Active.Value) ||
                (param == "2" && !item.Active.Value));
    }

    /// <summary>
    /// Only a count of exactly 1 uses the singular text; 0 and every larger count use the plural
    /// text.
    /// </summary>
    protected override string FormatSelectionText (int count)
        => count == 1
            ? $"{count} {Resources.GetString("SingleSelectedToothItem")}"
            : $"{count} {Resources.GetString("MultipleSelectedToothItems")}";

    /// <summary>
    /// Resource keys for the prompt shown when the list offers importing a tooth item.
    /// </summary>
    protected override string GetImportSuggestionLabelTextKey ()
        => "Label_AddToothItem";
    protected override string GetImportSuggestionButtonCaptionKey ()
        => "Button_AddToothItem_Content";
    protected override string GetImportSuggestionButtonHelpKey ()
        => "ToolTip_AddToothItem_Content";

    /// <summary>
    /// This view has no global action; the override completes at once.
    /// </summary>
    public override Task GlobalActionAsync ()
        => Task.CompletedTask;

    public override ObservableCollection<string> DropChoices => _dropChoices;
    private readonly ObservableCollection<string> _dropChoices;

    /// <summary>
    /// Grouping is switched on, and items are grouped by the value of their Group property.
    /// </summary>
    protected override UIPropertyCA<bool> UseGrouping ()
        => new(null, true);

    protected override string GroupValue (ToothItem o)
        => o.Group.Value;

    protected override IPropertyByType<string> GroupProperty (ToothItem o)
        => o.Group;

    /// <summary>
    /// Label for items whose group has no value.
    /// </summary>
    protected override string GetNoGroupString ()
        => Resources.GetString("ToothItem_NoGroup");

    /// <summary>
    /// Clears the IsSelected flag of every selected item.
    /// </summary>
    protected override async Task ClearSelectedItemsAsync ()
    {
        // Works on the copy returned by FromUIAsync rather than on the live collection while the
        // flags are changed.
        var items = await SelectedItems.FromUIAsync();

        foreach (var ti in items)
        {
            ti.IsSelected.Set(false);
        }
    }

    /// <summary>
    /// On show, reloads items, waits for the filtered list to settle, resets the drop choice and
    /// the active tooth, and redraws the chart; hiding only runs the base handler.
    /// </summary>
    public override async Task OnVisibilityChanged (bool show)
    {
        await base.OnVisibilityChanged(show);

        if (show)
        {
            await LibraryEditorCore.Instance.FetchToothItemsAsync();
            // Waiting here keeps the drop-choice reset and the chart refresh after the filtered
            // list has absorbed the reloaded items.
            await ProjectsFiltered.WaitOperationsCompletionAsync();
            DropChoice.Set(Resources.GetString("SetupEditor_ResetDropChoice"));
            // Any previous selection is dropped before UpdateStateAsync, so the chart opens with
            // no active tooth and empty previews.
            _activeID.Set(-1);
            await UpdateStateAsync();
        }
    }

    #region Overrides

    /// <summary>
    /// Outside occlusal mode this does nothing; in occlusal mode it runs the short cut flow, which
    /// writes only .tfm files into the current project. The result is always true.
    /// </summary>
    protected override async Task<bool> ExecuteCoreAsync()
    {
        var core = LibraryEditorCore.Instance;
        if (!core.OcclusalMode.Value)
        {
            return true;
        }

        await CutIntoTeethImplAsync(true);
        return true;
    }

    public override bool ProcessKeyDown(VirtualKey key, bool ctrl, bool shift, bool alt)
    {
        // Ctrl+A selects only the items that pass the current filter; hidden items keep their
        // flag.
        if (ctrl && key == VirtualKey.A)
        {
            foreach (var item in ProjectsFiltered.Result.UI)
            {
                item.IsSelected.Set(true);
            }

            return true;
        }

        // Escape clears the flag only on the filtered items, the same set Ctrl+A touches.
        if (key == VirtualKey.Escape)
        {
            foreach (var item in ProjectsFiltered.Result.UI)
            {
                item.IsSelected.Set(false);
            }
            
            return true;
        }

        // Other keys go to the base handler, which decides whether they count as handled.
        return base.ProcessKeyDown(key, ctrl, shift, alt);
    }

    /// <summary>
    /// Rebuilds the chart in four steps: reset working arrays, scan the jaw folders, colour the 32
    /// buttons, then publish the setup flag, previews and row selection. Steps 3 and 4 sit in
    /// finally, so they run on early return and after an exception.
    /// </summary>
    public async Task UpdateStateAsync()
    {
        #region 1. Initialize arrays

        // One entry per button, indexed side * 8 + position with side 0 to 3 and position 0 to 7;
        // No means absent, Yes means present on that side, and Maybe means covered by a side-less
        // file from the other side.
        var results = new ETernary[32];
        for (var i = 0; i < results.Length; i++)
            results[i] = ETernary.No;

        var preview11 = string.Empty;
        var preview12 = string.Empty;
        var preview13 = string.Empty;
        var preview21 = string.Empty;
        var preview22 = string.Empty;
        var preview23 = string.Empty;

        var flip11 = false;
        var flip12 = false;
        var flip13 = false;
        var flip21 = false;
        var flip22 = false;
        var flip23 = false;

        // Per-position totals across all sides: a side-less file adds 2 and a file with a side
        // adds 1, which is what the completeness check in step 4 compares against.
        var counts = new int[8];

        #endregion
        
        try
        {
            #region 2. Load file data

            // With no project open this returns, but the finally block still runs: every button
            // becomes transparent, the active tooth is cleared and the setup flag becomes false.
            var folder = DataStorage.ProjectFolder.Value;
            if (folder is null)
            {
                return;
            }

            // Only files with a geometry extension the GeometryManager supports are counted; .png,
            // .tfm and .xml files written next to them are ignored by the scan.
            var types = GeometryManager
                .EnumSupportedExtensions()
                .ToArray();

            // Either jaw folder may be missing; a missing folder simply contributes no files.
            var upperFolder = await folder.TryGetFolderAsync("UpperJaw");
            var lowerFolder = await folder.TryGetFolderAsync("LowerJaw");

            var foundFiles = new List<LTSFile>();
            if (upperFolder is not null)
            {
                foundFiles.AddRange(await upperFolder.GetFilesAsync(FolderDepth.Deep, types));
            }
            if (lowerFolder is not null)
            {
                foundFiles.AddRange(await lowerFolder.GetFilesAsync(FolderDepth.Deep, types));
            }


            foreach (var file in foundFiles)
            {
                // Reads from the file where it sits (upper or lower jaw), its tooth number and,
                // when present, its side.
                TeethOverviewViewModel.DetermineToothPosition(file, out var upper, out var lower, out var tnum, out var tside);
                // A file must be classed as exactly one of upper or lower to be used.
                if (upper == lower)
                {
                    // weird
                    continue;
                }
                // Files without a tooth number cannot be placed on the chart and are skipped.
                if (!tnum.HasValue)
                {
                    continue;
                }

                // Only the ones digit is used as the position, so tnum 16 and tnum 6 both give
                // position index 5.
                var tn = tnum.Value % 10 - 1;
                var ts = -1;
                if (!tside.HasValue)
                {
                    // no tside
                    if (upper)
                    {
                        // A side-less upper file fills side 1 and shows side 2 as mirrored; a
                        // side-less lower file fills side 4 and shows side 3 as mirrored, and both
                        // add 2 to the position count.
                        results[8 * 0 + tn] = ETernary.Yes;
                        results[8 * 1 + tn] = ETernary.Maybe;
                    }
                    else
                    {
                        results[8 * 2 + tn] = ETernary.Maybe;
                        results[8 * 3 + tn] = ETernary.Yes;
                    }

                    counts[tn] += 2;
                }
                else
                {
                    // is tside
                    ts = tside.Value - 1;
                    // A file with a side marks only that side, so a file with side 3 and number 5
                    // sets results[8 * 2 + 4].
                    results[8 * ts + tn] = ETernary.Yes;
                    counts[tn]++;
                }

                // The preview image is expected next to the geometry file under the same name with
                // a .png extension, as CutIntoTeethImplAsync writes it.
                var image = Legacy.GetFilePathWithoutExtension(file.Path) + ".png";
                // Mirroring applies when the active tooth is on side 1 or 4; with no active tooth
                // -1 / 10 is 0, so this is false.
                var flip = _activeID.Value / 10 is 1 or 4;
                // Position difference between this file and the active tooth, e.g. active 24 and
                // file number 25 give 1, file number 23 gives -1, and file number 4 gives 0.
                var diff = tnum.Value % 10 - _activeID.Value % 10;
                // Only the active position and its direct neighbours feed previews; the counts and
                // results above are already recorded, so this skip does not affect the chart or
                // the setup flag.
                if (Math.Abs(diff) > 1)
                {
                    continue;
                }

                if (!tside.HasValue)
                {
                    if (upper)
                    {
                        // A side-less upper file fills row 1: difference -1 goes to slot 1, +1 to
                        // slot 3 and 0 to slot 2.
                        switch (diff)
                        {
                            case -1:
                                preview11 = image;
                                flip11 = flip;
                                break;
                            case 1:
                                preview13 = image;
                                flip13 = flip;
                                break;
                            default:
                                preview12 = image;
                                flip12 = flip;
                                // When the active tooth is at position 1, the same side-less file
                                // also goes into slot 1 with the opposite flip, so the first slot
                                // shows the mirrored copy of the active tooth.
                                if (_activeID.Value % 10 == 1)
                                {
                                    preview11 = image;
                                    flip11 = !flip;
                                }

                                break;
                        }
                    }
                    else
                    {
                        // Same slot choice as above, but side-less lower files fill row 2.
                        switch (diff)
                        {
                            case -1:
                                preview21 = image;
                                flip21 = flip;
                                break;
                            case 1:
                                preview23 = image;
                                flip23 = flip;
                                break;
                            default:
                                preview22 = image;
                                flip22 = flip;
                                if (_activeID.Value % 10 == 1)
                                {
                                    preview21 = image;
                                    flip21 = !flip;
                                }

                                break;
                        }
                    }
                }
                else
                {
                    // A file with a side feeds previews only when its side has the same parity as
                    // the active side, pairing sides 1 with 3 and 2 with 4; e.g. active 32 gives
                    // (3 - 1) % 2 = 0, so files with sides 1 and 3 pass.
                    if (ts % 2 == (_activeID.Value / 10 - 1) % 2)
                    {
                        // Sides 1 and 2 (ts 0 and 1) fill the upper row, sides 3 and 4 the lower
                        // row.
                        if (ts < 2)
                        {
                            switch (diff)
                            {
                                case -1:
                                    preview11 = image;
                                    flip11 = flip;
                                    break;
                                case 1:
                                    preview13 = image;
                                    flip13 = flip;
                                    break;
                                default:
                                    preview12 = image;
                                    flip12 = flip;
                                    break;
                            }
                        }
                        else
                        {
                            switch (diff)
                            {
                                case -1:
                                    preview21 = image;
                                    flip21 = flip;
                                    break;
                                case 1:
                                    preview23 = image;
                                    flip23 = flip;
                                    break;
                                default:
                                    preview22 = image;
                                    flip22 = flip;
                                    break;
                            }
                        }
                    }
                    else if (_activeID.Value % 10 == 1 && diff == 0)
                    {
                        // Reached for a file at the same position on a side of the other parity
                        // when the active tooth is at position 1; e.g. active 21 and a file with
                        // side 1 and number 11 put that file into slot 1 of row 1 with flip true.
                        if (ts < 2)
                        {
                            preview11 = image;
                            flip11 = !flip;
                        }
                        else
                        {
                            preview21 = image;
                            flip21 = !flip;
                        }
                    }
                }
            }

            #endregion
        }
        catch
        {
            // Any exception while scanning resets every result to No, so the chart then shows no
            // teeth; counts and previews keep what was gathered before the exception.
            for (var i = 0; i < results.Length; i++)
                results[i] = ETernary.No;
        }
        finally
        {
            #region 3. Update file exist flags

            // Walks sides 1 to 4 and positions 1 to 8 in the same order as the results index.
            for (var side = 0; side < 4; ++side)
            {
                for (var tooth = 0; tooth < 8; ++tooth)
                {
                    // Picks the brush property for the current side and position; the null arms
                    // are never reached for side 0 to 3 and tooth 0 to 7.
                    var target = side switch
                    {
                        0 => tooth switch
                        {
                            0 => T11Brush,
                            1 => T12Brush,
                            2 => T13Brush,
                            3 => T14Brush,
                            4 => T15Brush,
                            5 => T16Brush,
                            6 => T17Brush,
                            7 => T18Brush,
                            _ => null
                        },
                        1 => tooth switch
                        {
                            0 => T21Brush,
                            1 => T22Brush,
                            2 => T23Brush,
                            3 => T24Brush,
                            4 => T25Brush,
                            5 => T26Brush,
                            6 => T27Brush,
                            7 => T28Brush,
                            _ => null
                        },
                        2 => tooth switch
                        {
                            0 => T31Brush,
                            1 => T32Brush,
                            2 => T33Brush,
                            3 => T34Brush,
                            4 => T35Brush,
                            5 => T36Brush,
                            6 => T37Brush,
                            7 => T38Brush,
                            _ => null
                        },
                        3 => tooth switch
                        {
                            0 => T41Brush,
                            1 => T42Brush,
                            2 => T43Brush,
                            3 => T44Brush,
                            4 => T45Brush,
                            5 => T46Brush,
                            6 => T47Brush,
                            7 => T48Brush,
                            _ => null
                        },
                        _ => null
                    };

                    // Builds the two-digit id from the loop indices, e.g. side 2 and tooth 4 give
                    // 4 + 1 + 10 * 3 = 35.
                    var id = tooth + 1 + 10 * (side + 1);
                    // An active tooth whose files have disappeared loses its selection here,
                    // before its brush is set, so it is drawn transparent and step 4 clears the
                    // previews gathered for it.
                    if (id == _activeID.Value && results[side * 8 + tooth] == ETernary.No)
                    {
                        _activeID.Set(-1);
                    }

                    // The selected brush wins over the file state; otherwise Yes gives the normal
                    // brush, No the transparent one, and Maybe (or any other value) the mirrored
                    // one.
                    target?.Set(
                        id == _activeID.Value ? _selected :
                        results[side * 8 + tooth] switch
                        {
                            ETernary.Yes => _normal,
                            ETernary.No => _transparent,
                            _ => _mirrored
                        });
                }
            }

            #endregion

            #region 4. Update stuff

            // Positions 1 to 6 need a total of exactly 4, position 7 either 4 or none, and
            // position 8 none. For example one side-less upper file plus one side-less lower file
            // give 2 + 2 = 4, as do four files with a side each, while an extra duplicate raises
            // the total above 4 and fails the check.
            _setupComplete.Set(counts[0] == 4 && counts[1] == 4 && counts[2] == 4 && counts[3] == 4 &&
                               counts[4] == 4 && counts[5] == 4 && (counts[6] == 4 || counts[6] == 0) &&
                               (counts[7] == 0));

            // With no active tooth every preview and flip is cleared, whatever the scan collected.
            if (_activeID.Value < 0)
            {
                preview23 = preview22 = preview21 = preview13 = preview12 = preview11 = string.Empty;
                flip23 = flip22 = flip21 = flip13 = flip12 = flip11 = false;
            }

            // For an active tooth on side 1 or 4, slots 1 and 3 are swapped in both rows together
            // with their flips; slot 2 stays in place.
            if (_activeID.Value / 10 is 1 or 4)
            {
                Preview11.Set(preview13);
                Preview12.Set(preview12);
                Preview13.Set(preview11);
                Preview21.Set(preview23);
                Preview22.Set(preview22);
                Preview23.Set(preview21);
                Flip11.Set(flip13);
                Flip12.Set(flip12);
                Flip13.Set(flip11);
                Flip21.Set(flip23);
                Flip22.Set(flip22);
                Flip23.Set(flip21);
            }
            else
            {
                Preview11.Set(preview11);
                Preview12.Set(preview12);
                Preview13.Set(preview13);
                Preview21.Set(preview21);
                Preview22.Set(preview22);
                Preview23.Set(preview23);
                Flip11.Set(flip11);
                Flip12.Set(flip12);
                Flip13.Set(flip13);
                Flip21.Set(flip21);
                Flip22.Set(flip22);
                Flip23.Set(flip23);
            }

            // With no active tooth, neither row is marked.
            if (_activeID.Value < 0)
            {
                Selection12Brush.Set(_transparent);
                Selection22Brush.Set(_transparent);
            }
                
            else if (_activeID.Value / 10 < 3)
            {
                // Ids 11 to 28 have tens digit 1 or 2, so the upper row is marked; ids from 31
                // upward mark the lower row.
                Selection12Brush.Set(_selected);
                Selection22Brush.Set(_transparent);
            }
            else
            {
                Selection12Brush.Set(_transparent);
                Selection22Brush.Set(_selected);
            }

            #endregion
        }
    }

    #endregion

    #region BulkAssignCmd

    /// <summary>
    /// Brushes built once in the constructor from the style colours and shared by all chart buttons
    /// and row markers.
    /// </summary>
    private readonly Brush _transparent;
    private readonly Brush _normal;
    private readonly Brush _mirrored;
    private readonly Brush _selected;

    public IRelayCommand BulkAssignCmd { get; }

    /// <summary>
    /// Runs AssignImplAsync on each selected item one after another, clears that item's selection,
    /// and refreshes the chart once at the end.
    /// </summary>
    private async Task BulkAssignImplAsync()
    {
        // The selection is copied to a list first, because clearing IsSelected inside the loop
        // runs while the selection may change.
        var items = SelectedItems.ToList();

        // An empty selection returns before any refresh.
        if (items.Count == 0)
        {
            return;
        }

        // An exception from one item stops the loop, leaving the remaining items and the chart
        // refresh undone.
        foreach (var ti in items)
        {
            await ti.AssignImplAsync();
            ti.IsSelected.Set(false);
        }

        await UpdateStateAsync();
    }

    #endregion

    #region ToothPressedCmd

    public IRelayCommand ToothPressedCmd { get; }

    /// <summary>
    /// Maps a chart button index to a two-digit tooth id and makes it the active tooth.
    /// </summary>
    private async Task ToothPressedImplAsync(string id)
    {
        // A null or non-numeric argument gives -1 and is ignored.
        var tid = id.AsInt() ?? -1;
        if (tid < 0)
        {
            return;
        }

        // These four indices are the ends of the button rows; each would map to a position-8 id
        // (18, 28, 38 or 48), so pressing them does nothing.
        if (tid is 0 or 15 or 16 or 31)
        {
            return;
        }

        // Indices run in four blocks of eight: 0 to 7 count down from 18 (3 gives 15), 8 to 15
        // count up from 21 (10 gives 23), 16 to 23 count down from 38 (20 gives 34), and 24 onward
        // count up from 41 (25 gives 42).
        if (tid < 8)
        {
            _activeID.Set(18 - tid);
        }
        else if (tid < 16)
        {
            _activeID.Set(tid - 8 + 21);
        }
        else if (tid < 24)
        {
            _activeID.Set(54 - tid);
        }
        else
        {
            _activeID.Set(tid - 24 + 41);
        }

        await UpdateStateAsync();
    }

    #endregion

    #region DeleteSelectionCmd

    public IRelayCommand DeleteSelectionCmd { get; }

    /// <summary>
    /// Deletes every file of the active tooth from its jaw folder, clears the active tooth and
    /// refreshes the chart.
    /// </summary>
    private async Task DeleteSelectionImplAsync()
    {
        var id = _activeID.Value;
        if (id < 0)
        {
            return;
        }

        // Without an open project, or without the matching jaw folder, nothing is deleted and the
        // active tooth stays set.
        var folder = DataStorage.ProjectFolder.Value;
        if (folder is null)
        {
            return;
        }

        // Ids below 30 (sides 1 and 2) live in UpperJaw, the others in LowerJaw.
        folder = await folder.TryGetFolderAsync(id < 30 ? "UpperJaw" : "LowerJaw");
        if (folder is null)
        {
            return;
        }

        // Besides geometry files, the metadata, preview and transform files written next to them
        // are removed; Union drops duplicate extensions.
        var types = GeometryManager
            .EnumSupportedExtensions()
            .Union([".xml", ".png", ".tfm"])
            .ToArray();

        // Removes one file per extension for a base name, using permanent deletion.
        async Task DeleteData(string name)
        {
            foreach (var type in types)
            {
                await folder.DeleteFileAsync(name + type, StorageDeleteOption.PermanentDelete);
            }
        }

        // Both the name made of the ones digit alone and the full id are removed; e.g. id 25
        // deletes 5.* and 25.* in UpperJaw.
        await DeleteData((id % 10).ToString());
        await DeleteData(id.ToString());

        // The deleted tooth can no longer be active, so the selection is cleared before the
        // refresh recolours the chart.
        _activeID.Set(-1);
        await UpdateStateAsync();
    }

    #endregion

    #region RefreshCmd

    /// <summary>
    /// Bound in the constructor to LibraryEditorCore.FetchToothItemsAsync.
    /// </summary>
    public IRelayCommand RefreshCmd { get; }

    #endregion

    #region CutIntoTeethCmd

    public IRelayCommand CutIntoTeethCmd { get; }

    /// <summary>
    /// With shortFlow false, asks for a project name, creates a new Occlusal-mode project and
    /// writes gingiva, part .stl, .tfm and .png files into it, while shortFlow true only writes
    /// .tfm files into the current project's jaw folders. Both flows write those .tfm files into
    /// the current project.
    /// </summary>
    public async Task CutIntoTeethImplAsync(bool shortFlow = false)
    {
        // The busy region shows a different resource message for each flow and ends when the block
        // is left, including on early return.
        using (new RegionByResource(shortFlow ? "TeethSelection_Operation_SplitIntoTeeth" : "TeethSelection_Operation_CutIntoTeeth"))
        {
            #region 1 Folders

            // Both the projects root and the current project folder are required; without either
            // nothing is written.
            var rootFolder = await DataStorage.GetProjectsFolder();
            if (rootFolder is null)
            {
                return;
            }
            var srcFolder = DataStorage.ProjectFolder.Value;
            if (srcFolder is null)
            {
                return;
            }

            // Stays null in the short flow, which makes the two new-project jaw folders below null
            // too; every write to them is guarded by !shortFlow.
            LTSFolder? dstFolder = null;
            if (!shortFlow)
            {
                // An empty or whitespace-only answer, including a cancelled dialog, ends the
                // operation before any project is created.
                var name = await Dental.Utils.Extensions.AcceleratedTextInputAsync(new DialogID(0), Resources.GetString("CreateProjectTitle"), Resources.GetString("CreateProject"), Resources.GetString("Cancel"), Resources.GetString("ProjectName"), 60, Dental.Utils.Extensions.GenerateDefaultName());
                if (string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
                // Names longer than 30 characters are cut to their first 30, e.g. a 42-character
                // name keeps characters 0 to 29.
                if (name.Length > 30)
                {
                    name = name[..30];
                }

                // Creates the new project and its first history entry; see CreateHistoryAsync.
                dstFolder = await CreateHistoryAsync(name!, rootFolder, EAppMode.Occlusal);
            }
            // ReplaceExisting gives the new project empty UpperJaw and LowerJaw folders.
            var dstFolder1 = dstFolder is null ? null : await dstFolder.CreateFolderAsync("UpperJaw", CreationCollisionOption.ReplaceExisting);
            var dstFolder2 = dstFolder is null ? null : await dstFolder.CreateFolderAsync("LowerJaw", CreationCollisionOption.ReplaceExisting);
            // OpenIfExists keeps whatever already lies in the current project's jaw folders; the
            // .tfm files written below are added there.
            var dstFolder3 = await srcFolder.CreateFolderAsync("UpperJaw", CreationCollisionOption.OpenIfExists);
            var dstFolder4 = await srcFolder.CreateFolderAsync("LowerJaw", CreationCollisionOption.OpenIfExists);

            #endregion

            var target = App.Current.D3DMain;
            var types = GeometryManager.EnumSupportedExtensions().ToArray();
            LTSFile? upperJawFile = null;
            LTSFile? lowerJawFile = null;
            LTSFile? combinedJawsFile = null;
            LTSFile? upperBlank = null;
            LTSFile? lowerBlank = null;
            // Extensions are tried in the order the GeometryManager lists them, and ??= keeps the
            // first file found. Within one extension the plain name is preferred over the -load
            // name, so a -load file with an earlier extension wins over a plain file with a later
            // one.
            foreach (var type in types)
            {
                upperJawFile ??= await srcFolder.TryGetFileAsync("UpperJawScan" + type) ??
                                 await srcFolder.TryGetFileAsync("UpperJawScan-load" + type);

                lowerJawFile ??= await srcFolder.TryGetFileAsync("LowerJawScan" + type) ??
                                 await srcFolder.TryGetFileAsync("LowerJawScan-load" + type);

                combinedJawsFile ??= await srcFolder.TryGetFileAsync("CombinedJawScan" + type) ??
                                     await srcFolder.TryGetFileAsync("CombinedJawScan-load" + type);

                upperBlank ??= await srcFolder.TryGetFileAsync("Upper-blank" + type);

                lowerBlank ??= await srcFolder.TryGetFileAsync("Lower-blank" + type);
            }

            // Gingiva blanks are copied only in the full flow, read through the geometry manager
            // and written into the new project's root under .stl names.
            if (!shortFlow)
            {
                if (upperBlank is not null)
                {
                    var g = await target.GeometryManager.GetGeometryAsync(upperBlank.Path, target);
                    await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder, "UpperGingiva.stl"), g);
                }
                if (lowerBlank is not null)
                {
                    var g = await target.GeometryManager.GetGeometryAsync(lowerBlank.Path, target);
                    await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder, "LowerGingiva.stl"), g);
                }
            }

            // Upper jaw scan: parts are sorted, numbered outward in the 1x and 2x ranges, mirrored
            // on the 1x side, rotated, and written with a transform that restores their original
            // placement.
            if (upperJawFile is not null)
            {
                var g = await target.GeometryManager.GetGeometryAsync(upperJawFile.Path, target);
                // Each part returned by SplitIntoComponents becomes one numbered tooth.
                var gs = g.SplitIntoComponents();

                foreach (var subG in gs)
                {
                    // Every part is compressed and centred before sorting, so OriginalCenter holds
                    // the centre the sort and the transforms use.
                    await subG.LimitCompressAsync(0.01f, true); 
                    subG.Center();
                }
               
                // The key is the distance in the XY plane signed by Y, so ascending order runs
                // from the farthest negative-Y part to the farthest positive-Y part; centres at Y
                // = -5 and -3 with distances 8 and 4 and one at distance 6 with positive Y sort as
                // -8, -4, 6.
                gs = gs.OrderBy(subG => (subG.OriginalCenter.XY().Length() * Math.Sign(subG.OriginalCenter.Y))).ToList();

                // The centres are copied into an array before ForgetCentering is called, and the
                // loop below reads them from that array by position.
                var centers = gs.Select(subG => subG.OriginalCenter).ToArray();
                foreach (var subG in gs)
                {
                    subG.ForgetCentering();
                }

                var index = 0;
                // Numbering starts at minus half the count (integer division) and skips 0; six
                // parts give -3, -2, -1, 1, 2, 3 and numbers 13, 12, 11, 21, 22, 23, while five
                // parts give 12, 11, 21, 22, 23. The split between 1x and 2x comes from the count,
                // not from the sign of Y.
                var idx = -gs.Count / 2;
                foreach (var subG in gs)
                {
                    int tn = Math.Abs(idx);
                    if (idx < 0)
                    {
                        tn += 10;
                    }
                    else
                    {
                        tn += 20;
                    }

                    // index walks the centres array in the same order as the sorted parts, so each
                    // part gets its own stored centre.
                    var shift = centers[index++];
                    // Parts numbered in the 1x range are mirrored, and the Y of their stored
                    // centre is negated to match.
                    if (idx < 0)
                    {
                        shift.Y = -shift.Y;
                        subG.MirrorOY();
                    }

                    // System.Numerics multiplies row vectors, so the left matrix applies first:
                    // rotate by pi about X, then by pi/2 about Z.
                    subG.Transform(Matrix4x4.CreateRotationX(MathF.PI) * Matrix4x4.CreateRotationZ(MathF.PI / 2f));

                    if (!shortFlow) await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder1, tn + ".stl"), subG);
                    // This transform undoes the rotation above (Z by -pi/2, then X by -pi) and
                    // then translates by the stored centre, taking the centred part back to its
                    // place in the scan.
                    if (!shortFlow) await TFM.WriteAsync(dstFolder1, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateRotationX(-MathF.PI) * Matrix4x4.CreateTranslation(shift));
                    // Written in both flows into the current project's UpperJaw; in the short flow
                    // these .tfm files are the only output.
                    await TFM.WriteAsync(dstFolder3, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateRotationX(-MathF.PI) * Matrix4x4.CreateTranslation(shift));
                    // The screenshot is saved as <number>.png beside <number>.stl, the name
                    // UpdateStateAsync later derives for its previews.
                    if (!shortFlow) await CreateScreenshotAsync(subG, dstFolder1, tn);
                    // Advancing from -1 jumps to 1, so no part is numbered 10 or 20.
                    if (++idx == 0)
                    {
                        idx = 1;
                    }
                }
            }

            // Lower jaw scan: same steps as the upper jaw, with numbers in the 3x and 4x ranges.
            if (lowerJawFile is not null)
            {
                var g = await target.GeometryManager.GetGeometryAsync(lowerJawFile.Path, target);
                var gs = g.SplitIntoComponents();

                foreach (var subG in gs)
                {
                    await subG.LimitCompressAsync(0.01f, true);
                    subG.Center();
                }

                // The negated sign reverses the side order, so parts with positive Y come first,
                // farthest first.
                gs = gs.OrderBy(subG => (subG.OriginalCenter.XY().Length() * -Math.Sign(subG.OriginalCenter.Y))).ToList();

                var centers = gs.Select(subG => subG.OriginalCenter).ToArray();
                foreach (var subG in gs)
                {
                    subG.ForgetCentering();
                }

                var index = 0;
                // Same numbering as the upper jaw: six parts give 33, 32, 31, 41, 42, 43.
                var idx = -gs.Count / 2;
                foreach (var subG in gs)
                {
                    int tn = Math.Abs(idx);
                    if (idx < 0)
                    {
                        tn += 30;
                    }
                    else
                    {
                        tn += 40;
                    }

                    var shift = centers[index++];
                    // Unlike the upper jaw, the 4x parts (idx 0 and above) are the ones mirrored.
                    if (idx >= 0)
                    {
                        shift.Y = -shift.Y;
                        subG.MirrorOY();
                    }

                    // Lower parts get only the pi/2 rotation about Z, without the flip about X
                    // used for the upper jaw.
                    subG.Transform(Matrix4x4.CreateRotationZ(MathF.PI / 2f));

                    if (!shortFlow) await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder2, tn + ".stl"), subG);
                    // Undoes that rotation, then moves the part to its stored centre.
                    if (!shortFlow) await TFM.WriteAsync(dstFolder2, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateTranslation(shift));
                    await TFM.WriteAsync(dstFolder4, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateTranslation(shift));
                    if (!shortFlow) await CreateScreenshotAsync(subG, dstFolder2, tn);
                    if (++idx == 0)
                    {
                        idx = 1;
                    }
                }
            }

            // A combined scan is split once, and its parts are shared between the two jaws by the
            // sign of their centre's Z; they are numbered and written exactly as in the separate
            // upper and lower paths, into the same folders and under the same names.
            if (combinedJawsFile is not null)
            {
                var g = await target.GeometryManager.GetGeometryAsync(combinedJawsFile.Path, target);
                var gs = g.SplitIntoComponents();

                foreach (var subG in gs)
                {
                    await subG.LimitCompressAsync(0.01f, true);
                    subG.Center();
                }

                // Parts with Z above zero go to the upper jaw, parts below zero to the lower; a
                // part centred exactly at Z = 0 belongs to neither and is not written.
                var upperGs = gs.Where(q => q.OriginalCenter.Z > 0).ToList();
                var lowerGs = gs.Where(r => r.OriginalCenter.Z < 0).ToList();

                #region Upper

                {
                    // Same signed-distance order as the separate upper scan.
                    upperGs = upperGs.OrderBy(subG => (subG.OriginalCenter.XY().Length() * Math.Sign(subG.OriginalCenter.Y))).ToList();

                    var centers = upperGs.Select(subG => subG.OriginalCenter).ToArray();
                    foreach (var subG in upperGs)
                    {
                        subG.ForgetCentering();
                    }

                    var index = 0;
                    // Numbering starts from the size of the upper group only, so the 1x/2x split
                    // depends on how many parts have positive Z.
                    var idx = -upperGs.Count / 2;
                    foreach (var subG in upperGs)
                    {
                        int tn = Math.Abs(idx);
                        if (idx < 0)
                        {
                            tn += 10;
                        }
                        else
                        {
                            tn += 20;
                        }

                        var shift = centers[index++];
                        if (idx < 0)
                        {
                            shift.Y = -shift.Y;
                            subG.MirrorOY();
                        }

                        subG.Transform(Matrix4x4.CreateRotationX(MathF.PI) * Matrix4x4.CreateRotationZ(MathF.PI / 2f));

                        if (!shortFlow) await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder1, tn + ".stl"), subG);
                        if (!shortFlow) await TFM.WriteAsync(dstFolder1, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateRotationX(-MathF.PI) * Matrix4x4.CreateTranslation(shift));
                        await TFM.WriteAsync(dstFolder3, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateRotationX(-MathF.PI) * Matrix4x4.CreateTranslation(shift));
                        if (!shortFlow) await CreateScreenshotAsync(subG, dstFolder1, tn);
                        if (++idx == 0)
                        {
                            idx = 1;
                        }
                    }
                }

                #endregion

                #region Lower

                {
                    // Same reversed order as the separate lower scan.
                    lowerGs = lowerGs.OrderBy(subG => (subG.OriginalCenter.XY().Length() * -Math.Sign(subG.OriginalCenter.Y))).ToList();

                    var centers = lowerGs.Select(subG => subG.OriginalCenter).ToArray();
                    foreach (var subG in lowerGs)
                    {
                        subG.ForgetCentering();
                    }

                    var index = 0;
                    var idx = -lowerGs.Count / 2;
                    foreach (var subG in lowerGs)
                    {
                        int tn = Math.Abs(idx);
                        if (idx < 0)
                        {
                            tn += 30;
                        }
                        else
                        {
                            tn += 40;
                        }

                        var shift = centers[index++];
                        if (idx >= 0)
                        {
                            shift.Y = -shift.Y;
                            subG.MirrorOY();
                        }

                        subG.Transform(Matrix4x4.CreateRotationZ(MathF.PI / 2f));

                        if (!shortFlow) await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder2, tn + ".stl"), subG);
                        if (!shortFlow) await TFM.WriteAsync(dstFolder2, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateTranslation(shift));
                        await TFM.WriteAsync(dstFolder4, tn + ".tfm", Matrix4x4.CreateRotationZ(-MathF.PI / 2f) * Matrix4x4.CreateTranslation(shift));
                        if (!shortFlow) await CreateScreenshotAsync(subG, dstFolder2, tn);
                        if (++idx == 0)
                        {
                            idx = 1;
                        }
                    }
                }

                #endregion
            }
        }
    }

    /// <summary>
    /// Renders one part alone into a 200 by 200 image and writes it as &lt;number&gt;.png in dst;
    /// when capturing fails a 1 by 1 image is written instead, so the file always exists.
    /// </summary>
    private static async Task CreateScreenshotAsync(Dental.VisLibPP.FileFormats.Geometry g, LTSFolder dst, int tn)
    {
        var target = App.Current.D3DMain;

        // A null geometry leaves no renderer; otherwise the part is read into a new
        // CorelessMeshRenderer on the main 3D target.
        var r = g is null ? null : await g.ReadAsync(target, () => new CorelessMeshRenderer(target));

        if (r is not null)
        {
            // Marks the renderer as a tooth and normalises its world matrix before it is framed
            // for the shot.
            r.CurrentToolObject = eToolObject.Tooth;
            r.World = r.GetNormalizationMatrix2D();
        }

        // Fixed camera: scale by 3, then rotate -pi/2 about Y and -pi/2 about Z, applied in that
        // order.
        var m1 = Matrix4x4.CreateScale(3) * Matrix4x4.CreateRotationY(-MathF.PI / 2) *
            Matrix4x4.CreateRotationZ(-MathF.PI / 2);

        // AdjustView is set on top of the fixed view matrix, and OnlyRenderers limits the shot to
        // this single renderer.
        var opt = new D3DApplicationBase.ScreenshotSettings
        {
            Width = 200,
            Height = 200,
            View = m1,
            AdjustView = true
        };
        opt.OnlyRenderers.Add(r);
        opt.AutoStyleRenderers = true;

        bool success;
        // An exception during capture is treated like a failed capture.
        try
        {
            success = await target.CaptureScreenshotsAsync([opt]);
        }
        catch
        {
            success = false;
        }

        // On success the captured image is taken from the target and written in BGRA form.
        if (success)
        {
            var image = target.ConsumeLastCapturedImage();
            await ImageFormats.Instance.WriteBGRAImageAsync(image, dst, tn + ".png");
        }
        else
        {
            // Fallback of one pixel from a fresh four-byte buffer, so a .png with the expected
            // name is still written.
            var empty = new SoftwareImage4(new byte[4], 1, 1);
            await ImageFormats.Instance.WriteBGRAImageAsync(empty, dst, tn + ".png");
        }
    }

    /// <summary>
    /// Creates a project for the mode, prepares History.&lt;mode&gt;/1 in it, writes Sequence.xml
    /// when a module configuration matches the mode, and always writes the history data file;
    /// returns the project folder.
    /// </summary>
    private static async Task<LTSFolder> CreateHistoryAsync(string name, LTSFolder rootFolder, EAppMode mode)
    {
        // The project's folder is taken from the created project's LazyFolder.
        var p = await HistorySelectionModel.CreateProjectAsync(name, rootFolder, mode);
        var dstFolder = p.LazyFolder.Value;

        // For Occlusal mode this opens or creates History.Occlusal and its subfolder 1.
        var historyFolder = await dstFolder.CreateFolderAsync("History." + mode, CreationCollisionOption.OpenIfExists);
        historyFolder = await historyFolder.CreateFolderAsync("1", CreationCollisionOption.OpenIfExists);

        // 1. Convert module configuration
        var info = App.Current.ModuleConfiguration
            .ModuleConfigurations
            .FirstOrDefault(o => o.DisplayInformation == mode.ToString()) ??
                   App.Current.ModuleConfiguration
                       .ModuleConfigurations
                       .FirstOrDefault(o => o.Shortcut == mode.ToString());
        // The mode name is matched first against DisplayInformation and then against Shortcut;
        // with no match Sequence.xml is not written, but the data file below still is.
        if (info is not null)
        {
            var assembly = App.Current.GetType().GetTypeInfo().Assembly;
            // The module XML is read from a resource embedded in the application assembly, named
            // from the configuration's ModuleFilename.
            using var moduleStream = assembly.GetManifestResourceStream(
                $"Dental.CAD.ModuleConfig.{info.ModuleFilename}");
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(XMLModule));
            // The XML is deserialised into XMLModule and then written back as UTF-8 bytes under
            // the fixed name Sequence.xml.
            var data = (XMLModule)serializer.Deserialize(moduleStream);
            await DataStorage.WriteFileAsync(historyFolder, "Sequence.xml", data.AsXMLBytesArray(Dental.Utils.UnicodeEncoding.Utf8, false));
        }

        // 2. Create data file
        await DataStorage.SerializeJsonDataAsync(
            historyFolder,
            Resources.GetString("HistoryDataFileName"),
            new HistoryList(HistoryMigrator.CURRENT_VERSION)
            {
                HistoryObjects = [],
                Data =
                    DataManager.Instance.SaveState(),
                Name = name
            }, true);
        // The returned folder receives the gingiva files and the UpperJaw and LowerJaw folders in
        // CutIntoTeethImplAsync.
        return dstFolder;
    }

    #endregion

    #region JoinCmd

    public IRelayCommand JoinCmd { get; }

    /// <summary>
    /// Joins the active tooth in its jaw folder, then clears the active tooth and refreshes the
    /// chart.
    /// </summary>
    private async Task JoinImplAsync()
    {
        var id = _activeID.Value;
        if (id < 0)
        {
            return;
        }

        var folder = DataStorage.ProjectFolder.Value;
        if (folder is null)
        {
            return;
        }

        // Ids below 30 go to UpperJaw, as in DeleteSelectionImplAsync.
        folder = await folder.TryGetFolderAsync(id < 30 ? "UpperJaw" : "LowerJaw");
        if (folder is null)
        {
            return;
        }

        // If the project or the jaw folder is missing, the method has already returned, the active
        // tooth stays set and nothing is joined.
        await JoinToothAsync(id, folder);

        // The joined tooth no longer exists under its old id, so the selection is cleared before
        // the refresh.
        _activeID.Set(-1);
        await UpdateStateAsync();
    }

    #endregion

    #region JoinAllCmd

    public IRelayCommand JoinAllCmd { get; }

    /// <summary>
    /// Joins positions 1 to 8 of side 1 in UpperJaw and of side 4 in LowerJaw; both jaw folders
    /// must exist or nothing is joined.
    /// </summary>
    private async Task JoinAllImplAsync()
    {
        var folder = DataStorage.ProjectFolder.Value;
        if (folder is null)
        {
            return;
        }

        var subFolder1 = await folder.TryGetFolderAsync("UpperJaw");
        if (subFolder1 is null)
        {
            return;
        }
        var subFolder2 = await folder.TryGetFolderAsync("LowerJaw");
        if (subFolder2 is null)
        {
            return;
        }

        // Joining 11 to 18 keeps the side 1 files under the bare position name and deletes the
        // side 2 partners.
        for (var id = 11; id <= 18; ++id)
        {
            await JoinToothAsync(id, subFolder1);
        }

        // Joining 41 to 48 keeps the side 4 files and deletes the side 3 partners.
        for (var id = 41; id <= 48; ++id)
        {
            await JoinToothAsync(id, subFolder2);
        }

        _activeID.Set(-1);
        await UpdateStateAsync();
    }

    /// <summary>
    /// Turns the files of one sided tooth into files named by its position alone and removes the
    /// tooth of the partner side; e.g. id 24 renames 24.* to 4.*, deletes any remaining 24.*, then
    /// deletes 14.*.
    /// </summary>
    private async Task JoinToothAsync (int id, LTSFolder folder)
    {
        // The same extension set as DeleteSelectionImplAsync, so geometry, metadata, preview and
        // transform files move or disappear together.
        var types = GeometryManager
            .EnumSupportedExtensions()
            .Union([".xml", ".png", ".tfm"])
            .ToArray();

        // Single-digit ids have no side to join away and are ignored.
        if (id < 10)
        {
            return;
        }

        // Tries a rename for every extension; TryRenameFileAsync is used so that extensions
        // without a file do not stop the loop.
        async Task RenameTooth(string oldName, string newName)
        {
            // When the two names are equal ignoring case, there is nothing to rename.
            if (string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            foreach (var type in types)
            {
                await DataStorage.TryRenameFileAsync(folder, oldName + type, newName + type);
            }
        }
        async Task DeleteTooth(string name)
        {
            foreach (var type in types)
            {
                await folder.DeleteFileAsync(name + type, StorageDeleteOption.PermanentDelete);
            }
        }

        await RenameTooth(id.ToString(), ((id % 10).ToString()));

        // Removes any file still under the old name after the renames.
        await DeleteTooth(id.ToString());

        // Partner sides pair 1 with 2 and 3 with 4, e.g. 13 with 23 and 42 with 32; an id of 50 or
        // above keeps itself as partner.
        var anotherID = id;
        if (id < 20)
        {
            anotherID = id + 10;
        }

        if (id >= 20 && id < 30)
        {
            anotherID = id - 10;
        }
        if (id >= 30 && id < 40)
        {
            anotherID = id + 10;
        }
        if (id >= 40 && id < 50)
        {
            anotherID = id - 10;
        }

        // Deleting the partner leaves one file set per position, named by the position alone.
        await DeleteTooth(anotherID.ToString());
    }

    #endregion
}
