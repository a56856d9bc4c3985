/*
 * A WinUI button control built on IconButtonBase, adding a nullable IsChecked and a boolean
 * IsThreeState as dependency properties. Each property's change callback writes the new value back
 * through its CLR setter, so changes made by binding or SetValue still pass through the inherited
 * Set call. The constructor loads the XAML and then applies the visual state.
 */
namespace Dental.Utils.Controls
{
    public sealed partial class IconPressButton3 : IconButtonBase
    {
        /// <summary>
        /// IsChecked defaults to null. The callback ignores owners that are not IconPressButton3
        /// and routes every other change through the IsChecked setter.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty IsCheckedProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register("IsChecked", typeof(bool?), typeof(IconPressButton3),new global::Microsoft.UI.Xaml.PropertyMetadata((object) null,delegate(global::Microsoft.UI.Xaml.DependencyObject o, global::Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs args) {   global::Dental.Utils.Controls.IconPressButton3 s__Cast = o as global::Dental.Utils.Controls.IconPressButton3;
 if (s__Cast == null) return; s__Cast.IsChecked = (bool?) args.NewValue; } ));


        public IconPressButton3()
        {
            // The XAML markup is loaded first, so SetVisualState runs on an initialized control.
            this.InitializeComponent();
            this.SetVisualState();
        }

        /// <summary>
        /// Nullable, so null is a valid third value beside true and false.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return (bool?) this.GetValue(IsCheckedProperty);
            }
            set
            {
                this.Set(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// IsThreeState defaults to false and uses the same write-back callback pattern as
        /// IsChecked.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty IsThreeStateProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register("IsThreeState", typeof(bool), typeof(IconPressButton3),new global::Microsoft.UI.Xaml.PropertyMetadata((object) false,delegate(global::Microsoft.UI.Xaml.DependencyObject o, global::Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs args) {   global::Dental.Utils.Controls.IconPressButton3 s__Cast = o as global::Dental.Utils.Controls.IconPressButton3;
 if (s__Cast == null) return; s__Cast.IsThreeState = (bool) args.NewValue; } ));


        public bool IsThreeState
        {
            get
            {
                return (bool) this.GetValue(IsThreeStateProperty);
            }
            set
            {
                this.Set(IsThreeStateProperty, value);
            }
        }
    }
}
