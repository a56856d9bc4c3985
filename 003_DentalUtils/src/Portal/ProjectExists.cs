/*
 * Holds two managed boolean flags, Exists and IsSharedWithMe, each created in the constructor
 * under a UID built from its own name.
 */
using Newtonsoft.Json;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Portal
{
	public class ProjectExists : PropertyChangedBase
	{
		public ProjectExists ()
		{
			Exists = new(UID(nameof(Exists)));
			IsSharedWithMe = new(UID(nameof(IsSharedWithMe)));
		}

		public UIPropertyS<bool> Exists { get; }

		public UIPropertyS<bool> IsSharedWithMe { get; }
	}
}
