/*
 * Nothing arrives until SwitchTo attaches a root element. A key press first updates the Ctrl,
 * Shift and Alt properties and then goes to the view models. A wheel turn goes first to the
 * registered wheel processes and reaches the view models only when none of them handles it.
 * Injected events take their modifier state from the recorded event instead of from key presses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.TestAutomation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;

namespace Dental.Utils.Keyboard
{
    /// <summary>
    /// Routes the keyboard and the mouse wheel of the window's root element to the view models of
    /// the loaded views (the most recently loaded first, until one handles it) and keeps the state
    /// of the modifier keys. Test automation replays recorded events through InjectEvent.
    /// </summary>
    public class KeyboardController
    {
        /// <summary>
        /// Returning true means the turn is handled, and the view models then do not see it.
        /// </summary>
        public delegate bool MouseWheelProcess(bool ctrl, bool shift, bool alt, int delta, Point pt);

        public static KeyboardController Instance { get; } = new();

        /// <summary>
        /// Order matters: Dispatch walks this list from the end, so the wrapper registered last is
        /// asked first.
        /// </summary>
        private readonly List<IWrapper> _wrappers = new();
        /// <summary>
        /// Keyed by owner, so registering again with the same owner replaces that owner's earlier
        /// process.
        /// </summary>
        private readonly Dictionary<object, MouseWheelProcess> _mouseWheelProcesses = new();
        /// <summary>
        /// Null until SwitchTo is called with an element.
        /// </summary>
        private UIElement _root;

        public readonly Property<bool> Ctrl = new();
        public readonly Property<bool> Shift = new();
        public readonly Property<bool> Alt = new();

        private KeyboardController()
        {
        }

        public void Register(IWrapper wrapper)
        {
            // Dispatch copies the list under the same lock, so a view that registers during
            // dispatch does not change the array being walked.
            lock (_wrappers) _wrappers.Add(wrapper);
        }

        public void Unregister(IWrapper wrapper)
        {
            lock (_wrappers) _wrappers.Remove(wrapper);
        }

        public void RegisterMouseWheelProcess(object owner, MouseWheelProcess process)
        {
            lock (_mouseWheelProcesses) _mouseWheelProcesses[owner] = process;
        }

        /// <summary>Listens to the keys and the wheel of a new root element instead of the previous one.</summary>
        public void SwitchTo(UIElement root)
        {
            // Detaching first means that calling SwitchTo again with the same root still leaves a
            // single subscription per event.
            if (_root != null)
            {
                _root.KeyDown -= OnKeyDown;
                _root.KeyUp -= OnKeyUp;
                _root.PointerWheelChanged -= OnPointerWheelChanged;
            }

            _root = root;
            if (_root == null) return;
            _root.KeyDown += OnKeyDown;
            _root.KeyUp += OnKeyUp;
            _root.PointerWheelChanged += OnPointerWheelChanged;
        }

        /// <summary>
        /// Setting Handled stops the event from routing further up the element tree.
        /// </summary>
        private void OnKeyDown(object sender, KeyRoutedEventArgs e) => e.Handled = Key(true, e.Key);

        private void OnKeyUp(object sender, KeyRoutedEventArgs e) => e.Handled = Key(false, e.Key);

        private void OnPointerWheelChanged(object sender, PointerRoutedEventArgs e)
        {
            // The position is relative to the root, and the wheel processes receive it in those
            // coordinates.
            var point = e.GetCurrentPoint(_root);
            e.Handled = Wheel(point.Properties.MouseWheelDelta, point.Position);
        }

        /// <summary>A wheel turn reported by a view that handles the pointer itself.</summary>
        public bool ExternalMouseWheel(Point pt, int delta) => Wheel(delta, pt);

        public void InjectEvent(KeyboardEvent e)
        {
            SetModifiers(e.Ctrl, e.Shift, e.Alt);
            Dispatch(vm => e.UpOrDown ? vm.ProcessKeyDown(e.Key, e.Ctrl, e.Shift, e.Alt) : vm.ProcessKeyUp(e.Key, e.Ctrl, e.Shift, e.Alt));
        }

        public void InjectEvent(MouseWheelEvent e)
        {
            SetModifiers(e.Ctrl, e.Shift, e.Alt);
            Dispatch(vm => vm.ProcessMouseWheel(e.Delta, e.Ctrl, e.Shift, e.Alt));
        }

        public void InjectEvent(MouseScrollEvent e)
        {
            SetModifiers(e.Ctrl, e.Shift, e.Alt);
            // This event goes only to the wheel processes and is never offered to the view models.
            WheelProcesses(e.Ctrl, e.Shift, e.Alt, e.Delta, new Point(e.X, e.Y));
        }

        /// <summary>
        /// The modifier state is updated before the event is dispatched. For example, pressing
        /// LeftControl sets Ctrl to true and then sends ProcessKeyDown(LeftControl, true, …).
        /// Releasing it sets Ctrl to false and then sends ProcessKeyUp(LeftControl, false, …).
        /// </summary>
        private bool Key(bool down, VirtualKey key)
        {
            switch (key)
            {
                case VirtualKey.Control:
                case VirtualKey.LeftControl:
                case VirtualKey.RightControl:
                    Ctrl.Set(down);
                    break;
                case VirtualKey.Shift:
                case VirtualKey.LeftShift:
                case VirtualKey.RightShift:
                    Shift.Set(down);
                    break;
                case VirtualKey.Menu:
                case VirtualKey.LeftMenu:
                case VirtualKey.RightMenu:
                    Alt.Set(down);
                    break;
            }

            // The lambda captures these copies of the modifier values, not the properties
            // themselves.
            bool ctrl = Ctrl.Value, shift = Shift.Value, alt = Alt.Value;
            return Dispatch(vm => down ? vm.ProcessKeyDown(key, ctrl, shift, alt) : vm.ProcessKeyUp(key, ctrl, shift, alt));
        }

        private bool Wheel(int delta, Point pt)
        {
            bool ctrl = Ctrl.Value, shift = Shift.Value, alt = Alt.Value;
            // The || operator stops at the first true: a wheel process that handles the turn keeps
            // it from reaching any view model.
            return WheelProcesses(ctrl, shift, alt, delta, pt) || Dispatch(vm => vm.ProcessMouseWheel(delta, ctrl, shift, alt));
        }

        private bool WheelProcesses(bool ctrl, bool shift, bool alt, int delta, Point pt)
        {
            MouseWheelProcess[] processes;
            // Runs over a copy taken under the lock, in the dictionary's enumeration order. Any
            // stops at the first process that returns true.
            lock (_mouseWheelProcesses) processes = _mouseWheelProcesses.Values.ToArray();
            return processes.Any(p => p(ctrl, shift, alt, delta, pt));
        }

        private void SetModifiers(bool ctrl, bool shift, bool alt)
        {
            Ctrl.Set(ctrl);
            Shift.Set(shift);
            Alt.Set(alt);
        }

        /// <summary>Offers the event to the view models, the most recently loaded first; true once one handled it.</summary>
        private bool Dispatch(Func<IPropertyChanged, bool> process)
        {
            IWrapper[] wrappers;
            lock (_wrappers) wrappers = _wrappers.ToArray();
            for (var i = wrappers.Length - 1; i >= 0; i--)
            {
                // A wrapper whose Attachment is null is skipped.
                if (wrappers[i].Attachment is { } vm && process(vm)) return true;
            }
            return false;
        }
    }
}
