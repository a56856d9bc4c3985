using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Typed User Control with typed view model
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class TypedUserControl<T> : UserControl, ITypedUITemplate where T : class, IPropertyChanged
    {
        /// <summary>
        /// View model
        /// </summary>
        public static readonly DependencyProperty TypedDataContextProperty =
            DependencyProperty.Register(nameof(TypedDataContext), typeof(T), typeof(TypedUserControl<T>),
                new PropertyMetadata(default(TypedUserControl<T>), (o, args) =>
                {
                    // Changes on objects that are not typed user controls are ignored.
                    if (!(o is TypedUserControl<T> control))
                        return;
                    // Routes property changes through the setter so DataContext follows; the
                    // equality check in Set ends the round trip.
                    control.TypedDataContext = args.NewValue as T;
                }));

        static TypedUserControl()
        {
            // Forces Wrapper<T> static setup to run before the first control of this view-model
            // type is constructed.
            _ = Wrapper<T>.DefaultInstance;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="init">Whether to init VM on first start</param>
        /// <param name="initOnSwitch">Whether to init VM every time page is opened</param>
        protected TypedUserControl(bool init = false, bool initOnSwitch = false)
        {
            // XAML is loaded before any view model is assigned.
            InitComponents();
            T dvm = DefaultVM;
            try
            {
                // A constructed view model overrides DefaultVM; on failure the error is logged and
                // DefaultVM stays.
                if (ConstructNewVM)
                    dvm = (T) Activator.CreateInstance(typeof(T));
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
            Data = new Wrapper<T>(this,
                OnDataContextChanged,
                init,
                initOnSwitch, dvm);
            // Assigning the property triggers the callback, which also sets DataContext through
            // the setter.
            Set(TypedDataContextProperty, dvm);
        }

        /// <summary>
        /// Do initialization
        /// </summary>
        protected abstract void InitComponents();

        /// <summary>
        /// Data storage
        /// </summary>
        public Wrapper<T> Data { get; }

        /// <summary>
        /// Typed view model
        /// </summary>
        public T TypedDataContext
        {
            get => (T) GetValue(TypedDataContextProperty);
            set
            {
                // Assigned unconditionally so untyped bindings always match the typed view model.
                DataContext = value;
                Set(TypedDataContextProperty, value);
            }
        }

        /// <summary>
        /// Sets property value
        /// </summary>
        /// <typeparam name="TIn"></typeparam>
        /// <param name="property"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        protected bool Set<TIn>(DependencyProperty property, TIn field)
        {
            // Returns false without setting when the value equals the current one.
            TIn oldValue = (TIn) GetValue(property);
            if (System.Collections.Generic.EqualityComparer<TIn>.Default.Equals(field, oldValue)) return false;
            SetValue(property, field);
            return true;
        }

        /// <summary>
        /// Whether to construct a new VM on creation
        /// </summary>
        protected virtual bool ConstructNewVM => false;


        /// <summary>
        /// The default vm
        /// </summary>
        protected virtual T DefaultVM => null;

        /// <summary>
        /// Executes when the entity is changed
        /// </summary>
        /// <param name="vm"></param>
        protected virtual void OnDataContextChanged(T vm)
        {
        }
    }
}
