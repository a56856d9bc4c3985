/*
 * Describes a purchasable storage package whose AmountGB is derived from AmountMB by dividing by
 * 1024, so 2048 MB gives 2.0. The static CalculateStorageSpace rescales existing space when the
 * expiry changes.
 */
using System;
using Newtonsoft.Json;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Portal
{
	public class StoragePackage : PropertyChangedBase
	{
		#region Auto-Computed

		[JsonIgnore]
		public readonly UIPropertyS<float> AmountGB;

		#endregion

		public StoragePackage ()
		{
			ID = new(UID(nameof(ID)));
			AmountMB = new(UID(nameof(AmountMB)));
			Credits = new(UID(nameof(Credits)));
			AmountGB = new(UID(nameof(AmountGB)), UIAutoCompute.Get(AmountMB, new Func<int,float>((a) => a / 1024F)));
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyS<int> AmountMB { get; }

		[JsonProperty]
		public UIPropertyS<int> Credits { get; }

		public static int CalculateStorageSpace (DateTime expiryDate, DateTime oldExpiryDate, int oldSpaceKB)
		{
			var today = DateTime.UtcNow.Date;

			// Scales the old space by the ratio of days left, counting the expiry day itself,
			// measured from today's UTC date. For example, with old expiry 9 days away (10 days)
			// and new expiry 19 days away (20 days), 1000 KB gives 1000 * 10 / 20 = 500.
			// Math.Round rounds halves to even.
			return (int)Math.Round(((oldExpiryDate.Date.AddDays(1) - today).TotalDays * oldSpaceKB) / ((expiryDate.Date.AddDays(1) - today).TotalDays));
		}
	}
}
