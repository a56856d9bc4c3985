/*
 * Abstract base for user controls typed to WorktypeDefinitionParametersVM through
 * TypedUserControl.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls;

public abstract class WorkTypeGroupControlT : TypedUserControl<WorktypeDefinitionParametersVM>
{
  /// <summary>
  /// Being the only constructor, it fixes both base flags to false for every subclass.
  /// </summary>
  protected WorkTypeGroupControlT() : base(false, false)
  {

  }
}
