/*
 * Fixes the typed control's model type to MeshComparisonViewModel in a non-generic abstract class
 * that a XAML view class can derive from.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System.Numerics;

namespace Dental.CAD.Views
{
    public abstract class MeshComparisonViewT : Utils.Controls.TypedUserControl<MeshComparisonViewModel>
    {
		/// <summary>
		/// Passes the base the same two false flags as the jaw-loading view.
		/// </summary>
		protected MeshComparisonViewT() : base(false, false)
        {
        }
    }
}
