/*
 * Shows a dialog with three option buttons, a cancel button and an "apply to all" check box, and
 * reports the user's choice through CustomResult. Callers set the write-only text and tooltip
 * setters before showing the dialog, then read CustomResult after it closes. Each button handler
 * records its result and then hides the dialog.
 */
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;

namespace Dental.Utils.Popups
{
    public sealed partial class ContentDialog4OptionsWithCheckbox : ContentDialog
    {
        public ContentDialog4OptionsWithCheckbox()
        {
            this.InitializeComponent();
            // The theme is read once at construction, so a later theme change does not reach a
            // dialog that is already built.
            this.RequestedTheme = Themer.Instance.GetAppTheme();
        }

        public bool ApplyToAll
        {
            // IsChecked is a nullable bool, so an indeterminate (null) box reads as false.
            get => ApplyToAllCheckBox.IsChecked.GetValueOrDefault();
            set => ApplyToAllCheckBox.IsChecked = value;
        }
        public string Message
        {
            set { MessageTextBlock.Text = value; }
        }
        public string Option1ButtonText
        {
            set { Option1Text.Text = value; }
        }
        public string Option1ButtonToolTipText
        {
            set
            {
                // Null or blank text is ignored, so any tooltip already on the element stays in
                // place; the other tooltip setters follow the same rule.
                if (!string.IsNullOrWhiteSpace(value))
                    ToolTipService.SetToolTip(Option1Text, value);
            }
        }
        public string Option2ButtonText
        {
            set { Option2Text.Text = value; }
        }
        public string Option2ButtonToolTipText
        {
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    ToolTipService.SetToolTip(Option2Text, value);
            }
        }
        public string Option3ButtonText
        {
            set { Option3Text.Text = value; }
        }
        public string Option3ButtonToolTipText
        {
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    ToolTipService.SetToolTip(Option3Text, value);
            }
        }
        public string CancelButtonText
        {
            set { CancelText.Text = value; }
        }
        public string CancelButtonToolTipText
        {
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    ToolTipService.SetToolTip(CancelText, value);
            }
        }
        public string CheckBoxText
        {
            get { return (string)ApplyToAllCheckBox.Content; }
            set { ApplyToAllCheckBox.Content = value; }
        }
        /// <summary>
        /// Keeps the enum's default value until one of the button handlers runs.
        /// </summary>
        public EDialogResult CustomResult
        {
            get; set;
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            // Options 1 to 3 each pick the ToAll variant of their result when the box is checked.
            // For example, option 2 with the box checked gives SecondaryToAll.
            CustomResult = ApplyToAll ? EDialogResult.PrimaryToAll : EDialogResult.Primary;
            Hide();
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            CustomResult = ApplyToAll ? EDialogResult.SecondaryToAll : EDialogResult.Secondary;
            Hide();
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            CustomResult = ApplyToAll ? EDialogResult.TertiaryToAll : EDialogResult.Tertiary;
            Hide();
        }

        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            // Cancel ignores the check box and always yields Cancel.
            CustomResult = EDialogResult.Cancel;
            Hide();
        }
    }
}
