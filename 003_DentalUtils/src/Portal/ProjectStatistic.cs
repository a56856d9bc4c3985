/*
 * Serializable snapshot with an ID, a Date, three int storage counts and an ExpirationDate, each a
 * managed property created in the constructor under a UID of its own name. It holds no derived
 * values or logic.
 */
using System;
using Newtonsoft.Json;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Portal
{
	public class ProjectStatistic : PropertyChangedBase
	{
		public ProjectStatistic ()
		{
			ID = new(UID(nameof(ID)));
			Date = new(UID(nameof(Date)));
			SharedKB = new(UID(nameof(SharedKB)));
			SpaceKB = new(UID(nameof(SpaceKB)));
			MaxSpaceKB = new(UID(nameof(MaxSpaceKB)));
			ExpirationDate = new(UID(nameof(ExpirationDate)));
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyS<DateTime> Date { get; }

		[JsonProperty]
		public UIPropertyS<int> SharedKB { get; }

		[JsonProperty]
		public UIPropertyS<int> SpaceKB { get; }

		[JsonProperty]
		public UIPropertyS<int> MaxSpaceKB { get; }

		[JsonProperty]
		public UIPropertyS<DateTime> ExpirationDate { get; }
	}
}
