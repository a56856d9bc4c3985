#pragma warning disable 1591

using Dental.CAD.ViewModels.Baltic;

namespace Dental.CAD.Views.Baltic
{
    /// <summary>
    /// Represents the base type representing a <see cref = "MegaUndercutView" /> control.
    /// This type is declared as public and abstract in case if someone wants to derive their own implementation of the XAML user control definition.
    /// </summary>
    public abstract class MegaUndercutViewT : Utils.Controls.TypedUserControl<MegaUndercutVM>
    {
        /// <summary>
        /// Protected and parameterless so the XAML-generated MegaUndercutView can derive from it;
        /// both base flags are fixed to false here.
        /// </summary>
        protected MegaUndercutViewT() : base(false, false) {}
    }

    public sealed partial class MegaUndercutView : MegaUndercutViewT
    {
        /// <summary>
        /// InitializeComponent is generated from MegaUndercutView.xaml; the override lets the base
        /// control decide when the markup and its bindings load.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
