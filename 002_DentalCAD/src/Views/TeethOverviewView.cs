/*
 * Sealed view that hands its component setup to InitializeComponent through an overridden hook.
 */
namespace Dental.CAD.Views
{
    /// <summary>
    /// TeethOverviewView.
    /// </summary>
    public sealed partial class TeethOverviewView : TeethOverviewViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
