/*
 * Code-behind for a XAML settings page that inherits its behavior from BaseSettingsPage and only
 * supplies component setup through the InitComponents override.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using System.Runtime.CompilerServices;
using Visibility = Microsoft.UI.Xaml.Visibility;
using Microsoft.UI;

namespace Dental.Utils.Pages
{
  public sealed partial class SettingsInfoPage : BaseSettingsPage
  {
    /// <summary>
    /// InitializeComponent is generated from this page's XAML and loads its markup into the partial
    /// class.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
  }
}
