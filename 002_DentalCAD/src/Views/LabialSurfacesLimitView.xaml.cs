/*
 * Binds the labial surfaces limit view to LabialSurfacesLimitViewModel by closing the generic
 * TypedUserControl in an abstract class, which the XAML partial class then inherits as a
 * non-generic base.
 */
using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.Views
{
    public abstract class LabialSurfacesLimitViewT : Utils.Controls.TypedUserControl<LabialSurfacesLimitViewModel>
    {
        /// <summary>
        /// Calls the base with init and initOnSwitch both false.
        /// </summary>
        protected LabialSurfacesLimitViewT() : base(init: false, initOnSwitch: false) { }
    }

    public sealed partial class LabialSurfacesLimitView : LabialSurfacesLimitViewT
    {
        /// <summary>
        /// Implements the base's InitComponents hook by running the XAML-generated
        /// InitializeComponent.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
