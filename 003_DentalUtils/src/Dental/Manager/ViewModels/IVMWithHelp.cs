using Dental.Utils.MVVM.RelayCommands;

namespace Dental.Manager.ViewModels
{
    /// <summary>
    /// Implemented by view models that provide a context-specific help action.
    /// </summary>
    public interface IVMWithHelp
    {
        /// <summary>
        /// Command to be invoked for a specific help available for Current VM.
        /// </summary>
        IRelayCommand OptionalHelpCommand { get; }
    }
}
