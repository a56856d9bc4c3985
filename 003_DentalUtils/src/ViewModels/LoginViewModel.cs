/*
 * Base for login screens. It holds the email and password fields and visibility flags, and exposes
 * five commands that each call an abstract async method implemented by a subclass. Only
 * LoginCommand has a condition: both fields must be non-blank. Validation writes a localized
 * "Required_" message for each failing member, and HasRedirection opens a brand-configured URI
 * when one exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.Utils.ViewModels;

public abstract class LoginViewModel : ValidationBase
{
	public readonly UIPropertyC<string> Password;

	public readonly  UIPropertyC<string> Email;

	public readonly UIPropertyS<bool> ShowProgress;

	public UIPropertyS<bool> ShowActivateLink;

	public UIPropertyS<bool> ShowContinueWithoutLoginLink;

	public UIPropertyS<bool> ShowPassword;

	private readonly Property<bool> LoginCanExecute;

	public abstract Task RegistrationExecutedAsync();

	public abstract Task LoginImplAsync();

	public abstract Task ForgotPasswordExecutedAsync();

	public abstract Task ActivateExecutedAsync();

	public abstract Task ContinueWithoutLoginExecutedAsync();

	public LoginViewModel()
	{
		Email = new UIPropertyC<string>(UID("Email"), null, javascriptUpdates: false);
		Password = new UIPropertyC<string>(UID("Password"), null, javascriptUpdates: false);
		ShowProgress = new UIPropertyS<bool>(UID("ShowProgress"));
		// True only when both fields hold non-whitespace text, so "a@b" with a password of "   "
		// keeps login disabled.
		LoginCanExecute = new Property<bool>(AutoCompute.Get<bool, string, string>(Email, Password, (string a, string b) => !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b)));
		RegistrationCommand = new AsyncRelayCommand(RCCA("RegistrationCommand"), null, () => RegistrationExecutedAsync());
		LoginCommand = new AsyncRelayCommand(RCCA("LoginCommand"), new AsyncRelayCommand.CA(true, LoginCanExecute), () => LoginImplAsync());
		ForgotPasswordCommand = new AsyncRelayCommand(RCCA("ForgotPasswordCommand"), null, () => ForgotPasswordExecutedAsync());
		ActivateCommand = new AsyncRelayCommand(RCCA("ActivateCommand"), null, () => ActivateExecutedAsync());
		ContinueWithoutLoginCommand = new AsyncRelayCommand(RCCA("ContinueWithoutLoginCommand"), null, () => ContinueWithoutLoginExecutedAsync());
		// Both links are shown unless the matching brand config resource, HideActivationFromLogin
		// or HideContinueWithoutLogin, is true.
		ShowActivateLink = new UIPropertyS<bool>(UID("ShowActivateLink"), new UIPropertyCA<bool>(null, !Resources.GetBrandConfigResource<bool>("HideActivationFromLogin")));
		ShowContinueWithoutLoginLink = new UIPropertyS<bool>(UID("ShowContinueWithoutLoginLink"), new UIPropertyCA<bool>(null, !Resources.GetBrandConfigResource<bool>("HideContinueWithoutLogin")));
		ShowPassword = new UIPropertyS<bool>(UID("ShowPassword"));
	}

	public IRelayCommand RegistrationCommand { get; }

	public IRelayCommand LoginCommand { get; }

	public IRelayCommand ForgotPasswordCommand { get; }

	public IRelayCommand ActivateCommand { get; }

	public IRelayCommand ContinueWithoutLoginCommand { get; }

	protected override Task ValidateCoreAsync()
	{
		var ctx = new ValidationContext(this, null, null);
		var results = new List<ValidationResult>();
		// Without validateAllProperties, Validator checks only [Required] attributes on this
		// object.
		if (!Validator.TryValidateObject(this, ctx, results))
		{
			foreach (var result in results)
			{
				// Each error is keyed by the first member name of the result, and its message is
				// the resource "Required_{name}", for example "Required_Email".
				string propName = result.MemberNames.First();
				ValidationErrors[propName] = Resources.GetString($"Required_{propName}");
			}
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Returns false when the key is empty, the resource does not exist, or the resource formatted
	/// with the email is blank. Otherwise it launches that URI and returns true.
	/// </summary>
	public async Task<bool> HasRedirection(string redirectionKey, string email)
	{
		if (string.IsNullOrEmpty(redirectionKey) || !Resources.HasString(redirectionKey))
		{
			return false;
		}
		string urix = Resources.GetString(redirectionKey, email);
		if (string.IsNullOrWhiteSpace(urix))
		{
			return false;
		}
		await urix.LaunchURIAsync();
		return true;
	}
}
