/*
 * Drives the login page: it validates the entered credentials and calls the portal login service.
 * On success it returns to the previous page and refreshes the main view model, unless an
 * activation check takes over. The activate and forgot password actions first try a brand redirect
 * and otherwise open the reset password page, passing the email only when it is well formed.
 * Registration opens a brand-configured URL, or one fetched from the branding service, in the
 * background.
 */
using System;
using Dental.CAD.Pages;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.ViewModels;
using System.Threading.Tasks;
using Dental.Utils.Portal;
using Microsoft.Windows.AppLifecycle;

namespace Dental.CAD.ViewModels
{
  public class LoginPageViewModel : DefaultLoginViewModel
  {
    public LoginPageViewModel() : base()
    {
      BackCommand =
        new RelayCommand(RCCA("BackCommand", false, true, false, false), null,
          App.Current.GoBack);
    }


    public IRelayCommand BackCommand { get; }

    public override async Task ActivateExecutedAsync()
    {
      // Only a non-empty, syntactically valid email is carried forward; anything else becomes
      // null.
      string email =
        (string.IsNullOrEmpty(Email.Value) == false && RegexUtilities.IsValidEmail(Email.Value))
          ? Email.Value
          : null;
      
      // When HasRedirection reports a redirect, the reset page is not opened.
      var redirected = await HasRedirection("ForgotPasswordURL", email);
      if (redirected) return;

      // Opens the reset page outside password reset mode, with an empty email when none was valid.
      ResetPasswordPageViewModel model = new ResetPasswordPageViewModel()
      {
        IsInPasswordResetMode = false, Email = email ?? string.Empty
      };

      AppInitializer.Instance.SN.NavigateTo<ResetPasswordPage, ViewModelBase>(model);
    }

    public override async Task LoginImplAsync()
    {
      ShowProgress.Set(true);
      try
      {
        await ValidateAsync();
        // The portal is called only when validation recorded no Password or Email error.
        if (ValidationErrors.Errors.ContainsKey("Password") == false
          && ValidationErrors.Errors.ContainsKey("Email") == false)
        {

          Utils.Portal.APICall<PortalResult<User>> call = new Utils.Portal.APICall<PortalResult<User>>("Login")
          {
            APIProgressMessageKey = "LoggingIn",
            ServerCall = async () => await PortalServices.Instance.Login(Email.Value, Password.Value),
            OnSuccessAsync = async (result) =>
            {
              await OnLoginSuccess(result.Data);
            },
            OnError = (errorMessage) =>
            {
              // Server errors are stored under the GeneralError key.
              ValidationErrors["GeneralError"] = errorMessage.Message;
            }
          };

          await call.Execute();
          // Raised after the call so bindings re-read any error written by OnError.
          RaisePropertyChanged(nameof(ValidationErrors));
        }
      }
      finally
      {
        // The progress indicator is cleared even when validation or the call throws.
        ShowProgress.Set(false);
      }
    }

    public async Task OnLoginSuccess(Dental.Utils.Portal.User data)
    {
      // If the activation check returns true, the method stops there, leaving the page in place
      // and the main view model unrefreshed.
      if (await App.Current.CheckEncodeActivation(email: null, allowExceptions: false, forceShow: false))
        return;
      App.Current.GoBack();
      var main = App.Current.MainViewModel;
      if (main is not null)
        await main.UpdateAsync();
    }


    
    public override async Task ForgotPasswordExecutedAsync()
    {
      string email =
        (string.IsNullOrEmpty(Email.Value) == false && RegexUtilities.IsValidEmail(Email.Value))
          ? Email.Value
          : null;

      var redirected = await HasRedirection("ForgotPasswordURL", email);
      if (redirected) return;

      // Unlike activation, an empty or invalid email leads to navigation without a view model.
      if (!string.IsNullOrEmpty(email))
      {
        ResetPasswordPageViewModel rppvm = new ResetPasswordPageViewModel()
        {
          Email = email
        };

        AppInitializer.Instance.SN.NavigateTo<ResetPasswordPage, ViewModelBase>(rppvm);
      }

      else
      {
        AppInitializer.Instance.SN.NavigateTo<ResetPasswordPage>();
      }
    }

    public override async Task RegistrationExecutedAsync()
    {
      // Not awaited: LaunchRegistrationUrl starts its work with Task.Run and returns at once.
      LaunchRegistrationUrl();
    }

    public static void LaunchRegistrationUrl()
      => Task.Run(async () =>
      {
        // A configured registration URL takes precedence and is opened directly.
        BrandConfig.GetString("RegisterAccountURL", out string RegisterURL);
        if (!string.IsNullOrWhiteSpace(RegisterURL))
        {
          await RegisterURL.LaunchURIAsync();
          return;
        }
        BrandConfig.GetString("BrandID", out string brandID);
        APIResult<string> getURL = null;
        // Otherwise the portal URL is looked up from the branding service by brand ID.
        string url = $"{APIGlobalSettings.APIRoot}/{APIGlobalSettings.BrandingController}/GetBrandPortalURLFromGuid?brandID={brandID}";
        try
        {
          getURL = await APIService.Instance.GetAction<APIResult<string>>(url);
        }
        catch (Exception ex)
        {
          RunningLog.Instance.WriteLine($"{url} - Error: {ex}");
        }
        // A failed lookup is logged and replaced with a ClientError result, so the code below
        // always has an object to read Data from.
        getURL = getURL ?? new APIResult<string>() { ServerResult = Utils.SuiteAPI.Models.EResult.ClientError };
        var PortalURL = getURL;
        var url2 = $"{PortalURL.Data}/Account/Register";
        await url2.LaunchURIAsync();
      });
  }
}
