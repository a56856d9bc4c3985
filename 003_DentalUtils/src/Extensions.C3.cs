using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// The resource text for a history entry, filled with the numeric values first and the texts
        /// after them: with values [2.5] and texts ["Upper jaw"], "{0} mm on {1}" gives
        /// "2.5 mm on Upper jaw". Values show at most two decimals.
        /// </summary>
        public static string FormatResourceStringWithValues(this string resourceKey, IEnumerable<float> values = null, params string[] texts)
        {
            IEnumerable<object> numbers = (values ?? Enumerable.Empty<float>()).Select(v => (object)v.ToString("0.##", CultureInfo.CurrentCulture));
            return Resources.GetString(resourceKey, numbers.Concat(texts ?? []).ToArray());
        }

        public static float Abs(this float value) => MathF.Abs(value);

        /// <summary>
        /// The later of two optional dates; a missing date gives way to the other one.
        /// </summary>
        public static DateTime? MaxN(this DateTime? a, DateTime? b) => a is null ? b : b is null || a >= b ? a : b;

        /// <summary>
        /// Every value of an enum, in declaration order.
        /// </summary>
        public static T[] GetValues<T>() where T : struct, Enum => Enum.GetValues<T>();

        /// <summary>
        /// Inserts the item at the index on the UI thread.
        /// </summary>
        public static Task UIInsertAsync<T>(this IList<T> collection, int index, T item) => AsyncTasks.RunInUIAsync(() => collection.Insert(index, item));

        /// <summary>
        /// Removes, on the UI thread, every item the criterion picks, like UIRemove does for one.
        /// </summary>
        public static void UIRemoveAll<T>(this IList<T> collection, Func<T, bool> criterion) => AsyncTasks.RunInUI(() =>
        {
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (criterion(collection[i])) collection.RemoveAt(i);
            }
        });

        /// <summary>
        /// Replaces the content on the UI thread: the items held so far are disposed and removed,
        /// then the new items are added in order.
        /// </summary>
        public static void UIDisposeAndAddRange<T>(this IList<T> collection, IEnumerable<T> items) => AsyncTasks.RunInUI(() =>
        {
            foreach (var item in collection) (item as IDisposable)?.Dispose();
            collection.Clear();
            foreach (var item in items ?? []) collection.Add(item);
        });
    
        /// <summary>
        /// Asks for a line of text in a dialog whose text box starts with defaultText, all of it
        /// selected so typing replaces it, and at most maxLength long. Gives the text on the
        /// primary button and null on close; a blank text gives null too unless allowEmpty.
        /// </summary>
        public static async Task<string> AcceleratedTextInputAsync(DialogID dialogID, string title, string primaryButtonText, string closeButtonText,
            string header, int maxLength, string defaultText, bool allowEmpty = false)
        {
            TextBox box = null;
            var result = await AsyncTasks.ShowDialogAsync(() =>
            {
                box = new TextBox { Header = header, MaxLength = maxLength, Text = defaultText ?? string.Empty };
                box.SelectAll();
                return new ContentDialog
                {
                    Title = title,
                    Content = box,
                    PrimaryButtonText = primaryButtonText,
                    CloseButtonText = closeButtonText,
                    DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Primary,
                    RequestedTheme = Themer.Instance.GetAppTheme(),
                };
            }, dialogID);
            var text = result == Popups.ContentDialogResult.Primary ? box?.Text : null;
            return !allowEmpty && string.IsNullOrWhiteSpace(text) ? null : text;
        }
}
}
