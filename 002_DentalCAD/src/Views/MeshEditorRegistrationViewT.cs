/*
 * Closes TypedUserControl over MeshEditorRegistrationViewModel in an abstract class that the
 * registration view derives from.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views
{
    /// <summary>
    /// Abstract base class for MeshEditorRegistrationView
    /// </summary>
    public abstract class MeshEditorRegistrationViewT : TypedUserControl<MeshEditorRegistrationViewModel>
    {
        /// <summary>
        /// Subclasses get both base flags fixed at false, with no way to pass other values.
        /// </summary>
        protected MeshEditorRegistrationViewT() : base(false, false)
        {
        }
    }
}
