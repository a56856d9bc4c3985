/*
 * Builds constructor arguments for computed properties from zero to eight source properties and a
 * compute function. Each static Get overload packs its sources into a dependency array. It wraps
 * the compute function in a (t, self) lambda that ignores both arguments and reads each source's
 * ReadonlyValue instead, and hands that lambda to the AsyncAutoCompute<T> constructor in its
 * validator slot. The three overload groups differ only in the callback delegate they accept: no
 * arguments, the property itself, or the previous and current values. Link then registers a given
 * property with every non-null source so that source changes reach it.
 */
using System;
using System.Linq;

namespace Dental.Utils.MVVM.ManagedProperties;

public static class AsyncAutoCompute
{
    /// <summary>
    /// Falls back to default(T) for a null source, so a missing argument feeds the compute function
    /// 0, null or false instead of throwing; for example Get(a, null, (x, y) =&gt; x + y, cb) with
    /// int a = 2 computes 2 + 0 = 2.
    /// </summary>
    private static T GetV<T>(IAsyncPropertyByType<T> p) => p != null ? p.ReadonlyValue : default(T);
    #region SYNC SYNC 1
    /// <summary>
    /// With a single source and no compute function, the computed value simply mirrors p1's
    /// ReadonlyValue.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T>(IAsyncPropertyByType<T> p1, AsyncProperty<T>.OnChangedAsync callback) => new(new IAsyncProperty[] { p1 }, (t, self) => GetV(p1), callback);

    /// <summary>
    /// No sources here: the dependency array is empty, so Link registers nothing and no source
    /// change reaches this property through it.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T>(Func<T> compute, AsyncProperty<T>.OnChangedAsync callback) => new(new IAsyncProperty[] { }, (t, self) => compute(), callback);

    /// <summary>
    /// The compute function receives the source values in the order the sources are passed; the t
    /// and self lambda arguments are never used.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T, T1>(IAsyncPropertyByType<T1> p1, Func<T1, T> compute, AsyncProperty<T>.OnChangedAsync callback) => new(new IAsyncProperty[] { p1 }, (t, self) => compute(GetV(p1)), callback);

    /// <summary>
    /// With p1 = 2, p2 = 3 and compute (x, y) =&gt; x * y, the lambda reads both ReadonlyValues at
    /// the moment it runs and yields 6; nothing is cached here, so each evaluation sees current
    /// source values.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T, T1, T2>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        Func<T1, T2, T> compute, AsyncProperty<T>.OnChangedAsync callback) => new(new IAsyncProperty[] { p1, p2 },
        (t, self) => compute(GetV(p1), GetV(p2)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, Func<T1, T2, T3, T> compute, AsyncProperty<T>.OnChangedAsync callback) =>
        new(new IAsyncProperty[] { p1, p2, p3 }, (t, self) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, Func<T1, T2, T3, T4, T> compute,
        AsyncProperty<T>.OnChangedAsync callback) => new(new IAsyncProperty[] { p1, p2, p3, p4 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5,
        Func<T1, T2, T3, T4, T5, T> compute, AsyncProperty<T>.OnChangedAsync callback) =>
        new(new IAsyncProperty[] { p1, p2, p3, p4, p5 },
            (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        Func<T1, T2, T3, T4, T5, T6, T> compute, AsyncProperty<T>.OnChangedAsync callback) => new(
        new IAsyncProperty[] { p1, p2, p3, p4, p5, p6 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        IAsyncPropertyByType<T7> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute, AsyncProperty<T>.OnChangedAsync callback) =>
        new(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7 },
            (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

    /// <summary>
    /// Eight sources is the largest count any overload in this group accepts.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        IAsyncPropertyByType<T7> p7, IAsyncPropertyByType<T8> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute,
        AsyncProperty<T>.OnChangedAsync callback) => new(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);
    #endregion

    #region SYNC ASYNC 1
    /// <summary>
    /// Same shapes as the group above, but the callback receives the AsyncProperty&lt;T&gt;
    /// instance that changed.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T>(IAsyncPropertyByType<T> p1, AsyncProperty<T>.OnChangedAsyncEx callback) => new(new IAsyncProperty[] { p1 }, (t, self)=> GetV(p1), callback);

    /// <summary>
    /// As with the other no-source overload, the empty array leaves nothing for Link to register.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T>(Func<T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) => new(new IAsyncProperty[] { }, (t, self) => compute(), callback);

    public static AsyncAutoCompute<T> Get<T, T1>(IAsyncPropertyByType<T1> p1, Func<T1, T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) => new(new IAsyncProperty[] { p1 }, (t, self) => compute(GetV(p1)), callback);

    /// <summary>
    /// Only the callback type differs from the matching overload in the first group; the dependency
    /// array and compute lambda are built the same way.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T, T1, T2>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        Func<T1, T2, T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) => new(new IAsyncProperty[] { p1, p2 },
        (t, self) => compute(GetV(p1), GetV(p2)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, Func<T1, T2, T3, T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) =>
        new(new IAsyncProperty[] { p1, p2, p3 }, (t, self) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, Func<T1, T2, T3, T4, T> compute,
        AsyncProperty<T>.OnChangedAsyncEx callback) => new(new IAsyncProperty[] { p1, p2, p3, p4 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5,
        Func<T1, T2, T3, T4, T5, T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) =>
        new(new IAsyncProperty[] { p1, p2, p3, p4, p5 },
            (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        Func<T1, T2, T3, T4, T5, T6, T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) => new(
        new IAsyncProperty[] { p1, p2, p3, p4, p5, p6 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        IAsyncPropertyByType<T7> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute, AsyncProperty<T>.OnChangedAsyncEx callback) =>
        new(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7 },
            (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        IAsyncPropertyByType<T7> p7, IAsyncPropertyByType<T8> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute,
        AsyncProperty<T>.OnChangedAsyncEx callback) => new(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);
    #endregion

    #region SYNC SYNC 2
    /// <summary>
    /// Overloads whose callback receives the previous and current values, which AsyncProperty
    /// passes from its stored previous and current fields when its change callback runs.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T>(IAsyncPropertyByType<T> p1, AsyncProperty<T>.OnChangedAsyncExEx callback) =>
        new(new IAsyncProperty[] { p1 }, (t, self) => GetV(p1), callback);

    public static AsyncAutoCompute<T> Get<T>(Func<T> compute, AsyncProperty<T>.OnChangedAsyncExEx callback) =>
        new(new IAsyncProperty[] { }, (t, self) => compute(), callback);

    /// <summary>
    /// A single source with a conversion: compute maps p1's value to T, so an int source holding 5
    /// with x =&gt; x &gt; 3 yields true.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T, T1>(IAsyncPropertyByType<T1> p1, Func<T1, T> compute,
        AsyncProperty<T>.OnChangedAsyncExEx callback) =>
        new(new IAsyncProperty[] { p1 }, (t, self) => compute(GetV(p1)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        Func<T1, T2, T> compute, AsyncProperty<T>.OnChangedAsyncExEx callback) => new(
        new IAsyncProperty[] { p1, p2 }, (t, self) => compute(GetV(p1), GetV(p2)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, Func<T1, T2, T3, T> compute, AsyncProperty<T>.OnChangedAsyncExEx callback) =>
        new(new IAsyncProperty[] { p1, p2, p3 }, (t, self) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, Func<T1, T2, T3, T4, T> compute,
        AsyncProperty<T>.OnChangedAsyncExEx callback) => new(new IAsyncProperty[] { p1, p2, p3, p4 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5,
        Func<T1, T2, T3, T4, T5, T> compute, AsyncProperty<T>.OnChangedAsyncExEx callback) =>
        new(new IAsyncProperty[] { p1, p2, p3, p4, p5 },
            (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        Func<T1, T2, T3, T4, T5, T6, T> compute, AsyncProperty<T>.OnChangedAsyncExEx callback) => new(
        new IAsyncProperty[] { p1, p2, p3, p4, p5, p6 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        IAsyncPropertyByType<T7> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute,
        AsyncProperty<T>.OnChangedAsyncExEx callback) => new(new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

    /// <summary>
    /// The callback type alone decides which AsyncAutoCompute&lt;T&gt; constructor overload these
    /// factories reach.
    /// </summary>
    public static AsyncAutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(IAsyncPropertyByType<T1> p1, IAsyncPropertyByType<T2> p2,
        IAsyncPropertyByType<T3> p3, IAsyncPropertyByType<T4> p4, IAsyncPropertyByType<T5> p5, IAsyncPropertyByType<T6> p6,
        IAsyncPropertyByType<T7> p7, IAsyncPropertyByType<T8> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute,
        AsyncProperty<T>.OnChangedAsyncExEx callback) => new(
        new IAsyncProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 },
        (t, self) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);
    #endregion
}

/// <summary>
/// Holds constructor arguments for a computed property: it derives from AsyncPropertyCA&lt;T&gt;,
/// starts from default(T), and keeps the sources that must notify the property built from it.
/// </summary>
public class AsyncAutoCompute<T> : AsyncPropertyCA<T>, IAsyncAutoCompute<T>
{
    /// <summary>
    /// Sources with nulls already removed; Link walks this array.
    /// </summary>
    private readonly IAsyncProperty[] _dependsOn;

    /// <summary>
    /// Internal, so outside this assembly instances come only from the static Get factories; the
    /// validator parameter carries the compute lambda.
    /// </summary>
    internal AsyncAutoCompute(IAsyncProperty[] dependsOn, PropertyBase<T>.Validator validator, AsyncProperty<T>.OnChangedAsync callback) :
        base(callback, validator, default(T))
    {
        // Removing nulls here keeps Link from calling AddDependentProperty on a null source, while
        // GetV still gives the compute function default for that argument.
        _dependsOn = dependsOn.Where(d => d != null).ToArray();
    }

    /// <summary>
    /// Same as above for a callback that receives the property itself.
    /// </summary>
    internal AsyncAutoCompute(IAsyncProperty[] dependsOn, PropertyBase<T>.Validator validator,
        AsyncProperty<T>.OnChangedAsyncEx callback) : base(callback, validator, default(T)) =>
        _dependsOn = dependsOn.Where(d => d != null).ToArray();

    /// <summary>
    /// Same as above for a callback that receives the previous and current values.
    /// </summary>
    internal AsyncAutoCompute(IAsyncProperty[] dependsOn, PropertyBase<T>.Validator validator,
        AsyncProperty<T>.OnChangedAsyncExEx callback) : base(callback, validator, default(T)) =>
        _dependsOn = dependsOn.Where(d => d != null).ToArray();

    /// <summary>
    /// Adds p as a dependent of each remaining source, so a change in any one of them is passed on
    /// to p.
    /// </summary>
    public void Link(IAsyncPropertyByType<T> p)
    {
        // With no sources the loop body never runs and p stays unlinked.
        foreach (var dependency in _dependsOn) dependency.AddDependentProperty(p);
    }
}
