/*
 * Abstract base view model for a filterable, groupable project list. It runs the derived class's
 * source collection through a search host using the abstract Filter, verifier properties and query
 * property, then groups the filtered result by GroupValue. It watches the selection to drive bulk
 * actions, and it derives UI state from auto-computed properties: emptiness, an import suggestion
 * shown only while the source is empty, and tile width. The constructor calls abstract members
 * such as SelectedItems, GetSourceCollection and UseGrouping, so derived overrides run before the
 * derived constructor body and must not depend on state set there.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Dental.CAD.ViewModels.BaseClasses
{
  public abstract class ProjectListViewModel<T, TList, TTop, TSide> : SideOverlayTopViewModelBase<TList, TTop, TSide>, IProjectListViewModel where T : class
      where TList : UserControl, new()
      where TTop : UserControl, new()
      where TSide : UserControl, new()
  {
    #region Fields

    // properties

    public readonly UIPropertyS<bool> ShowBulkActions;
    /// <summary>
    /// Watches SelectedItems; ShowBulkActions, SelectedProjectsText and ClearSelectedItemsCmd's
    /// can-execute all derive from its ContainsItems or Count.
    /// </summary>
    public readonly CollectionWatcher<T> SelectedProjectsCW;
    public readonly UIPropertyC<string> SelectedProjectsText;
    public readonly UIPropertyS<bool> Working;
    public readonly SearchHost<T> ProjectsFiltered;
    public readonly GroupedObservableCollection<T, string> ProjectsFilteredGrouped;
    /// <summary>
    /// Backing store that derived classes fill; Filters exposes only the entries whose IsVisible
    /// value is true and re-evaluates when IsVisible changes.
    /// </summary>
    protected readonly ObservableCollection<FilterItemVM> AllFilters = [];
    public readonly UIPropertyS<double> GridViewWidth;

    #endregion

    #region Abstract Methods

    /// <summary>
    /// Filter
    /// </summary>
    /// <param name="item"></param>
    /// <param name="host"></param>
    /// <returns>return true if item should be visible from host, otherwise false</returns>
    protected abstract bool Filter(T item, ISearchHost host);

    /// <summary>
    /// Receives the live selection count from SelectedProjectsCW.Count, so the text recomputes
    /// whenever the selection grows or shrinks.
    /// </summary>
    protected abstract string FormatSelectionText(int count);
    protected abstract string GetImportSuggestionLabelTextKey();
    protected abstract string GetImportSuggestionButtonCaptionKey();
    protected abstract string GetImportSuggestionButtonHelpKey();

    public abstract Task GlobalActionAsync();

    #endregion

    #region Grouping Method

    public abstract ObservableCollection<string> DropChoices { get; }
    protected abstract UIPropertyCA<bool> UseGrouping();
    protected abstract string GroupValue(T o);
    protected abstract IPropertyByType<string> GroupProperty(T o);
    protected abstract string GetNoGroupString();

    #endregion

    #region Properties

    public UIPropertyS<bool> DisplayGlobalAction { get; }
    public UIPropertyC<string> GlobalActionLabel { get; }
    public UIPropertyC<string> GlobalActionButtonCaption { get; }
    public UIPropertyC<string> GlobalActionButtonHelp { get; }

    public virtual string GlobalActionMenuCaption => string.Empty;

    public IRelayCommand ClearSelectedItemsCmd { get; }
    public UIPropertyS<double> TileFullWidth { get; }

    public IRelayCommand ControlSizeChangedCmd { get; }
    public UIPropertyS<double> UCGridHeight { get; }

    public FilteredObservableCollection<FilterItemVM> Filters { get; }
    public UIPropertyS<bool> FilterFeature { get; }
    public UIPropertyS<bool> DropFeature { get; }
    public UIPropertyC<string> DropChoice { get; }

    public UIPropertyS<bool> SearchFeature { get; }
    public UIPropertyC<string> SearchText { get; }

    public IRelayCommand GlobalActionCmd { get; }
    public IRelayCommand GridViewSizeChangedCmd { get; }
    public UIPropertyS<bool> Empty { get; }
    public UIPropertyS<bool> UseGroupedView { get; }

    public object NormalView => ProjectsFiltered.Result.UI;
    public ICollectionView GroupedView => ProjectsFilteredGrouped.GroupedView;

    public abstract ObservableCollection<T> SelectedItems { get; }

    #endregion

    #region Init

    protected ProjectListViewModel(CtorArgs args) : base(args)
    {
      SearchFeature = new UIPropertyS<bool>(UID(nameof(SearchFeature)), null);
      SearchText = new UIPropertyC<string>(UID(nameof(SearchText)), new UIPropertyCA<string>(defaultValue: string.Empty), false);

      // SelectedItems is abstract and read here during base construction, so the override must
      // already return a usable collection.
      SelectedProjectsCW = new CollectionWatcher<T>(SelectedItems);
      ShowBulkActions = new UIPropertyS<bool>(UID(nameof(ShowBulkActions)), UIAutoCompute.Get(SelectedProjectsCW.ContainsItems));

      SelectedProjectsText = new UIPropertyC<string>(UID(nameof(SelectedProjectsText)), UIAutoCompute.Get(SelectedProjectsCW.Count, FormatSelectionText), false);
      ClearSelectedItemsCmd = new AsyncRelayCommand(RCCA(nameof(ClearSelectedItemsCmd)), new AsyncRelayCommand.CA(true, SelectedProjectsCW.ContainsItems), ClearSelectedItemsAsync);
      DropChoice = new UIPropertyC<string>(UID(nameof(DropChoice)), null, false);

      var verifierProperties = GetVMProperties();
      var queryProperty = GetQueryProperty();

      // The derived Filter predicate, verifier properties and query property are handed to the
      // search host, which filters the collection returned by GetSourceCollection.
      ProjectsFiltered = new SearchHost<T>(new SearchHost<T>.CtorArgs(Filter, verifierProperties, null, null, null, null, queryProperty), this, GetSourceCollection(), null, null);
      // Grouping sits on top of the filtered result, so only items passing Filter are grouped;
      // GroupProperty is passed per item alongside the GroupValue key, and GetNoGroupString
      // supplies the label for the no-group case.
      ProjectsFilteredGrouped = new GroupedObservableCollection<T, string>(this, ProjectsFiltered, GroupValue, [GroupProperty], null, null, null, /*noGroupString:*/ GetNoGroupString());
      // Watches the unfiltered source, not the search result, so the import suggestion depends on
      // whether any project exists at all.
      var devices = new CollectionWatcher<T>(GetSourceCollection().Result.UI);

      Working = new UIPropertyS<bool>(UID(nameof(Working)), null);
      // Shown only when not Working and the source is empty; for example, an empty source with
      // Working false shows it, while a single item or Working true hides it.
      DisplayGlobalAction = new UIPropertyS<bool>(UID(nameof(DisplayGlobalAction)), UIAutoCompute.Get(Working, devices.Empty, (a, b) => !a && b));
      // Both inputs are ignored by the lambda; they only make the label key be fetched again when
      // visibility or the license property changes.
      GlobalActionLabel = new UIPropertyC<string>(UID(nameof(GlobalActionLabel)), UIAutoCompute.Get(DisplayGlobalAction, Resources.AppLicenseProperty, (_, __) => GetImportSuggestionLabelTextKey()), false);
      GlobalActionButtonCaption = new UIPropertyC<string>(UID(nameof(GlobalActionButtonCaption)), UIAutoCompute.Get(() => GetImportSuggestionButtonCaptionKey()), false);
      GlobalActionButtonHelp = new UIPropertyC<string>(UID(nameof(GlobalActionButtonHelp)), UIAutoCompute.Get(() => GetImportSuggestionButtonHelpKey()), false);

      FilterFeature = new UIPropertyS<bool>(UID(nameof(FilterFeature)), null);
      DropFeature = new UIPropertyS<bool>(UID(nameof(DropFeature)), null);

      GlobalActionCmd = new AsyncRelayCommand(RCCA(nameof(GlobalActionCmd)), null, GlobalActionAsync);

      GridViewWidth = new UIPropertyS<double>(UID(nameof(GridViewWidth)), null);
      // Splits the grid width into eight tiles after a 10-unit margin, with a floor of 252; for
      // example, width 2410 gives 300, while width 1000 gives 123.75, which is raised to 252.
      TileFullWidth = new UIPropertyS<double>(UID(nameof(TileFullWidth)), UIAutoCompute.Get(GridViewWidth, a => Math.Round(Math.Max(252, (a - 10) / 8))));

      // UseGrouping is called once here, and its result configures whether the grouped view is
      // active.
      UseGroupedView = new UIPropertyS<bool>(UID(nameof(UseGroupedView)), UseGrouping());

      GridViewSizeChangedCmd = new RelayCommand<Size>(RCCA(nameof(GridViewSizeChangedCmd)), null, s => GridViewWidth.Set(s.Width, enforce: true));

      UCGridHeight = new UIPropertyS<double>(UID(nameof(UCGridHeight)), null);
      ControlSizeChangedCmd = new RelayCommand<Size>(RCCA(nameof(ControlSizeChangedCmd)), null, s => UCGridHeight.Set(s.Height, enforce: true));

      Filters = new FilteredObservableCollection<FilterItemVM>(new FilteredObservableCollection<FilterItemVM>.CtorArgs(i => i.IsVisible.Value, null, [f => f.IsVisible], null, null, null, null, false), this, AllFilters, null, null);

      // Follows the filtered result, so a search with no matches reports Empty even when the
      // source still holds projects.
      Empty = new UIPropertyS<bool>(UID(nameof(Empty)), UIAutoCompute.Get(ProjectsFiltered.CW.Empty));
    }

    #endregion

    #region Clear Projects

    protected abstract Task ClearSelectedItemsAsync();

    #endregion

    #region Protected Abstract Methods

    protected abstract IProperty[] GetVMProperties();
    protected abstract IPropertyByType<string> GetQueryProperty();

    /// <summary>
    /// Called twice during construction, once for the search host and once for the source watcher.
    /// </summary>
    protected abstract IObservableDataCollection<T> GetSourceCollection();

    #endregion
  }
}
