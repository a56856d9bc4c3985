/*
 * Defines a view bound to LoadJawsViewModel: a non-generic abstract class fixes the typed
 * control's model type, and the sealed partial XAML class derives from it.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Dental.CAD.Views
{
    public abstract class LoadJawsViewT : Utils.Controls.TypedUserControl<LoadJawsViewModel>
    {
		protected LoadJawsViewT() : base(false, false)
        {
        }
    }
    public sealed partial class LoadJawsView : LoadJawsViewT
    {
        /// <summary>
        /// Maps the base's overridable InitComponents to the XAML-generated InitializeComponent.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
