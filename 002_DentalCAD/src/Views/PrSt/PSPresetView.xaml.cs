/*
 * XAML code-behind deriving from PSPresetViewT and loading its markup-defined components.
 */
namespace Dental.CAD.Views.PrSt;

public sealed partial class PSPresetView : PSPresetViewT
{
	/// <summary>
	/// Routes the base type's init hook to generated InitializeComponent.
	/// </summary>
	protected override void InitComponents() => InitializeComponent();
}
