/*
 * Two view models back the account screens: a registration form and a combined password-reset or
 * new-activation request form. Each overrides ValidateCoreAsync and writes messages into the
 * inherited ValidationErrors map. Registration keys each message by the field it concerns, and a
 * portal lookup also runs during validation. The reset form puts every message under a single
 * "GeneralError" key. Its title, description and button caption are all derived from
 * IsInPasswordResetMode.
 */
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels;

public class RegistrationViewModel : ValidationBase
{
    public readonly UIPropertyC<string> FirstName;
    public readonly UIPropertyC<string> LastName;
    public readonly UIPropertyC<string> Title;
    public readonly UIPropertyC<string> Email;
    public readonly UIPropertyC<string> EULAString;
    public readonly UIPropertyS<bool> IsEulaAccepted;

    public RegistrationViewModel() : this(null) { }

    public RegistrationViewModel(Func<Task> registerImplAsync)
    {
        // One handler instance is shared by the four text fields. Whenever a field changes, it
        // writes an empty string under that property's name, which replaces any earlier message
        // for it.
        UIPropertyCA<string> _onChangedHandler = new((_, self) => ValidationErrors[self.PropertyName] = string.Empty);
        // Used when no registration delegate is given, as with the parameterless constructor, so
        // the command still has a task to run.
        static Task stub() => Task.CompletedTask;

        FirstName = new(UID(nameof(FirstName)), _onChangedHandler);
        LastName = new(UID(nameof(LastName)), _onChangedHandler);
        Title = new(UID(nameof(Title)), _onChangedHandler);
        Email = new(UID(nameof(Email)), _onChangedHandler);
        // The initial text comes from the EULA_Text resource, with the EULA_ProductName resource
        // passed as its argument.
        EULAString = new(UID(nameof(EULAString)), new UIPropertyCA<string>(null, Resources.GetString("EULA_Text", Resources.GetString("EULA_ProductName"))));
        IsEulaAccepted = new(UID(nameof(IsEulaAccepted)));
        RegisterCommand = new AsyncRelayCommand(RCCA(nameof(RegisterCommand)),
                              new(true, IsEulaAccepted),
                              registerImplAsync ?? stub);
    }

    public async Task<bool> ConfirmBackAsync()
    {
        // This stays true when all four fields are null or whitespace, so leaving needs no prompt.
        // Otherwise it is true only when the user picks Ok.
        bool lov = true;
        if (!string.IsNullOrWhiteSpace(Title.Value)
         || !string.IsNullOrWhiteSpace(FirstName.Value)
         || !string.IsNullOrWhiteSpace(LastName.Value)
         || !string.IsNullOrWhiteSpace(Email.Value))
        {
            lov = await MessageBox.ShowOkCancelAsync(Resources.GetString("ReturnQuestion"), Resources.GetString("ReturnDataLost"),
                                                     ContentDialogButton.Primary) == EDialogResult.Ok;
        }
        return lov;
    }

    protected override async Task ValidateCoreAsync()
    {
        System.ComponentModel.DataAnnotations.ValidationContext vc = new(this, null, null);
        List<System.ComponentModel.DataAnnotations.ValidationResult> vr = [];

        // Each failed result maps its first member name to a "Required_<name>" resource. For
        // example, a failure on Email looks up "Required_Email".
        if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(this, vc, vr))
        {
            foreach (var item in vr)
            {
                string propertyName = item.MemberNames.First()!;
                ValidationErrors[propertyName] = Resources.GetString($"Required_{propertyName}");
            }
        }

        // These checks run after the attribute pass, so they overwrite its messages for the same
        // keys.
        if (string.IsNullOrEmpty(FirstName.Value)) ValidationErrors[nameof(FirstName)] = Resources.GetString("Required_FirstName");
        if (string.IsNullOrEmpty(LastName.Value)) ValidationErrors[nameof(LastName)] = Resources.GetString("Required_LastName");

        // The empty check and the format check are exclusive. An empty value gets the required
        // message, and only a non-empty one is format-checked.
        if (string.IsNullOrEmpty(Email.Value)) ValidationErrors[nameof(Email)] = Resources.GetString("Required_Email");
        else if (!Core.RegexUtilities.IsValidEmail(Email.Value)) ValidationErrors[nameof(Email)] = Resources.GetString("InvalidEmail");

        // The portal lookup runs last, so an ExistsAlready result replaces any earlier Email
        // message.
        if ((await PortalServices.Instance.UserExists(Email.Value)).ServerResult == EResult.ExistsAlready)
        {
            ValidationErrors[nameof(Email)] = Resources.GetString("EmailAlreadyRegistered");
        }
    }

    /// <summary>
    /// A new Uri is built on every read, from the help URL stored under the "EULA_Share360" key.
    /// </summary>
    public Uri EulaUri => new(Help.GetHelpURL("EULA_Share360"));
    public IRelayCommand RegisterCommand { get; }
}

public class ResetPasswordViewModel : ValidationBase
{
    public readonly UIPropertyS<bool> IsInPasswordResetMode;

    [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Email is required")]
    public readonly UIPropertyC<string> Email;
    public readonly UIPropertyC<string> PageTitle;
    public readonly UIPropertyC<string> PageDescription;
    public readonly UIPropertyC<string> ButtonCaption;

    /// <summary>
    /// This constructor assigns none of the readonly fields or commands, so they stay null.
    /// </summary>
    public ResetPasswordViewModel() : base()
    {
    }

    public ResetPasswordViewModel(Func<Task> resetImplAsync,
                                  Action registerExecuted)
    {
        ResetCommand = new AsyncRelayCommand(RCCA(nameof(ResetCommand)), null, resetImplAsync);
        RegisterCommand = new RelayCommand(RCCA(nameof(RegisterCommand)), null, registerExecuted);
        Email = new(UID(nameof(Email)));

        // The mode starts as true, so the title, description and caption start with their
        // reset-password texts.
        IsInPasswordResetMode = new(UID(nameof(IsInPasswordResetMode)), new UIPropertyCA<bool>(null, true));
        // When the flag is true, the reset-password key is used. Any other value, false included,
        // selects the new-activation key.
        PageTitle = new(UID(nameof(PageTitle)),
                        UIAutoCompute.Get(IsInPasswordResetMode, (a => Resources.GetString(a == true ? "Title_ResetPassword" :
                                                                               "Title_GetNewActivation"))));
        PageDescription = new(UID(nameof(PageDescription)),
                        UIAutoCompute.Get(IsInPasswordResetMode, (a => Resources.GetString(a == true ? "Description_ResetPasswordInformation" :
                                                                                  "Description_GetNewActivation"))));
        ButtonCaption = new(UID(nameof(ButtonCaption)),
                        UIAutoCompute.Get(IsInPasswordResetMode, (a => Resources.GetString(a == true ? "Caption_ResetPassword" :
                                                                                 "Caption_GetNewActivation"))));
    }
    public IRelayCommand ResetCommand { get; }
    public IRelayCommand RegisterCommand { get; }


    protected override Task ValidateCoreAsync()
    {
        System.ComponentModel.DataAnnotations.ValidationContext vc = new(this, null, null);
        List<System.ComponentModel.DataAnnotations.ValidationResult> vr = [];

        if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(this, vc, vr))
        {
            foreach (var item in vr)
            {
                string propertyName = item.MemberNames.First()!;
                // Every message goes under "GeneralError", so when several checks fail, only the
                // last one written is kept.
                ValidationErrors["GeneralError"] = Resources.GetString($"Required_{propertyName}");
            }
        }

        if (string.IsNullOrEmpty(Email.Value)) ValidationErrors["GeneralError"] = Resources.GetString("Required_Email");

        // A non-empty but malformed address gets InvalidEmail. An empty one keeps the required
        // message set just above.
        if (!string.IsNullOrEmpty(Email.Value) && !Core.RegexUtilities.IsValidEmail(Email.Value))
            ValidationErrors["GeneralError"] = Resources.GetString("InvalidEmail");

        // A single notification after all writes announces every change made to ValidationErrors
        // during this pass.
        RaisePropertyChanged(nameof(ValidationErrors));

        return Task.CompletedTask;
    }
}
