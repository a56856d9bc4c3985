/*
 * Closes the generic TypedUserControl over MeshCuttingViewModel in an abstract, non-generic class
 * that concrete mesh cutting views can inherit from.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace Dental.CAD.Views
{
   [SuppressMessage("Style", "IDE1006:Naming Styles")]
   public abstract class MeshCuttingViewT: TypedUserControl<MeshCuttingViewModel>
   {
      protected MeshCuttingViewT(): base(init: false, initOnSwitch: false)
      {}

   }
} // end of namespace Dental.CAD.Views
