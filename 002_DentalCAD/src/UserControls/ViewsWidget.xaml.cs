using Dental.VisLibPP;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.UserControls
{
    /// <summary>
    /// A widget with buttons for the standard views, pivot point assignment, stopping tasks, help and a zoom slider.
    /// </summary>
    public sealed partial class ViewsWidget : ViewsWidgetT
    {
        /// <summary>
        /// InitializeComponent is generated from ViewsWidget.xaml into this partial class; this
        /// override exposes it to the base type through the InitComponents hook.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
