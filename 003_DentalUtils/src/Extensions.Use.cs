using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;

namespace Dental.Utils
{
    public static partial class Extensions
    {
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
