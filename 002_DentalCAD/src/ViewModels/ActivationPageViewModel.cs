/*
 * Runs the account activation page. It collects a customer number, contact person and country
 * here, and reads the email, token and password from a nested AccountActivationViewModel through
 * two-way chains. Unless the page is in password reset mode, initialization loads the country list
 * and preselects the user's country. Activation validates this model, and also the nested one when
 * not in activation-only mode. It then sets the password and logs in, adds a contact for the
 * chosen country in encode mode, rechecks the license and navigates away. A failed portal call
 * stops the sequence, and its OnError handler writes to ValidationErrors["GeneralError"].
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Portal;
using Dental.Utils.Popups;
using Dental.Utils.ViewModels;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace Dental.CAD.ViewModels
{
	public class ActivationPageViewModel : Utils.Controls.ValidationBase
	{
		public readonly ObservableCollection<Country> Countries = new();
		public readonly UIPropertyS<bool> IsActivationOnlyMode;
		public readonly UIPropertyC<string> CustomerNumber;
		public readonly UIPropertyC<string> ContactPerson;
		public readonly UIPropertyN<Guid> SelectedCountryID;
		public readonly UIPropertyC<string> ActivationDescription;
		public readonly UIPropertyS<bool> IsEncode;

		/// <summary>
		/// Static, so country loading is serialized across every instance of this view model, not
		/// only within one.
		/// </summary>
		private static readonly AsyncLock Lock = new();

		public ActivationPageViewModel()
		{
			IsActivationOnlyMode = new(UID(nameof(IsActivationOnlyMode)), null);
			CustomerNumber = new(UID(nameof(CustomerNumber)), null, false);
			ContactPerson = new(UID(nameof(ContactPerson)), null, false);
			ActivationDescription = new(UID(nameof(ActivationDescription)), new UIPropertyCA<string>(null, string.Format(Resources.GetString("Activation_Description"), UserAccount.Instance.User.Value?.EMail.Value)), false);
			IsEncode = new(UID(nameof(IsEncode)), UIAutoCompute.Get(Resources.AppModeProperty, a => a == EAppMode.ENC));
			// Every change of the selected country re-raises CanExecuteChanged on ActivateCommand,
			// so the button state follows the selection.
			SelectedCountryID = new(UID(nameof(SelectedCountryID)), new UIPropertyCA<Guid?>(new UIPropertyBase<Guid?>.OnChanged((enforce, self) => { ActivateCommand.RaiseCanExecuteChanged(); })));
			ActivateCommand = new AsyncRelayCommand(RCCA(nameof(ActivateCommand)), ActivateImplAsync);
			BackCommand = new RelayCommand(RCCA(nameof(BackCommand)), BackExecuted);
			ForgotActivationTokenCommand = new RelayCommand(RCCA(nameof(ForgotActivationTokenCommand)), ForgotActivationTokenExecuted);
			AccountActivationVM = new(UID(nameof(AccountActivationVM)), new UIPropertyCA<AccountActivationViewModel>(null, new AccountActivationViewModel()), false);
			// Follows the nested model's reset flag and yields false when the nested model or its
			// value is null.
			IsInPasswordResetMode = new UIPropertyS<bool>(UID(nameof(IsInPasswordResetMode)), UITwoWayTypeSafeChain.Get<bool>(c => AccountActivationVM.ChainValue(c)?.IsInPasswordResetMode.ChainValueOrNull(c) ?? false));
			// Token and Email pass through to the nested model's properties in both directions, so
			// the two models hold one value.
			Token = new UIPropertyC<string>(UID(nameof(Token)), UITwoWayTypeSafeChain.Get<string>(c => AccountActivationVM.ChainValue(c)?.Token.ChainValue(c)), false);
			Email = new UIPropertyC<string>(UID(nameof(Email)), UITwoWayTypeSafeChain.Get<string>(c => AccountActivationVM.ChainValue(c)?.Email.ChainValue(c)), false);
			// The caption is recomputed from the reset flag: "Caption_ResetPassword" when true,
			// otherwise "Caption_ActivateAccount".
			ButtonCaption = new UIPropertyC<string>(UID(nameof(ButtonCaption)), UIAutoCompute.Get(IsInPasswordResetMode, a => Resources.GetString(a ? "Caption_ResetPassword" : "Caption_ActivateAccount")), false);
		}

		protected override async Task InitializeAsync()
		{
			await base.InitializeAsync();

			// In password reset mode no countries are fetched and no country is preselected.
			if (!IsInPasswordResetMode.Value)
				using (await Lock.LockAsync())
				{
					await Countries.SyncCollectionAsync(await GetCountries());
					// Preselects the logged-in user's country, or sets null when no user is
					// loaded.
					SelectedCountryID.Set(UserAccount.Instance.User.Value?.CountryID.Value);
				}
		}

		public readonly UIPropertyS<bool> IsInPasswordResetMode;

		public readonly UIPropertyC<string> Token;
		public readonly UIPropertyC<string> Email;

		public readonly UIPropertyC<string> ButtonCaption;

		public readonly UIPropertyC<AccountActivationViewModel> AccountActivationVM;

		private void BackExecuted()
		{
			// Activation-only mode jumps to the main page instead of popping the navigation
			// history.
			if (IsActivationOnlyMode.Value) AppInitializer.Instance.SN.NavigateTo(MainPage.Instance);
			else AppInitializer.Instance.SN.NavigateBack();
		}

		protected override Task ValidateCoreAsync()
		{
			/* default validation */
			ValidationContext context = new ValidationContext(this, null, null);
			List<ValidationResult> results = new List<ValidationResult>();
			bool isValid = Validator.TryValidateObject(this, context, results);

			if (!isValid)
				foreach (ValidationResult var in results)
				{
					// Only the first member name of each result is used. It forms the resource
					// key, so an error on CustomerNumber looks up "Required_CustomerNumber".
					var memberName = var.MemberNames.First();
					ValidationErrors[memberName] = Resources.GetString($"Required_{memberName}");
				}

			/* special validation */
			if (IsEncode.Value && !IsInPasswordResetMode.Value)
			{
				// These two fields are required only in encode mode outside password reset. Their
				// errors are keyed "Country" and "CustomerNumber".
				if (SelectedCountryID.HasValue == false)
					ValidationErrors["Country"] = Resources.GetString($"Required_Country");

				if (string.IsNullOrWhiteSpace(CustomerNumber.Value))
					ValidationErrors["CustomerNumber"] = Resources.GetString($"Required_CustomerNumber");
			}

			// A single notification after all errors are written lets the view refresh once.
			RaisePropertyChanged(nameof(ValidationErrors));

			return Task.CompletedTask;
		}

		private async Task ActivateImplAsync()
		{
			await ValidateAsync();

			var isValid = IsValid;

			// The nested credentials are validated only outside activation-only mode, and both
			// results must pass.
			if (!IsActivationOnlyMode.Value)
			{
				await AccountActivationVM.Value.ValidateAsync();
				isValid = isValid && AccountActivationVM.Value.IsValid;
			}

			if (isValid)
			{
				IPortalResult? res = null;

				if (!IsActivationOnlyMode.Value)
				{
					// The token sent is Token followed by TokenFromMail, so "AB" and "12" are sent
					// as "AB12".
					var setPassword = new APICall<PortalResult>("PasswordSet")
					{
						APIProgressMessageKey = "LoggingIn",
						ServerCall = async () => await PortalServices.Instance.PasswordSet(AccountActivationVM.Value.Email.Value, AccountActivationVM.Value.Token.Value + AccountActivationVM.Value.TokenFromMail.Value, AccountActivationVM.Value.Password.Value),
						OnError = (result) =>
						{
							ValidationErrors["GeneralError"] = result.Message;
							RaisePropertyChanged(nameof(ValidationErrors));
						}
					};

					res = await setPassword.Execute();
					if (!res.Success) return;

					// Logs in with the same email and the password that was just set.
					var login = new APICall<PortalResult<User>>("Login")
					{
						APIProgressMessageKey = "LoggingIn",
						ServerCall = async () => await PortalServices.Instance.Login(AccountActivationVM.Value.Email.Value, AccountActivationVM.Value.Password.Value),
						OnError = (result) =>
						{
							ValidationErrors["GeneralError"] = result.Message;
							RaisePropertyChanged(nameof(ValidationErrors));
						}
					};

					res = await login.Execute();
					if (!res.Success) return;
				}

				// This condition matches the one under which ValidateCoreAsync requires a country.
				// That is why SelectedCountryID.Value.Value below is reached only after the
				// country check has passed.
				if (!IsInPasswordResetMode.Value && IsEncode.Value)
				{
					var contact = new Contact();
					contact.Comment.Set(ContactPerson.Value);
					contact.SalesChannelCustomerNumber.Set(CustomerNumber.Value);

					var createContact = new APICall<PortalResult<Contact>>("ContactAddFromCountry")
					{
						APIShowProgress = false,
						ServerCall = async () => await PortalServices.Instance.ContactAddFromCountry(SelectedCountryID.Value.Value, contact),

						OnError = (result) =>
						{
							var msg = result.Message;
							// An AlreadyActivated result replaces the server message with the
							// localized "Activation_ExistsAlready" text.
							if (result.ServerResult == EResult.AlreadyActivated)
								msg = Resources.GetString("Activation_ExistsAlready");
							ValidationErrors["GeneralError"] = msg;
							RaisePropertyChanged(nameof(ValidationErrors));
						}
					};

					res = await createContact.Execute();
					if (!res.Success) return;

					// Runs before the AppLicense check below so the check sees the license after
					// the contact was created.
					await App.Current.CheckLicenseAndUpdates();

					/* message to Encoder */
					if (Resources.AppLicense == Utils.License.ELicense.Encode)
					{
						await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Encode_ActivationPending"));
					}
				}

				// Runs only when every required call succeeded. It leaves the page the same way
				// the Back command does.
				BackExecuted();
			}
		}

		private void ForgotActivationTokenExecuted()
		{
			var resetPasswordPageVM = new ResetPasswordPageViewModel();
			// Opens the reset page with its reset mode off, for recovering the activation token.
			resetPasswordPageVM.IsInPasswordResetMode = false;

			AppInitializer.Instance.SN.NavigateTo<Pages.ResetPasswordPage, ViewModelBase>(resetPasswordPageVM);
		}

		private async Task<IReadOnlyCollection<Country>> GetCountries()
		{
			try
			{
				// Returns the country list only when the server reports Success. Any other result,
				// or an exception that is logged, leads to null.
				var ret = await PortalServices.Instance.PutAction<PortalResult<List<Country>>>("api/Encode/Countries", PortalRequests.Get());

				if (ret.ServerResult == EResult.Success)
					return ret.Data!;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
			return null!;
		}

		public IRelayCommand ActivateCommand { get; }
		public IRelayCommand BackCommand { get; }
		public IRelayCommand ForgotActivationTokenCommand { get; }

	}

}
