namespace Dental.CAD.Views.Expands
{
    public sealed partial class MonoblockExpandView : MonoblockExpandViewT
    {
        public MonoblockExpandView()
        {
        }

        /// <summary>
        /// Loads the XAML-defined panel through the base class's override hook.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
