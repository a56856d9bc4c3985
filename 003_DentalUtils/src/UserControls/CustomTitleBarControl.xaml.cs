/*
 * Declares an abstract title bar control base, typed to CustomTitleBarContent, for XAML controls
 * to derive from.
 */
#nullable enable
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.UserControls;

public abstract class CustomTitleBarControlT : TypedUserControl<CustomTitleBarContent>
{
    #region View Models
    /// <summary>
    /// Supplies the static CustomTitleBarContent.Instance as the default view model.
    /// </summary>
    protected override CustomTitleBarContent DefaultVM => CustomTitleBarContent.Instance;
    #endregion View Models
    #region Constructors
    protected CustomTitleBarControlT() : base(false, false)
    {
    }
    #endregion Constructors
}
