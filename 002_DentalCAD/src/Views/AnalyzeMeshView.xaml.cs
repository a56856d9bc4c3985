/*
 * Declares a non-generic abstract base that binds TypedUserControl to AnalyzeMeshViewModel,
 * passing both base constructor flags as false, for a XAML view to derive from.
 */
using Dental.Utils.Controls;

using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Xaml.Controls;
using System.Numerics;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Input;
using Dental.Utils;

namespace Dental.CAD.Views;

public abstract class AnalyzeMeshViewT : TypedUserControl<AnalyzeMeshViewModel>
{
    protected AnalyzeMeshViewT() : base(false, false) { }
}
