/*
 * Converts Popups.ContentDialogButton and Popups.ContentDialogResult to and from their WinUI
 * counterparts through ByName.
 */
using System;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        public static Microsoft.UI.Xaml.Controls.ContentDialogButton Cvt(this Popups.ContentDialogButton e) => ByName<Microsoft.UI.Xaml.Controls.ContentDialogButton>(e);
        public static Popups.ContentDialogResult Cvt(Microsoft.UI.Xaml.Controls.ContentDialogResult e) => ByName<Popups.ContentDialogResult>(e);
    }
}
