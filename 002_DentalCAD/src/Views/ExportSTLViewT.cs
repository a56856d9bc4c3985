/*
 * Closes the generic TypedUserControl over ExportSTLViewModel, giving views a non-generic abstract
 * base with a protected constructor.
 */
#nullable enable
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class ExportSTLViewT : TypedUserControl<ExportSTLViewModel> {
	// ReSharper disable once UnusedMemberInSuper.Global
	protected ExportSTLViewT() : base(false) {
	}
}
