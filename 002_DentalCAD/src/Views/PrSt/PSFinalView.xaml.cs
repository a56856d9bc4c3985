/*
 * Defines a view typed to the PSFinalVM view model, backed by XAML markup.
 */
using Dental.Utils.Controls;

namespace Dental.CAD.Views.PrSt {

	public abstract class PSFinalViewT : TypedUserControl<ViewModels.PrSt.PSFinalVM> { protected PSFinalViewT() : base(false, false) { } }

	public sealed partial class PSFinalView : PSFinalViewT {

		/// <summary>
		/// Runs the XAML-generated InitializeComponent to load the paired markup.
		/// </summary>
		protected override void InitComponents() => InitializeComponent();

		}
	}
