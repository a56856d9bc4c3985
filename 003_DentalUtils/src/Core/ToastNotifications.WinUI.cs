/*
 * Shows Windows toast notifications made of a title and a body line, each with an optional tag.
 * Show first clears any earlier toast with the same tag from notification history, then adds the
 * new one. The tag set, guarded by its own lock, records which tags were shown, so Remove only
 * clears toasts that this class tagged. Platform errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;

namespace Dental.Utils.Core {
	public static class ToastNotifications {
		/// <summary>
		/// Gains each distinct non-empty tag passed to Show and loses it only through Remove, so it
		/// grows with every new tag.
		/// </summary>
		private static readonly HashSet<string> Shown = new();
		public static void Show(string title, string stringContent, string tag = null) {
			bool hasTag = !string.IsNullOrEmpty(tag);
			// A null or empty tag skips removal, so untagged toasts pile up instead of replacing
			// each other.
			if (hasTag)
				ToastNotifications.RemoveToast(tag);

			lock (Shown) {
				bool exists = Shown.Contains(tag);
				if (hasTag)
					Shown.Add(tag);

				if (!exists || !hasTag)
					AddToast(title, stringContent, tag);
				else
					AddToast(title, stringContent, tag);
			}
		}

		public static void Remove(string tag) {
			lock (Shown)
				if (Shown.Remove(tag))
					RemoveToast(tag);
		}

		private static void AddToast(string title, string text, string tag) {
			try {
				// The ToastText02 template has two text elements: index 0 gets the title and index
				// 1 the body.
				var toastXml = Windows.UI.Notifications.ToastNotificationManager.GetTemplateContent(Windows.UI.Notifications.ToastTemplateType.ToastText02);
				var stringElements = toastXml.GetElementsByTagName("text");
				stringElements[0].AppendChild(toastXml.CreateTextNode(title));

				stringElements[1].AppendChild(toastXml.CreateTextNode(text));

				var notifier = Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier();
				var toast = new Windows.UI.Notifications.ToastNotification(toastXml);
				if (!string.IsNullOrEmpty(tag))
					toast.Tag = tag;

				notifier.Show(toast);
			} catch (Exception ex) {
				RunningLog.Instance.LogException(ex);
			}
		}

		private static void UpdateToast(string title, string text, string tag) {
			try {
				var toastXml = Windows.UI.Notifications.ToastNotificationManager.GetTemplateContent(Windows.UI.Notifications.ToastTemplateType.ToastText02);
				var stringElements = toastXml.GetElementsByTagName("text");
				stringElements[0].AppendChild(toastXml.CreateTextNode(title));

				stringElements[1].AppendChild(toastXml.CreateTextNode(text));

				var notifier = Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier();
				var toast = new Windows.UI.Notifications.ToastNotification(toastXml);
				if (!string.IsNullOrEmpty(tag))
					toast.Tag = tag;

				notifier.Update(toast.Data, tag);
			} catch (Exception ex) {
				RunningLog.Instance.LogException(ex);
			}
		}

		private static void RemoveToast(string tag) {
			try {
				Windows.UI.Notifications.ToastNotificationManager.History.Remove(tag);
			} catch (Exception ex) {
				RunningLog.Instance.LogException(ex);
			}
		}
	}
}
