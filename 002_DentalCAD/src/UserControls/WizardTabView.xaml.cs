/*
 * Binds the WizardTabView markup to a code-behind class that inherits everything except component
 * initialization from WizardTabViewT, so its own code only connects the XAML loading step to the
 * base type's hook.
 */
#pragma warning disable IDE0055

#pragma warning disable 1591                // Missing XML comment for publicly visible type or member 'Type_or_Member' (used for XML documentation generation..).
#pragma warning disable 1998                // This async method lacks 'await' operators and will run synchronously..
#pragma warning disable 8603, 8600, 8602    // STA OK
#pragma warning disable 8618                // Property is null, but declared not nullable.

#nullable enable

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using WinRT;

namespace Dental.CAD.UserControls
{
    public sealed partial class WizardTabView : WizardTabViewT
    {
        /// <summary>
        /// Whenever InitComponents is invoked, this runs the XAML-generated InitializeComponent,
        /// which loads this control's markup and connects its named elements.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
