/*
 * Concrete single-value UI property: the constructor hands its arguments to UIPropertyBase with no
 * custom validator, and both setters go through the shared SetCore path.
 */
using System;
using System.Diagnostics;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties;

[DebuggerDisplay("Value: {Value}")]
public class UIProperty<T> : UIPropertyBase<T>, ISyncUIPropertyByType<T>, ISyncPropertyByType<T>, IPropertyByType<T>, IProperty, IDisposable, ISyncProperty, IUIPropertyByType<T>, IUIProperty, ISyncUIProperty
{
    public UIProperty(UniqueID uniqueID, UIPropertyCA<T> args)
        : base(uniqueID, args, null, false)
    {
    }

    /// <summary>
    /// Returns true only when the value was stored; with the defaults the set counts as from code
    /// and is not captured.
    /// </summary>
    public bool Set(T value, bool enforce = false, bool callCallback = true, bool fromCode = true)
        => SetCore(value, enforce, callCallback, fromCode);

    public void SetFromAutomation(string s)
        => InternalSetFromAutomation(s);
}
