/*
 * Closes the generic TypedUserControl over DigitalSpacerViewModel, giving views a non-generic
 * abstract base with a protected constructor.
 */
#nullable enable
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class DigitalSpacerViewT : TypedUserControl<DigitalSpacerViewModel> {
	// ReSharper disable once UnusedMemberInSuper.Global
	protected DigitalSpacerViewT() : base(false) {
	}
}
