using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.VisLibPP.HID;

using Windows.Devices.Enumeration;
using Windows.Devices.HumanInterfaceDevice;
using Windows.Storage.Streams;

using DialogID = Dental.Utils.MVVM.DialogID;

namespace Dental.CAD.HIDManager
{
	/// <summary>
	/// HID device manager for CAD-software
	/// </summary>
	public class HIDManager : IDisposable
	{
		// HID generic device consts
		/// <summary>
		/// HID usage page marker for generic devices - value = 1
		/// </summary>
		private const ushort UsagePage = 1; // HID_USAGE_PAGE_GENERIC
		/// <summary>
		/// HID usage id marker for multi-axis controller devices - value = 8
		/// </summary>
		private const ushort UsageId = 8; // HID_USAGE_GENERIC_MULTI_AXIS_CONTROLLER

		/// <summary>
		/// Actual raw device
		/// </summary>
		private static IDevice Device { get; set; }

		/// <summary>
		/// Initialize worker
		/// </summary>
		/// <returns>Async task</returns>
		public async Task InitializeAsync()
		{
			await AsyncTasks.RunInUIAsync(() => 
			{
				if( EventHandlerForDevice.Current.DeviceWatchers.Count == 0 )
				{
					InitalizeDeviceWatchers();
				}

				EventHandlerForDevice.Current.StartHandlingAppEvents();
				EventHandlerForDevice.Current.StartDeviceWatchers();
			});
    }

		/// <summary>
		/// Watcher to look for devices
		/// </summary>
		private static void InitalizeDeviceWatchers()
		{
			string deviceSelector = HidDevice.GetDeviceSelector( UsagePage, UsageId );
			DeviceWatcher deviceWatcher = DeviceInformation.CreateWatcher( deviceSelector );
			EventHandlerForDevice.Current.AddDeviceWatcher( deviceWatcher );
		}

		/// <summary>
		/// Coupling to device
		/// </summary>
		/// <param name="id">Device id</param>
		public static void OpenDeviceNoWait( string id )
		{
			AsyncTasks.FireAndForget( OpenDeviceAsync( id ) );
		}

		/// <summary>
		/// Opens device
		/// </summary>
		/// <param name="id">Device id</param>
		/// <returns>Async task</returns>
		public static async Task OpenDeviceAsync( string id )
		{
			await AsyncTasks.RunInUI( async () =>
			{
				HidDevice hidDevice = await HidDevice.FromIdAsync( id, Windows.Storage.FileAccessMode.Read );
				DeviceAccessStatus status = DeviceAccessInformation.CreateFromId( id ).CurrentStatus;

				if( hidDevice != null )
				{
					DeviceList.Current.SetCurrentDevice( id, hidDevice );

					if( DeviceList.Current.IsDeviceConnected )
					{
						HIDManager.Device?.Dispose();
						HIDManager.Device = new SpacemousePro( TimeSpan.FromMilliseconds( 50 ) );
						DeviceList.Current.CurrentDevice.InputReportReceived += ReceiveInputReportFromDevice;
					}
					else
					{
						MainViewModel.InformationDialogNoWait(
						Resources.GetString( "HID_Error" ),
						Resources.GetString( "HID_Error_NotConnected" ),
						new DialogID( 1, "E:\\DraraLix\\ReleaseBuilds\\CAD\\CAM\\raltaren\\_work\\2\\s\\Dental.CAD\\HIDManager\\HIDManager.cs", "OpenDeviceAsync" ) );

						RunningLog.Instance.WriteLine( "No device connected ..." );
					}
					RunningLog.Instance.WriteLine( "Open device: {0}", hidDevice.ProductId );
				}
				else
				{
					string errorText;
					string errorLogString;
					switch( status )
					{
						case DeviceAccessStatus.DeniedByUser:
							errorText = "HID_Error_BlockedByUser";
							errorLogString = $"Access to the device was blocked by the user : {id} -> {status}";
							break;
						case DeviceAccessStatus.DeniedBySystem:
							errorText = "HID_Error_BlockedBySystem";
							errorLogString = $"Access to the device was blocked by the system : {id} -> {status}";
							break;
						default:
							errorText = "HID_Error_UnknownError";
							errorLogString = $"Unknown error, possibly opened by another app : {id} -> {status}";
							break;
					}

					MainViewModel.InformationDialogNoWait(
						Resources.GetString( "HID_Error" ),
						Resources.GetString( errorText ), 
						new DialogID( 2, "E:\\DraraLix\\ReleaseBuilds\\CAD\\CAM\\raltaren\\_work\\2\\s\\Dental.CAD\\HIDManager\\HIDManager.cs", "OpenDeviceAsync" ) );
					RunningLog.Instance.WriteLine( errorLogString );
				}
			} );
		}

		/// <summary>
		/// Decoupling from device
		/// </summary>
		public static void CloseDevice()
		{
			if( !DeviceList.Current.IsDeviceConnected )
				return;
			
			DeviceList.Current.CurrentDevice.InputReportReceived -= ReceiveInputReportFromDevice;

			RunningLog.Instance.WriteLine( "Device is closed" ); 
			DeviceList.Current.CurrentDevice.Dispose();
			DeviceList.Current.SetCurrentDevice( null, null );
		}

		/// <summary>
		/// Reading devices input
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="eventArgs">EventArgs</param>
		private static void ReceiveInputReportFromDevice( HidDevice sender, HidInputReportReceivedEventArgs eventArgs )
		{
#if DEBUG_VERBOSE
			RunningLog.Instance.WriteLine( BitConverter.ToString(eventArgs.Report.Data.ToArray()) );
#endif
			HidInputReport report = eventArgs.Report;
			IBuffer buffer = report.Data;
			DataReader dataReader = DataReader.FromBuffer( buffer );
			byte[] data = new byte[report.Data.Length];
			dataReader.ReadBytes( data );

			Device.Map(data);
		}
		
		public void ChangeDeviceSpeed(int translation, int rotation)
		{
			VisLibPP.HID.HIDManager.RaiseHIDSpeedChanged(this, 
      new HIDMessageSpeed { TranslationSpeed = translation, 
      RotationSpeed = rotation } );
		}
		
		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			CloseDevice();
			Device?.Dispose();
			EventHandlerForDevice.Current.Dispose();
		}
	}
}
