/*
 * Holds the display name and the key and title it is computed from.
 */
using Dental.Utils.MVVM.ManagedProperties;



namespace Dental.CAD.ViewModels.VisibilityList;

public partial class VisibilityItem
{

    public readonly UIPropertyC<string> DisplayName;
    public readonly string Key;
    public readonly string Title;
}
