/*
 * Creates one value per key on demand and returns that same value afterwards, with an optional key
 * normalizer, initializer and cleanup. The dictionary lock guards only lookup and insertion, and
 * the callbacks run under a lock on the value itself, so values serve as lock objects and
 * different keys can be worked on in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dental.Utils.Core
{
	public class OnceDictionary<TKey, TData>
	{
		private readonly Action<TData> _cleanup;
		private readonly Func<TKey, TData> _generator;
		private readonly Dictionary<TKey, TData> _dictionary = new();
		private readonly Action<TKey, TData> _init;
		private readonly Func<TKey, TKey> _prepare;

		public OnceDictionary(Func<TKey, TData> generator, Action<TData> cleanup = null, Action<TKey, TData> init = null, Func<TKey, TKey> prepare = null)
		{
			this._generator = generator;
			this._cleanup = cleanup;
			this._init = init;
			this._prepare = prepare;
		}

		public void CleanIfExists(TKey k)
		{
			if (null != _prepare) k = _prepare(k);

			TData data = default;
			var hasCleanup = false;

			// CleanIfExists only runs the cleanup; the entry stays in the dictionary.
			lock (_dictionary)
				if (_dictionary.TryGetValue(k, out data))
					hasCleanup = null != _cleanup;

			if (!hasCleanup) 
				return;

			lock ((object)data)
				_cleanup(data);
		}

		public void SetIfExists(TKey k, Action<TData> action)
		{
			if (null != _prepare) k = _prepare(k);

			TData data = default;
			var hasExists = false;

			lock (_dictionary)
				if (_dictionary.TryGetValue(k, out data))
					hasExists = true;

			if (!hasExists) 
				return;

			lock ((object)data)
				action(data);
		}

		public void SetAll(Action<TKey, TData> action)
		{
			List<KeyValuePair<TKey, TData>> allDataCopy;
			// The snapshot is taken under the dictionary lock, and the actions then run without
			// it, holding one value lock at a time.
			lock (_dictionary)
				allDataCopy = _dictionary.ToList();

			foreach (var kv in allDataCopy)
				lock ((object)kv.Value)
					action(null == _prepare ? kv.Key : _prepare(kv.Key), kv.Value);
		}

		public TData Get(TKey k)
		{
			if (null != _prepare) k = _prepare(k);

			TData data;
			var hasInit = false;
			object heldLock = null;
			var lockTaken = false;

			lock (_dictionary)
			{
				if (!_dictionary.TryGetValue(k, out data))
				{
					// The generator runs inside the dictionary lock, so it blocks all other
					// lookups while it works.
					data = _generator(k);
					_dictionary.Add(k, data);
					hasInit = null != _init;
					// The creator holds the value lock before the value becomes visible to others.
					heldLock = data;
					Monitor.Enter(heldLock, ref lockTaken);
				}
			}

			try
			{
				// Monitor is re-entrant, so the creating thread re-enters the lock it already
				// holds, and callers that find the new value wait here until init has finished.
				lock ((object)data)
					if (hasInit)
						_init(k, data);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(heldLock);
			}

			return data;
		}
	}
}
