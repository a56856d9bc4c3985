/*
 * Abstract page base bound to ActivationViewModel that sets EnsureVMOnNavigation when constructed.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Pages;

public abstract class
    ActivationPageT
    : TypedPage<ActivationViewModel>
{
    protected ActivationPageT()
        : base(false, false) =>
        EnsureVMOnNavigation = true;
}
