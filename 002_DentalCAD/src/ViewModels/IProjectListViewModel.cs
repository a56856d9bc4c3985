/*
 * Declares a project list view model with optional filter, drop-down and search features, each
 * paired with its own boolean flag. It also offers commands for control, grid and global action
 * events, a flag for an empty list, and a normal and a grouped view of the projects.
 */
using System.Collections.ObjectModel;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml.Data;

namespace Dental.CAD.ViewModels
{
    public interface IProjectListViewModel : IPropertyChanged
    {
        IRelayCommand ControlSizeChangedCmd { get; }
        UIPropertyS<double> UCGridHeight { get; }
        FilteredObservableCollection<FilterItemVM> Filters { get; }
        UIPropertyS<bool> FilterFeature { get; }
        UIPropertyS<bool> DropFeature { get; }
        ObservableCollection<string> DropChoices { get; }
        UIPropertyC<string> DropChoice { get; }
        UIPropertyS<bool> SearchFeature { get; }
        UIPropertyC<string> SearchText { get; }
        IRelayCommand GlobalActionCmd { get; }
        IRelayCommand GridViewSizeChangedCmd { get; }
        UIPropertyS<bool> Empty { get; }
        UIPropertyS<bool> UseGroupedView { get; }
        /// <summary>
        /// NormalView is typed only as object, while GroupedView is an ICollectionView from XAML
        /// data binding.
        /// </summary>
        object NormalView { get; }
        ICollectionView GroupedView { get; }
    }
}
