using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.LibEd;

/// <summary>
/// Teeth positioning view. Please change base class accordingly in TeethPositioningView xaml file
/// </summary>
public abstract class TeethPositioningViewT : TypedUserControl<TeethPositioningVM>
{
    #region ctor

    /// <summary>
    /// Only the XAML partial class derives from this, because XAML cannot name a generic base class
    /// directly.
    /// </summary>
    protected TeethPositioningViewT() : base(false, false)
    {
    }

    #endregion
}
