/*
 * Array-valued UI property built on UIPropertyBase<T[]>. Its static constructor installs
 * PropertyExtensions.ArraysEqual as the comparator that decides whether a set changes anything.
 */
using System;
using System.Diagnostics;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties;

[DebuggerDisplay("Values: {Value}")]
public sealed class UIPropertyA<T> : UIPropertyBase<T[]>, ISyncUIPropertyByType<T[]>, ISyncPropertyByType<T[]>, IPropertyByType<T[]>, IProperty, IDisposable, ISyncProperty, IUIPropertyByType<T[]>, IUIProperty, ISyncUIProperty
{
    static UIPropertyA()
    {
        Comparator = PropertyExtensions.ArraysEqual;
    }
    
    /// <summary>
    /// A null args gets a fresh UIPropertyCA&lt;T[]&gt;. The base constructor runs Initialize(true)
    /// because overridden is true, and this constructor then calls Initialize(false).
    /// </summary>
    public UIPropertyA(UniqueID uniqueID, UIPropertyCA<T[]>? args = null)
        : base(uniqueID, args ?? new UIPropertyCA<T[]>(), null, true)
    {
        Initialize(false);
    }

    /// <summary>
    /// Marked obsolete as an error, so any call to it fails to compile.
    /// </summary>
    [Obsolete("The property must be asynchronous too.", true)]
    public UIPropertyA(UniqueID _, AsyncUIPropertyCA<T[]> __)
        : base(null!, null!, null, true)
    {
    }

    public bool Set(T[]? value, bool enforce = false, bool callCallback = true, bool fromCode = true)
        => SetCore(value, enforce, callCallback, fromCode);

    public void SetFromAutomation(string s)
        => InternalSetFromAutomation(s);
}
