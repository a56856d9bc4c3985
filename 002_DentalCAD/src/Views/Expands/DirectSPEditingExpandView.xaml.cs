/*
 * Code-behind for a XAML view, wiring its generated initialization into the base type.
 */
namespace Dental.CAD.Views.Expands
{
    public sealed partial class DirectSPEditingExpandView : DirectSPEditingExpandViewT
    {
        #region MAIN
        /// <summary>
        /// InitializeComponent builds the controls declared in this view's XAML markup.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
        #endregion
    }
}
