/*
 * Closes TypedUserControl over TestAutomationConsoleVM, giving subclasses a non-generic abstract
 * base.
 */
using Dental.Utils.Controls;

namespace Dental.Utils.UserControls
{
    public abstract class TestAutomationConsoleT : TypedUserControl<ViewModels.TestAutomationConsoleVM>
    {
        /// <summary>
        /// This is the only constructor, so every subclass passes false for both base arguments.
        /// </summary>
        protected TestAutomationConsoleT() : base(false, false)
        {
        }
    }
}
