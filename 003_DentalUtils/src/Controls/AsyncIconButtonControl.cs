/*
 * A Button that copies the state of an asynchronous operation, read from an AsyncButtonHelper,
 * into dependency properties for its template. Setting Helper hands the helper's Message,
 * SubMessage, InProgress and State to four ChangeResponse objects. Their callbacks set the
 * tooltip, SubLabel, InProgress, and State together with its icon and brush. The SubLabel and
 * DeleteCmd setters keep SubVisibility and DelVisibility in step. Their change callbacks send
 * values that were set straight on the dependency property back through those setters.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace Dental.Utils.Controls
{
    public class AsyncIconButtonControl : Button
    {
        public static readonly DependencyProperty IconPathProperty =
            DependencyProperty.Register("Icon", typeof(string), typeof(AsyncIconButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty InProgressProperty =
            DependencyProperty.Register("InProgress", typeof(bool), typeof(AsyncIconButtonControl), new PropertyMetadata(false));
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(EState), typeof(AsyncIconButtonControl), new PropertyMetadata(default(EState)));
        public static readonly DependencyProperty StateIconProperty =
            DependencyProperty.Register("StateIcon", typeof(string), typeof(AsyncIconButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty StateIconBrushProperty =
            DependencyProperty.Register("StateIconBrush", typeof(Brush), typeof(AsyncIconButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(AsyncIconButtonControl), new PropertyMetadata(TextWrapping.WrapWholeWords));

        /// <summary>
        /// XAML bindings call SetValue directly and skip the CLR setter. This callback re-enters
        /// SubLabel's setter so the visibility properties are recomputed, and the repeated SetValue
        /// carries an equal value.
        /// </summary>
        public static readonly DependencyProperty SubLabelProperty =
            DependencyProperty.Register("SubLabel", typeof(string), typeof(AsyncIconButtonControl), new PropertyMetadata(null, (o, args) =>
            {
                var cntrl = o as AsyncIconButtonControl;
                if (null == cntrl) return;
                cntrl.SubLabel = (string)args.NewValue;
            }));
        public static readonly DependencyProperty SubVisibilityProperty =
            DependencyProperty.Register("SubVisibility", typeof(Visibility), typeof(AsyncIconButtonControl), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty DelVisibilityProperty =
            DependencyProperty.Register("DelVisibility", typeof(Visibility), typeof(AsyncIconButtonControl), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty HelperProperty =
            DependencyProperty.Register("Helper", typeof(AsyncButtonHelper), typeof(AsyncIconButtonControl), new PropertyMetadata(null, (o, args) =>
            {
                var cntrl = o as AsyncIconButtonControl;
                if (null == cntrl) return;
                cntrl.Helper = (AsyncButtonHelper)args.NewValue;
            }));


        /// <summary>
        /// Static, so every instance shares it. The same converter returns an icon string or a
        /// brush, depending on the target type requested.
        /// </summary>
        static readonly StateIconConverter _converter1 = new StateIconConverter();
        /// <summary>
        /// Each of these watches one property of the current Helper and pushes its changes into
        /// this control.
        /// </summary>
        private readonly ChangeResponse<string> _messageResponse;
        private readonly ChangeResponse<string> _subMessageResponse;
        private readonly ChangeResponse<bool> _inProgressResponse;
        private readonly ChangeResponse<EState> _stateResponse;

        /// <summary>
        /// Icon content.
        /// </summary>
        /// 
        public string Icon
        {
            get { return (string)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }
        /// <summary>
        /// In progress state.
        /// </summary>
        /// 
        public bool InProgress
        {
            get { return (bool)GetValue(InProgressProperty); }
            set { SetValue(InProgressProperty, value); }
        }
        /// <summary>
        /// Operation state.
        /// </summary>
        /// 
        public EState State
        {
            get { return (EState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        /// <summary>
        /// Operation state icon.
        /// </summary>
        /// 
        public string StateIcon
        {
            get { return (string)GetValue(StateIconProperty); }
            set { SetValue(StateIconProperty, value); }
        }
        /// <summary>
        /// Operation state icon color.
        /// </summary>
        /// 
        public Brush StateIconBrush
        {
            get { return (Brush)GetValue(StateIconBrushProperty); }
            set { SetValue(StateIconBrushProperty, value); }
        }
        /// <summary>
        /// Icon text wrapping behavior.
        /// </summary>
        /// 
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }


        /// <summary>
        /// Sub label text.
        /// </summary>
        /// 
        public string SubLabel
        {
            get { return (string)GetValue(SubLabelProperty); }
            set
            {
                SetValue(SubLabelProperty, value);
                // Text that is empty or only whitespace collapses the sub label.
                SubVisibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
                // The delete image needs both a delete command and a non-blank sub label. The
                // DeleteCmd setter applies the same rule, so either order of assignment ends in
                // the same state. For example, SubLabel "x" with no command gives Collapsed, and
                // then setting DeleteCmd gives Visible.
                DelVisibility = DeleteCmd == null || string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Sub label visibility.
        /// </summary>
        /// 
        public Visibility SubVisibility
        {
            get { return (Visibility)GetValue(SubVisibilityProperty); }
            set { SetValue(SubVisibilityProperty, value); }
        }
        /// <summary>
        /// Delete image visibility.
        /// </summary>
        /// 
        public Visibility DelVisibility
        {
            get { return (Visibility)GetValue(DelVisibilityProperty); }
            set { SetValue(DelVisibilityProperty, value); }
        }

        /// <summary>
        /// An object containing info about state of the asynchronous operation of ViewModel.
        /// </summary>
        /// 
        public AsyncButtonHelper? Helper
        {
            get { return (AsyncButtonHelper?)GetValue(HelperProperty); }
            set
            {
                var current = Helper;
                // Assigning the helper that is already set does nothing, so the responses are not
                // switched again.
                if (current == value) return;
                if (current != null)
                {
                    // Drops the old helper's delete command before the new one is attached. When
                    // the new value is null, DeleteCmd stays cleared and DelVisibility collapses.
                    DeleteCmd = null;
                }
                SetValue(HelperProperty, value);
                // A null helper passes null to every response.
                _messageResponse.Switch(value?.Message);
                _subMessageResponse.Switch(value?.SubMessage);
                _inProgressResponse.Switch(value?.InProgress);
                _stateResponse.Switch(value?.State);

                if (value != null)
                {
                    DeleteCmd = value.DeleteCmd;
                }
            }
        }

        public AsyncIconButtonControl()
        {
            // Each callback receives the observed property and reads its current ReadonlyValue.
            _messageResponse = new ChangeResponse<string>(p =>
            {
                ToolTipService.SetToolTip(this, p.ReadonlyValue);
            }, true);
            _subMessageResponse = new ChangeResponse<string>(p =>
            {
                // Using the SubLabel setter instead of SetValue also updates both visibility
                // properties.
                SubLabel = p.ReadonlyValue;
            }, true);
            _inProgressResponse = new ChangeResponse<bool>(p =>
            {
                InProgress = p.ReadonlyValue;
            }, true);
            _stateResponse = new ChangeResponse<EState>(p =>
            {
                var state = p.ReadonlyValue;
                State = state;
                // The state is converted twice: once to an icon string and once to a brush for its
                // color.
                StateIcon = (string)_converter1.Convert(state, typeof(string), null, null);
                StateIconBrush = (Brush)_converter1.Convert(state, typeof(Brush), null, null);
            }, true);
        }



        public static readonly DependencyProperty DeleteCmdProperty =
            DependencyProperty.Register("DeleteCmd", typeof(IRelayCommand), typeof(AsyncIconButtonControl), new PropertyMetadata(null, (o, args) =>
            {
                var cntrl = o as AsyncIconButtonControl;
                if (null == cntrl) return;
                cntrl.DeleteCmd = (IRelayCommand)args.NewValue;
            }));
        /// <summary>
        /// Delete command.
        /// </summary>
        /// 
        public IRelayCommand? DeleteCmd
        {
            get { return (IRelayCommand)GetValue(DeleteCmdProperty); }
            set
            {
                SetValue(DeleteCmdProperty, value);
                DelVisibility = value == null || string.IsNullOrWhiteSpace(SubLabel) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

    }
}
