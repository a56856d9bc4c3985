/*
 * Attached property that shows an HTML string in a WebView2. Each change initializes the core web
 * view, then navigates to the string. Null or whitespace is replaced by a minimal empty HTML page.
 * Targets other than WebView2 are ignored.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace Dental.Utils.Controls
{
    public class WebviewHTMLStringControl
    {
        /// <summary>
        /// The default is an empty string, so the callback runs only when a value is set.
        /// </summary>
        public static readonly DependencyProperty HtmlStringProperty = DependencyProperty.RegisterAttached("HtmlString", typeof(string), typeof(WebviewHTMLStringControl), new PropertyMetadata("", OnHtmlStringChanged));

        public static string GetHtmlString(DependencyObject obj) => (string)obj.GetValue(HtmlStringProperty);
        public static void SetHtmlString(DependencyObject obj, string value) => obj.SetValue(HtmlStringProperty, value);
        private static async void OnHtmlStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WebView2 webView && webView is not null)
            {
                var htmlString = (string)e.NewValue;
                if (string.IsNullOrWhiteSpace(htmlString))
                {
                    htmlString = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\"><TITLE>Empty</TITLE>";
                }
                try
                {
                    // Initialization is awaited before navigating; a failure here is swallowed,
                    // and navigation is still attempted.
                    await webView.EnsureCoreWebView2Async();
                }
                catch { }
                try
                {
                    // Navigation errors are also swallowed, so the previous content stays.
                    webView.NavigateToString(htmlString);
                }
                catch { }
            }
        }
    }
}
