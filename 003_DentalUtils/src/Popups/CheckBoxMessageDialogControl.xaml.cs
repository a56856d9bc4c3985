/*
 * Code-behind for the checkbox message dialog. Its properties act as thin wrappers over the
 * XAML-named checkbox and text block, so setting a property writes directly into the visual
 * element.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Dental.Utils.MVVM;
using Dental.Utils.Core;

namespace Dental.Utils.Popups
{
    public sealed partial class CheckBoxMessageDialogControl : ContentDialog
    {
        public bool ApplyToAll
        {
            // An indeterminate (null) checkbox state reads as false.
            get => ApplyToAllCheckBox.IsChecked ?? false;
            set => ApplyToAllCheckBox.IsChecked = value;
        }

        public string Message
        {
            get => MessageTextBlock.Text;
            set => MessageTextBlock.Text = value;
        }

        public string? CheckBoxText {
            get => (string?)ApplyToAllCheckBox.Content;
            set
            {
                ApplyToAllCheckBox.Content = value;
                // Passing null hides the checkbox entirely, while any non-null text, including an
                // empty string, keeps it visible.
                ApplyToAllCheckBox.Visibility = ApplyToAllCheckBox.Content is null
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        public CheckBoxMessageDialogControl()
        {
            // InitializeComponent must run first, because the property wrappers reference the
            // named elements it creates.
            InitializeComponent();
            RequestedTheme = Themer.Instance.GetAppTheme();
        }
    }
}
