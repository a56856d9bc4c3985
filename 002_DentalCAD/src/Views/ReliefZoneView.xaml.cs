namespace Dental.CAD.Views
{
    /// <summary>
    /// ReliefZoneView
    /// </summary>
    public sealed partial class ReliefZoneView : global::Dental.CAD.Views.ReliefZoneViewT
    {
        public ReliefZoneView()
        {
        }

        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
