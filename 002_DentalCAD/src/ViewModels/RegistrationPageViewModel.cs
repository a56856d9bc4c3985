/*
 * Backs the registration page; the embedded RegistrationViewModel holds the form and calls
 * RegisterImplAsync when the user registers. That method validates the form, builds a User from it
 * and sends it to the portal through RegisterUser. On success it moves to the activation page with
 * the returned token and the email; on failure the portal message appears as a general validation
 * error. The back command leaves the page only after the form confirms it.
 */
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Portal;
using Dental.Utils.ViewModels;
using Task = System.Threading.Tasks.Task;
using Dental.CAD.Pages;
using System;

namespace Dental.CAD.ViewModels
{
    public class RegistrationPageViewModel : ViewModelBase
    {
        public RegistrationPageViewModel()
        {
            BackCommand = new AsyncRelayCommand(RCCA(nameof(BackCommand)),
                null, BackImplAsync);


            // The register callback is handed to the form here, so submitting the form runs
            // RegisterImplAsync.
            RegistrationVM = new Dental.Utils.ViewModels.RegistrationViewModel(RegisterImplAsync);
        }

        public RegistrationViewModel RegistrationVM { get; set; }

        /// <summary>
        /// Reads and writes straight through to RegistrationVM.Email; no separate copy is kept.
        /// </summary>
        public string Email
        {
            get { return RegistrationVM.Email.Value; }
            set { RegistrationVM.Email.Set(value, false, true, true); }
        }

        #region BackCommand

        public IRelayCommand BackCommand { get; }
        private async Task BackImplAsync()
        {
            if (await RegistrationVM.ConfirmBackAsync())
            {
                AppInitializer.Instance.SN.NavigateBack(true);
            }
        }
        #endregion

        private async Task RegisterImplAsync()
        {
            await RegistrationVM.ValidateAsync();

            // An invalid form stops here, and its errors stay on RegistrationVM.
            if (RegistrationVM.IsValid)
            {
                var newU = new User();
                newU.EMail.Set(RegistrationVM.Email.Value,       false, true, true);
                newU.Title.Set(RegistrationVM.Title.Value,     false, true, true);
                newU.Firstname.Set(RegistrationVM.FirstName.Value, false, true, true);
                newU.Lastname.Set(RegistrationVM.LastName.Value,  false, true, true);
                // AcceptData is always set to true here rather than read from the form.
                newU.AcceptData.Set(true,  false, true, true);

                var result = await RegisterUser(newU);

                if (result.Success)
                {
                    ProceedActivation(result);
                }
                else
                {

                    // A portal failure is stored under the GeneralError key, and the explicit
                    // notification makes bindings on ValidationErrors re-read it.
                    RegistrationVM.ValidationErrors["GeneralError"] = result.Message;
                    RegistrationVM.RaisePropertyChanged("ValidationErrors");
                }
            }
        }
        public async System.Threading.Tasks.Task<PortalResult<string>> RegisterUser(User newU)
        {
            // Wraps the portal Register call in an APICall with the RegisterUser progress message
            // key and awaits its result.
            var call = new APICall<PortalResult<string>>("Register")
            {
                APIProgressMessageKey = "RegisterUser",
                ServerCall = () => PortalServices.Instance.Register(newU, "RegisterUser")
            };

            return await call.Execute();
        }


        private void ProceedActivation( PortalResult<string> result)
        {

            // Validation is checked again here; if it fails, the registration page is shown again
            // with this same view model.
            if (RegistrationVM.ValidationErrors.IsValid)
            {

                ActivationPageViewModel vm = new ActivationPageViewModel();
                vm.Token.Set(result.Data);
                vm.Email.Set(RegistrationVM.Email.Value);
                // RegistrationPage is removed from the navigator's memory before moving on to
                // activation.
                AppInitializer.Instance.SN.ForgetNavigationTo<RegistrationPage>();
                AppInitializer.Instance.SN.NavigateTo<ActivationPage, ViewModelBase>(vm);
            }
            else
            {

                 AppInitializer.Instance.SN.NavigateTo<RegistrationPage, ViewModelBase>(this);
           
            }
        }

    }
}
