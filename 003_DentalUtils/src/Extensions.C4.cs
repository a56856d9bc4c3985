using System.Collections.Generic;
using System.Globalization;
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
        /// The resource text for a history entry, filled with the numeric values first and the texts
        /// after them: with values [2.5] and texts ["Upper jaw"], "{0} mm on {1}" gives
        /// "2.5 mm on Upper jaw". Values show at most two decimals.
        /// </summary>
        public static string FormatResourceStringWithValues(this string resourceKey, IEnumerable<float>? values = null, params string[]? texts)
        {
            IEnumerable<object> numbers = (values ?? Enumerable.Empty<float>()).Select(v => (object)v.ToString("0.##", CultureInfo.CurrentCulture));
            return Resources.GetString(resourceKey, numbers.Concat(texts ?? []).ToArray());
        }

        /// <summary>Runs the action while holding the lock object.</summary>
        public static void Use(this object lockObject, System.Action action)
        {
            lock (lockObject) action();
        }

        /// <summary>Computes the result while holding the lock object.</summary>
        public static T Use<T>(this object lockObject, System.Func<T> func)
        {
            lock (lockObject) return func();
        }
    
        /// <summary>
        /// Asks for a text in a dialog whose field starts with defaultText; OK is the primary
        /// button and cancelText the secondary one. Gives null on cancel, and also for an empty
        /// entry unless allowEmpty; a longer entry is cut to maxLength.
        /// </summary>
        public static async Task<string?> AcceleratedTextInputAsync(this DialogID dialogID, string title, string message, string cancelText,
            string header, int maxLength, string defaultText, bool allowEmpty = true)
        {
            var (result, _) = await AsyncTasks.ShowDialogReturnResultAsync(() => new ContentDialogTextField
            {
                Title = title,
                Message = message,
                SecondaryButtonText = cancelText,
                RequestedTheme = Themer.Instance.GetAppTheme(),
                TextFieldHeader = header,
                TextFieldValue = defaultText
            }, d => d.CustomResult, dialogID);

            if (result is null || (!allowEmpty && result.Length == 0)) return null;
            return result.Length > maxLength ? result[..maxLength] : result;
        }
    }
}
