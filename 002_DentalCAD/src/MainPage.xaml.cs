/*
 * Holds the single main page: Instance builds it on first access, and IsAppRunning reports whether
 * it has been built without creating it.
 */
using Dental.CAD.UserControls;
using Dental.CAD.ViewModels;
using Dental.CAD.Views;
using Dental.CAD.Views.Expands;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System.Drawing;
using System.Numerics;
using Color = System.Drawing.Color;

namespace Dental.CAD
{
    /// <summary>
    /// MainPage.
    /// </summary>
    public sealed partial class MainPage : MainPageT
    {
        private static MainPage _instance;
        public static MainPage Instance => _instance ??= new MainPage();
        public static bool IsAppRunning => _instance != null;

        private MainPage()
        {
            // Setting the field inside the constructor makes IsAppRunning true while the page is
            // still being built, before the ??= in Instance stores the same object.
            _instance = this;
        }

        /// <inheritdoc />
        protected override void InitComponents() => InitializeComponent();
    }
}
