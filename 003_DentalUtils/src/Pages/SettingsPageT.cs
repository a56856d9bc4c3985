using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Pages
{
    /// <summary>
    ///     Base page for settings pages, typed to <see cref="SettingsViewModelBase" />.
    /// </summary>
    public abstract class SettingsPageT : AsyncInitTypedPage<SettingsViewModelBase>
    {
        /// <summary>
        /// Every settings page passes false to the base; subclasses cannot choose another value.
        /// </summary>
        protected SettingsPageT() : base(false)
        {
        }
    }
}
