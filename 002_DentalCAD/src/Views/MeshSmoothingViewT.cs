/*
 * Gives views an abstract base control typed to MeshSmoothingViewModel, passing false for both
 * base constructor arguments.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class MeshSmoothingViewT : TypedUserControl<MeshSmoothingViewModel>
{
    protected MeshSmoothingViewT() : base(false, false)
    {
    }
}
