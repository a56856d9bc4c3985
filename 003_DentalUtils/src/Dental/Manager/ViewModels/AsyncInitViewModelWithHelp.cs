using Dental.Utils.BrandManagement;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.ViewModels;

namespace Dental.Manager.ViewModels
{
    /// <summary>
    /// Utility class with integrated help
    /// </summary>
    public class AsyncInitViewModelWithHelp : AsyncInitViewModel, IVMWithHelp
    {
        /// <summary>
        /// Command class for help calls with optional parameter
        /// </summary>
        public IRelayCommand OptionalHelpCommand { get; protected set; }

        /// <summary>
        /// Initialization called in constructor.
        /// The help command is non null, iff there is a help url (link) defined for the class or the 
        /// root-setup-mode is activated. 
        /// </summary>
        protected AsyncInitViewModelWithHelp()
        {
            // In setup mode the command exists even without a help link, so the key can be shown
            // to whoever configures help.
            var isSetupMode = BrandConfig.GetBrandConfigBooleanValue("ActivateResellerHelpSetup");
            string root = GetType().Name;
            var isDefined = Help.IsHelpKeyDefined(root);
            // The non-short-circuit | has no side effect here because both operands are already
            // computed.
            if (isDefined | isSetupMode)
            {
                // The same handler as ViewModelWithHelp is used, so both base classes behave the
                // same; root is the runtime type name of the subclass.
                OptionalHelpCommand
                    = new AsyncRelayCommand<string>(RCCA(nameof(OptionalHelpCommand), false, false, false, false), null,
                        s => ViewModelWithHelp.OptionalHelpImplAsync(isSetupMode, isDefined, root, s));
            }
        }
    }
}
