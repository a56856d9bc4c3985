/*
 * Defines an update-check user control typed to CheckUpdateCtrlViewModel through an abstract
 * generic base, with a constructor that builds the view model from a version, an information link
 * and a mandatory flag.
 */
using System;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Dental.Utils.Controls;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;

namespace Dental.Utils.License {
	public abstract class CheckUpdateCtrlT : TypedUserControl<CheckUpdateCtrlViewModel> {
		protected CheckUpdateCtrlT() : base(false, false) { }
	}

	/// <summary>
	/// MVVM concept breakage
	/// </summary>
	[Obsolete("MVVM concept breakage")]
	public sealed partial class CheckUpdateCtrl : CheckUpdateCtrlT {

		public CheckUpdateCtrl() : base() { }


		/// <summary>
		/// Runs the parameterless constructor first, then replaces the data context with a view
		/// model built from the three arguments.
		/// </summary>
		public CheckUpdateCtrl(Version? newVersion, string? moreInformationUri, bool isMandatory) : this() {
			this.TypedDataContext = new(newVersion, moreInformationUri, isMandatory);
		}


		/// <summary>
		/// Loads the XAML-generated component tree for this control.
		/// </summary>
		protected override void InitComponents() {
			this.InitializeComponent();
		}

	}
}
