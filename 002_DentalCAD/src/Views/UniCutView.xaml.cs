/*
 * Code-behind for a XAML view built on UniCutViewT.
 */
namespace Dental.CAD.Views
{
    public sealed partial class UniCutView : UniCutViewT
    {
        public UniCutView()
        {
        }

        /// <summary>
        /// Loads the XAML markup; the empty constructor does not call it.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
