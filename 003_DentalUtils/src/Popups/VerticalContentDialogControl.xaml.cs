/*
 * Content dialog showing a message and up to three vertically arranged buttons, each with a title
 * and a text. The properties read and write the named XAML text blocks directly, so they only work
 * after InitializeComponent has run in the constructor. Clicking a button records the choice in
 * CustomResult and hides the dialog, and the caller reads CustomResult once it closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.Utils.Popups
{
    public sealed partial class VerticalContentDialogControl : ContentDialog
    {
        #region Properties

        //bindable properties
        public string Message { get => MessageTextBlock.Text; set => MessageTextBlock.Text = value; }
        public string B1Title { get => Button1Title.Text; set => Button1Title.Text = value; }
        public string B1Text { get => Button1Text.Text; set => Button1Text.Text = value; }

        public string B2Title { get => Button2Title.Text; set => Button2Title.Text = value; }
        public string B2Text
        {
            get => Button2Text.Text;
            set
            {
                Button2Text.Text = value;
                // The second button is collapsed when its text is null or empty, so clearing the
                // text hides the whole button.
                Button2.Visibility = string.IsNullOrEmpty(Button2Text.Text) ? Visibility.Collapsed : Visibility.Visible;
            }

        }

        public string B3Title { get => Button3Title.Text; set => Button3Title.Text = value; }
        public string B3Text { get => Button3Text.Text; set => Button3Text.Text = value; }

        //To store the result
        public EDialogResult CustomResult { get; set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Contructor
        /// </summary>
        public VerticalContentDialogControl()
        {
            this.InitializeComponent();
            // Applies the theme chosen through the app's Themer.
            this.RequestedTheme = Themer.Instance.GetAppTheme();
        }
        #endregion Constructors

        #region Events
        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            // The result is set before Hide, so it is already in place when the awaiting caller
            // resumes.
            CustomResult = EDialogResult.Primary;
            this.Hide();
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            CustomResult = EDialogResult.Secondary;
            this.Hide();
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            CustomResult = EDialogResult.Tertiary;
            this.Hide();
        }
        #endregion Events
    }
}
