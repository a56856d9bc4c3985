/*
 * A plain page whose code-behind has no view model wiring; its constructor only loads the elements
 * defined in its markup through the generated InitializeComponent.
 */
using Dental.Utils.ViewModels;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.System;

namespace Dental.Utils.UserControls
{
    public sealed partial class ActivationControl : Microsoft.UI.Xaml.Controls.Page
    {
        public ActivationControl()
        {
            this.InitializeComponent();
        }

    }
}
