namespace Dental.CAD.Views
{
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Navigation;

    // To learn more about WinUI, the WinUI project structure,
    // and more about our project templates, see: http://aka.ms/winui-project-info.
    public sealed partial class MeshEditorExportView : MeshEditorExportViewT
    {
        /// <summary>
        /// Initializes the View elements
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
