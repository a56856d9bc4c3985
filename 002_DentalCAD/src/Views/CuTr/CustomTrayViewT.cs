/*
 * Gives custom tray views an abstract base control typed to the custom tray view model.
 */
using System.Collections.Immutable;
using System.Numerics;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace Dental.CAD.Views.CuTr
{
    public abstract class CustomTrayViewT: Dental.Utils.Controls.TypedUserControl<Dental.CAD.ViewModels.CuTr.CustomTrayViewModel>
    {
        /// <summary>
        /// Both base flags are fixed false, so subclasses cannot set them.
        /// </summary>
        protected CustomTrayViewT()
            : base(false, false)
        {
        }
    }    
}
