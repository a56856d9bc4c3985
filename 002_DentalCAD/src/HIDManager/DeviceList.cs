using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Enumeration;
using Windows.Devices.HumanInterfaceDevice;

namespace Dental.CAD.HIDManager
{
	/// <summary>
	/// The HID devices the watchers found, and the one that is open. A device closed while it is
	/// still listed is remembered as PreviousDeviceId, so it can be opened again after a resume.
	/// </summary>
	public class DeviceList
	{
		public static DeviceList Current { get; } = new DeviceList();

		private string? _currentDeviceId;

		public List<DeviceListEntry> ListOfDevices { get; } = new List<DeviceListEntry>();

		public HidDevice? CurrentDevice { get; private set; }

		public string? PreviousDeviceId { get; private set; }

		public bool IsDeviceConnected => CurrentDevice != null;

		public DeviceListEntry? CurrentDeviceEntry => ListOfDevices.FirstOrDefault(e => e.Id == _currentDeviceId);

		public void SetCurrentDevice(string? id, HidDevice? device)
		{
			if (device == null)
				PreviousDeviceId = CurrentDeviceEntry?.Id;
			_currentDeviceId = device == null ? null : id;
			CurrentDevice = device;
		}

		public void AddDeviceToList(DeviceInformation deviceInformation)
		{
			if (ListOfDevices.All(e => e.Id != deviceInformation.Id))
				ListOfDevices.Add(new DeviceListEntry(deviceInformation));
		}

		public void RemoveDeviceFromList(string id)
		{
			ListOfDevices.RemoveAll(e => e.Id == id);
		}

		public void ClearDeviceEntries()
		{
			ListOfDevices.Clear();
		}
	}
}
