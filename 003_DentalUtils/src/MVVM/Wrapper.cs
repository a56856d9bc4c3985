/*
 * Connects a FrameworkElement's DataContext to a typed view model and publishes it as Entity; any
 * context that is not a T is replaced by a shared default instance. The first sync runs in the
 * constructor, and every later DataContextChanged is queued to the UI thread. TriggerChange
 * subscribes to the new instance's BeforeDisposal and registers it with the refresh dispatcher
 * when it supports refreshing. It can start async initialization, then raises Entity and
 * SourceType changes while InContextChange is set, and finally calls the optional action. When a
 * view model that is the data context of a current page is about to be disposed, the wrapper falls
 * back to the default instance. Loaded and Unloaded add and remove the wrapper from the keyboard
 * controller.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Pages;

namespace Dental.Utils.MVVM
{
    public class Wrapper<T> : WrapperBase, IWrapper
        where T : class, IPropertyChanged
    {
        private readonly Action<T> _action;
        /// <summary>
        /// Obtained once per T from AllWrappers in the static constructor, and used whenever the
        /// context is not a T.
        /// </summary>
        public static readonly T DefaultInstance;
        /// <summary>
        /// Stops a re-notification for the same instance from recursing when a listener triggers
        /// TriggerChange again.
        /// </summary>
        private bool _samenessReEntry;

        private Wrapper(Action<T> action = null)
        {
            _action = action;
            Translator.Instance.Add(this);
        }

        public IPropertyChanged Attachment { get; private set; }

        static Wrapper()
        {
            var dinst = AllWrappers.Instance.GetOrCreateDefault<T>();

            DefaultInstance = dinst;
        }

        public bool InitOnSwitch { get; protected set; }

        public T Entity { get; private set; }

        public Type SourceType { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void TriggerChange(object newCtx)
        {
            var inst = newCtx as T;
            // Null and contexts of any other type both fall back to DefaultInstance.
            inst ??= DefaultInstance;

            // If the instance is unchanged, the notifications are raised again but nothing is
            // resubscribed or re-registered and the action is not called.
            if (Entity == inst)
            {
                if (_samenessReEntry) return;
                try
                {
                    _samenessReEntry = true;

                    if (inst is not null) inst.InContextChange = true;
                    OnPropertyChanged(nameof(Entity));
                    OnPropertyChanged(nameof(SourceType));
                }
                catch(Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
                finally
                {
                    if(inst is not null) inst.InContextChange = false;
                    _samenessReEntry = false;
                }

                return;
            }

            // This subscription is removed again in OnCastOnBeforeDisposal.
            if (inst is ViewModelBase vmb)
                vmb.BeforeDisposal += OnCastOnBeforeDisposal;

            Attachment = inst;
            Entity     = inst;
            SourceType = typeof(T);

            if (inst is IRefresh r)
                RefreshDispatcher.Instance.Add(r);
            if (inst is IRefreshAsync ra)
                RefreshDispatcher.Instance.Add(ra);

            // With initOnSwitch, every switch to a new instance starts its async initialization.
            if (InitOnSwitch)
                (Entity as ViewModels.AsyncInitViewModel)?.AsyncInitializeCommand?.Execute(null);

            try
            {
                // InContextChange stays true only while the notifications run; the finally block
                // resets it even if a listener throws.
                if (inst is not null) inst.InContextChange = true;
                OnPropertyChanged(nameof(Entity));
                OnPropertyChanged(nameof(SourceType));
            }
            catch(Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
            finally
            {
                if(inst is not null) inst.InContextChange = false;
            }

            // Runs after the notifications, including when the entity is the default instance.
            _action?.Invoke(inst);
        }

        private void CheckIfDataContext(object o, ref bool isDataContext)
        {
            isDataContext = SmartNavigator.IsDataContextOfCurrentPages(o);
        }

        private void OnCastOnBeforeDisposal(object sender, EventArgs args)
        {
            // Unsubscribes first, so this handler acts at most once for each subscription.
            if (sender is ViewModelBase vmb)
                vmb.BeforeDisposal -= OnCastOnBeforeDisposal;

            bool isDataContext = false;

            CheckIfDataContext(sender, ref isDataContext);

            // View models that are not the data context of a current page are ignored.
            if (!isDataContext)
                return;

            AsyncTasks.RunInUINoWait(()=>
            {
                try
                {
                    // Checked on the UI thread, so a wrapper that has already moved on to another
                    // entity is left as it is.
                    if (ReferenceEquals(sender, Entity))
                        TriggerChange(null);
                }
                catch(Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
            });
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void TriggerTranslationHook()
        {
            OnPropertyChanged(nameof(SourceType));
        }

        public Wrapper(FrameworkElement element, 
                       Action<T> action = null,
                       bool init = false,
                       bool initOnSwitch = false,
                       T useInstance = null) : this(action)
        {
            // useInstance replaces the element's DataContext before the first sync, so the wrapper
            // starts with that instance.
            if(useInstance is not null)
                element.DataContext = useInstance;

            InitOnSwitch = initOnSwitch;
            AttachedTo = element;
            _action = action;
            // The initial sync runs synchronously, unlike later changes, which are queued.
            TriggerChange(element.DataContext);

            element.DataContextChanged += Element_DataContextChanged;
            Themer.Instance.Add(element);

            element.Loaded += (sender, args) =>
            {
                Keyboard.KeyboardController.Instance.Register(this);
                // Runs on every Loaded event, so an element that is loaded again starts
                // initialization again.
                if (init)
                    (Entity as ViewModels.AsyncInitViewModel)?.AsyncInitializeCommand?.Execute(null);

                // A title-bar view model receives the element named AppTitleBar, or null if the
                // element has none.
                if (Entity is CustomTitleBarContent ctbc)
                    ctbc.ActualTitleBar.Set(element.FindName("AppTitleBar") as FrameworkElement,
                                            false, true, true);
            };

            element.Unloaded += (sender, args) =>
            {
                Keyboard.KeyboardController.Instance.Unregister(this);
            };
        }

        public FrameworkElement AttachedTo { get; }

        private void Element_DataContextChanged(FrameworkElement sender,
                                                DataContextChangedEventArgs args)
        {
            // The change is queued to the UI thread rather than handled inline.
            AsyncTasks.RunInUINoWait(()=> TriggerChange(args.NewValue));
        }
    }

    public class WrapperBase
    {
    }
}
