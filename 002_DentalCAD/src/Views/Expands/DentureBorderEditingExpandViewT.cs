/*
 * Supplies an abstract, non-generic base that binds TypedUserControl to
 * DentureBorderEditingExpand, so views working with that type can derive from it.
 */
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Dental.CAD.Views.Expands;

using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;

public abstract class DentureBorderEditingExpandViewT : TypedUserControl<DentureBorderEditingExpand> {
  protected DentureBorderEditingExpandViewT() : base(false, false) {
    // Nothing to do.
  }
}
