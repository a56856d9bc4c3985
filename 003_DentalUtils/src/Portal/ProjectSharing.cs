/*
 * Extends Contact with a serialized CanWrite flag for the sharing entry.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
	public class ProjectSharing : Contact
	{
		public ProjectSharing()
		{
			CanWrite = new UIPropertyS<bool>(UID(nameof(CanWrite)));
		}

		[JsonProperty]
		public UIPropertyS<bool> CanWrite { get; }
	}
}
