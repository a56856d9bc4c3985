/*
 * Builds the constructor arguments for computed UI properties, whose value is derived from other
 * properties. The static Get factories put the dependency properties into an array. They wrap the
 * caller's compute function in a validator lambda that ignores its two arguments and reads the
 * current dependency values instead, and they can pass along an OnChanged or OnChangedEx callback.
 * The resulting UIAutoCompute<T> keeps those dependencies. Link must then be called with the
 * property that holds the computed value: it records that property as the target and registers it
 * as a dependent of each dependency. After that, Update asks the target to re-raise its change
 * notification.
 */
using System;
using System.Linq;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties;


public static class UIAutoCompute
{
    /// <summary>
    /// Reads a dependency's ReadonlyValue, or returns the default of its type when the dependency
    /// reference is null. A compute function then receives 0 or null for a missing input instead of
    /// throwing. The signatures declare the parameters non-nullable, but null can still arrive at
    /// runtime, and the constructors likewise drop null entries from the dependency array.
    /// </summary>
    private static T? GetV<T>(IPropertyByType<T>? p) => p is not null ? p.ReadonlyValue : default;
    
    /// <summary>
    /// Mirrors a single property of the same type: the computed value is just p1's current value,
    /// and p1 is the only dependency.
    /// </summary>
    public static UIAutoCompute<T> Get<T>(IPropertyByType<T> p1)
        => new(new IProperty[] { p1 },
            (_, _) => GetV(p1));

    /// <summary>
    /// With an empty dependency array, Link registers the target with nothing, so changes elsewhere
    /// never reach it; the lambda simply calls compute each time it is evaluated.
    /// </summary>
    public static UIAutoCompute<T> Get<T>(Func<T> compute)
        => new(Array.Empty<IProperty>(),
            (_, _) => compute());

    /// <summary>
    /// Every typed overload follows this pattern: the dependencies go into the array in parameter
    /// order, and the lambda reads them in the same order. For example, with p1 holding 4 and
    /// compute x =&gt; x * 2, evaluating the lambda gives 8.
    /// </summary>
    public static UIAutoCompute<T> Get<T,T1>(IPropertyByType<T1> p1, Func<T1?, T> compute)
        => new(new IProperty[] { p1 },
            (_, _) => compute(GetV(p1)));

    public static UIAutoCompute<T> Get<T,T1,T2>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, Func<T1?, T2?,T> compute)
        => new(new IProperty[] { p1, p2 },
            (_, _) => compute(GetV(p1), GetV(p2)));

    public static UIAutoCompute<T> Get<T,T1,T2,T3>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, Func<T1?, T2?, T3?,T> compute)
        => new(new IProperty[] { p1, p2, p3 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3)));

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, Func<T1?, T2?, T3?, T4?, T> compute)
        => new(new IProperty[] { p1, p2, p3, p4 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)));

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, Func<T1?, T2?, T3?, T4?, T5?, T> compute)
        => new(new IProperty[] { p1, p2, p3, p4, p5 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)));

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, Func<T1?, T2?, T3?, T4?, T5?, T6?, T> compute)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)));

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T> compute)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)));

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7,T8>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, IPropertyByType<T8> p8, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T8?, T> compute)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)));

    /// <summary>
    /// The largest plain overload takes nine dependencies; the callback overloads below stop at
    /// eight.
    /// </summary>
    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7,T8,T9>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, IPropertyByType<T8> p8, IPropertyByType<T9> p9, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T8?, T9?, T> compute)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8, p9 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8), GetV(p9)));

    #region with on-changed callback

    /// <summary>
    /// The callback overloads build the same dependency array and lambda as the plain ones and
    /// forward the callback to a constructor that hands it to the UIPropertyCA&lt;T&gt; base;
    /// OnChanged receives the enforce flag and the property.
    /// </summary>
    public static UIAutoCompute<T> Get<T>(IPropertyByType<T> p1, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1 },
            (_, _) => GetV(p1), callback);

    public static UIAutoCompute<T> Get<T>(Func<T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(Array.Empty<IProperty>(),
            (_, _) => compute(), callback);

    public static UIAutoCompute<T> Get<T,T1>(IPropertyByType<T1> p1, Func<T1?, T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1 },
            (_, _) => compute(GetV(p1)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, Func<T1?, T2?,T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2 },
            (_, _) => compute(GetV(p1), GetV(p2)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, Func<T1?, T2?, T3?,T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2, p3 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, Func<T1?, T2?, T3?, T4?, T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2, p3, p4 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, Func<T1?, T2?, T3?, T4?, T5?, T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, Func<T1?, T2?, T3?, T4?, T5?, T6?, T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7,T8>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, IPropertyByType<T8> p8, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T8?, T> compute, UIPropertyBase<T>.OnChanged? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);

    /// <summary>
    /// The OnChangedEx variants differ only in the callback type, which also receives the fromCode
    /// flag, so the callback can tell a code-side set from a UI-side one.
    /// </summary>
    public static UIAutoCompute<T> Get<T>(IPropertyByType<T> p1, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1 },
            (_, _) => GetV(p1), callback);

    public static UIAutoCompute<T> Get<T>(Func<T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(Array.Empty<IProperty>(),
            (_, _) => compute(), callback);

    public static UIAutoCompute<T> Get<T,T1>(IPropertyByType<T1> p1, Func<T1?, T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1 },
            (_, _) => compute(GetV(p1)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, Func<T1?, T2?,T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2 },
            (_, _) => compute(GetV(p1), GetV(p2)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, Func<T1?, T2?, T3?,T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2, p3 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, Func<T1?, T2?, T3?, T4?, T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2, p3, p4 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, Func<T1?, T2?, T3?, T4?, T5?, T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, Func<T1?, T2?, T3?, T4?, T5?, T6?, T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7)), callback);

    public static UIAutoCompute<T> Get<T,T1,T2,T3,T4,T5,T6,T7,T8>(IPropertyByType<T1> p1, IPropertyByType<T2> p2, IPropertyByType<T3> p3, IPropertyByType<T4> p4, IPropertyByType<T5> p5, IPropertyByType<T6> p6, IPropertyByType<T7> p7, IPropertyByType<T8> p8, Func<T1?, T2?, T3?, T4?, T5?, T6?, T7?, T8?, T> compute, UIPropertyBase<T>.OnChangedEx? callback)
        => new(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 },
            (_, _) => compute(GetV(p1), GetV(p2), GetV(p3), GetV(p4), GetV(p5), GetV(p6), GetV(p7), GetV(p8)), callback);

    #endregion
}

/// <summary>
/// Constructor arguments for a computed property: as a UIPropertyCA&lt;T&gt; it carries the compute
/// lambda as the validator, and as IAutoCompute&lt;T&gt; it connects the dependency properties to
/// the target property that holds the result.
/// </summary>
public class UIAutoCompute<T> : UIPropertyCA<T>, IAutoCompute<T>
{
    /// <summary>
    /// Dependencies whose changes must reach the target; the constructors guarantee it holds no
    /// null entries.
    /// </summary>
    private readonly IProperty[] _dependsOn;
    /// <summary>
    /// The first non-null property passed to Link; a later, different target is logged but never
    /// replaces it, and Update does nothing while this is null.
    /// </summary>
    private ISyncPropertyByType<T>? _target;

    /// <summary>
    /// The plain constructor passes the validator plus default values for the other two base
    /// parameters; the callback constructors pass callback and validator instead.
    /// </summary>
    internal UIAutoCompute(IProperty[] dependsOn, PropertyBase<T>.Validator validator)
        : base(validator, default, default)
    {
        bool Any(Func<IProperty?, bool> p) => dependsOn.Any(p);
        // Copies the array only when it contains a null, so {p1, null, p3} becomes {p1, p3}; an
        // array without nulls is kept as the same instance the factory created.
        _dependsOn = Any(d => d is null)
            ? dependsOn.Where(d => d is not null)!.ToArray()
            : dependsOn!;
    }
    
    /// <summary>
    /// Same null filtering as the first constructor, with an OnChanged callback handed to the base.
    /// </summary>
    internal UIAutoCompute(IProperty[] dependsOn, PropertyBase<T>.Validator validator, UIPropertyBase<T>.OnChanged? callback)
        : base(callback, validator)
    {
        bool Any(Func<IProperty?, bool> p) => dependsOn.Any(p);
        _dependsOn = Any(d => d is null)
            ? dependsOn.Where(d => d is not null)!.ToArray()
            : dependsOn!;
    }
    
    internal UIAutoCompute(IProperty[] dependsOn, PropertyBase<T>.Validator validator, UIPropertyBase<T>.OnChangedEx? callback)
        : base(callback, validator)
    {
        bool Any(Func<IProperty?, bool> p) => dependsOn.Any(p);
        _dependsOn = Any(d => d is null)
            ? dependsOn.Where(d => d is not null)!.ToArray()
            : dependsOn!;
    }

    /// <summary>
    /// Attaches these arguments to the property that holds their result. The target is set only
    /// once: a second call with a different non-null property writes a log line and keeps the first
    /// target. Every call still registers the argument p, not the stored target, as a dependent of
    /// each dependency, so repeated calls register each passed property again.
    /// </summary>
    public void Link(ISyncPropertyByType<T>? p)
    {
        if (_target is null)
        {
            _target = p;
        }
        else if (_target != p && p is not null)
        {
            RunningLog.Instance.WriteLine($"{nameof(Link)} *** The target property is modified");
        }
        
        foreach (var dependsOn in _dependsOn)
        {
            dependsOn.AddDependentProperty(p);
        }
    }

    /// <summary>
    /// Re-raises the target's change notification without setting a value. For a UIPropertyBase
    /// target, UpdateSelfAndDependent calls CallChangedEvent, which runs the derived side effects
    /// and then the base changed event. Before Link has set a target, the call does nothing.
    /// </summary>
    public void Update()
        => _target?.UpdateSelfAndDependent();
}
