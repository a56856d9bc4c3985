using Dental.Utils;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Printing3D;
using static System.Net.Mime.MediaTypeNames;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Dental.CAD
{
    /// <summary>
    /// An empty window that can be used on its own or navigated to within a Frame.
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Clears the window caption at startup, after InitializeComponent has loaded the XAML.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = "";
        }
        /// <summary>
        /// Hides Window.Title with a pass-through property, so reads and writes always reach
        /// base.Title unchanged.
        /// </summary>
        public new string Title
        {
            get { return base.Title; }
            set { base.Title = value; }
        }
    }
}
