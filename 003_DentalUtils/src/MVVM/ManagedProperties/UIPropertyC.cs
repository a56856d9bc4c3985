/*
 * A reference-type UI property whose settings come from a UIPropertyCA, with a default one created
 * when none is given. It calls Initialize(false) once the constructor's type check passes.
 */
using System;
using System.Diagnostics;

namespace Dental.Utils.MVVM.ManagedProperties
{
    [DebuggerDisplay("Value: {Value}")]
    public partial class UIPropertyC<T> : UIPropertyBase<T>, ISyncUIPropertyByType<T> where T : class
    {
        public UIPropertyC(UniqueID uniqueID, UIPropertyCA<T>? dependencies = null, bool javascriptUpdates = false)
            : base(uniqueID, dependencies ?? new UIPropertyCA<T>(), null, true)
        {
            // Array types are refused here, before Initialize runs.
            if (IsArray)
            {
                throw new ArgumentException("Please, use UIPropertyA instead of UIPropertyC");
            }

            Initialize(false);
        }

        public bool Set(T? value, bool enforce = false, bool callCallback = true, bool fromCode = true) => SetCore(value, enforce, callCallback, fromCode);
        public bool HasValue => _hasValue;

        public void SetFromAutomation(string s) => InternalSetFromAutomation(s);
    }
}
