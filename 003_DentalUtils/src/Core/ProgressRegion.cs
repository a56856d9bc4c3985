/*
 * Tracks nested progress scopes in a static list and combines them into one overall fraction,
 * where each region narrows the span left by the one before. Example: a region with 4 steps at 1
 * and then one with 10 steps at 5 give start = 0.25 + 0.25 × 0.5 = 0.375 and section 0.025.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dental.Utils.Core
{
	public class ProgressRegion : IDisposable
	{
		private static readonly List<ProgressRegion> Regions = new();
		private readonly int _steps;
		private int _current;

		public ProgressRegion(int steps)
		{
			_steps = steps;
			lock (Regions) Regions.Add(this);
		}

		public void Dispose()
		{
			lock (Regions) Regions.Remove(this);
		}

		public void Increment()
		{
			Interlocked.Increment(ref _current);
		}

		public void Set(int value)
		{
			// Clamps to the range 0 to steps; Increment does not clamp.
			Interlocked.Exchange(ref _current, Math.Max(Math.Min(value, _steps), 0));
		}

		public static void ReportProgress(out float? start, out float? section)
		{
			lock (Regions)
				if (Regions.Any())
				{
					// NaN in both outputs marks indeterminate progress, when every region has -1
					// or 1 steps; null means there are no regions.
					if (Regions.All(r => r._steps is -1 or 1))
					{
						start = float.NaN;
						section = float.NaN;
						return;
					}

					start = 0;
					section = 1;

					foreach (var region in Regions)
					{
						var steps = region._steps;
						if (-1 == steps || 1 == steps) continue;
						var current = region._current;

						// A finished region is skipped and leaves section unchanged.
						if (current >= steps) continue;

						start += section * current / steps;
						section /= steps;
					}

					// region._step is -1 means unknown number of steps
				}
				else
					start = section = null;
		}
	}
}
