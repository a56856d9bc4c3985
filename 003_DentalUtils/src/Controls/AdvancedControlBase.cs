using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    public abstract class AdvancedControlBase : Control
    {
        public bool Hold
        {
            get => (bool)GetValue(HoldProperty);
            set => Set(HoldProperty, value);
        }
        
        public static readonly DependencyProperty HoldProperty = DependencyProperty.Register("Hold", typeof(bool), typeof(AdvancedControlBase), new PropertyMetadata(false));

        /// <summary>
        /// Enables <see cref="HoldOn"/> and <see cref="HoldOff"/>
        /// </summary>
        public static bool HoldOffFeature = true;
        
        /// <summary>
        /// In milliseconds: Hold clears 1.5 s after the last HoldOn unless a later HoldOn or a
        /// HoldOff comes first.
        /// </summary>
        public const int Timeout = 1500;
        
        public bool Set<T>(DependencyProperty property, T field)
        {
            // The cast fails if the property's stored type is not T.
            var value = (T)GetValue(property);

            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            SetValue(property, field);
            
            return true;
        }
        
        protected void HoldOff()
        {
            if (!HoldOffFeature)
            {
                return;
            }
            
            // Disable all others
            Interlocked.Increment(ref _eventID);

            Hold = false;
        }

        /// <summary>
        /// A part of the control lost focus: a drag or an edit ended without Enter, so the hold is
        /// released.
        /// </summary>
        protected void ProcessLossOfFocus()
        {
            HoldOff();
        }

        protected void HoldOn()
        {
            if (!HoldOffFeature)
            {
                return;
            }

            Hold = true;
            
            // Disable all previous others until they time out
            int match = Interlocked.Increment(ref _eventID);

            // Allow at most one of these to remain
            Task.Run(async () =>
            {
                await Task.Delay(Timeout);

                // Adding 0 gives an atomic read of the current ID.
                if (Interlocked.Add(ref _eventID, 0) == match)
                {
                    // Hold is a dependency property, so it must be cleared on the UI thread, not
                    // on the thread-pool thread.
                    AsyncTasks.RunInUINoWait(HoldOff);
                }
            });
        }

        private int _eventID;
    }
}
