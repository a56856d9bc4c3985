/*
 * Plain serializable record of auto-properties with no change notification. It pairs an ID,
 * timestamp and user with the same tooth fields that Encode holds.
 */
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
    public class EncodeConversion
    {
		[JsonProperty]
		public Guid ID { get; set; }

		[JsonProperty]
		public DateTime Timestamp { get; set; }

		[JsonProperty]
		public Guid UserID { get; set; }

		/// <summary>
		/// As bytes, ToothNumber and AbutmentCode accept only 0 to 255.
		/// </summary>
		[JsonProperty]
		public byte ToothNumber { get; set; }

		[JsonProperty]
		public byte AbutmentCode { get; set; }

		[JsonProperty]
		public string? Component { get; set; }

		[JsonProperty]
		public int Height { get; set; }

		[JsonProperty]
		public int Diameter { get; set; }

		[JsonProperty]
		public string? ArticleNumber { get; set; }

		[JsonProperty]
		public bool PlatformSwitched { get; set; }
	}
}
