using System.Windows;

namespace Installer
{
    /// <summary>
    /// The window App.xaml starts with, once OnStartup has checked the prerequisites.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
