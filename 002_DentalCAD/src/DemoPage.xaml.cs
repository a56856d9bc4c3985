/*
 * Code-behind for the demo page. It hands the XAML-generated InitializeComponent to its DemoPageT
 * base through the InitComponents hook and adds no state or logic of its own.
 */
using Dental.CAD.ViewModels;
using System.Runtime.InteropServices.WindowsRuntime;
using ColorCode.Compilation.Languages;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Graphics;
using Dental.VisLib;
using Dental.VisLibPP;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Point = Windows.Foundation.Point;

namespace Dental.CAD
{
    public sealed partial class DemoPage : DemoPageT
    {
        protected override void InitComponents() => InitializeComponent();

        /// <summary>
        /// The body is empty, so any setup comes from the DemoPageT base constructor, which runs
        /// first.
        /// </summary>
        public DemoPage()
        {
        }
    }
}
