/*
 * A UI property holding a nullable value type. It is built from UIPropertyCA settings, or a
 * default set when none is given, and passes sets and automation input to the base.
 */
using System;
using System.Diagnostics;

namespace Dental.Utils.MVVM.ManagedProperties
{
    [DebuggerDisplay("Value: {Value}")]
    public sealed class UIPropertyN<T> : UIPropertyBase<T?>, ISyncUIPropertyByType<T?> where T : struct
    {
        public UIPropertyN(UniqueID uniqueID, UIPropertyCA<T?>? args = null)
            : base(uniqueID, args ?? new UIPropertyCA<T?>(), null, true)
        {
            Initialize(false);
        }

        public bool Set(T? value, bool enforce = false, bool callCallback = true, bool fromCode = true) => SetCore(value, enforce, callCallback, fromCode);
        /// <summary>
        /// A null value reads as default(T), for example 0 for int.
        /// </summary>
        public T ValueOrDefault => Value.GetValueOrDefault();
        public bool HasValue => _hasValue;

        public void SetFromAutomation(string s) => InternalSetFromAutomation(s);
    }
}
