namespace Dental.Utils.Controls;

using System.Runtime.CompilerServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

/// <summary>
/// UserControl which handles ViewModel of type T.
/// In xaml file add code as following:
/// <![CDATA[<uc:TypedInSidebarControl x:Class="Dental.Manager.Views.Define.CaseDataALayout"
///                        x:TypeArguments="module:PatientCaseViewModel" ...]]>
/// </summary>
/// <typeparam name="T">ViewModel of this control</typeparam>
public abstract class TypedInSidebarControl<T> : InSidebarControlBase, ITypedUITemplate where T : class, IPropertyChanged
{
    public static readonly DependencyProperty TypedDataContextProperty;

    static TypedInSidebarControl()
    {
        // The changed callback sets the property back through the setter so that DataContext
        // follows TypedDataContext. Set stops the recursion once the value is equal.
        TypedDataContextProperty = DependencyProperty.Register("TypedDataContext", typeof(T), typeof(TypedInSidebarControl<T>),
            new PropertyMetadata(default(T),
                (o, args) =>
                {
                    if (o is not TypedInSidebarControl<T> uc) return;
                    uc.TypedDataContext = args.NewValue as T;
                }));

        //hier _data.Instance wirklich ausgewertet wird, denn dann wird code ausgeführt, der im static object constructor hinterlegt ist

        _ = Wrapper<T>.DefaultInstance;
    }

    /// <summary>
    /// UserControl which handles ViewModel of type T.
    /// In xaml file add code as following:
    /// <![CDATA[<uc:TypedInSidebarControl x:Class="Dental.Manager.Views.Define.CaseDataALayout"
    ///                        x:TypeArguments="module:PatientCaseViewModel" ...]]>
    /// </summary>
    /// <param name="initOnSwitch">DataContext check for existing but null</param>
    protected TypedInSidebarControl(bool init = false, bool initOnSwitch = false)
    {
        // Runs before Data is created, so InitComponents must not use Data or TypedDataContext.
        InitComponents();

        Data = new Wrapper<T>(this, OnDataContextChanged, init, initOnSwitch);

        // Set skips the write when the entity equals the current value, so a null entity leaves
        // DataContext untouched.
        Set(TypedDataContextProperty, Data.Entity);
    }

    protected abstract void InitComponents();

    public Wrapper<T> Data { get; }

    public T TypedDataContext
    {
        get => (T)GetValue(TypedDataContextProperty);
        set
        {
            DataContext = value;
            Set(TypedDataContextProperty, value);
        }
    }

    protected bool Set<TIn>(DependencyProperty property, TIn field)
    {
        // Equality uses EqualityComparer<TIn>.Default, so a view model that overrides Equals and
        // compares equal is not stored again.
        if (EqualityComparer<TIn>.Default.Equals(field, (TIn)GetValue(property)))
            return false;

        SetValue(property, field);
        return true;
    }

    protected virtual void OnDataContextChanged(T? vm) { }
}
