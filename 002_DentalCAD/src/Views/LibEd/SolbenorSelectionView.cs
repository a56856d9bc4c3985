/*
 * Declares abstract bases that tie each library-editor view to its view-model type through
 * TypedUserControl, each passing the same two false flags, plus partial view halves that route
 * component setup to XAML.
 */
using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;

namespace Dental.CAD.Views.LibEd
{
    public abstract class TeethmasterExportViewT : TypedUserControl<TeethmasterExportVM>
    {
        protected TeethmasterExportViewT() : base(false, false) { }
    }

    public sealed partial class TeethmasterExportView
    {
        /// <summary>
        /// Overrides the base class's InitComponents so the XAML-generated InitializeComponent
        /// builds this view's visual tree.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }

    public abstract class TeethmasterReviewViewT : TypedUserControl<TeethmasterReviewVM>
    {
        protected TeethmasterReviewViewT() : base(false, false) { }
    }

    public sealed partial class TeethmasterReviewView
    {
        protected override void InitComponents() => InitializeComponent();
    }

    public abstract class SolbenorSelectionViewT : TypedUserControl<SolbenorSelectionVM>
    {
        protected SolbenorSelectionViewT() : base(false, false) { }
    }
}
