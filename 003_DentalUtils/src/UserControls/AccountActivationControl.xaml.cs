/*
 * Ties the markup-backed account activation control to its non-generic typed base, supplying the
 * markup load through an overridden hook.
 */
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.System;

namespace Dental.Utils.UserControls
{
    public sealed partial class AccountActivationControl : AccountActivationControlT
    {
        /// <summary>
        /// The base declares this hook, so the generated InitializeComponent is reached through the
        /// override rather than from a constructor here.
        /// </summary>
        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
