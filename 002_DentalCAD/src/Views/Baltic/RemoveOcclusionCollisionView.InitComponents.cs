/*
 * Routes this view's component setup to InitializeComponent and declares an abstract, non-generic
 * control base tied to TeethmasterViewModel.
 */
using Dental.CAD.ViewModels.Baltic;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Baltic
{
    public sealed partial class RemoveOcclusionCollisionView : RemoveOcclusionCollisionViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }

    /// <summary>
    /// Fixes TypedUserControl's model type to TeethmasterViewModel so derived views can inherit
    /// from a base without type arguments.
    /// </summary>
    public abstract class TeethmasterViewT : TypedUserControl<TeethmasterViewModel>
    {
        protected TeethmasterViewT() : base(false, false)
        {
        }
    }
}
