using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD
{
    /// <summary>
    /// The abstract Page that is displayed when Project Selection mode is set
    /// </summary>
    public abstract class ProjectSelectionPageT : AsyncInitTypedPage<ProjectSelectionViewModel>
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        protected ProjectSelectionPageT ( ) : base(false)
        {
            // Reuse a view model passed as the navigation parameter instead of discarding it.
            base.NavigateToParameterVM = true;
            // Otherwise create a new view model when none is passed.
            base.NavigateToNewVM = true; 
        }
        #endregion
    }
}
