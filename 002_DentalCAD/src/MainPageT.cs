using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD
{
    /// <summary>
    /// Non-generic base, so pages can derive without restating MainViewModel.
    /// </summary>
    public abstract class MainPageT : TypedPage<MainViewModel>
    {
        /// <summary>
        /// The view model is set and initialised by App.SetUpMainPage, not by the page.
        /// </summary>
        protected MainPageT() : base(init: false, initOnSwitch: false)
        {
        }
    }
}
