/*
 * Routes the control's component-setup override to the XAML-generated InitializeComponent method.
 */
using Dental.CAD.ViewModels;

namespace Dental.CAD.Views {
	public sealed partial class DigitalSpacerView {
		protected override void InitComponents() => InitializeComponent();
	}
}
