/*
 * Backs an account activation or password reset form: it holds the tokens, email and password
 * entries, derives the page title and description, and fills ValidationErrors when validated.
 * Errors are keyed by member name, with text from resources named Required_<member>, so each
 * required field needs a matching resource string.
 */
using Dental.Utils.Controls;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels
{
    public class AccountActivationViewModel : ValidationBase
    {
        [Required(ErrorMessage = "First Token required")]
        public readonly UIPropertyC<string> Token;
        [Required(ErrorMessage = "Token from mail required")]
        public readonly UIPropertyC<string> TokenFromMail;
        public readonly UIPropertyC<string> Email;
        [Required(ErrorMessage = "Password required")]
        public readonly UIPropertyC<string> Password;
        [Required(ErrorMessage = "Repeated password required")]
        public readonly UIPropertyC<string> RepeatedPassword;
        public readonly UIPropertyS<bool> IsInPasswordResetMode;
        public readonly UIPropertyC<string> PageTitle;
        public readonly UIPropertyC<string> PageDescription;

        public AccountActivationViewModel()
        {
            this.IsInPasswordResetMode = new UIPropertyS<bool>(UID(nameof(this.IsInPasswordResetMode)), new UIPropertyCA<bool>(null, false));
            this.Token = new UIPropertyC<string>(UID(nameof(this.Token)), new UIPropertyCA<string>(null, string.Empty));
            this.Password = new UIPropertyC<string>(UID(nameof(this.Password)), new UIPropertyCA<string>(null, string.Empty));
            this.RepeatedPassword = new UIPropertyC<string>(UID(nameof(this.RepeatedPassword)), new UIPropertyCA<string>(null, string.Empty));
            this.Email = new UIPropertyC<string>(UID(nameof(this.Email)));
            this.TokenFromMail = new UIPropertyC<string>(UID(nameof(this.TokenFromMail)));

            // Recomputed when Email changes by inserting it into the ActivationInformation format;
            // Email must be created above, since the computation reads it.
            this.PageDescription = new UIPropertyC<string>(UID(nameof(this.PageDescription)), UIAutoCompute.Get(this.Email,
                email => string.Format(Resources.GetString("ActivationInformation"), email)));
            // Switches between the reset-password and activate-account titles as
            // IsInPasswordResetMode changes.
            this.PageTitle = new UIPropertyC<string>(UID(nameof(this.PageTitle)), UIAutoCompute.Get(this.IsInPasswordResetMode,
                isReset => Resources.GetString(isReset
                    ? "Title_ResetPassword"
                    : "Caption_ActivateAccount")));
        }

        /// <summary>
        /// Runs attribute validation, then a reflection check of the [Required] fields, then
        /// password rules; later passes overwrite earlier entries with the same key.
        /// </summary>
        protected override Task ValidateCoreAsync()
        {
            var ctx = new ValidationContext(this);
            var results = new List<ValidationResult>();
            if(!Validator.TryValidateObject(this, ctx, results))
            {
                foreach(var res in results)
                {
                    var membername = res.MemberNames.First();
                    this.ValidationErrors[membername] = Resources.GetString($"Required_{membername}");
                }
            } 
            // The [Required] attributes sit on fields holding UIPropertyC<string> wrappers, so
            // this reads each wrapper's Value and flags null or empty strings.
            foreach(var field in this.GetType().GetFields())
            {
                if(field.IsDefined(typeof(RequiredAttribute), false) &&
                    field.GetValue(this) is UIPropertyC<string> prop &&
                    string.IsNullOrEmpty(prop.Value))
                {
                    this.ValidationErrors[field.Name] = Resources.GetString($"Required_{field.Name}");
                }
            }
            // Password errors are reported under RepeatedPassword. The mismatch check runs only
            // when UserToken accepts the password and both entries are non-empty, e.g. "abc1" and
            // "abc2" give NoMatchPassword if "abc1" is accepted.
            if(!UserToken.IsValidPassword(this.Password.Value))
            {
                this.ValidationErrors["RepeatedPassword"] = Resources.GetString("Portal_Result_InvalidPassword");
            }
            else if(!(string.IsNullOrEmpty(this.Password.Value) ||
                string.IsNullOrEmpty(this.RepeatedPassword.Value)) &&
                !this.Password.Value.Equals(this.RepeatedPassword.Value))
            {
                this.ValidationErrors["RepeatedPassword"] = Resources.GetString("NoMatchPassword");
            }
            // Raised once, after all passes, so listeners see the combined errors.
            this.RaisePropertyChanged(nameof(this.ValidationErrors));
            return Task.CompletedTask;
        }
    }
}
