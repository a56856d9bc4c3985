/*
 * WinUI user control bound to a ProgramSelectionVM, exposing that view model's Entity as its
 * content box model.
 */
using System.CodeDom.Compiler;
using Dental.Utils.Controls;
using Dental.Utils.Popups;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace Dental.Utils.UserControls
{
    public abstract class ProgramSelectionControlT : TypedUserControl<ProgramSelectionVM>
    {
        protected ProgramSelectionControlT() : base(false, false)
        {

        }
    }
	public sealed partial class ProgramSelectionControl : ProgramSelectionControlT, IContentBoxControl
	{
		/// <summary>
		/// Reads Data.Entity on every access, so it follows whichever view model is currently
		/// assigned.
		/// </summary>
		public ContentBoxViewModelBase Model { get => Data.Entity; }

		protected override void InitComponents()
		{
			InitializeComponent();
		}
	}
}
