/*
 * Batches writes of external resources: ScheduleWriteResource stamps an item as dirty, a timer
 * ticking every second writes items untouched for over five seconds, and Dispose stops the timer
 * and flushes the rest. Derived classes supply Read and Write and can throttle retries with the
 * recent-error helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dental.Utils.WorkTypes.ExternalResources.Abstracts;

internal abstract class ExternalResourceBase : IDisposable
{
    protected Dictionary<string, Dictionary<string, string>> _resources;
    private Dictionary<string, DateTime> _dirtyResources;
    private Dictionary<string, DateTime> _lastFailedFileCheck;
    private Timer _writeDirtyResourceTimer;

    public ExternalResourceBase()
	{
		_resources = [];
		_dirtyResources = [];
		_lastFailedFileCheck = [];
		_writeDirtyResourceTimer = new Timer(TimerWriteResources, null, 1000, 1000);
	}

    protected internal abstract bool Read(string item, out Dictionary<string, string> resources);
	protected internal abstract void Write(string item);

    private void TimerWriteResources(object? state)
    {
		var force = state as bool? ?? false;

		List<string>? items = null;

		lock(_dirtyResources)
		{
			// Rescheduling refreshes the stamp, so an item scheduled at t=0 and again at t=3 is
			// written on the first tick after t=8; force skips the wait.
			items = _dirtyResources
				.Where(x => ((DateTime.UtcNow - x.Value) > TimeSpan.FromSeconds(5)) || force)
				.Select(x => x.Key)
				.ToList();

			foreach(var item in items)
			{
				_dirtyResources.Remove(item);
			}
		}

		// Writes run outside the lock, so scheduling is not blocked while output happens.
		foreach (var item in items)
        {
			Write(item);
		}
    }

    protected virtual void ScheduleWriteResource(string item)
    {
		// Items that Read cannot load are never queued.
		if (!Read(item, out var _))
		{
			return;
		}

		lock (_dirtyResources)
		{
			_dirtyResources[item] = DateTime.UtcNow;
		}
	}

	protected bool SkipItemBecauseOfRecentError(string item)
    {
		if (_lastFailedFileCheck.TryGetValue(item, out var lastCheck)
			&& (DateTime.UtcNow - lastCheck < TimeSpan.FromSeconds(5)))
		{
			return true;
		}

		return false;
	}

	protected void MarkRecentErrorForItem(string item)
    {
		_lastFailedFileCheck[item] = DateTime.UtcNow;
	}

    public void Dispose()
    {
        _writeDirtyResourceTimer?.Dispose();
		TimerWriteResources(true);
    }
}
