/*
 * Code-behind for a plain UserControl with no view-model typing; its constructor only loads the
 * control's XAML content.
 */
using System.Net.NetworkInformation;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;
using Nito.AsyncEx;
using Vortice.Mathematics;

namespace Dental.CAD.Views;

public sealed partial class OcclusionalPlanePointsView : UserControl
{
    public OcclusionalPlanePointsView()
    {
        this.InitializeComponent();
    }
}
