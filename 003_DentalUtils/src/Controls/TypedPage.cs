using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Models;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Page with typed view model
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class TypedPage<T> : Page, ITypedUITemplate where T : class, IPropertyChanged
    {
        /// <summary>
        /// View model
        /// </summary>
        public static readonly DependencyProperty TypedDataContextProperty =
            DependencyProperty.Register(nameof(TypedDataContext), typeof(T), typeof(TypedPage<T>), new PropertyMetadata(default(TypedPage<T>), (o, args) =>
            {
                // The callback can fire for any object this property is set on; anything that is
                // not a typed page is ignored.
                if (!(o is TypedPage<T> page))
                    return;
                // Routes dependency-property changes back through the setter so DataContext stays
                // in step; the setter's equality check stops the recursion once the value matches.
                page.TypedDataContext = args.NewValue as T;
            }));

        static TypedPage()
        {
            // Touching the default instance forces Wrapper<T> static setup to run once per
            // view-model type before any page of that type is built.
            _ = Wrapper<T>.DefaultInstance;
        }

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
                // DataContext is assigned even when the value is unchanged, so plain bindings
                // always see the typed view model.
                DataContext = value;
                Set(TypedDataContextProperty, value);
            }
        }

        /// <summary>
        /// Sets property
        /// </summary>
        /// <typeparam name="TIn"></typeparam>
        /// <param name="property"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        protected bool Set<TIn>(DependencyProperty property, TIn field)
        {
            // Returns false and leaves the property untouched when the new value equals the
            // current one under the default comparer for TIn.
            TIn oldValue = (TIn) GetValue(property);
            if (System.Collections.Generic.EqualityComparer<TIn>.Default.Equals(field, oldValue)) return false;
            SetValue(property, field);
            return true;
        }

        /// <summary>
        /// Navigate To Parameter VM
        /// </summary>
        protected bool NavigateToParameterVM { get; set; }

        /// <summary>
        /// Navigate To New VM
        /// </summary>
        protected bool NavigateToNewVM { get; set; }

        /// <summary>
        /// Ensure VM On Navigation
        /// </summary>
        protected bool EnsureVMOnNavigation { get; set; }

        /// <summary>
        /// Whether to construct a new VM on creation
        /// </summary>
        protected virtual bool ConstructNewVM => false;

        /// <summary>
        /// Builds a view model through its parameterless constructor; a type without one throws
        /// here, which is only logged, and the page keeps its previous view model.
        /// </summary>
        private void SetNewInstance()
        {
            try
            {
                var vm = (T) Activator.CreateInstance(typeof(T));
                TypedDataContext = vm;
                // Async initialisation runs on the thread pool without being awaited, so the page
                // is shown before it completes and its exceptions are not observed here.
                if (vm is AsyncInitViewModel asyncVM)
                    Task.Run(() => asyncVM.PublicInitializeAsync());
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A parameter of type T wins; a new instance is made only when the parameter is
            // missing or of another type and NavigateToNewVM is set.
            if (NavigateToParameterVM)
            {
                if (e.Parameter is T vm)
                {
                    TypedDataContext = vm;
                    if (vm is AsyncInitViewModel asyncVM)
                        Task.Run(() => asyncVM.PublicInitializeAsync());
                }
                else if (NavigateToNewVM)
                    SetNewInstance();
            }
            else if (NavigateToNewVM)
                SetNewInstance();

            // Runs after the choices above, so it only fills in a view model when none of them
            // produced one.
            if (EnsureVMOnNavigation && Data.Entity is null)
                SetNewInstance();

            (Data.Entity as IOnNavigatedTo)?.NavigatedToCmd.Execute(e.Parameter);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="init">Whether to init VM on first start</param>
        /// <param name="initOnSwitch">Whether to init VM every time page is opened</param>
        protected TypedPage(bool init = false, bool initOnSwitch = false)
        {
            // Components are initialised before the view model is chosen, so XAML is loaded before
            // the first DataContext assignment.
            InitComponents();
            T dvm = DefaultVM;
            try
            {
                // When set, a freshly constructed view model replaces DefaultVM; if construction
                // fails the error is logged and DefaultVM is kept.
                if (ConstructNewVM)
                    dvm = (T) Activator.CreateInstance(typeof(T));
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
            Data = new Wrapper<T>(this,
                (Action<T>) OnDataContextChanged,
                init,
                initOnSwitch, dvm);
            // Sets only the dependency property here, not DataContext; the property callback then
            // assigns DataContext through the setter.
            Set(TypedDataContextProperty, dvm);
        }

        /// <summary>
        /// Do InitializeComponent()
        /// </summary>
        protected abstract void InitComponents();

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
