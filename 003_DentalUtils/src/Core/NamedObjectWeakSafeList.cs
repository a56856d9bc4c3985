/*
 * Holds weak references to objects in a list guarded by a lock, each stamped with its add time,
 * and resolves a name by scanning live objects whose delegate-computed name matches. Duplicate
 * names can coexist.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Dental.Utils.Core
{
	public class NamedObjectWeakSafeList<T> : INamedObjectWeakCollection<T> where T : class
	{
		public delegate string GetNameProc(T o);
		private readonly GetNameProc _getName;
		private readonly List<Tuple<long, WeakReference<T>>> _store = new();

		public NamedObjectWeakSafeList(GetNameProc getName)
		{
			this._getName = getName;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(T o)
		{
			var wr = new WeakReference<T>(o);
			lock(_store) _store.Add(new Tuple<long, WeakReference<T>>(DateTime.Now.Ticks, wr));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Remove(T o)
		{
			// Also purges every entry whose target has been collected.
			lock (_store) _store.RemoveAll(wo => !wo.Item2.TryGetTarget(out var v) || ReferenceEquals(v, o));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool TryGetValue(string key, out T value)
		{
			value = null;

			lock(_store)
			{
				var lastWriteTime = DateTime.MinValue.Ticks;
				var lastTimeStamp = lastWriteTime;

				foreach (var tuple in _store)
				{
					T v;
					// The name is recomputed for every live entry on each lookup, so a later match
					// overwrites an earlier one and the last one in list order wins.
					if (!tuple.Item2.TryGetTarget(out v) || _getName(v) != key) continue;

					value = v;
					lastTimeStamp = tuple.Item1;
				}

				// A stamp still equal to the MinValue ticks means no live match was found.
				if (lastTimeStamp != lastWriteTime) return true;
			}

			return false;
		}
	}
}
