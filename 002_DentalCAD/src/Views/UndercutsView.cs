/*
 * Ties the undercuts view to its UndercutsViewModel.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class UndercutsViewT() : TypedUserControl<UndercutsViewModel>(false, false);

public sealed partial class UndercutsView
{
	/// <summary>
	/// Supplies the partial class's InitializeComponent through the base override.
	/// </summary>
	protected override void InitComponents() => InitializeComponent();
};
