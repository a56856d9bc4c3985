/*
 * Shows a vertical dialog with three titled buttons and returns the button the user picked as an
 * EDialogResult. The public method starts the work through a private overload that assigns a task
 * by ref. It hands that task back without awaiting it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.MVVM;
using Dental.Utils.Core.Async;
using Dental.Utils.Library;
#pragma warning disable CA1707 // Identifiers should not contain underscores
namespace Dental.Utils.Popups
{
	public static class VerticalContentDialog
	{
		static void ShowDialogByRef(string title, string message, string button1Title, string button1Text, string button2Title, string button2Text, string button3Title, string button3Text, DialogID? dialogID, ref Task<EDialogResult> t)
		{
			// The dialog is built inside the factory that ShowDialogReturnResultAsync receives,
			// along with the theme and the six button strings. The result is read from the
			// dialog's CustomResult. The second element of the returned tuple is thrown away.
			t = Task.Run(async () =>
			{
				(var result, _) = await AsyncTasks.ShowDialogReturnResultAsync(() => new VerticalContentDialogControl { Title = title, Message = message, RequestedTheme = Themer.Instance.GetAppTheme(), B1Title = button1Title, B1Text = button1Text, B2Title = button2Title, B2Text = button2Text, B3Title = button3Title, B3Text = button3Text }, d => d.CustomResult, dialogID);
				return result;
			});
		}
		public static Task<EDialogResult> ShowDialogByRef(string title, string message, string button1Title, string button1Text, string button2Title, string button2Text, string button3Title, string button3Text, DialogID? dialogID = null)
		{
			Task<EDialogResult>? t = null;
			ShowDialogByRef(title, message, button1Title, button1Text, button2Title, button2Text, button3Title, button3Text, dialogID, ref t);
			// If no task was assigned, the caller gets an already completed None result instead of
			// null.
			return t ?? Task.FromResult(EDialogResult.None);
		}
	}
}
