/*
 * Declares an abstract user control base typed to ExpandTabVM, so derived controls share one view
 * model type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using CommunityToolkit.WinUI.UI;

#nullable enable
namespace Dental.CAD.UserControls
{
    public abstract class ExpandTabViewT : TypedUserControl<ExpandTabVM>
    {
        /// <summary>
        /// Being protected, only derived controls can call this, and every subclass passes the same
        /// two false flags to the base constructor.
        /// </summary>
        protected ExpandTabViewT() : base(false, false) { }
    }
}
