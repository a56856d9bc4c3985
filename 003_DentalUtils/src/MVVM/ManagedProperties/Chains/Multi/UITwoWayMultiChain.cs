/*
 * Builds UIMultiChainImpl instances from a list of property getters whose last entry is the
 * two-way target. Each factory passes every getter to the chain, together with a lambda that sends
 * the incoming value and the chain's own property through GetV. GetV decides, on each call,
 * whether to push the value into the target or pull the target's current value. It makes that
 * choice from two flags on the chain property: AutoComputed and InAutoComputation. Overloads cover
 * one to eight getters without a callback, and two to eight getters with an OnChanged or
 * OnChangedEx callback, which is passed on unchanged.
 */
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.Multi;

/// <summary>
/// <para><seealso cref="SyncMultiChain{T}"/></para>
/// Используется PropertyWrapper/PropertyWrapperSync<para></para>
/// св-во с Validate/Callback<para></para>
/// Callback должен быть идемпотентным: концептуально св-во выводимо, однако вычисление не полное -> для вычисления в новое состояние нужно вобъекте запоминать поля, и лб. операция Callback - идемпотентная
/// </summary>
public static class UITwoWayMultiChain
{
	/// <summary>
	/// Если НЕ вычисление - т.е. later computation (DelayedCalculation) - сохраняем ручное подобранное значение.
	/// <para></para>
	/// Иначе - если вычисление - т.е. direct computation - сохраняем автомат вычисленное значение
	/// </summary>
	static T? GetV<T>(Func<ISyncPropertyByType<T?>> f, PropertyBase<T?> dst, T? value)
	{
		T? v;
		// The push branch runs only when dst is AutoComputed and not currently inside an automatic
		// computation; every other combination reads the target instead. Example: with
		// AutoComputed true, InAutoComputation false, value 5 and a non-null target, the target is
		// set to 5 and 5 is returned.
		if (!dst.InAutoComputation && dst.AutoComputed)
		{
			// This direct computation:
			try
			{
				// ReSharper disable PossibleNullReferenceException
				var p = f.Invoke();
				// A null target is tolerated: nothing is written, and the next line then returns
				// default instead of the incoming value.
				p?.Set(value);
				v = p != null ? value : default;
				// ReSharper restore PossibleNullReferenceException
			}
			catch (NullReferenceException e)
			{
				// A NullReferenceException raised while evaluating the getter or Set is logged
				// rather than propagated, and the incoming value is still returned to the chain.
				RunningLog.Instance.LogException(e);
				v = value;
			}
		}
		else
		{
			// This is the later computation:
			try
			{
				// In this branch the incoming value is ignored, and the result comes only from the
				// target. For example, a target holding 7 yields 7 whatever value was passed, and
				// a null target yields default.
				var p = f.Invoke();
				v = p != null ? p.ReadonlyValue : default;
			}
			catch (NullReferenceException e)
			{
				// Unlike the push branch, a NullReferenceException here falls back to default
				// rather than to the incoming value.
				RunningLog.Instance.LogException(e);
				v = default;
			}
		}
		return v;
	}

	/// <summary>
	/// Single-getter form: the one getter is both the only chain input and the two-way target
	/// handed to GetV.
	/// </summary>
	public static UIMultiChainImpl<T?> Get<T>(
		Func<ISyncPropertyByType<T?>> p1) =>
		new(new Func<IProperty>[] { p1, },
			(value, self) => GetV(p1, self, value));

	/// <summary>
	/// From here on, every overload puts all getters into the chain's input array in argument
	/// order. Only the last getter, typed ISyncPropertyByType, is handed to GetV. The earlier
	/// getters may have unrelated element types T1 to T7, and GetV neither reads nor writes them.
	/// </summary>
	public static UIMultiChainImpl<T?> Get<T, T1>(
		Func<IPropertyByType<T1?>> p1,
		Func<ISyncPropertyByType<T?>> p2) =>
		new([p1, p2],
			(value, self) => GetV(p2, self, value));

	public static UIMultiChainImpl<T?> Get<T, T1, T2>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<ISyncPropertyByType<T?>> p3) =>
		new([p1, p2, p3,],
			(value, self) => GetV(p3, self, value));

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<ISyncPropertyByType<T?>> p4) =>
		new([p1, p2, p3, p4,],
			(value, self) => GetV(p4, self, value));

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<ISyncPropertyByType<T?>> p5) =>
		new([p1, p2, p3, p4, p5,],
			(value, self) => GetV(p5, self, value));

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<ISyncPropertyByType<T?>> p6) =>
		new([p1, p2, p3, p4, p5, p6,],
			(value, self) => GetV(p6, self, value));

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5, T6>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<IPropertyByType<T6?>> p6,
		Func<ISyncPropertyByType<T?>> p7) =>
		new([p1, p2, p3, p4, p5, p6, p7,],
			(value, self) => GetV(p7, self, value));

	/// <summary>
	/// Eight getters is the largest shape in each of the three overload groups.
	/// </summary>
	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5, T6, T7>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<IPropertyByType<T6?>> p6,
		Func<IPropertyByType<T7?>> p7,
		Func<ISyncPropertyByType<T?>> p8) =>
		new([p1, p2, p3, p4, p5, p6, p7, p8,],
			(value, self) => GetV(p8, self, value));


	/// <summary>
	/// These overloads have the same shapes as those above for two to eight getters, and also pass
	/// an OnChanged callback through to UIMultiChainImpl. No single-getter form takes a callback.
	/// </summary>
	public static UIMultiChainImpl<T?> Get<T, T1>(
		Func<IPropertyByType<T1?>> p1,
		Func<ISyncPropertyByType<T?>> p2,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, },
			(value, self) => GetV(p2, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<ISyncPropertyByType<T?>> p3,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, },
			(value, self) => GetV(p3, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<ISyncPropertyByType<T?>> p4,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, },
			(value, self) => GetV(p4, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<ISyncPropertyByType<T?>> p5,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, },
			(value, self) => GetV(p5, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<ISyncPropertyByType<T?>> p6,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, },
			(value, self) => GetV(p6, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5, T6>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<IPropertyByType<T6?>> p6,
		Func<ISyncPropertyByType<T?>> p7,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, },
			(value, self) => GetV(p7, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5, T6, T7>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<IPropertyByType<T6?>> p6,
		Func<IPropertyByType<T7?>> p7,
		Func<ISyncPropertyByType<T?>> p8,
		UIPropertyBase<T?>.OnChanged callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, p8, },
			(value, self) => GetV(p8, self, value), callback);


	/// <summary>
	/// These match the OnChanged group for two to eight getters, but pass an OnChangedEx callback
	/// instead.
	/// </summary>
	public static UIMultiChainImpl<T?> Get<T, T1>(
		Func<IPropertyByType<T1?>> p1,
		Func<ISyncPropertyByType<T?>> p2,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, },
			(value, self) => GetV(p2, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<ISyncPropertyByType<T?>> p3,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, },
			(value, self) => GetV(p3, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<ISyncPropertyByType<T?>> p4,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, },
			(value, self) => GetV(p4, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<ISyncPropertyByType<T?>> p5,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, },
			(value, self) => GetV(p5, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<ISyncPropertyByType<T?>> p6,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, },
			(value, self) => GetV(p6, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5, T6>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<IPropertyByType<T6?>> p6,
		Func<ISyncPropertyByType<T?>> p7,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, },
			(value, self) => GetV(p7, self, value), callback);

	public static UIMultiChainImpl<T?> Get<T, T1, T2, T3, T4, T5, T6, T7>(
		Func<IPropertyByType<T1?>> p1,
		Func<IPropertyByType<T2?>> p2,
		Func<IPropertyByType<T3?>> p3,
		Func<IPropertyByType<T4?>> p4,
		Func<IPropertyByType<T5?>> p5,
		Func<IPropertyByType<T6?>> p6,
		Func<IPropertyByType<T7?>> p7,
		Func<ISyncPropertyByType<T?>> p8,
		UIPropertyBase<T?>.OnChangedEx callback) =>
		new(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, p8, },
			(value, self) => GetV(p8, self, value), callback);
}
