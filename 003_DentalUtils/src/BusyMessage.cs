/*
 * Keeps a shared list of busy regions and derives two screen states from it. A region with a
 * non-empty message adds itself to the list when it is constructed and removes itself when
 * disposed. Each change calls UpdateBusyScreens, which sets IsShown and the Message property from
 * the latest matching regions. IsShown controls FullLockScreenLock and raises IsShownChanged.
 * SoftLockScreen is separate: callers set it directly, it is guarded by its own lock, and it
 * controls SoftLockScreenLock. A region with an empty message is never registered, so disposing it
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Nito.AsyncEx;

using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using System.Diagnostics.CodeAnalysis;

namespace Dental.Utils
{
    public static class BusyMessage
    {
        /// <summary>
        /// Lock that can be waited on in order to wait for the fullscreen lock to be released,
        /// if set within a manual reset event.
        /// </summary>
        public static readonly AsyncManualResetEvent FullLockScreenLock = new AsyncManualResetEvent(true);

        /// <summary>
        /// Lock that can be waited on in order to wait for the softscreen lock to be released,
        /// if set within a manual reset event.
        /// </summary>
        public static readonly AsyncManualResetEvent SoftLockScreenLock = new AsyncManualResetEvent(true);

        /// <summary>
        /// Registration order matters, because the most recently added matching region supplies the
        /// message. Access is guarded by locking on this list itself.
        /// </summary>
        private static readonly List<IRegion> Regions = new List<IRegion>();

        /// <summary>
        /// Guards only the soft-lock flag; the region list uses its own lock.
        /// </summary>
        private static readonly object Lock = new object();

        public static readonly Property<string> Message = new Property<string>();

        private static void UpdateBusyScreens()
        {
            // Example: with regions [A "Loading", B "Saving" with requireNoUILock], msg is
            // "Loading" and softMsg is "Saving". The full screen shows, and the displayed message
            // comes from B.
            string msg, softMsg;
            lock (Regions)
            {
                // Regions that require no UI lock are skipped here, so they can never turn the
                // full screen on.
                msg = Regions.LastOrDefault(i => !i.RequireNoUILock)?.Message ?? string.Empty;
                softMsg = Regions.LastOrDefault(i => !string.IsNullOrEmpty(i.Message))?.Message ?? string.Empty;

                // This runs inside the lock, so calls racing from several threads apply their
                // results in the order they read the regions.
                IsShown = !string.IsNullOrEmpty(msg);

                // The message comes from any region, including those that only need the soft
                // display.
                Message.Set(softMsg, false, true, true);
            }
        }

        public static void HideAll()
        {
            lock (Regions)
            {
                // Dispose removes the region from this list, so the loop runs over a copy. The
                // nested lock in Dispose succeeds because the monitor is re-entrant on the same
                // thread.
                foreach (var r in Regions.ToArray())
                {
                    r.Dispose();
                }
                // Removes anything Dispose left behind. After this the list is empty, and the
                // following update clears IsShown and Message.
                Regions.Clear();
            }

            UpdateBusyScreens();
        }
        
        public class Region : IRegion
        {
            private readonly string _message;
            private readonly bool _requireNoUILock;

            /// <summary>
            /// Registering in the constructor lets a using block cover exactly the busy span. An
            /// empty or null message leaves the region inert.
            /// </summary>
            public Region(string message, bool requireNoUILock = false)
            {
                _message = message;
                _requireNoUILock = requireNoUILock;

                if (string.IsNullOrEmpty(_message))
                {
                    return;
                }

                lock (Regions)
                {
                    Regions.Add(this);
                }
                UpdateBusyScreens();
            }

            public string Message => _message;

            public bool RequireNoUILock => _requireNoUILock;

            public void Dispose()
            {
                // Mirrors the constructor check, so a region that was never added is not looked up
                // or removed.
                if (string.IsNullOrEmpty(_message))
                {
                    return;
                }

                lock (Regions)
                {
                    Regions.Remove(this);
                }
                UpdateBusyScreens();
            }
        }

        public class RegionByResource : IRegion
        {
            private readonly string _message;
            private readonly bool _requireNoUILock;

            public RegionByResource([StringSyntax(StringSyntaxAttribute.CompositeFormat)] string resource, 
                bool requireNoUILock = false)
            {
                _requireNoUILock = requireNoUILock;
               
                // A null or empty key gives a null message, so the region is not registered.
                _message = String.IsNullOrEmpty(resource) ? null : Resources.GetString(resource);
                // When the lookup returns an empty string, the key itself becomes the message.
                if (_message == string.Empty)
                {
                    _message = resource;
                }

                if (string.IsNullOrEmpty(_message))
                {
                    return;
                }

                lock (Regions)
                {
                    Regions.Add(this);
                }
                UpdateBusyScreens();
            }

            /// <summary>
            /// Construct a busy region with a
            /// format string that will be looked up in the resource files.
            /// </summary>
            /// <param name="format"> Format string for the message</param>
            /// <param name="values">Values to be inserted into the message</param>
            public RegionByResource([StringSyntax(StringSyntaxAttribute.CompositeFormat)] string format,
                params object[] values)
            {
                _requireNoUILock = false;

                // This is the "format": message after resource lookup but before format application
                var resource = String.IsNullOrEmpty(format) ? null : Resources.GetString(format);
                // Example: if the lookup of "Saving {0}" returns an empty string, the key is used
                // as the format, and values ["plan"] give "Saving plan".
                if (resource == string.Empty)
                {
                    resource = format;
                }

                // Formatting happens once, here; the text does not change after construction.
                _message = resource == null ? null : string.Format(resource, values);

                if (string.IsNullOrEmpty(_message))
                {
                    return;
                }

                lock (Regions)
                {
                    Regions.Add(this);
                }
                UpdateBusyScreens();
            }

            public string Message => _message;

            public bool RequireNoUILock => _requireNoUILock;

            [SuppressMessage("Style", "IDE0019:Use pattern matching")]
            public void Dispose()
            {
                if (string.IsNullOrEmpty(_message))
                {
                    return;
                }

                lock (Regions)
                {
                    Regions.Remove(this);
                }
                UpdateBusyScreens();
            }
        }

        public interface IRegion : IDisposable
        {
            string Message { get; }

            bool RequireNoUILock { get; }
        }

        #region full

        /// <summary>
        /// Written only through the private setter, which UpdateBusyScreens calls while holding the
        /// region lock.
        /// </summary>
        private static bool _isShown = false;

        public static bool IsShown
        {
            get { return _isShown; }
            private set
            {
                // Skipping unchanged values avoids repeated Reset/Set calls and duplicate
                // IsShownChanged events.
                if (_isShown == value)
                {
                    return;
                }

                _isShown = value;

                if (_isShown)
                {
                    // The event starts in the set state; resetting it makes waiters on
                    // FullLockScreenLock block until the screen is hidden again.
                    FullLockScreenLock.Reset();
                }
                else
                {
                    FullLockScreenLock.Set();
                }
                // Handlers run synchronously on the calling thread, still inside the region lock,
                // with a null sender.
                OnIsShownChanged();
            }
        }

        public static event EventHandler IsShownChanged;
        private static void OnIsShownChanged()
        {
            IsShownChanged?.Invoke(null, EventArgs.Empty);
        }

        #endregion full

        #region soft

        private static bool _softLockScreen = false;

        public static bool SoftLockScreen
        {
            get
            {
                lock (Lock)
                {
                    return _softLockScreen;
                }
            }
            set
            {
                lock (Lock)
                {
                    // Assigning the current value again raises no event and leaves
                    // SoftLockScreenLock untouched.
                    if (value == _softLockScreen)
                    {
                        // Nothing changed
                        return;
                    }
                    _softLockScreen = value;

                    if (_softLockScreen)
                    {
                        SoftLockScreenLock.Reset();
                    }
                    else
                    {
                        SoftLockScreenLock.Set();
                    }
                    // Raised while Lock is held, so handlers that read SoftLockScreen on the same
                    // thread re-enter the lock without blocking.
                    OnSoftLockScreenChanged();
                }
            }
        }

        public static event EventHandler SoftLockScreenChanged;
        private static void OnSoftLockScreenChanged()
        {
            SoftLockScreenChanged?.Invoke(null, EventArgs.Empty);
        }

        #endregion soft
    }
}
