using System;
using System.Collections.Generic;
using System.Threading;
using Dental.Utils.Core;
using Dental.Utils.MVVM.LazyEvents;

namespace Dental.Utils.MVVM.ManagedCollections
{
	/// <summary>
	///     Maintains the collection as it has been loaded into providers.
	///     Uses a pool of smart events to handle bindings to item properties.
	///     Acts as a base class for both observables and synchronized collections.
	/// </summary>
	/// <typeparam name="TIn">The in type</typeparam>
	public abstract class CollectionWatcherBase<TIn, TBinding, TEvent>
		: PropertyChangedBase
		where TIn : class
		where TBinding : class
		where TEvent : ILazyEvent
	{
		/// <summary>
		///     Stores the item property getters as Func-s
		/// </summary>
		private readonly Func<TIn, TBinding>[] _itemProperties;

		/// <summary>
		///     Keeps track of the item property bindings that have been made in this instance.
		///     Used for unbinding.
		/// </summary>
		private TBinding[] _bindings = [];

		/// <summary>
		///     The lazy event instance that processes the input collection on a separate thread.
		/// </summary>
		protected readonly TEvent Event;

		/// <summary>
		///     Implemented in subclasses to process the items of the collection.
		/// </summary>
		/// <param name="ct"></param>
		protected abstract void ProcessItemsCore(CancellationToken ct);

		/// <summary>
		///     Unsubscribes from a specific property
		/// </summary>
		/// <param name="prop"></param>
		protected abstract void Unbind(TBinding prop);

		/// <summary>
		///     Subscribes to a specific property
		/// </summary>
		/// <param name="prop"></param>
		protected abstract void Bind(TBinding prop);

		/// <summary>
		///     CTOR
		/// </summary>
		protected CollectionWatcherBase(
			Func<TIn, TBinding>[] itemProperties,
			Func<Action<CancellationToken>, TEvent> eventGenerator
		)
		{
			// A null array is allowed here; SetupItemBindings then returns without touching
			// existing bindings.
			_itemProperties = itemProperties;
			// The event is created last and receives ProcessItems, so every run goes through the
			// before and after hooks and the cancellation checks.
			Event = eventGenerator(ProcessItems);
		}

		/// <summary>
		///     Triggers an update event
		/// </summary>
		public void TriggerUpdate() => Event.NotifyStateChange();

		/// <summary>
		/// Suggest an imminent shutdown
		/// </summary>
		public void DisposeHint() => Event.DisposeHint();
		
		/// <summary>
		///     Dispose managed objects
		/// </summary>
		protected override void DisposeManaged()
		{
			// The event is disposed before unbinding so no further processing run can refill the
			// bindings array while it is being cleared.
			Event.Dispose();
			
			// Passing zero unbinds everything and never grows the array, so no new storage is
			// allocated on dispose.
			ResetBindings(0);

			base.DisposeManaged();
		}

		/// <summary>
		///     Processes the items in the provider collection by going through the define ProcessItemsCore method.
		/// </summary>
		private void ProcessItems(CancellationToken ct)
		{
			// Cancellation is checked between stages, so a cancelled run can stop after the before
			// hook or after the core work and skip later stages.
			BeforeProcessingStart(ct);
			ct.ThrowIfCancellationRequested();
			ProcessItemsCore(ct);
			ct.ThrowIfCancellationRequested();
			AfterProcessingComplete(ct);
		}

		/// <summary>
		///     Virtual function allowing subclasses to hook just before the processing of items has
		///     started
		/// </summary>
		protected virtual void BeforeProcessingStart(CancellationToken ct)
		{
		}

		/// <summary>
		///     Virtual function allowing subclasses to hook just after the processing of items has
		///     been completed sync'ed to the UI thread
		/// </summary>
		protected virtual void AfterProcessingComplete(CancellationToken ct)
		{
		}

		/// <summary>
		///     Removes the existing bindings and makes room for the needed number of new ones
		/// </summary>
		/// <param name="need">The number of bindings needed</param>
		protected void ResetBindings(int need)
		{
			var length = _bindings.Length;

			for (var i = 0; i < length; i++)
			{
				var prop = _bindings[i];
				// Bindings are packed from index zero, so the first null slot marks the end of the
				// live entries and the rest need no unbinding.
				if (prop == null) break;

				// The slot is cleared before Unbind so a throwing Unbind cannot leave the same
				// binding to be unbound twice.
				_bindings[i] = default;

				Unbind(prop);
			}

			// The array only grows and is never shrunk, so a later smaller need reuses the larger
			// array with null tail slots.
			if (length < need)
				_bindings = new TBinding[need];
		}


		/// <summary>
		///     Sets up item properties bindings
		/// </summary>
		/// <param name="items">The collection items</param>
		protected void SetupItemBindings(IList<TIn> items)
		{
			// Without item getters nothing is reset, so bindings from earlier runs stay in place.
			if (_itemProperties is null) return;
			if (_itemProperties.Length == 0) return;

			// Unsubscribe old bindings
			ResetBindings(items.Count * _itemProperties.Length);

			// Index counts only non-null properties, so stored bindings stay contiguous; for
			// example 3 items with 2 getters reserve 6 slots but may fill fewer.
			var index = 0;
			foreach (var item in items)
			foreach (var getter in _itemProperties)
			{
				// Fetch the property
				var prop = getter(item);
				// Skipped nulls leave the remaining slots null, which ResetBindings relies on to
				// stop early.
				if (prop is null) continue;

				// Link the property
				Bind(prop);
				_bindings[index++] = prop;
			}
		}

		/// <summary>
		///     Sets up bindings on a list of properties
		/// </summary>
		/// <param name="properties"></param>
		protected void SetupPropertyBindings(IList<TBinding> properties)
		{
			// Unsubscribe old bindings
			ResetBindings(properties.Count);

			// Null entries are skipped without consuming a slot, keeping the array packed for
			// ResetBindings.
			var index = 0;
			foreach (var prop in properties)
			{
				if (prop is null) continue;

				// Link the property
				Bind(prop);
				_bindings[index++] = prop;
			}
		}
	}
}
