/*
 * Wraps a Windows DeviceInformation and exposes its id, its name and its device instance id. The
 * instance id is read from the device's property bag by key and cast to string.
 */
using Windows.Devices.Enumeration;

namespace Dental.CAD.HIDManager
{
	public class DeviceListEntry
	{
		private DeviceInformation device;

		public DeviceListEntry(DeviceInformation deviceInformation)
		{
			device = deviceInformation;
		}

		public string InstanceId
		{
			get
			{
				return (string)device.Properties["System.Devices.DeviceInstanceId"];
			}
		}

		public string Id
		{
			get
			{
				return device.Id;
			}
		}

		public string Name
		{
			get
			{
				return device.Name;
			}
		}
	}

	public class DeviceProperties
	{
		public const string DeviceInstanceId = "System.Devices.DeviceInstanceId";
	}
}
