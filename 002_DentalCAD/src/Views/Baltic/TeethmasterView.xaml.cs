/*
 * Hooks the base view's InitComponents override to the XAML-generated InitializeComponent, loading
 * this view's markup.
 */
namespace Dental.CAD.Views.Baltic
{
    /// <summary>
    /// TeethmasterView.
    /// </summary>
    public sealed partial class TeethmasterView : TeethmasterViewT
    {
        protected override void InitComponents() => this.InitializeComponent();
    }
}
