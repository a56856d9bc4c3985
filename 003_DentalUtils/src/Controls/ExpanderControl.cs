/*
 * A header-and-content control that shows and hides its content by switching between the
 * template's "Expanded" and "Collapsed" visual states. OnApplyTemplate looks up the parts by name,
 * wires the toggle button and sets the starting state from Default. After that, the toggle button
 * or any write to IsExpanded leads to ChangeVisualState. Content becomes visible as soon as the
 * control expands. On collapse, it is hidden only when the Collapsed storyboard completes, so that
 * animation can play against visible content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using System;

namespace Dental.Utils.Controls
{
    public sealed class ExpanderControl : Control
    {
        public ExpanderControl()
        {
            DefaultStyleKey = typeof(ExpanderControl);
        }

        public object HeaderContent
        {
            get { return (object)GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public EDefaultMode Default
        {
            get { return (EDefaultMode)GetValue(DefaultProperty); }
            set { SetValue(DefaultProperty, value); }
        }

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(Object), typeof(ExpanderControl), null);

        /// <summary>
        /// The change callback runs on every change of IsExpanded, whether from code, a binding or
        /// the toggle button, and moves the control to the matching visual state.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
                        DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpanderControl),
                new PropertyMetadata(false, (o, args) =>
                {
                    var control = o as ExpanderControl;
                    if (null == control)
                    {
                        return;
                    }

                    control.IsExpanded = (bool)args.NewValue;
                    control.ChangeVisualState();
                }));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(Object), typeof(ExpanderControl), null);
        /// <summary>
        /// Default is read only in OnApplyTemplate, so changing it after the template is applied
        /// does not change the current state.
        /// </summary>
        public static readonly DependencyProperty DefaultProperty = DependencyProperty.Register("Default", typeof(EDefaultMode), typeof(ExpanderControl), new PropertyMetadata(EDefaultMode.Collapsed));

        public enum EDefaultMode
        {
            Expanded,
            Collapsed
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var expandButton = GetTemplateChild("ExpandCollapseButton") as ToggleButton;
            if (expandButton != null)
            {
                // Flips IsExpanded and then writes the new value back into the button's IsChecked.
                // This keeps the button's checked look matching the expanded state, even when
                // IsExpanded was changed elsewhere.
                expandButton.Click += (sender, e) =>
                {
                    IsExpanded = !IsExpanded;
                    expandButton.IsChecked = IsExpanded;
                    ChangeVisualState();
                };
            }

            _contentElement = GetTemplateChild("Content") as FrameworkElement;
            if (_contentElement != null)
            {
                // Collapsed start hides the content at once rather than waiting for a storyboard,
                // so nothing flashes before the first layout. IsExpanded is left at its false
                // default.
                if (Default == EDefaultMode.Collapsed)
                {
                    _contentElement.Visibility = Visibility.Collapsed;
                    VisualStateManager.GoToState(this as Control, "Collapsed", true);
                }
                else if (Default == EDefaultMode.Expanded)
                {
                    // Expanded start also sets IsExpanded, so the first toggle click flips it to
                    // false and collapses the control.
                    IsExpanded = true;
                    _contentElement.Visibility = Visibility.Visible;
                    VisualStateManager.GoToState(this as Control, "Expanded", true);
                }
                _collapsedState = GetTemplateChild("Collapsed") as VisualState;
                if (_collapsedState != null && _collapsedState.Storyboard != null)
                {
                    // Visibility is only collapsed here, after the animation ends, so the
                    // Collapsed transition can animate content that is still visible. If the
                    // template's Collapsed state has no storyboard, this handler is not attached.
                    _collapsedState.Storyboard.Completed += (sender, e) =>
                    {
                        _contentElement.Visibility = Visibility.Collapsed;
                    };
                }
            }
        }

        /// <summary>
        /// Expanding makes the content visible before starting the Expanded transition, so the
        /// animation has something to show. Collapsing only starts the transition and leaves hiding
        /// to the storyboard handler.
        /// </summary>
        private void ChangeVisualState()
        {
            if (IsExpanded)
            {
                if (_contentElement != null)
                {
                    _contentElement.Visibility = Visibility.Visible;
                }
                VisualStateManager.GoToState(this as Control, "Expanded", true);
            }
            else
            {
                VisualStateManager.GoToState(this as Control, "Collapsed", true);
            }
        }

        private VisualState _collapsedState;
        private FrameworkElement _contentElement;
    }
}
