/*
 * Builds modal ContentDialog popups and turns the button the user pressed into an EDialogResult,
 * or for the plain OK box the raw ContentDialogResult. Each public method hands a ref task
 * variable to a private helper ending in ByRef, which fills it. The public method returns that
 * task, or a completed None result if the variable was left null. The helpers pass a factory
 * lambda that builds the dialog, plus the optional DialogID, to AsyncTasks.ShowDialogAsync; theme,
 * background brush and localized button labels come from Themer and Resources. The WithTitle
 * variants reuse the other methods with Resources.AppModeDisplayName as the title.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.UserControls;
using Dental.Utils.ViewModels;
using System.Collections.Generic;

#nullable enable

namespace Dental.Utils.Popups
{
	public static class MessageBox
	{
		/// <summary>
		/// Shows one caller-labelled primary button plus a localized Cancel button; a Primary
		/// result maps to Yes and every other result (Secondary, closed or None) maps to Cancel.
		/// </summary>
		public static Task<EDialogResult> ShowDialog2(string title, string message, string primaryButton,
			ContentDialogButton defaultButton = ContentDialogButton.Primary, DialogID dialogID = null)
		{
			Task<EDialogResult> rt = null;
			ShowDialog2ByRef(title, message, primaryButton, defaultButton, dialogID, ref rt);
			// Gives callers an awaitable None result instead of a null task if the helper did not
			// assign rt.
			return rt ?? Task.FromResult(EDialogResult.None);
		}

		private static void ShowDialog2ByRef(string title, string message, string primaryButton,
			ContentDialogButton defaultButton, DialogID dialogID, ref Task<EDialogResult> t)
		{
			// The dialog call is awaited inside Task.Run, and the comparison against Primary
			// happens in that lambda, so the returned task completes with the mapped
			// EDialogResult.
			t = Task.Run(async () =>
			{
				return await AsyncTasks.ShowDialogAsync(
					() =>
						new()
						{
							Title = title,
							Content = message,
							PrimaryButtonText = primaryButton,
							SecondaryButtonText = Resources.GetStringOrDefault("Cancel", "Cancel"),
							RequestedTheme = Themer.Instance.GetAppTheme(),
							DefaultButton = defaultButton.Cvt(),
							Background = Resources.GetResource<Brush>("ApplicationPageBackgroundThemeBrush")
						}, dialogID)
					== ContentDialogResult.Primary
					? EDialogResult.Yes
					: EDialogResult.Cancel;
			});
		}

		/// <summary>
		/// buttons is treated as a flag set, so several EMessageBoxButton values can be combined to
		/// choose the labels.
		/// </summary>
		public static Task<EDialogResult> ShowAsync(string title, string message, EMessageBoxButton buttons,
			ContentDialogButton defaultButton = ContentDialogButton.Primary, DialogID dialogID = null)
		{
			Task<EDialogResult> rt = null;
			ShowByRef(title, message, buttons, defaultButton, dialogID, ref rt);
			return rt ?? Task.FromResult(EDialogResult.None);
		}

		private static void ShowByRef(string title, string message, EMessageBoxButton buttons,
			ContentDialogButton defaultButton, DialogID dialogID, ref Task<EDialogResult> t)
		{
			// Result mapping: Primary gives Yes if ButtonYes is set, else Ok; Secondary gives No
			// if ButtonNo is set, else Skip; any other result takes the first set flag in the
			// order Cancel, No, Skip, Yes, OK, else None. For example, ButtonYes|ButtonNo closed
			// without a click gives No.
			t = Task.Run(async () =>
			{
				return await AsyncTasks.ShowDialogAsync(() =>
				{
					// The primary label is preset to OK, so the dialog still has a button when
					// buttons holds none of the checked flags.
					ContentDialog rt = new()
					{
						Title = title,
						Content = message,
						RequestedTheme = Themer.Instance.GetAppTheme(),
						PrimaryButtonText = Resources.GetStringOrDefault("OK", "OK"),
						Background = Resources.GetResource<Brush>("ApplicationPageBackgroundThemeBrush")
					};

					// Later lines overwrite earlier ones on the same slot: ButtonOK|ButtonYes
					// shows "Yes" on the primary button, and ButtonSkip|ButtonNo shows "No" on the
					// secondary one.
					if (buttons.HasFlag(EMessageBoxButton.ButtonOK)) rt.PrimaryButtonText = Resources.GetStringOrDefault("OK", "OK");
					if (buttons.HasFlag(EMessageBoxButton.ButtonYes)) rt.PrimaryButtonText = Resources.GetStringOrDefault("Yes", "Yes");
					if (buttons.HasFlag(EMessageBoxButton.ButtonSkip)) rt.SecondaryButtonText = Resources.GetStringOrDefault("Skip", "Skip");
					if (buttons.HasFlag(EMessageBoxButton.ButtonNo)) rt.SecondaryButtonText = Resources.GetStringOrDefault("No", "No");
					if (buttons.HasFlag(EMessageBoxButton.ButtonCancel)) rt.CloseButtonText = Resources.GetStringOrDefault("Cancel", "Cancel");
					
					rt.DefaultButton = defaultButton.Cvt();
					return rt;
				}, dialogID) switch
				{
					ContentDialogResult.Primary => buttons.HasFlag(EMessageBoxButton.ButtonYes) ? EDialogResult.Yes : EDialogResult.Ok,
					ContentDialogResult.Secondary => buttons.HasFlag(EMessageBoxButton.ButtonNo) ? EDialogResult.No : EDialogResult.Skip,
					_ => buttons.HasFlag(EMessageBoxButton.ButtonCancel) ? EDialogResult.Cancel
						: buttons.HasFlag(EMessageBoxButton.ButtonNo) ? EDialogResult.No
						: buttons.HasFlag(EMessageBoxButton.ButtonSkip) ? EDialogResult.Skip
						: buttons.HasFlag(EMessageBoxButton.ButtonYes) ? EDialogResult.Yes
						: buttons.HasFlag(EMessageBoxButton.ButtonOK) ? EDialogResult.Ok
						: EDialogResult.None,
				};
			});
		}

		/// <summary>
		/// Unlike the other methods, this returns the ContentDialogResult unchanged, with no
		/// mapping to EDialogResult.
		/// </summary>
		public static Task<ContentDialogResult> ShowOkAsync(string title, string message, DialogID dialogID = null)
		{
			Task<ContentDialogResult> rt = null;
			ShowOkByRef(title, message, dialogID, ref rt);
			return rt ?? Task.FromResult(ContentDialogResult.None);
		}

		private static void ShowOkByRef(string title, string message, DialogID dialogID, ref Task<ContentDialogResult> t)
		{
			// No Task.Run wrapper here: the task from ShowDialogAsync is assigned directly because
			// no result conversion is needed.
			t = AsyncTasks.ShowDialogAsync(() =>
			{
				return new ContentDialog()
				{
					Title = title,
					Content = message,
					PrimaryButtonText = Resources.GetStringOrDefault("OK", ""),
					RequestedTheme = Themer.Instance.GetAppTheme(),
					DefaultButton = ContentDialogButton.Primary.Cvt(),
					Background = Resources.GetResource<Brush>("ApplicationPageBackgroundThemeBrush")
				};
			}, dialogID);
		}

		/// <summary>
		/// Fixed OK/Cancel labels paired with answers Ok and Cancel through the shared two-button
		/// helper.
		/// </summary>
		public static Task<EDialogResult> ShowOkCancelAsync(string title, string message,
			ContentDialogButton defaultButton = ContentDialogButton.Primary, DialogID dialogID = null)
		{
			Task<EDialogResult> rt = null;
			Show2ButtonsByRef(title, message, Resources.GetStringOrDefault("OK", "OK"), Resources.GetStringOrDefault("Cancel", "Cancel"), EDialogResult.Ok, EDialogResult.Cancel,
				defaultButton, dialogID, ref rt);
			return rt ?? Task.FromResult(EDialogResult.None);
		}
		
		/// <summary>
		/// Same as the OK/Cancel form but with Yes/No labels and answers.
		/// </summary>
		public static Task<EDialogResult> ShowYesNoAsync(string title, string message,
			ContentDialogButton defaultButton = ContentDialogButton.Primary, DialogID dialogID = null)
		{
			Task<EDialogResult> rt = null;
			Show2ButtonsByRef(title, message, Resources.GetStringOrDefault("Yes", "Yes"), Resources.GetStringOrDefault("No", "No"), EDialogResult.Yes, EDialogResult.No,
				defaultButton, dialogID, ref rt);
			return rt ?? Task.FromResult(EDialogResult.None);
		}

		/// <summary>
		/// General two-button form: the caller supplies both labels and the result returned for
		/// each.
		/// </summary>
		public static Task<EDialogResult> Show2ButtonsAsync(string title, string message,
			string button0, string button1, EDialogResult answer0, EDialogResult answer1,
			ContentDialogButton defaultButton, DialogID dialogID)
		{
			Task<EDialogResult> rt = null;
			Show2ButtonsByRef(title, message, button0, button1, answer0, answer1, defaultButton, dialogID, ref rt);
			return rt ?? Task.FromResult(EDialogResult.None);
		}

		private static void Show2ButtonsByRef(string title, string message,
			string button0, string button1, EDialogResult answer0, EDialogResult answer1,
			ContentDialogButton defaultButton, DialogID dialogID, ref Task<EDialogResult> t)
		{
			// Primary yields answer0; any other outcome, including closing the dialog without a
			// click, yields answer1.
			t = Task.Run(async () =>
				await AsyncTasks.ShowDialogAsync(() =>
				{
					return new ContentDialog()
					{
						Title = title,
						Content = message,
						PrimaryButtonText = button0,
						SecondaryButtonText = button1,
						RequestedTheme = Themer.Instance.GetAppTheme(),
						DefaultButton = defaultButton.Cvt(),
						Background = Resources.GetResource<Brush>("ApplicationPageBackgroundThemeBrush")
					};
				}, dialogID) == ContentDialogResult.Primary ? answer0 : answer1);
		}

		/// <summary>
		/// Shows the options as a choice list inside a ContentBox with Ok and Cancel; returns the
		/// chosen option on Ok and an empty string otherwise.
		/// </summary>
		public static async Task<string> ShowOptionsAsync(string title, string message, List<string> options, DialogID dialogID)
		{
			MultichoiceDialogVM vm = new();
			vm.SetOptions(options);
			vm.Question.Set(message, false, true, true);
			MultichoiceDialog panel = new() { TypedDataContext = vm };
			EDialogResult res = await ContentBox.ShowAsync(title, Resources.GetString("Ok"), Resources.GetString("Cancel"), panel, dialogID);
			if (res == EDialogResult.Ok)
			{
				// The selected value is read before the view model is disposed.
				var rt = vm.SelectedOption.Value;
				vm.Dispose();
				return rt;
			}
			return string.Empty;
		}

		/// <summary>
		/// Shortcut for an OK box whose title is the application mode display name.
		/// </summary>
		public static Task<ContentDialogResult> ShowOkWithTitleAsync(string message, DialogID dialogID = null)
		{
			return ShowOkAsync(Resources.AppModeDisplayName, message, dialogID);
		}
		
		/// <summary>
		/// OK/Cancel box titled with the application mode display name.
		/// </summary>
		public static Task<EDialogResult> ShowOkCancelWithTitleAsync(string message,
			ContentDialogButton defaultButton = ContentDialogButton.Primary, DialogID dialogID = null)
		{
			return ShowOkCancelAsync(Resources.AppModeDisplayName, message, defaultButton, dialogID);
		}
		
		/// <summary>
		/// Yes/No box titled with the application mode display name.
		/// </summary>
		public static Task<EDialogResult> ShowYesNoWithTitleAsync(string message,
			ContentDialogButton defaultButton = ContentDialogButton.Primary, DialogID dialogID = null)
		{
			return ShowYesNoAsync(Resources.AppModeDisplayName, message, defaultButton, dialogID);
		}
	}
}
