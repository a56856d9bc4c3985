/*
 * Shows modal message dialogs that combine a set of buttons with an optional "apply to all"
 * checkbox, and turns the user's answer into an EDialogResult. Each public Show*Async method calls
 * a private *ByRef twin, which returns its work through an out Task. That task runs on the thread
 * pool and awaits AsyncTasks.ShowDialogReturnResultAsync. It passes a factory that builds the
 * dialog control, a selector that reads the checkbox or custom result, and the optional DialogID.
 * The returned pair is then mapped so that the clicked button and the checkbox state become a
 * single enum value.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Dental.Utils.Core.Async;
using Dental.Utils.Popups;
using System.Data;
using Windows.Media.Capture.Core;
using Windows.UI.Composition.Interactions;
using Dental.Utils.MVVM;
using Dental.Utils.Core;
using Windows.ApplicationModel.UserActivities;
using System.Reflection.Metadata;
using Microsoft.UI.Windowing;

namespace Dental.Utils.Popups;

public static class CheckBoxMessageDialog
{
    
    /// <summary>
    /// Hands back the dialog task through t instead of returning it; ShowAsync depends on t being
    /// assigned before this method returns.
    /// </summary>
    static void ShowByRef(
        string title,
        string message,
        string checkBoxText,
        EMessageBoxButton buttons,
        bool checkBoxState,
        DialogID? dialogID,
        out Task<EDialogResult> t
        )
    {
        // The whole show-and-wait sequence runs inside Task.Run, so the caller gets a task at once
        // and the dialog result arrives when it completes.
        t = Task.Run(async () =>
        {
            // get the case form control with the message box y passing the button id enum to it
            CheckBoxMessageDialogControl GetCaseForm()
            {
                // The primary button starts as OK, so a dialog with no OK or Yes flag still has a
                // primary button.
                var form = new CheckBoxMessageDialogControl
                {
                    Title = title,
                    Message = message,
                    CheckBoxText = checkBoxText,
                    PrimaryButtonText = Resources.GetString("OK"),
                    ApplyToAll = checkBoxState
                };

                // The flag checks run in order and a later match overwrites an earlier one: OK|Yes
                // shows "Yes" and Skip|No shows "No". For ButtonYes|ButtonNo|ButtonCancel the
                // buttons read Yes, No and Cancel.
                if ((buttons & EMessageBoxButton.ButtonOK) == EMessageBoxButton.ButtonOK)
                    form.PrimaryButtonText = Resources.GetString("OK");
                if ((buttons & EMessageBoxButton.ButtonYes) == EMessageBoxButton.ButtonYes)
                    form.PrimaryButtonText = Resources.GetString("Yes");
                if ((buttons & EMessageBoxButton.ButtonSkip) == EMessageBoxButton.ButtonSkip)
                    form.SecondaryButtonText = Resources.GetString("Skip");
                if ((buttons & EMessageBoxButton.ButtonNo) == EMessageBoxButton.ButtonNo)
                    form.SecondaryButtonText = Resources.GetString("No");
                if ((buttons & EMessageBoxButton.ButtonCancel) == EMessageBoxButton.ButtonCancel)
                    form.CloseButtonText = Resources.GetString("Cancel");

                return form;
            }

            // The selector reads ApplyToAll from the same control instance the factory built, so
            // isChecked reflects the checkbox at the moment the dialog closed.
            var (isChecked, result) = await AsyncTasks.ShowDialogReturnResultAsync(
                GetCaseForm,
                (CheckBoxMessageDialogControl d) => d.ApplyToAll,
                dialogID);

            // Primary maps to Yes, or YesToAll when checked; Secondary maps to No, or NoToAll when
            // checked. Any other result, such as closing without a primary or secondary click,
            // becomes Cancel and ignores the checkbox.
            return result switch
            {
                ContentDialogResult.Primary => isChecked
                    ? EDialogResult.YesToAll
                    : EDialogResult.Yes,
                ContentDialogResult.Secondary => isChecked
                    ? EDialogResult.NoToAll
                    : EDialogResult.No,
                _ => EDialogResult.Cancel
            };
        });   
    }

    /// <summary>
    /// The buttons argument is a bit mask of EMessageBoxButton flags; checkBoxState sets whether
    /// the checkbox starts ticked.
    /// </summary>
    public static Task<EDialogResult> ShowAsync(string title,
        string message,
        string checkBoxText,
        EMessageBoxButton buttons,
        bool checkBoxState = false,
        DialogID? dialogID = null)
    {
        ShowByRef(
            title,
            message,
            checkBoxText,
            buttons,
            checkBoxState,
            dialogID,
            out var t
            );

        // If no task was produced, callers get an already-completed None result instead of null.
        return t ?? Task.FromResult(EDialogResult.None);
    }

    /// <summary>
    /// Like ShowByRef, but with caller-supplied captions for all three buttons instead of captions
    /// chosen by flags.
    /// </summary>
    static void Show2OptionsDialogByRef(
        string title,
        string message,
        string checkBoxText,
        string opt1,
        string opt2,
        string opt3,
        bool checkBoxState,
        ContentDialogButton defaultButton,
        DialogID? dialogID,
        out Task<EDialogResult> t
    )
    {
        t = Task.Run(async () =>
        {
            // The primary, secondary and close buttons take opt1, opt2 and opt3 as given. The
            // default button is converted through Cvt, and the theme is taken from the app's
            // current theme.
            CheckBoxMessageDialogControl GetCaseForm() =>
                new()
                {
                    Title = title,
                    Message = message,
                    CheckBoxText = checkBoxText,
                    PrimaryButtonText = opt1,
                    SecondaryButtonText = opt2,
                    CloseButtonText = opt3,
                    ApplyToAll = checkBoxState,
                    DefaultButton = defaultButton.Cvt(),
                    RequestedTheme = Themer.Instance.GetAppTheme()
                };
            var (isChecked, result) = await AsyncTasks.ShowDialogReturnResultAsync(
                GetCaseForm,
                (CheckBoxMessageDialogControl d) => d.ApplyToAll,
                dialogID
            );
            // Uses the generic Primary/Secondary values rather than Yes/No, with the ToAll
            // variants when the box is checked; every other result becomes Cancel.
            return result switch
            {
                ContentDialogResult.Primary => isChecked
                    ? EDialogResult.PrimaryToAll
                    : EDialogResult.Primary,
                ContentDialogResult.Secondary => isChecked
                    ? EDialogResult.SecondaryToAll
                    : EDialogResult.Secondary,
                _ => EDialogResult.Cancel,
            };
        });
    }

    /// <summary>
    /// defaultButton picks which button gets the default highlight; None leaves none highlighted.
    /// </summary>
    public static Task<EDialogResult> Show2OptionsDialogAsync(string title,
        string message,
        string checkBoxText,
        string opt1,
        string opt2,
        string opt3,
        bool checkBoxState = false,
        ContentDialogButton defaultButton = ContentDialogButton.None,
        DialogID? dialogID = null)
    {
        Show2OptionsDialogByRef(
            title,
            message,
            checkBoxText,
            opt1,
            opt2,
            opt3,
            checkBoxState,
            defaultButton,
            dialogID,
            out var t
            );

        return t ?? Task.FromResult(EDialogResult.None);
    }

    /// <summary>
    /// Builds a ContentDialog4OptionsWithCheckbox with three option buttons plus a cancel button,
    /// each with optional tooltip text.
    /// </summary>
    static void Show3OptionsDialogByRef(
        string title,
        string message,
        string checkBoxText,
        string opt1, string opt2, string opt3,
        string opt4,
        bool checkBoxState,
        DialogID? dialogID,
        out Task<EDialogResult> t,
        string? opt1Tooltip,
        string? opt2Tooltip,
        string? opt3Tooltip,
        string? cancelTooltip)
    {
        t = Task.Run(async () =>
        {
            ContentDialog4OptionsWithCheckbox GetCaseForm() =>
                new()
                {
                    Title = title,
                    Message = message,
                    CheckBoxText = checkBoxText,
                    Option1ButtonText = opt1,
                    Option2ButtonText = opt2,
                    Option3ButtonText = opt3,
                    Option1ButtonToolTipText = opt1Tooltip,
                    Option2ButtonToolTipText = opt2Tooltip,
                    Option3ButtonToolTipText = opt3Tooltip,
                    CancelButtonText = opt4,
                    CancelButtonToolTipText = cancelTooltip,
                    ApplyToAll = checkBoxState,
                    RequestedTheme = Themer.Instance.GetAppTheme()
                };
            // The selector returns the control's own CustomResult, which already encodes both the
            // chosen button and the checkbox, so the ContentDialogResult half of the pair is
            // discarded.
            var (customResult, _) = await AsyncTasks.ShowDialogReturnResultAsync(
                GetCaseForm,
                (ContentDialog4OptionsWithCheckbox d) => d.CustomResult,
                dialogID
            );
            return customResult;
        });
    }

    /// <summary>
    /// opt4 becomes the cancel button's caption; the tooltips are optional and come last so callers
    /// can omit them.
    /// </summary>
    public static Task<EDialogResult> Show3OptionsDialogAsync(string title,
        string message,
        string checkBoxText,
        string opt1,
        string opt2,
        string opt3,
        string opt4,
        bool checkBoxState = false,
        DialogID? dialogID = null,
        string? opt1Tooltip = null,
        string? opt2Tooltip = null,
        string? opt3Tooltip = null,
        string? cancelTooltip = null)
    {
        Show3OptionsDialogByRef(
            title,
            message,
            checkBoxText,
            opt1,
            opt2,
            opt3,
            opt4,
            checkBoxState,
            dialogID,
            out var t,
            opt1Tooltip,
            opt2Tooltip,
            opt3Tooltip,
            cancelTooltip
            );

        return t ?? Task.FromResult(EDialogResult.None);
    }
}
