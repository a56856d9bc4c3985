/*
 * Shows a message, a single text box and OK/Cancel buttons, and exposes the entered text as
 * CustomResult. The Closing handler cancels every close while _doNotClose is true. As a result,
 * the dialog closes only through the two button handlers, which record the result and clear the
 * flag before calling Hide.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.MVVM;
using System;

namespace Dental.Utils.Popups
{
    public sealed partial class ContentDialogTextField : ContentDialog
    {
        /// <summary>
        /// Starts as true so that closes not started by a button are blocked. Once cleared, it is
        /// never set back for this instance.
        /// </summary>
        private bool _doNotClose = true;
        public ContentDialogTextField()
        {
            this.InitializeComponent();
            this.RequestedTheme = Themer.Instance.GetAppTheme();
            this.Closing += ContentDialog_Closing;
            // Button captions come from the string resources, with "OK" and "Cancel" as the
            // fallback text.
            this.PrimaryButtonText = global::Dental.Utils.Resources.GetStringOrDefault("OK", "OK");
            this.SecondaryButtonText = global::Dental.Utils.Resources.GetStringOrDefault("Cancel", "Cancel");
            this.PrimaryButtonClick += (sender, args) =>
            {
                // The current text is copied before the flag is cleared, so when Closing lets the
                // Hide through, the result is already set.
                CustomResult = TextFieldValue;
                _doNotClose = false;
                Hide();
            };
            this.SecondaryButtonClick += (sender, args) =>
            {
                // Cancel reports null, which lets callers tell a cancel apart from an empty entry.
                CustomResult = null;
                _doNotClose = false;
                Hide();
            };
        }

        private void ContentDialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (_doNotClose)
            {
                // Cancelling the event keeps the dialog open.
                args.Cancel = true;
            }
        }

        public string Message
        {
            set { MessageTextBlock.Text = value; }
        }
        public string TextFieldHeader
        {
            set { SetValue(TextFieldHeaderProperty, value); }
            get { return (string)GetValue(TextFieldHeaderProperty); }
        }
        public string TextFieldValue
        {
            set { SetValue(TextFieldValueProperty, value); }
            get { return (string)GetValue(TextFieldValueProperty); }
        }
        public string CustomResult
        {
            get; set;
        }
        /// <summary>
        /// Both properties are registered with a null default, so TextFieldHeader and
        /// TextFieldValue read null until they are set.
        /// </summary>
        public static readonly DependencyProperty TextFieldHeaderProperty =
            DependencyProperty.Register("TextFieldHeader", typeof(String), typeof(ContentDialogTextField),
            new PropertyMetadata(null,
                        new PropertyChangedCallback((o, args) =>
                        {
                            var _this = o as ContentDialogTextField;
                            if (_this is null) return;
                            _this.TextFieldHeader = (string)args.NewValue;
                        })));
        public static readonly DependencyProperty TextFieldValueProperty =
                    DependencyProperty.Register("TextFieldValue", typeof(String), typeof(ContentDialogTextField),
                    new PropertyMetadata(null,
                        new PropertyChangedCallback((o, args) =>
                        {
                            var _this = o as ContentDialogTextField;
                            if (_this is null) return;
                            _this.TextFieldValue = (string)args.NewValue;
                        })));
    }
}
