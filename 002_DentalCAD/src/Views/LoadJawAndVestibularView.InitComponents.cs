/*
 * A sealed view whose InitComponents override runs InitializeComponent; its constructor body is
 * empty.
 */
namespace Dental.CAD.Views
{
    public sealed partial class LoadJawAndVestibularView : LoadJawAndVestibularViewT
    {
        public LoadJawAndVestibularView()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
