/*
 * Abstract base for views typed to DirectSPEditingExpand, passing two false flags to
 * TypedUserControl.
 */
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;
using Microsoft.UI.Input;

namespace Dental.CAD.Views.Expands;

public abstract class DirectSPEditingExpandViewT : TypedUserControl<DirectSPEditingExpand> {
  protected DirectSPEditingExpandViewT() : base(false, false) { }
}
