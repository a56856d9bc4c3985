/*
 * Connects this view's XAML-generated component setup to its base class's initialization hook.
 */
using Dental.CAD.ViewModels.CuTr;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using System.Runtime.CompilerServices;

namespace Dental.CAD.Views.CuTr;

public sealed partial class CTTransformMeshesView : CTTransformMeshesViewT
{
	/// <summary>
	/// Builds the visual tree from the XAML markup when the base calls this hook.
	/// </summary>
	protected override void InitComponents() => InitializeComponent();
}
