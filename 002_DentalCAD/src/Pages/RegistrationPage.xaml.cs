/*
 * Declares an abstract page base typed to RegistrationPageViewModel, fixing its base-constructor
 * arguments and setting both NavigateTo flags to true.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Pages;

public abstract class RegistrationPageT : TypedPage<RegistrationPageViewModel>
{
    protected RegistrationPageT()
    : base(false, false)
    {
        NavigateToParameterVM = true;
        NavigateToNewVM = true;
    }
}
