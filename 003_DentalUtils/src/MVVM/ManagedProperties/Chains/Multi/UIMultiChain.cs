/*
 * Builds UIMultiChainImpl instances whose value is derived from one to eight source properties.
 * Each source is given as a function that returns the property, so it is looked up again every
 * time the value is computed rather than fixed when the chain is built. The same functions serve
 * two purposes. They form the dependency array the chain links to, and they are also read through
 * GetV inside a lambda passed in the validator slot, which feeds the source values to the caller's
 * compute. The three overload families differ only in the change callback: none, OnChanged or
 * OnChangedEx.
 */
using System;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.Multi
{
    /// <summary>
    /// Holds only factory methods and no state, so each call returns a new, independent chain even
    /// when given the same getters.
    /// </summary>
    public static class UIMultiChain
    {
        /// <summary>
        /// Reads one source's ReadonlyValue and returns default(T) when the getter yields null or
        /// throws NullReferenceException. Other exception types are not caught and reach whoever
        /// runs the compute lambda.
        /// </summary>
        private static T GetV<T>(Func<IPropertyByType<T>> f)
        {
            try
            {
                // The getter runs on every call, so a source property that has been replaced since
                // the last read is picked up here.
                var property = f();
                // A non-null property contributes its ReadonlyValue; a null one counts as missing
                // and gives default(T).
                return property != null ? property.ReadonlyValue : default;
            }
            catch (NullReferenceException ex)
            {
                // The exception is logged and swallowed, so compute receives null for a reference
                // type and 0 for an int instead of failing.
                RunningLog.Instance.LogException(ex);
                return default;
            }
        }

        /// <summary>
        /// Single-source form with no compute: the chain mirrors the source, and both share the
        /// type T.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T>(Func<IPropertyByType<T>> p1)
        {
            // The lambda ignores its value and self arguments, so its result is always the
            // source's current value, whatever value is proposed.
            return new UIMultiChainImpl<T>([p1], (value, self) => GetV<T>(p1));
        }

        /// <summary>
        /// One source converted by compute. For example, with an int source holding 4 and compute x
        /// =&gt; x * 2 the chain yields 8; if the source getter returns null, compute receives 0
        /// and yields 0.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<T1, T> compute)
        {
            return new UIMultiChainImpl<T>([p1], (value, self) => compute(GetV<T1>(p1)));
        }

        /// <summary>
        /// From here on each overload adds one source. The array order matches the order of the
        /// compute parameters, and the sources are read left to right each time the lambda runs.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<T1, T2, T> compute)
        {
            // Both getters go into one Func<IProperty> array, which compiles because Func is
            // covariant in its result and each IPropertyByType converts to IProperty here.
            return new UIMultiChainImpl<T>([p1, p2], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2)));
        }

        /// <summary>
        /// Each source is read on its own, so a null or failing source contributes only its default
        /// while the others still supply real values. For example, int sources 1, missing and 5
        /// reach compute as 1, 0 and 5.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<T1, T2, T3, T> compute)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3)));
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<T1, T2, T3, T4, T> compute)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4)));
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<T1, T2, T3, T4, T5, T> compute)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5)));
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<T1, T2, T3, T4, T5, T6, T> compute)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6)));
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6, p7], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7)));
        }

        /// <summary>
        /// Eight sources is the largest arity among these overloads.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<IPropertyByType<T8>> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6, p7, p8], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7), GetV<T8>(p8)));
        }


        /// <summary>
        /// Same shapes as above with an OnChanged callback forwarded to the matching
        /// UIMultiChainImpl constructor. The dependency array and compute lambda are built exactly
        /// as in the callback-free overloads.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T>(Func<IPropertyByType<T>> p1, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1], (value, self) => GetV<T>(p1), callback);
        }

        /// <summary>
        /// compute is captured by the lambda and runs on every evaluation, not once at
        /// construction.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<T1, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1], (value, self) => compute(GetV<T1>(p1)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<T1, T2, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<T1, T2, T3, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<T1, T2, T3, T4, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<T1, T2, T3, T4, T5, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<T1, T2, T3, T4, T5, T6, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6, p7], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<IPropertyByType<T8>> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6, p7, p8], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7), GetV<T8>(p8)), callback);
        }


        /// <summary>
        /// Third family, identical except that the callback is OnChangedEx, which selects the
        /// UIMultiChainImpl constructor taking that delegate type.
        /// </summary>
        public static UIMultiChainImpl<T> Get<T>(Func<IPropertyByType<T>> p1, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1], (value, self) => GetV<T>(p1), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<T1, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1], (value, self) => compute(GetV<T1>(p1)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<T1, T2, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<T1, T2, T3, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<T1, T2, T3, T4, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<T1, T2, T3, T4, T5, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<T1, T2, T3, T4, T5, T6, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6, p7], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7)), callback);
        }

        public static UIMultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<IPropertyByType<T8>> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            return new UIMultiChainImpl<T>([p1, p2, p3, p4, p5, p6, p7, p8], (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7), GetV<T8>(p8)), callback);
        }

    }
}
