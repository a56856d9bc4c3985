/*
 * Runs an action against a watched property whenever it delivers a lazy-event notification, either
 * inline or queued to the UI thread, and can be moved to another property or detached.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.LazyEvents;


namespace Dental.Utils.MVVM.ManagedProperties
{
	public class ChangeResponse<T> : ILazyEvent, IDisposable
	{
		private readonly Action<IPropertyByType<T>> _action;
		private IPropertyByType<T>? _property;
		private bool _inUI;

		public ChangeResponse(Action<IPropertyByType<T>> action, bool inUI = false)
		{
			_action = action;
			_inUI = inUI;
		}

		public ChangeResponse(IPropertyByType<T> property, Action<IPropertyByType<T>> action, bool inUI = false) : this(action, inUI)
		{
			_property = property;
			property?.BindLazyEvent(this, this);
		}

		public void Dispose()
		{
			// Exchange hands the old property to exactly one of racing Dispose or Switch calls, so
			// this path unbinds it once.
			var p = Interlocked.Exchange(ref _property, null);
			p?.UnbindLazyEvent(this);
		}

		public void NotifyStateChange()
		{
			// Reads the field once, so a concurrent Switch or Dispose cannot null it between the
			// check and the action.
			var p = _property;
			if (p == null) { return; }
			if (_inUI) { AsyncTasks.RunInUINoWait(() => { _action(p); }); }
			else { _action(p); }
		}

		public Task DirectExecuteAsync()
		{
			var p = _property;
			if (p == null) { return Task.CompletedTask; }
			// Returns the UI run's task so callers can await it. The inline path finishes before
			// returning.
			if (_inUI) { return AsyncTasks.RunInUIAsync(() => { _action(p); }); }
			_action(p);
			return Task.CompletedTask;
		}

		public void DirectExecuteNoWait()
		{
			var p = _property;
			if (p == null) { return; }
			if (_inUI) { AsyncTasks.RunInUINoWait(() => { _action(p); }); }
			else { _action(p); }
		}

		public void Cancel()
		{
		}

		public void BindToObservableCollection(INotifyCollectionChanged collection)
		{
		}

		public void UnbindFromObservableCollection(INotifyCollectionChanged collection)
		{
		}

		public void Switch(IPropertyByType<T>? @new, bool callEvent = true)
		{
			var old = Interlocked.Exchange(ref _property, @new);
			// Same property: the binding is kept and no event is raised.
			if (ReferenceEquals(old, @new)) { return; }
			old?.UnbindLazyEvent(this);
			if (@new == null) { return; }
			@new.BindLazyEvent(this, this);
			if (callEvent) { NotifyStateChange(); }
		}
		public void DisposeHint() { }
	}
}
