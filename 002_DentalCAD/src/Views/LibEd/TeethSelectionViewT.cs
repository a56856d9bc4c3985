/*
 * Closes TypedUserControl over TeethSelectionVM, giving derived views a non-generic abstract base
 * class.
 */
namespace Dental.CAD.Views.LibEd
{
  using Dental.Utils.Controls;
  using Dental.CAD.ViewModels.LibEd;

  public abstract class TeethSelectionViewT
    : TypedUserControl<TeethSelectionVM>
  {
    protected TeethSelectionViewT()
      : base(false, false)
    {
    }
  }
}
