/*
 * Result envelopes returned from the portal, one without and one with a typed payload.
 * ServerResult starts as NoServer, so Success stays false until the response sets it to Success.
 */
using System;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
	public class PortalResult : IPortalResult
	{
		public string Message { get; set; }

		public EResult ServerResult { get; set; } = EResult.NoServer;

		[JsonIgnore]
		public bool Success => ServerResult == EResult.Success;
	}

	public class PortalResult<T> : IPortalResult
	{
		public PortalResult()
		{
		}

		public PortalResult(DateTime? timeStampUTC)
		{
			if (timeStampUTC != null)
			{
				TimeStampUTC = timeStampUTC.Value;
			}
		}

		public EResult ServerResult { get; set; } = EResult.NoServer;

		/// <summary>
		/// Defaults to five minutes before construction. The DateTime? constructor overwrites it
		/// only when the argument is not null.
		/// </summary>
		public DateTime TimeStampUTC { get; set; } = DateTime.UtcNow.AddMinutes(-5);

		public string Message { get; set; }

		public T Data { get; set; }

		[JsonIgnore]
		public bool Success => ServerResult == EResult.Success;
	}
}
