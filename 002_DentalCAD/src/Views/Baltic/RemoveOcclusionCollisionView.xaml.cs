#pragma warning disable 1591

using Dental.CAD.ViewModels.Baltic;

namespace Dental.CAD.Views.Baltic
{
    /// <summary>
    /// Represents the base type representing a <see cref = "RemoveOcclusionCollisionView" /> control.
    /// This type is declared as public and abstract in case if someone wants to derive their own implementation of the XAML user control definition.
    /// </summary>
    public abstract class RemoveOcclusionCollisionViewT : Utils.Controls.TypedUserControl<RemoveOcclusionCollisionVM>
    {
        /// <summary>
        /// Protected and parameterless so a XAML-generated view can derive from it; both base flags
        /// stay false, as in MegaUndercutViewT.
        /// </summary>
        protected RemoveOcclusionCollisionViewT() : base(false, false) {}
    }
}
