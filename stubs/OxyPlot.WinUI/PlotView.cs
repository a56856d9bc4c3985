// Stand-in for the OxyPlot WinUI package's plot view (not served): a plain control that keeps its
// plot model and draws nothing.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace OxyPlot
{
    public class PlotViewBase : Control
    {
        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotViewBase), new PropertyMetadata(null));
    }

    public class PlotView : PlotViewBase
    {
    }
}
