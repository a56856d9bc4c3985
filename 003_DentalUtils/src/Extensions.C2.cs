using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// Formats the resource string named by key: the numbers in values fill the first
        /// placeholders, the texts the ones after them.
        /// </summary>
        public static string FormatResourceStringWithValues(this string key, IEnumerable<float>? values = null, params string[]? texts)
            => FormatResourceStringWithValues<float>(key, values, texts);

        public static string FormatResourceStringWithValues<T>(this string key, IEnumerable<T>? values, params string[]? texts)
            => Resources.GetString(key, (values ?? []).Cast<object>().Concat(texts ?? []).ToArray());

        /// <summary>
        /// Replaces the items on the UI thread: the old ones are disposed and removed, then the
        /// new ones added. A null list leaves the collection empty.
        /// </summary>
        public static void UIDisposeAndAddRange<T>(this ICollection<T> collection, IEnumerable<T>? items)
            => AsyncTasks.RunInUI(() =>
            {
                var old = collection.ToList();
                collection.Clear();
                foreach (var item in old) (item as IDisposable)?.Dispose();
                AddRange(collection, items, false, null);
            });

        /// <summary>Inserts the item at the index on the UI thread.</summary>
        public static Task UIInsertAsync<T>(this IList<T> collection, int index, T item)
            => AsyncTasks.RunInUIAsync(() => collection.Insert(index, item));

        /// <summary>
        /// Asks for a text in the text field dialog, started with defaultText; the answer is cut
        /// to maxLength characters. Null when cancelled, and, unless acceptEmpty, when the text
        /// is blank.
        /// </summary>
        public static async Task<string?> AcceleratedTextInputAsync(this DialogID dialogID, string title, string primaryButtonText,
            string secondaryButtonText, string header, int maxLength, string? defaultText, bool acceptEmpty = true)
        {
            ContentDialogTextField? dialog = null;
            await AsyncTasks.ShowDialogAsync(() => dialog = new ContentDialogTextField
            {
                Title = title,
                PrimaryButtonText = primaryButtonText,
                SecondaryButtonText = secondaryButtonText,
                TextFieldHeader = header,
                TextFieldValue = defaultText ?? string.Empty,
            }, dialogID);
            var text = dialog?.CustomResult;
            if (text is null || (!acceptEmpty && string.IsNullOrWhiteSpace(text))) return null;
            return text.Length > maxLength ? text[..maxLength] : text;
        }
    }
}
