/*
 * Code-behind for a XAML view typed to AlveolarJawViewModel, with a non-generic abstract class
 * between it and the generic TypedUserControl base.
 */
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;

using Dental.CAD.ViewModels;

namespace Dental.CAD.Views
{
    public abstract class AlveolarJawViewT : TypedUserControl<AlveolarJawViewModel>
    {
        protected AlveolarJawViewT() : base(false, false) { }
    }

    public sealed partial class AlveolarJawView : AlveolarJawViewT
    {
        /// <summary>
        /// Routes the base class's InitComponents hook to the XAML-generated InitializeComponent,
        /// which loads this view's markup.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();

        public AlveolarJawView()
        {
        }
    }
}
