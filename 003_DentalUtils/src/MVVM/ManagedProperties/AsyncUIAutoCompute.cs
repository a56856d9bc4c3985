/*
 * Builds async UI properties whose value is computed from up to eight other async properties. Each
 * factory passes the dependency list and a lambda in the validator slot, which maps a written
 * value to the value kept. That lambda ignores the incoming value and returns compute over the
 * dependencies' current ReadonlyValue, so any write, including the default(T) write made during
 * auto-computation, stores the computed result. Link then registers a property as dependent on
 * each non-null dependency so their changes reach it.
 */
using System;
using System.Linq;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public static class AsyncUIAutoCompute
    {
        /// <summary>
        /// Reads a dependency's current value, or default(T) for a null property, so factories may
        /// be passed nulls; an int dependency left null contributes 0.
        /// </summary>
        private static T GetV<T>(IAsyncPropertyByType<T> p) => (p == null) ? default(T) : p.ReadonlyValue;


        /// <summary>
        /// Mirrors p1: whatever is written, the value kept is p1's current value.
        /// </summary>
        public static AsyncUIAutoCompute<T> Get<T>(IAsyncPropertyByType<T> p1, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] {p1}, (value, self) => GetV(p1), callback);

        /// <summary>
        /// No dependencies: the array is empty, so Link registers nothing, and compute runs only
        /// when this property itself is written or recomputed.
        /// </summary>
        public static AsyncUIAutoCompute<T> Get<T>(Func<T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { }, (value, self) => compute(), callback);

        /// <summary>
        /// Converts one dependency; for example, with p1 holding 4 and compute x =&gt; x * 2, each
        /// recompute stores 8.
        /// </summary>
        public static AsyncUIAutoCompute<T> Get<T, T1>(IAsyncPropertyByType<T1> p1, Func<T1, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] {p1}, (value, self) => compute(GetV(p1)), callback);

        /// <summary>
        /// Example: with p1 = 2, p2 = 3 and compute (a, b) =&gt; a + b, any write stores 5; with p2
        /// null, GetV yields 0 and 2 is stored. The overloads that follow differ only in arity, up
        /// to eight dependencies, each read in argument order at compute time.
        /// </summary>
        public static AsyncUIAutoCompute<T> Get<T, T1, T2>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
                                               Func<T1, T2, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] {p1, p2}, (value, self) => compute(GetV(p1), GetV(p2)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3,
                                                   Func<T1, T2, T3, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4,
                                                       Func<T1, T2, T3, T4, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5,
                                                           Func<T1, T2, T3, T4, T5, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
                                                               Func<T1, T2, T3, T4, T5, T6, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6, IAsyncPropertyByType<T7> p7,
                                                                   Func<T1, T2, T3, T4, T5, T6, T7, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6, IAsyncPropertyByType<T7> p7, IAsyncPropertyByType<T8> p8,
                                                                       Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);


        /// <summary>
        /// Same shapes as above, but with the callback that also receives fromCode, which selects
        /// the other AsyncUIPropertyCA constructor.
        /// </summary>
        public static AsyncUIAutoCompute<T> Get<T>(IAsyncPropertyByType<T> p1, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1 }, (value, self) => GetV(p1), callback);

        /// <summary>
        /// Reads no properties, so it depends only on what compute itself reaches; nothing is
        /// linked for it.
        /// </summary>
        public static AsyncUIAutoCompute<T> Get<T>(Func<T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { }, (value, self) => compute(), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1>(IAsyncPropertyByType<T1> p1, Func<T1, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1 }, (value, self) => compute(GetV(p1)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
                                               Func<T1, T2, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2 }, (value, self) => compute(GetV(p1), GetV(p2)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3,
                                                   Func<T1, T2, T3, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4,
                                                       Func<T1, T2, T3, T4, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5,
                                                           Func<T1, T2, T3, T4, T5, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
                                                               Func<T1, T2, T3, T4, T5, T6, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6, IAsyncPropertyByType<T7> p7,
                                                                   Func<T1, T2, T3, T4, T5, T6, T7, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

        public static AsyncUIAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2, IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6, IAsyncPropertyByType<T7> p7, IAsyncPropertyByType<T8> p8,
                                                                       Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
            => new AsyncUIAutoCompute<T>(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (value, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);
    }

    /// <summary>
    /// Auto-computed property settings that also keep the dependency list Link works from.
    /// </summary>
    public class AsyncUIAutoCompute<T> : AsyncUIPropertyCA<T>, IAsyncAutoCompute<T>
    {
        /// <summary>
        /// Dependencies with nulls removed; may be empty.
        /// </summary>
        private readonly IAsyncProperty[] _dependsOn;

        /// <summary>
        /// Internal, so code outside this assembly creates instances through the static Get
        /// factories; the validator here is the compute lambda built there.
        /// </summary>
        internal AsyncUIAutoCompute(IAsyncProperty[] dependsOn, PropertyBase<T>.Validator validator, AsyncUIPropertyBase<T>.OnChangedAsync callback)
            : base(callback, validator)
        {
            // Nulls are dropped so Link needs no checks; the compute lambda still handles them
            // through GetV.
            _dependsOn = dependsOn.Where(d => d != null).ToArray();
        }


        /// <summary>
        /// Same as the constructor above, for the callback shape that also takes fromCode.
        /// </summary>
        internal AsyncUIAutoCompute(IAsyncProperty[] dependsOn, PropertyBase<T>.Validator validator, AsyncUIPropertyBase<T>.OnChangedAsyncEx callback)
           : base(callback, validator)
        {
            _dependsOn = dependsOn.Where(d => d != null).ToArray();
        }


        /// <summary>
        /// Adds p as a dependent property of every dependency so their changes can reach p. p is
        /// cast to IAsyncProperty, which throws InvalidCastException if it does not implement that
        /// interface; with no dependencies nothing happens.
        /// </summary>
        public void Link(IAsyncPropertyByType<T> p)
        {
            foreach ( IAsyncProperty d in _dependsOn )
            {
                d.AddDependentProperty((IAsyncProperty)p);
            }
        }
    }
}
