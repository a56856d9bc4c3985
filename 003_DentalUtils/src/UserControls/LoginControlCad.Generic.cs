using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls;

/// <summary>
/// Abstract base that binds a sign-in panel to DefaultLoginViewModel and always constructs its own
/// model.
/// </summary>
public abstract class LoginControlCadT : TypedUserControl<DefaultLoginViewModel>
{
    /// <summary>
    /// True so the base creates a fresh view model, since none is provided or awaited.
    /// </summary>
    protected override bool ConstructNewVM => true;

    /// <summary>
    /// Initializes a new instance of <see cref="LoginControlCadT"/>.
    /// </summary>
    protected LoginControlCadT() : base(false, false)
    {

    }
}
