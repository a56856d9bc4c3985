/*
 * Shows a modal dialog whose body is a caller-supplied content control, and returns the result
 * that the control's view model recorded. ShowAsync builds the dialog through SetupContentBox,
 * which links the view model to the dialog and binds each button to one of its commands. The
 * AsyncTasks helper then shows the dialog and reads the result through GetResult. A button appears
 * only when its label is non-empty.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Popups
{
    public class ContentBox : ContentDialog
    {
        private IContentBoxControl _contentControl;

        /// <summary>
        /// Setting this also makes the control the dialog's Content, so the shown body and the
        /// model read by GetResult are the same object.
        /// </summary>
        public IContentBoxControl ContentControl
        {
            get => _contentControl;
            set
            {
                _contentControl = value;
                Content = _contentControl;
            }
        }

        /// <summary>
        /// Only the first item of the helper's returned tuple is used. Content must be non-null, or
        /// SetupContentBox throws ArgumentException.
        /// </summary>
        public static async Task<EDialogResult> ShowAsync(string title, string primaryText, string secondaryText, IContentBoxControl content = null, DialogID dialogID = null)
        {
            ContentBox GetDlg()
            {
                ContentBox dlg = new()
                {
                    RequestedTheme = Themer.Instance.GetAppTheme(),
                    IsSecondaryButtonEnabled = false,
                    Title = title
                };

                SetupContentBox(dlg, primaryText, secondaryText, content);
                return dlg;
            }

            EDialogResult GetResult(ContentBox dlg)
            {
                // Only the view model's command handlers set this value.
                return dlg.ContentControl.Model.DialogResult;
            }

            return (await AsyncTasks.ShowDialogReturnResultAsync<ContentBox, EDialogResult>(GetDlg, GetResult, dialogID)).Item1;
        }

        private static void SetupContentBox(ContentBox dlg, string primaryText, string secondaryText, IContentBoxControl control)
        {
            if (control == null)
            {
                throw new ArgumentException("Control must not be null in Content-Box");
            }

            ContentBoxViewModelBase vm = control.Model;

            // Lets the view model's commands hide this dialog.
            vm.HostingDialog = dlg;

            if (!string.IsNullOrEmpty(primaryText))
            {
                dlg.IsPrimaryButtonEnabled = true;
                dlg.PrimaryButtonText = primaryText;
                dlg.PrimaryButtonCommand = vm.PrimaryCommand;
            }

            if (!string.IsNullOrEmpty(secondaryText))
            {
                dlg.IsSecondaryButtonEnabled = true;
                dlg.SecondaryButtonText = secondaryText;
                dlg.SecondaryButtonCommand = vm.SecondaryCommand;
            }

            // Every box gets the same minimum size of 1200 by 600.
            dlg.MinHeight = 600;
            dlg.MinWidth = 1200;

            dlg.ContentControl = control;
        }
    }
}
