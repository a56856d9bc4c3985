using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using System;
using System.Threading.Tasks;

namespace Dental.Manager.ViewModels
{
    /// <summary>
    /// Utility class with integrated help
    /// </summary>
    public class ViewModelWithHelp : Dental.Utils.MVVM.ViewModelBase, IVMWithHelp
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
        public ViewModelWithHelp()
        {
            // Setup mode is read once at construction, so changing the brand config later does not
            // affect existing view models.
            var isSetupMode = BrandConfig.GetBrandConfigBooleanValue("ActivateResellerHelpSetup");
            // GetType() gives the most-derived class, so each subclass gets its own help key.
            string root = GetType().Name;
            var isDefined = Help.IsHelpKeyDefined(root);
            if (isDefined | isSetupMode)
            {
                // OptionalHelpCommand stays null when no link exists and setup mode is off, so
                // bindings must allow a null command.
                OptionalHelpCommand
                    = new AsyncRelayCommand<string>(RCCA(nameof(OptionalHelpCommand), false, false, false, false), null,
                        s => OptionalHelpImplAsync(isSetupMode, isDefined, root, s));
            }
        }

        /// <summary>
        /// This function handles the logic for opening help.
        /// </summary>
        /// <param name="isSetupMode">Indicates whether the element has been initialized in the "help definition setup" mode.</param>
        /// <param name="isDefined">Indicates whether a help link is defined for this element.</param>
        /// <param name="root">Root of the element name.</param>
        /// <param name="param">Optional parameter for more specific filtering options.</param>
        /// <returns>The task to be completed.</returns>
        public static async Task OptionalHelpImplAsync(bool isSetupMode, bool isDefined, string root, string param)
        {
            bool proceed = true;
            if (isSetupMode)
            {
                // ### start setup support ###
                // prepare strings to diplay in message box with file and keys
                var mode = Resources.AppModeProperty.Value;
                // This key without the parameter decides visibility; for example, root "OrderView"
                // in mode "Lab" gives "Help_Override_OrderView_Lab".
                string rootKeyO = $"Help_Override_{root}_{mode}"; // base string for parameter-less queries

                // Add in the parameter as well
                string rootKey = rootKeyO;
                if(!String.IsNullOrWhiteSpace(param))
                {
                    // With param "Edit" the key shown becomes "Help_Override_OrderView_Edit_Lab",
                    // with the parameter placed before the mode.
                    rootKey = $"Help_Override_{root}_{param}_{mode}";
                }
                
                var isD = isDefined ? " " : " not ";
                var msg = $"The help key in the brandconfig is: '{rootKey}'." +
                    $"{Environment.NewLine}{Environment.NewLine} The visibility is controlled by the definition of '{rootKeyO}'." +
                    $"{Environment.NewLine}{Environment.NewLine}The help link is{isD}defined.";
                msg = (isDefined)
                    ? msg + "\nDo you want to open the defined help page?"
                    : msg;
                // When no link is defined only an OK box appears and the result stays Cancel, so
                // nothing is opened.
                EDialogResult dResult = EDialogResult.Cancel;
                if (isDefined)
                {
                    dResult = await MessageBox.ShowYesNoWithTitleAsync(msg, ContentDialogButton.Primary);

                }
                else
                {
                    await MessageBox.ShowOkWithTitleAsync(msg);
                }
                // In setup mode help opens only on an explicit Yes.
                proceed = dResult == EDialogResult.Yes;
                // ### end setup support ###
            }
            if (proceed)
            {
                                // First check whether a more specific value is defined
                if (!String.IsNullOrWhiteSpace(param))
                {
                    // The parameter-specific topic wins only when it has a non-blank URL;
                    // otherwise the plain root is opened.
                    var specificRoot = $"{root}_{param}";
                    if (!String.IsNullOrWhiteSpace(Help.GetHelpURL(specificRoot)))
                    {
                        root = specificRoot;
                    }
                }

                await Help.OpenHelpAsync(root);
            }
        }
    }
}
