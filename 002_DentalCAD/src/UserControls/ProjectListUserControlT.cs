/*
 * Ties derived project-list controls to IProjectListViewModel and passes two false flags to the
 * typed base constructor.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls
{
    public abstract class ProjectListUserControlT : TypedUserControl<IProjectListViewModel>
    {
        #region Constructors

        protected ProjectListUserControlT() : base(false, false)
        {
        }

        #endregion Constructors
    }
}
