/*
 * Builds derived properties whose value a caller-supplied function computes from zero to eleven
 * source properties. The static overloads put the sources into a dependency array and wrap the
 * function in a validator lambda that ignores its two arguments and reads each source's
 * ReadonlyValue. The callback overloads also hand an OnChanged or OnChangedEx delegate to the
 * base, and they take at most nine sources. AutoCompute<T> keeps the array, and Link registers a
 * sync target as a dependent of every source. Update then asks that target to refresh itself and
 * its dependents, so Link must come first.
 */
using System;

using System.Linq;

using Dental.Utils.Core;
using Dental.Utils.MVVM.LazyEvents;

using JetBrains.Annotations;


namespace Dental.Utils.MVVM.ManagedProperties
{
	/// <summary>
	/// Each factory keeps its sources in parameter order, so the compute function receives the
	/// values in the same order as the property arguments.
	/// </summary>
	public static class AutoCompute
	{
		/// <summary>
		/// Yields default for a null source instead of throwing, so a null passed despite the
		/// NotNull annotation reaches the compute function as default. The ! at each call site only
		/// silences nullability warnings.
		/// </summary>
		private static T? GetV<T>(IPropertyByType<T>? p)
		{
			return p != null ? p.ReadonlyValue : default;
		}

		/// <summary>
		/// Mirrors a single source of the same type: whenever the validator runs, the computed
		/// value is p1's current ReadonlyValue.
		/// </summary>
		public static AutoCompute<T> Get<T>(IPropertyByType<T> p1)
		{
			return new AutoCompute<T>(new IProperty[] { p1 }, (_, _) => GetV(p1));
		}

		/// <summary>
		/// No sources are recorded, so Link subscribes the target to nothing. The function is still
		/// called whenever the validator runs.
		/// </summary>
		public static AutoCompute<T> Get<T>(Func<T> compute)
		{
			return new AutoCompute<T>(Array.Empty<IProperty>(), (_, _) => compute());
		}

		/// <summary>
		/// Example: Get(width, w =&gt; w * 2) records [width] as the only dependency, and when
		/// width reads 5 the validator yields 10.
		/// </summary>
		public static AutoCompute<T> Get<T, T1>([NotNull] IPropertyByType<T1> p1, [NotNull] Func<T1, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1 }, (_, _) => compute(GetV(p1)!));
		}

		/// <summary>
		/// The array order matches the parameters. For Get(a, b, (x, y) =&gt; x - y) with a reading
		/// 7 and b reading 3 the result is 4, and swapping the two property arguments gives -4.
		/// </summary>
		public static AutoCompute<T> Get<T, T1, T2>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] Func<T1, T2, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2 }, (_, _) => compute(GetV(p1)!, GetV(p2)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] Func<T1, T2, T3, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] Func<T1, T2, T3, T4, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] Func<T1, T2, T3, T4, T5, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] Func<T1, T2, T3, T4, T5, T6, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8, T9>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] IPropertyByType<T9> p9, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8, p9 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!, GetV(p9)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] IPropertyByType<T9> p9, [NotNull] IPropertyByType<T10> p10, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8, p9, p10 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!, GetV(p9)!, GetV(p10)!));
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] IPropertyByType<T9> p9, [NotNull] IPropertyByType<T10> p10, [NotNull] IPropertyByType<T11> p11, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T> compute)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!, GetV(p9)!, GetV(p10)!, GetV(p11)!));
		}

		/// <summary>
		/// Same single-source mirror as above, but the callback goes to the base constructor that
		/// takes an OnChanged delegate.
		/// </summary>
		public static AutoCompute<T> Get<T>(IPropertyByType<T> p1, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1 }, (_, _) => GetV(p1), callback);
		}

		/// <summary>
		/// No dependencies again. The callback is the only addition to the plain Func overload.
		/// </summary>
		public static AutoCompute<T> Get<T>(Func<T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(Array.Empty<IProperty>(), (_, _) => compute(), callback);
		}

		public static AutoCompute<T> Get<T, T1>([NotNull] IPropertyByType<T1> p1, [NotNull] Func<T1, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1 }, (_, _) => compute(GetV(p1)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] Func<T1, T2, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2 }, (_, _) => compute(GetV(p1)!, GetV(p2)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] Func<T1, T2, T3, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] Func<T1, T2, T3, T4, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] Func<T1, T2, T3, T4, T5, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] Func<T1, T2, T3, T4, T5, T6, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8, T9>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] IPropertyByType<T9> p9, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T> compute, Property<T>.OnChanged callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8, p9 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!, GetV(p9)!), callback);
		}

		/// <summary>
		/// The OnChangedEx variants match the OnChanged ones one for one. They differ only in which
		/// base constructor receives the callback.
		/// </summary>
		public static AutoCompute<T> Get<T>(IPropertyByType<T> p1, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1 }, (_, _) => GetV(p1), callback);
		}

		public static AutoCompute<T> Get<T>(Func<T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(Array.Empty<IProperty>(), (_, _) => compute(), callback);
		}

		public static AutoCompute<T> Get<T, T1>([NotNull] IPropertyByType<T1> p1, [NotNull] Func<T1, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1 }, (_, _) => compute(GetV(p1)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] Func<T1, T2, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2 }, (_, _) => compute(GetV(p1)!, GetV(p2)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] Func<T1, T2, T3, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] Func<T1, T2, T3, T4, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] Func<T1, T2, T3, T4, T5, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] Func<T1, T2, T3, T4, T5, T6, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!), callback);
		}

		public static AutoCompute<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8, T9>([NotNull] IPropertyByType<T1> p1, [NotNull] IPropertyByType<T2> p2, [NotNull] IPropertyByType<T3> p3, [NotNull] IPropertyByType<T4> p4, [NotNull] IPropertyByType<T5> p5, [NotNull] IPropertyByType<T6> p6, [NotNull] IPropertyByType<T7> p7, [NotNull] IPropertyByType<T8> p8, [NotNull] IPropertyByType<T9> p9, [NotNull] Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T> compute, Property<T>.OnChangedEx callback)
		{
			return new AutoCompute<T>(new IProperty[] { p1, p2, p3, p4, p5, p6, p7, p8, p9 }, (_, _) => compute(GetV(p1)!, GetV(p2)!, GetV(p3)!, GetV(p4)!, GetV(p5)!, GetV(p6)!, GetV(p7)!, GetV(p8)!, GetV(p9)!), callback);
		}
	}

	/// <summary>
	/// Derived property. The base receives the validator built by the factories and default as its
	/// starting value, and this class adds the dependency list and the linked target.
	/// </summary>
	public class AutoCompute<T> : PropertyCA<T>, IAutoCompute<T>
	{
		/// <summary>
		/// Source properties with null entries removed, fixed at construction.
		/// </summary>
		private readonly IProperty[] _dependsOn;
		/// <summary>
		/// Set by the first non-null Link call and not replaced by later ones. Update refreshes
		/// through it.
		/// </summary>
		private ISyncPropertyByType<T>? _target;

		/// <summary>
		/// Null sources are dropped here, for example [a, null, b] becomes [a, b], so Link never
		/// calls AddDependentProperty on a null entry.
		/// </summary>
		internal AutoCompute(IProperty?[] dependsOn, PropertyBase<T>.Validator validator) : base(validator, default)
		{
			// The scan lets the common case with no nulls keep the caller's array without
			// allocating a filtered copy.
			bool bad = dependsOn.Any(d => d == null);
			_dependsOn = bad ? dependsOn.Where(d => d != null).ToArray()! : dependsOn!;
		}

		/// <summary>
		/// Same null filtering, with an OnChanged callback passed to the base.
		/// </summary>
		internal AutoCompute(IProperty?[] dependsOn, PropertyBase<T>.Validator validator, Property<T>.OnChanged callback) : base(callback, validator, default)
		{
			bool bad = dependsOn.Any(d => d == null);
			_dependsOn = bad ? dependsOn.Where(d => d != null).ToArray()! : dependsOn!;
		}

		/// <summary>
		/// Same null filtering again, for an OnChangedEx callback.
		/// </summary>
		internal AutoCompute(IProperty?[] dependsOn, PropertyBase<T>.Validator validator, Property<T>.OnChangedEx callback) : base(callback, validator, default)
		{
			bool bad = dependsOn.Any(d => d == null);
			_dependsOn = bad ? dependsOn.Where(d => d != null).ToArray()! : dependsOn!;
		}

		/// <summary>
		/// A call with a different target after one is stored only logs, and the stored target
		/// stays. The new p is still added as a dependent of each source below.
		/// </summary>
		public void Link(ISyncPropertyByType<T>? p)
		{
			// A null p leaves _target null, so a later Link can still set it.
			if (_target == null)
			{
				_target = p;
			}
			else if (!ReferenceEquals(_target, p) && p != null)
			{
				// Only a log line is written and nothing is thrown, so a conflicting second Link
				// does not fail.
				RunningLog.Instance.WriteLine("{0} *** The target property is modified", nameof(Link));
			}

			// Runs on every call, including repeats with the same target, and registers p rather
			// than the stored _target.
			foreach (IProperty dependsOn in _dependsOn) { dependsOn.AddDependentProperty(p); }
		}

		/// <summary>
		/// Refreshes through the linked target rather than this object. Before any non-null Link it
		/// does nothing.
		/// </summary>
		public void Update()
		{
			_target?.UpdateSelfAndDependent();
		}
	}
}
