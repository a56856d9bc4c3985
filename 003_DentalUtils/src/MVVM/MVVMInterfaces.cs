/*
 * View-model contracts: typed lookup between items of a UI collection and string indexes,
 * navigation hooks for pages that are kept, reset or returned to, sync and async refresh with a
 * retention check, and a wrapper that links a property-changed object to the framework element it
 * is attached to.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM
{
    public interface IIndexedOnByType<T>
    {
        ObservableCollection<T> UI { get; }

        /// <summary>
        /// TypedIndexOf maps an item to a string index, and TypedObjectOf maps that string back to
        /// an item.
        /// </summary>
        string TypedIndexOf(T o);
        T TypedObjectOf(string i);
    }

    /// <summary>
    /// Marks a page whose instance is kept when it is left, so navigating back shows the same
    /// instance again.
    /// </summary>
    public interface INavigateBackToInstance
    {
    }

    public interface IKeepOnNavigation
    {
        void Reset();
    }

    public interface IOnNavigatedTo
    {
        IRelayCommand NavigatedToCmd { get; }
    }

    public interface IRefresh
    {
        void Refresh();
        /// <summary>
        /// IsRetained is declared on both refresh contracts, so a type that implements both needs
        /// only one method for it.
        /// </summary>
        bool IsRetained();
    }

    public interface IRefreshAsync
    {
        Task RefreshAsync();
        bool IsRetained();
    }

    public interface IReturnedTo
    {
        Task OnReturnAsync();
    }

    public interface IWrapper
    {
        IPropertyChanged Attachment { get; }

        void TriggerTranslationHook();

        FrameworkElement AttachedTo { get; }
    }
}
