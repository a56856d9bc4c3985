/*
 * Relay commands extend ICommand with disposal, a string ID, an RCCA value and can-execute
 * refresh, and split into sync and async variants that automation can trigger with a string.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Dental.Utils.MVVM.RelayCommands
{
    public interface IAsyncRelayCommand : IRelayCommand
    {
        Task ActivateFromAutomationAsync(string s);
    }

    public interface IRelayCommand : ICommand, IDisposable
    {
        void RaiseCanExecuteChanged();
        void CoreRaiseCanExecuteChanged();

        string UniqueID { get; }
        RCCA Rcca { get; }
    }

    public interface ISyncRelayCommand : IRelayCommand
    {
        void ActivateFromAutomation(string s);
    }
}
