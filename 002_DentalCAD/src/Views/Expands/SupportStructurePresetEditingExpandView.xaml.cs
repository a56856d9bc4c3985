/*
 * Keeps the AxisX, AxisY and AxisZ toggles mutually exclusive by checking the chosen one and
 * clearing the other two, and registers an ElementColor dependency property that, being declared
 * with new, hides any inherited member of that name.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;


namespace Dental.CAD.Views.Expands
{
    public sealed partial class SupportStructurePresetEditingExpandView
    {

        /// <summary>
        /// Clearing the other two axes leaves exactly one rotation axis checked after any click.
        /// </summary>
        private void RotAxisX(object sender, RoutedEventArgs e)
        {
            AxisX.IsChecked = true;
            AxisY.IsChecked = false;
            AxisZ.IsChecked = false;
        }
        private void RotAxisY(object sender, RoutedEventArgs e)
        {
            AxisX.IsChecked = false;
            AxisY.IsChecked = true;
            AxisZ.IsChecked = false;
        }
        private void RotAxisZ(object sender, RoutedEventArgs e)
        {
            AxisX.IsChecked = false;
            AxisY.IsChecked = false;
            AxisZ.IsChecked = true;
        }

        /// <summary>
        /// Defaults to fully transparent black, with all four ARGB channels at zero.
        /// </summary>
        public new static readonly DependencyProperty ElementColorProperty =
        DependencyProperty.Register("ElementColor", typeof(Windows.UI.Color), typeof(SupportStructurePresetEditingExpandView), new PropertyMetadata(Windows.UI.Color.FromArgb(0, 0, 0, 0)));

        /// <summary>
        /// Reads and writes go through ElementColorProperty, so bindings and styles share this
        /// value.
        /// </summary>
        public new Windows.UI.Color ElementColor
        {
            get { return (Windows.UI.Color)GetValue(ElementColorProperty); }
            set { SetValue(ElementColorProperty, value); }
        }

    }

}
