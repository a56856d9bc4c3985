/*
 * Builds a dialog through a factory lambda and hands it to AsyncTasks.ShowDialogReturnResultAsync,
 * along with a selector for the dialog's CustomResult and an optional DialogID. The selected value
 * is returned as a task. Each public method delegates to a private overload that assigns a
 * Task.Run task to a ref parameter.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;

namespace Dental.Utils.Popups
{
    public static class CustomContentDialog
    {
        public static Task<EDialogResult> Show3OptionsDialogAsync(string title, string message, string opt1, string opt2, string opt3, string note = "", bool show1 = false, bool show2 = false, bool show3 = false, global::Dental.Utils.MVVM.DialogID dialogID = null)
        {
            // t starts as null and the private overload replaces it. If t is still null, the
            // caller gets a completed task holding EDialogResult.None.
            Task<EDialogResult> t = null;
            Show3OptionsDialogAsync(title, message, opt1, opt2, opt3, note, show1, show2, show3, dialogID,  ref t);
            return t ?? Task.FromResult(EDialogResult.None);
        }

        private static void Show3OptionsDialogAsync(string title, string message, string opt1, string opt2, string opt3, string note, bool show1, bool show2, bool show3, global::Dental.Utils.MVVM.DialogID dialogID, ref Task<EDialogResult> t)
        {
            // Task.Run starts the work on the thread pool and returns at once, so the caller
            // awaits the returned task rather than the dialog itself.
            t = Task.Run(async () =>
            {
                // The first tuple element is the dialog's CustomResult; the second is discarded.
                var (result, _) = await AsyncTasks.ShowDialogReturnResultAsync(() => new ContentDialog3Options
                {
                    Title = title,
                    Message = message,
                    RequestedTheme = Themer.Instance.GetAppTheme(),
                    NoteText = note,
                    Option1Text = opt1,
                    Option2Text = opt2,
                    Option3Text = opt3,
                    IsOption1WithNote = show1,
                    IsOption2WithNote = show2,
                    IsOption3WithNote = show3
                }, d => d.CustomResult, dialogID);
                return result;
            });
        }

        public static Task<string> ShowTextFieldDialogAsync(string title, string message, string textFieldHeader, global::Dental.Utils.MVVM.DialogID dialogID = null)
        {
            Task<string> t = null;
            ShowTextFieldDialogAsync(title, message, textFieldHeader, dialogID, ref t);
            // Unlike the three-option helper, this method applies no fallback to t.
            return t;
        }

        private static void ShowTextFieldDialogAsync(string title, string message, string textFieldHeader, global::Dental.Utils.MVVM.DialogID dialogID, ref Task<string> t)
        {
            t = Task.Run(async () =>
            {
                var (result, _) = await AsyncTasks.ShowDialogReturnResultAsync(() => new ContentDialogTextField()
                {
                    Title = title,
                    Message = message,
                    RequestedTheme = Themer.Instance.GetAppTheme(),
                    TextFieldHeader = textFieldHeader
                }, d => d.CustomResult, dialogID);
                return result;
            });
        }
    }
}
