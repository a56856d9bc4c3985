using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.LibraryReaders;
using Dental.Utils.Portal;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Utils.Logic.Models;

namespace Dental.Utils.DataServices
{
	/// <summary> Represents the app service for managing state flow instances. </summary>
	[Singleton]
	public class OrderFlowDataService : ManagedDataService<OrderStepDataModel, Guid>
	{
		#region Static Singleton Implementation

		/// <summary>
		/// The nested class delays creating the instance until Instance is first read.
		/// </summary>
		private static class Nested
		{
			internal static readonly OrderFlowDataService SingletonInstance = new();
		}

		/// <summary> One time instantiation of this singleton class
		/// by default using the general constructor. </summary>
		public static OrderFlowDataService Instance => Nested.SingletonInstance;

		#endregion                      

		/// <summary> Simple constructor. </summary>
		public OrderFlowDataService() : base(flow => flow.ID)
		{
		}

		/// <summary> Implementation of refresh; called by base.RefreshDataAsync(). </summary>
		protected override async Task<(IReadOnlyCollection<OrderStepDataModel>, DateTime)> RefreshImplAsync()
		{
			// Falls back to "en" when the language setting is not among the known library
			// languages.
			string? locale = "en";
			KeyValuePair<string, string> entry = LibraryReader.Languages.FirstOrDefault(o => SettingsStoreBase.Language.Equals(o.Key, StringComparison.OrdinalIgnoreCase));
			// A miss from FirstOrDefault is a default pair with a null key, so the key check keeps
			// the fallback locale in that case.
			if (!entry.Equals(default(KeyValuePair<string, string>)) && !string.IsNullOrWhiteSpace(entry.Key))
				locale = entry.Key;

			// Passes the last update time stamp. A null Data result yields an empty list rather
			// than a failure.
			var result = await SuiteAPI.Order.FlowStatesV1(locale, UpdateTimeStampUTC);
			List<OrderStepDataModel> newFlows = new List<OrderStepDataModel>();
			if (result.Data != null)
				foreach (OrderStep model in result.Data)
					newFlows.Add(new OrderStepDataModel(model));
			return (newFlows, result.TimeStampUTC);
		}

		/// <summary> Gets an order step by its unique identifier. </summary>
		public OrderStepDataModel GetOrderStep(Guid? id)
		{
			return DataHook.FirstOrDefault(f => f.ID == id);
		}

		/// <summary> Gets an order step by its unique identifier or order type. </summary>
		public OrderStepDataModel? GetOrderStep(Guid? id, EProjectOrderType? orderType)
		{
			if (id != null)
				return DataHook.FirstOrDefault(f => f.ID == id);

			if (orderType != null)
				return GetOrderStep(orderType.Value, "None");

			return null;
		}

		/// <summary> Gets order step model by name.  </summary>
		public OrderStepDataModel? GetOrderStep(EProjectOrderType orderType, string stepName, Guid? groupID = null)
		{
			// Looks for a step in the requested group first, then falls back to the ungrouped step
			// with the same order type and name. When groupID is null, both queries match the same
			// items, so the fallback adds nothing.
			return DataHook.FirstOrDefault(f => f.GroupID.Value == groupID && f.OrderType.Value == orderType && f.Name.Value == stepName) ??
			       DataHook.FirstOrDefault(f => f.GroupID.Value == null && f.OrderType.Value == orderType && f.Name.Value == stepName);
		}

		/// <summary> Gets order step model by name and group identifier. </summary>
		public OrderStepDataModel? GetOrderStep(string stepName, Guid? groupID)
		{
			return DataHook.FirstOrDefault(f => f.GroupID.Value == groupID && f.Name.Value == stepName) ??
			       DataHook.FirstOrDefault(f => f.GroupID.Value == null && f.Name.Value == stepName);
		}

		/// <summary> Gets the order steps of an order type and group, ordered by sequence number. </summary>
		public List<OrderStepDataModel> GetOrderFlow(EProjectOrderType orderType, Guid? groupID)
		{
			// If the group has no steps of its own for this order type, the ungrouped flow is
			// used. Steps are never mixed across the two sets.
			var flow = DataHook.Where(f => f.OrderType.Value == orderType && f.GroupID.Value == groupID);
			if (!flow.Any())
				flow = DataHook.Where(f => f.OrderType.Value == orderType && f.GroupID.Value == null);
			return flow.OrderBy(o => o.SequenceNumber.Value).ToList();
		}
	}
}
