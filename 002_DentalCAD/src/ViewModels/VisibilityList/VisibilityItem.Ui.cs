/*
 * Shows the title, adding " >" when the item has children.
 */
using System.Linq;
using Dental.CAD.ViewModels.BaseClasses;



namespace Dental.CAD.ViewModels.VisibilityList;

public partial class VisibilityItem
{
    public override string ToString() => Title + (_fieldObjects.Any() ? " >" : string.Empty);
}
