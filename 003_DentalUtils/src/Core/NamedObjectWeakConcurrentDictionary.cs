/*
 * Maps names, taken from each object through the supplied delegate, to weak references, so
 * registered objects can still be collected. Adding an object under a name already present
 * replaces the earlier reference.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Dental.Utils.Core
{
	public class NamedObjectWeakConcurrentDictionary<T> : INamedObjectWeakCollection<T> where T : class
	{
		public delegate string GetNameProc(T o);
		private readonly GetNameProc _getName;
		private readonly ConcurrentDictionary<string, WeakReference<T>> _store = new();

		public NamedObjectWeakConcurrentDictionary(GetNameProc getName)
		{
			this._getName = getName;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(T o)
		{
			string id = _getName(o);
			var wo = new WeakReference<T>(o);
			_store.AddOrUpdate(id, wo, (_, _) => wo);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool TryGetValue(string key, out T value)
		{
			// Fails once the target has been collected, but the stale entry stays until Remove is
			// called.
			if (_store.TryGetValue(key, out var wr) && wr.TryGetTarget(out value)) return true;

			value = null;
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Remove(T o)
		{
			string id = _getName(o);
			// Removes by name, so it also drops a different object registered later under the same
			// name.
			_store.TryRemove(id, out _);
		}
	}
}
