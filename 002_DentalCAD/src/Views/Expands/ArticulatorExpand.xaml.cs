using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Expands
{
#pragma warning disable CS1591

    /// <summary>
    /// Typed base so the view binds to ArticulatorExpand as its view model.
    /// </summary>
    public abstract class ArticulatorExpandViewT : TypedUserControl<ArticulatorExpand>
    {
        /// <summary>
        /// Panel is editable and shown inline, not as a modal dialog.
        /// </summary>
        protected ArticulatorExpandViewT() : base(readOnly : false, isModal : false)
        {
        }

    }
    #pragma warning restore CS1591

}
