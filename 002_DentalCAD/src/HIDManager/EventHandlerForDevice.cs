using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dental.Utils.Core;
using Dental.Utils.Core.Async;

using Windows.Devices.Enumeration;

namespace Dental.CAD.HIDManager
{
    public class EventHandlerForDevice : IDisposable
    {
        private static EventHandlerForDevice _eventHandlerForDevice;
        public static EventHandlerForDevice Current => _eventHandlerForDevice ?? (_eventHandlerForDevice = new EventHandlerForDevice());
        
        private readonly List<DeviceWatcher> _deviceWatchers;
        private bool _watchersSuspended;
        private bool _watchersStarted;
        
        public bool IsRegisteredForAppEvents { get; set; }

        public IReadOnlyList<DeviceWatcher> DeviceWatchers => _deviceWatchers;
        public bool WatchersStarted => _watchersStarted;
        
        private EventHandlerForDevice()
        {
            IsRegisteredForAppEvents = false;
            _watchersStarted = false;
            _watchersSuspended = false;           
            _deviceWatchers = new List<DeviceWatcher>();
        }
        
        public void StartHandlingAppEvents()
        {
            if (IsRegisteredForAppEvents) return;
            AppLifetime.Suspending.Add(Current.OnSuspendingAsync);
            AppLifetime.Resuming.Add(Current.OnResumingAsync);

            IsRegisteredForAppEvents = true;
        }

        public void AddDeviceWatcher(DeviceWatcher deviceWatcher)
        {
            if (deviceWatcher == null || _deviceWatchers.Contains(deviceWatcher)) return;
            _deviceWatchers.Add(deviceWatcher);

            // Hook up handlers for the watcher events before starting the watcher
            deviceWatcher.Added += OnDeviceAdded;
            deviceWatcher.Removed += OnDeviceRemoved;
            deviceWatcher.EnumerationCompleted += OnDeviceEnumerationComplete;

            // If we start device watching before adding the devices, the watchers will list the notification as well and add it to the list
            if (_watchersStarted)
            {
                deviceWatcher.Start();
            }
        }

        public void StartDeviceWatchers()
        {
            // Start all device watchers
            _watchersStarted = true;

            foreach (var deviceWatcher in _deviceWatchers)
            {
                if (deviceWatcher.Status != DeviceWatcherStatus.Started
                    && deviceWatcher.Status != DeviceWatcherStatus.EnumerationCompleted)
                {
                    deviceWatcher.Start();
                }
            }
        }

        public void StopDeviceWatchers()
        {
            foreach (var deviceWatcher in _deviceWatchers)
            {
                if (deviceWatcher.Status == DeviceWatcherStatus.Started 
                    || deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    deviceWatcher.Stop();
                }
            }
            HIDManager.CloseDevice();
            DeviceList.Current.ClearDeviceEntries();
            
            _watchersStarted = false;
        }

        private Task OnSuspendingAsync()
        {
            // Stop the device watcher on suspend if it's in started state to free up the UI
            // thread since device enumeration can be an expensive operation.
            if (WatchersStarted)
            {
                _watchersSuspended = true;
                StopDeviceWatchers();
            }
            else
            {
                _watchersSuspended = false;
            }
            
            HIDManager.CloseDevice();

            return Task.CompletedTask;
        }

        private async Task OnResumingAsync()
        {
            // Restart the device watchers after app resumes
            if (_watchersSuspended)
            {
                _watchersSuspended = false;
                StartDeviceWatchers();
            }

            if (DeviceList.Current.PreviousDeviceId != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                await HIDManager.OpenDeviceAsync(DeviceList.Current.PreviousDeviceId);
            }
        }

        private static void OnDeviceRemoved(DeviceWatcher @this, DeviceInformationUpdate deviceInformationUpdate)
        {
            if (DeviceList.Current.IsDeviceConnected && deviceInformationUpdate.Id == DeviceList.Current.CurrentDeviceEntry.Id)
            {
                DeviceList.Current.RemoveDeviceFromList(deviceInformationUpdate.Id);
                HIDManager.CloseDevice();
            }
        }

        private static void OnDeviceAdded(DeviceWatcher @this, DeviceInformation deviceInformation )
        {
            // Add the device to the device list
            DeviceList.Current.AddDeviceToList(deviceInformation);
            HIDManager.OpenDeviceNoWait(deviceInformation.Id);
        }

        private static void OnDeviceEnumerationComplete(DeviceWatcher @this, object args)
        {
#if DEBUG
            RunningLog.Instance.WriteLine($"{DeviceList.Current.ListOfDevices.Count} devices found.");
#endif
        }

        public void Dispose()
        {
            AppLifetime.Suspending.Remove(Current.OnSuspendingAsync);
            AppLifetime.Resuming.Remove(Current.OnResumingAsync);
            
            StopDeviceWatchers();
        }
    }
}
