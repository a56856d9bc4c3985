/*
 * Builds MultiChainImpl chains whose validator keeps a property in step with the last property
 * returned by an accessor lambda, in either direction. Each Get overload takes one to eight
 * accessors and puts all of them in the chain's list, but the validator reads or writes only the
 * final ISyncPropertyByType<T>, through GetV. GetV picks the direction from the destination's
 * state: while the destination is recomputing itself, or when it is not auto-computed at all, it
 * pulls the source's read-only value; when an auto-computed destination is given a value from
 * outside, it pushes that value into the source. Overloads differ only in how many accessors they
 * take and whether an OnChanged or OnChangedEx callback is passed on.
 */
using System;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.Multi
{
    /// <summary>
    /// Static factory with three families of overloads (no callback, OnChanged, OnChangedEx), each
    /// family ordered by accessor count.
    /// </summary>
    public static class TwoWayMultiChain
    {
        /// <summary>
        /// Returns the value the destination should hold. Example with int: during
        /// auto-computation, with the source holding 7, the result is 7 and the incoming value is
        /// ignored; outside auto-computation, on an auto-computed destination given 5, the source
        /// is set to 5 and 5 is returned.
        /// </summary>
        static T GetV<T>(Func<ISyncPropertyByType<T>> f, PropertyBase<T> dst, T value) {
            // Pull branch: it applies during the destination's own recomputation, and also
            // whenever the destination is not auto-computed, so a plain destination always mirrors
            // the source.
            if (dst.InAutoComputation || (!dst.AutoComputed)) {
                try {
                    // The accessor is re-evaluated on every validation, so if it walks a path
                    // whose objects change, the read reaches whatever property it currently
                    // resolves to.
                    var source = f();
                    // A null source gives default(T), so an int destination reads 0 rather than
                    // keeping its previous value.
                    return source != null ? source.ReadonlyValue : default;
                } catch (NullReferenceException e) {
                    // A NullReferenceException thrown while resolving or reading the source is
                    // logged and swallowed, and the read falls back to default(T) instead of
                    // propagating out of the validator.
                    RunningLog.Instance.LogException(e);
                    return default;
                }
            }
            // Push branch: only an auto-computed destination that is not currently computing gets
            // here, so an outside assignment is forwarded to the source.
            try {
                var target = f();
                // A source that is dst itself is not assigned: that throws instead.
                if (ReferenceEquals(target, dst))
                    throw new InvalidOperationException("A two-way chain cannot write back into the property it computes.");
                // With no resolved target nothing is written and no error is raised.
                target?.Set(value);
                // The assigned value is echoed back only when it was actually stored; with no
                // target, assigning 5 to an int chain yields 0.
                return target != null ? value : default;
            } catch (NullReferenceException e) {
                // Unlike the read path, a failed write keeps the caller's value instead of falling
                // back to default(T).
                RunningLog.Instance.LogException(e);
                return value;
            }
        }
        
        
        /// <summary>
        /// With a single accessor the list holds only the synced property, which is both the one
        /// listed and the one read or written. This arity has no callback variant.
        /// </summary>
        public static MultiChainImpl<T> Get<T>(Func<ISyncPropertyByType<T>> p1) {
            return new MultiChainImpl<T>([p1], validator: (T value, PropertyBase<T> self) => {
                return GetV(p1, self, value);
            });
        }

        /// <summary>
        /// T1 may differ from T; p1 only goes into the list, and the validator uses p2 alone.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<ISyncPropertyByType<T>> p2) {
            return new MultiChainImpl<T>([p1, p2], validator: (T value, PropertyBase<T> self) => {
                return GetV(p2, self, value);
            });
        }

        /// <summary>
        /// Same shape as the overloads above, written as an expression body with a target-typed
        /// new; the synced property is always the last parameter.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<ISyncPropertyByType<T>> p3) => new([p1, p2, p3], validator: (T value, PropertyBase<T> self) => {
            return GetV(p3, self, value);
        });

        /// <summary>
        /// Four accessors: p1 to p3 are only listed, and p4 is the synced property.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<ISyncPropertyByType<T>> p4) => new([p1, p2, p3, p4], validator: (T value, PropertyBase<T> self) => {
            return GetV(p4, self, value);
        });

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<ISyncPropertyByType<T>> p5) => new(
            [p1, p2, p3, p4, p5], validator: (T value, PropertyBase<T> self) => {
                return GetV(p5, self, value);
            });

        /// <summary>
        /// Six accessors; every parameter except p6 is only placed in the list.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1,
            Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<ISyncPropertyByType<T>> p6) => new([p1, p2, p3, p4, p5, p6], validator: (T value, PropertyBase<T> self) => {
            return GetV(p6, self, value);
        });

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<IPropertyByType<T6>> p6, Func<ISyncPropertyByType<T>> p7) => new(
            [p1, p2, p3, p4, p5, p6, p7], validator: (T value, PropertyBase<T> self) => {
                return GetV(p7, self, value);
            });

        /// <summary>
        /// Eight accessors, the largest arity offered; p8 is the synced property.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1,
            Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7,
            Func<ISyncPropertyByType<T>> p8) => new([p1, p2, p3, p4, p5, p6, p7, p8], validator: (T value, PropertyBase<T> self) => {
            return GetV(p8, self, value);
        });

        /// <summary>
        /// Same as the two-accessor overload without a callback, except that the OnChanged delegate
        /// is passed on as the chain's callback; it is not invoked here.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<ISyncPropertyByType<T>> p2,
            Property<T>.OnChanged callback) =>
            new([p1, p2], validator: (T value, PropertyBase<T> self) => {
                return GetV(p2, self, value);
            }, callback: callback);

        /// <summary>
        /// Three accessors with an OnChanged callback; p3 is synced.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<ISyncPropertyByType<T>> p3, Property<T>.OnChanged callback) =>
            new([p1, p2, p3], validator: (T value, PropertyBase<T> self) => {
                return GetV(p3, self, value);
            }, callback: callback);

        public static MultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<ISyncPropertyByType<T>> p4, Property<T>.OnChanged callback) =>
            new([p1, p2, p3, p4], validator: (T value, PropertyBase<T> self) => {
                return GetV(p4, self, value);
            }, callback: callback);

        /// <summary>
        /// Five accessors with an OnChanged callback; p5 is synced.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<ISyncPropertyByType<T>> p5,
            Property<T>.OnChanged callback) => new([p1, p2, p3, p4, p5], validator: (T value, PropertyBase<T> self) => {
            return GetV(p5, self, value);
        }, callback: callback);

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1,
            Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<ISyncPropertyByType<T>> p6, Property<T>.OnChanged callback) =>
            new([p1, p2, p3, p4, p5, p6], validator: (T value, PropertyBase<T> self) => {
                return GetV(p6, self, value);
            }, callback: callback);

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<IPropertyByType<T6>> p6, Func<ISyncPropertyByType<T>> p7, Property<T>.OnChanged callback) => new(
            [p1, p2, p3, p4, p5, p6, p7], validator: (T value, PropertyBase<T> self) => {
                return GetV(p7, self, value);
            }, callback: callback);

        /// <summary>
        /// Eight accessors with an OnChanged callback; the accessor order is the same as in the
        /// callback-free version.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1,
            Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7,
            Func<ISyncPropertyByType<T>> p8, Property<T>.OnChanged callback) => new([p1, p2, p3, p4, p5, p6, p7, p8],
            validator: (T value, PropertyBase<T> self) => {
                return GetV(p8, self, value);
            }, callback: callback);
        
        /// <summary>
        /// The OnChangedEx family mirrors the OnChanged family one for one; only the callback's
        /// delegate type differs, and that type decides which overload is chosen.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<ISyncPropertyByType<T>> p2,
            Property<T>.OnChangedEx callback) =>
            new([p1, p2], validator: (T value, PropertyBase<T> self) => {
                return GetV(p2, self, value);
            }, callback: callback);

        public static MultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<ISyncPropertyByType<T>> p3, Property<T>.OnChangedEx callback) =>
            new([p1, p2, p3], validator: (T value, PropertyBase<T> self) => {
                return GetV(p3, self, value);
            }, callback: callback);

        /// <summary>
        /// Four accessors with an OnChangedEx callback; p4 is synced.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<ISyncPropertyByType<T>> p4, Property<T>.OnChangedEx callback) =>
            new([p1, p2, p3, p4], validator: (T value, PropertyBase<T> self) => {
                return GetV(p4, self, value);
            }, callback: callback);

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<ISyncPropertyByType<T>> p5,
            Property<T>.OnChangedEx callback) => new(
            [p1, p2, p3, p4, p5], validator: (T value, PropertyBase<T> self) => {
                return GetV(p5, self, value);
            }, callback: callback);

        /// <summary>
        /// Six accessors with an OnChangedEx callback; p6 is synced.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1,
            Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<ISyncPropertyByType<T>> p6, Property<T>.OnChangedEx callback) =>
            new([p1, p2, p3, p4, p5, p6], validator: (T value, PropertyBase<T> self) => {
                return GetV(p6, self, value);
            }, callback: callback);

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<IPropertyByType<T6>> p6, Func<ISyncPropertyByType<T>> p7, Property<T>.OnChangedEx callback) => new(
            [p1, p2, p3, p4, p5, p6, p7], validator: (T value, PropertyBase<T> self) => {
                return GetV(p7, self, value);
            }, callback: callback);

        /// <summary>
        /// Eight accessors with an OnChangedEx callback, the last overload; a longer chain would
        /// need another overload of the same form.
        /// </summary>
        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1,
            Func<IPropertyByType<T2>> p2,
            Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,
            Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7,
            Func<ISyncPropertyByType<T>> p8, Property<T>.OnChangedEx callback) => new([p1, p2, p3, p4, p5, p6, p7, p8],
            validator: (T value, PropertyBase<T> self) => {
                // Only p8 reaches GetV, so values from p1 to p7 never affect what this validator
                // returns.
                return GetV(p8, self, value);
            }, callback: callback);
    }
}
