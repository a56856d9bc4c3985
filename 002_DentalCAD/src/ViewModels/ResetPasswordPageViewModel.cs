/*
 * Backs the password-reset page. BackCommand navigates back, and the nested ResetPasswordVM is
 * given ResetImplAsync and RegisterExecuted. IsInPasswordResetMode and Email pass straight through
 * to that nested model. A reset validates the form first, then calls the portal's PasswordReset
 * with the email and the brand ID. On success it opens the activation page with the email filled
 * in; on error it writes a message into the form's validation errors.
 */
using System;
using System.Threading.Tasks;
using Dental.CAD.Pages;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Portal;
using Dental.Utils.ViewModels;

namespace Dental.CAD.ViewModels;

public class ResetPasswordPageViewModel : ViewModelBase
{
    public ResetPasswordPageViewModel()
    {
        BackCommand = new RelayCommand(RCCA(nameof(BackCommand), false, true, false, false), static () => AppInitializer.Instance.SN.NavigateBack(true));
        ResetPasswordVM = new(ResetImplAsync, RegisterExecuted);
    }

    public ResetPasswordViewModel ResetPasswordVM { get; set; }

    public bool IsInPasswordResetMode
    {
        get => ResetPasswordVM.IsInPasswordResetMode.Value;
        set => ResetPasswordVM.IsInPasswordResetMode.Set(value);
    }

    public string Email
    {
        get => ResetPasswordVM.Email.Value;
        set => ResetPasswordVM.Email.Set(value);
    }

    public IRelayCommand BackCommand { get; }

    private async Task ResetImplAsync()
    {
        await ResetPasswordVM.ValidateAsync();
        if (ResetPasswordVM.IsValid)
        {
            string brandID = null;
            BrandConfig.GetString("BrandID", out brandID);
            // The activation model is created before the call so that OnSuccess can set its Email.
            var model = new ActivationPageViewModel();

            APICall<PortalResult<string>> caller = new(nameof(PortalServices.PasswordReset))
            {
                APIProgressMessageKey = "SetPassword",
                ServerCall = () => PortalServices.Instance.PasswordReset(ResetPasswordVM.Email.Value, "RequestPasswordNew", Guid.Parse(brandID)),
                OnSuccess = result =>
                {
                    model.Email.Set(ResetPasswordVM.Email.Value);
                    // The reset page is removed from the navigation record before the activation
                    // page is opened.
                    AppInitializer.Instance.SN.ForgetNavigationTo<ResetPasswordPage>();
                    AppInitializer.Instance.SN.NavigateTo<ActivationPage, ViewModelBase>(model);
                }
                ,
                OnError = result =>
                {
                    // InvalidLogin is shown as the EmailNotExisting text, and any other result
                    // shows the server's message.
                    ResetPasswordVM.ValidationErrors["GeneralError"] = result.ServerResult switch
                    {
                        EResult.InvalidLogin => Resources.GetString("EmailNotExisting"),
                        _ => result.Message
                    };
                    // This explicit notification lets bindings on ValidationErrors pick up the
                    // changed entry.
                    ResetPasswordVM.RaisePropertyChanged(nameof(ResetPasswordVM.ValidationErrors));
                }
            };
            await caller.Execute();
        }
    }

    private void RegisterExecuted()
    {
        LoginPageViewModel.LaunchRegistrationUrl();
    }
}
