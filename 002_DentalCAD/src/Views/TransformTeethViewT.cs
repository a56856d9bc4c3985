/*
 * Closes the generic typed user control over TransformTeethViewModel as an abstract, non-generic
 * base class.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views
{
  public abstract class TransformTeethViewT : TypedUserControl<TransformTeethViewModel>
  {
    protected TransformTeethViewT() : base(false, false) { }
  }
}
