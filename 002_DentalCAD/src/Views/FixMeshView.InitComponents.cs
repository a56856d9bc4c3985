using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.CAD.Views.Expands;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Dental.CAD.Views;

/// <summary>
/// Lets the user choose which of the loaded objects has its mesh fixed
/// </summary>
public sealed partial class FixMeshView : FixMeshViewT
{
	/// <inheritdoc/>
	protected override void InitComponents() => InitializeComponent();
}
