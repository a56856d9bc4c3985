using System.Runtime.CompilerServices;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.UI.Text;
using Control = Microsoft.UI.Xaml.Controls.Control;
using System.Diagnostics.CodeAnalysis;

namespace Dental.CAD.Views.Expands;

/// <inheritdoc cref="ArticulatorSettingsExpandView" />
public abstract class ArticulatorSettingsExpandViewT : TypedUserControl<ArticulatorSettingsExpand>
{
    /// <summary>
    /// Both base flags are passed as false for the settings panel.
    /// </summary>
    protected ArticulatorSettingsExpandViewT() : base(false, false)
    {
    }
}
