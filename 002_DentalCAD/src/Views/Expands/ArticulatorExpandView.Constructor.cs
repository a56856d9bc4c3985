/*
 * Each time the articulator expand view loads, it registers itself as the view manager's current
 * view, and it builds its XAML content on construction. A separate abstract base pins the generic
 * data-context type used by the articulator settings expand view.
 */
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

/// <inheritdoc cref="ArticulatorExpandViewT" />
public sealed partial class ArticulatorExpandView : ArticulatorExpandViewT
{
    /// <inheritdoc />
    public ArticulatorExpandView()
    {
        // The handler runs on every Loaded event, so removing and re-adding the view registers it
        // again.
        Loaded += delegate
        {
            // This overwrites whatever view the manager held before, so the most recently loaded
            // view wins.
            TypedDataContext.CurrentViewManager.CurrentView = this;
        };

        InitializeComponent();
    }
}

/// <inheritdoc cref="ArticulatorSettingsExpandView" />
public abstract class ArticulatorSettingsExpandViewT : TypedUserControl<ArticulatorSettingsExpand>
{
    /// <summary>
    /// Only derived views can call this constructor, and both base flags are fixed to false.
    /// </summary>
    protected ArticulatorSettingsExpandViewT() : base(false, false)
    {
    }
}
