using Dental.Utils.Controls;
using Dental.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;

namespace Dental.CAD.Pages;

/// <summary>
/// The parameterized base class for pages that deal with the project setup settings.
/// </summary>
[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Page is kept alive for duration of application run time")]
public abstract class SettingsProjectSetupPageT : TypedPage<SettingsViewModel>
{
    /// <summary>
    /// Create a new instance.
    /// </summary>
    protected SettingsProjectSetupPageT() : base(false, false) { }
}
