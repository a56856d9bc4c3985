/*
 * Code-behind for the visibility widget view, holding its widget base and a handler that switches
 * the hosting floating window between compact overlay and normal mode.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using System.Numerics;
using System.Runtime.CompilerServices;
using system = System;
using stdunit = Dental.Utils.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Shapes;
using Windows.Graphics;
using Dental.Utils.Controls;
namespace Dental.CAD.Views
{
    public partial class VisibilityWidgetView : IBindableWidgetView<VisibilityWidgetViewModel>
    {
        readonly WidgetViewBase<VisibilityWidgetViewModel> _base;
        private void DenseDisplayClicked(object sender, RoutedEventArgs e)
        {
            // Does nothing when the view's direct parent is not a FloatingWindow.
            if (Parent is FloatingWindow w) w.IsCompactOverlay = !w.IsCompactOverlay;
        }
    }
}
