/*
 * Ties the generic tool view to GenericToolViewModel through TypedUserControl, passing false
 * positionally for both base constructor flags.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views
{
   public abstract class GenericToolViewT : TypedUserControl<GenericToolViewModel>
   {
      protected GenericToolViewT() : base(false, false)
      { }
   }
}
