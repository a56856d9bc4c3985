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
        /// Page state is mutable and navigation history is not passed on.
        /// </summary>
        protected MainPageT() : base(immutable: false, passHistory: false)
        {
        }
    }
}
