using System;
using System.Diagnostics;

namespace Dental.Utils.MVVM.ManagedProperties
{
    [DebuggerDisplay("Value: {Value}")]
    [method: Obsolete("The property must be asynchronous too.", true)]
    public class UIPropertyC<T>(UniqueID a, AsyncUIPropertyCA<T> __, bool ___ = false) : UIPropertyBase<T>(default, default, default, true), ISyncUIPropertyByType<T> where T : class
    {
        public bool Set(T? value, bool enforce = false, bool callCallback = true, bool fromCode = true) => SetCore(value, enforce, callCallback, fromCode);
        public bool HasValue => _hasValue;

        /// <summary>
        /// Passes automation text to the base class, which parses it.
        /// </summary>
        public void SetFromAutomation(string s) => InternalSetFromAutomation(s);
    }
}
