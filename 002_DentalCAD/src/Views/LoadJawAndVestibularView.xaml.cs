/*
 * Closes TypedUserControl over LoadJawsAndVestibularViewModel in an abstract, non-generic base for
 * the load jaw and vestibular view.
 */
using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.Views
{
    public abstract class LoadJawAndVestibularViewT : Utils.Controls.TypedUserControl<LoadJawsAndVestibularViewModel>
    {
        /// <summary>
        /// Passes init and initOnSwitch as false, the same as the labial surfaces view.
        /// </summary>
        protected LoadJawAndVestibularViewT() : base(init: false, initOnSwitch: false) { }
    }
}
