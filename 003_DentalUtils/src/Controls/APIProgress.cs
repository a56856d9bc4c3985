/*
 * Keeps open progress regions in a shared list and publishes the status of the newest one still
 * open. Creating a Region adds it and disposing it removes it, and each change passes the last
 * entry's title, message, success and toast flag to Show. Show updates IsShown, sets the Message
 * property and raises UpdateMessage. Status stored on a Region is only read at the next such
 * refresh.
 */
using Dental.Utils.Messages;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.Controls
{
    public static class APIProgress
    {
        private static bool _isShown = false;

        public static readonly Property<string> Message = new();

        /// <summary>
        /// Kept in creation order, so the last element is the one published. Every access locks
        /// this list.
        /// </summary>
        private static readonly List<IRegion> Locks = [];

        private interface IRegion : IDisposable
        {
            string Message { get; }
            string Title { get; }
            bool Success { get; }
            bool SendToastNotification { get; }
        }


        public class Region : IRegion
        {
            private string _message;
            private string _title;
            private bool _success;
            private bool _sendToastNotification;

            public Region(string title)
            {
                var n = Resources.GetString(title);
                this._title = n;
                lock (Locks)
                {
                    Locks.Add(this);
                }
                UpdateBusyScreens();
            }

            public string Message { get => _message; }
            public string Title { get => _title; }
            public bool Success { get => _success; }
            public bool SendToastNotification => _sendToastNotification;

            /// <summary>
            /// Title and message both go through Resources.GetString, and success is true only for
            /// EResult.Success. The values are stored but not published until UpdateBusyScreens
            /// next runs.
            /// </summary>
            public void SetStatus(EResult result, string title, string message, bool toastNotification = true)
            {
                _title = Resources.GetString(title);
                _success = result == EResult.Success;
                _message = Resources.GetString(message);
                _sendToastNotification = toastNotification;

            }
            public void SetStatus(IPortalResult result, string title, string message, bool toastNotification = true)
            {
                SetStatus(result.ServerResult, title, message, toastNotification);
            }

            /// <summary>
            /// Unlike the EResult overload, this stores the message as given, without
            /// Resources.GetString.
            /// </summary>
            public void SetStatus(bool success, string title, string message, bool toastNotification = true)
            {
                _title = Resources.GetString(title);
                _success = success;
                _message = message;
                _sendToastNotification = toastNotification;

            }

            /// <summary>
            /// If the region opened before this one is still open, it becomes the published one
            /// after removal.
            /// </summary>
            public void Dispose()
            {
                lock (Locks)
                {
                    Locks.Remove(this);
                }
                UpdateBusyScreens();
            }
        }

        private static void UpdateBusyScreens()
        {
            IRegion? l;
            // Only the lookup is locked, so handlers raised by Show run outside the lock. With an
            // empty list every value falls back to "" or false.
            lock (Locks)
            {
                l = Locks.LastOrDefault();
            }
            var message = l?.Message ?? "";
            bool success = l?.Success ?? false;
            var t = l?.Title ?? "";
            Show(null, message, success, t, l?.SendToastNotification ?? false);
        }


        public static void HideAll()
        {
            // Takes a snapshot and clears the list under the lock, then disposes outside it. Each
            // Dispose finds its region already removed and only refreshes, and the final refresh
            // publishes the empty state.
            IRegion[] copy;
            lock(Locks)
            {
                copy = Locks.ToArray();
                Locks.Clear();
            }
            foreach(var r in copy)
            {
                r.Dispose();
            }
            UpdateBusyScreens();
        }

        public static event EventHandler<UIMessage>? UpdateMessage;
        private static void Show(object? sender, string message, bool success, string title, bool toastNotification)
        {
            // True only when both strings are non-empty. A new Region has a title but a null
            // message, which becomes "", so IsShown stays false.
            IsShown = !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(message);
            Message.Set(title);

            UpdateMessage?.Invoke(sender, new UIMessage { Message = message, Success = success, Title = title, ShowToastNotification = toastNotification });
        }
        public static bool IsShown
        {
            get => _isShown; private set
            {
                // IsShownChanged fires only on a real change, so repeated refreshes with the same
                // visibility raise nothing.
                if (_isShown == value)
                    return;
                _isShown = value;
                OnIsShownChanged();
            }
        }

        public static event EventHandler? IsShownChanged;
        static void OnIsShownChanged()
        {
            IsShownChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
