namespace Dental.CAD.Views.Expands
{
    public sealed partial class AdditionalToolsInFFExpandView : AdditionalToolsInFFExpandViewT
    {
        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    }
}
