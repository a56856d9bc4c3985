/*
 * Fixes the typed user control base to visibility list items; the sealed view builds its XAML by
 * overriding InitComponents.
 */
#nullable enable

namespace Dental.CAD.UserControls
{
    public abstract class VisibilityViewT : Utils.Controls.TypedUserControl<ViewModels.VisibilityList.VisibilityItem>
    {
        protected VisibilityViewT() : base(false, false) { }
    }

    public sealed partial class VisibilityView : VisibilityViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
