/*
 * Finds packaged apps installed for the current user by package name, launches them through the
 * shell's COM activation manager, and tracks whether each queried package is installed. Each
 * public call first resolves the name to the app user model ID of the package's entry ending in
 * "!App". Launches then go through _manager, and file or protocol launches first turn a path or
 * URI into a shell item array with shell32. Availability is kept as one Property<bool> per name in
 * _isPackageAvailable. IsInstalledAsync and GetPackageAvailability fill it, RefreshAsync re-checks
 * it, and catalog install and uninstall events push into it, always under a lock on the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Management.Deployment;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core
{
    [Singleton]
    public partial class StoreActivator
    {
        /// <summary>
        /// The COM activation object used for every launch, created once in the constructor.
        /// </summary>
        private readonly ApplicationActivationManager _manager;
        /// <summary>
        /// _packages answers the installed-package queries, and _catalog raises the install and
        /// uninstall events that keep availability current.
        /// </summary>
        private readonly PackageManager _packages;
        private readonly PackageCatalog _catalog;

        /// <summary>
        /// With PreserveSig false, a failing HRESULT from shell32 is raised as an exception instead
        /// of returned, so callers of GetShellItem and GetShellItemArray see failures as throws.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName([In][MarshalAs(UnmanagedType.LPWStr)] string pszPath, [In] IntPtr pbc, [In][MarshalAs(UnmanagedType.LPStruct)] Guid iIdIShellItem, [Out][MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem iShellItem);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateShellItemArrayFromShellItem([In][MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] IShellItem psi, [In][MarshalAs(UnmanagedType.LPStruct)] Guid iIdIShellItem, [Out][MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItemArray iShellItemArray);

        /// <summary>
        /// One shared Property&lt;bool&gt; per package name, handed to subscribers and updated in
        /// place, so a name keeps the same object once registered. The dictionary uses the default
        /// case-sensitive comparer, while catalog events match names ignoring case.
        /// </summary>
        private readonly Dictionary<string, Property<bool>> _isPackageAvailable = new();

        public static StoreActivator Instance => Nested.SingletonInstance;

        /// <summary>
        /// The empty static constructor keeps the runtime from initializing SingletonInstance
        /// early. The instance, with its COM object and catalog subscriptions, is therefore built
        /// on the first read of Instance.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly StoreActivator SingletonInstance = new();
        }

        /// <summary>
        /// The catalog subscriptions are made once here and stay for the lifetime of the instance.
        /// </summary>
        private StoreActivator()
        {
            _manager = new ApplicationActivationManager();
            _packages = new PackageManager();
            _catalog = PackageCatalog.OpenForCurrentUser();
            _catalog.PackageInstalling += OnInstalling;
            _catalog.PackageUninstalling += OnUninstalling;
        }

        private enum ActivateOptions
        {
            None = 0x00000000,  // No flags set
            DesignMode = 0x00000001,  // The application is being activated for design mode, and thus will not be able to
                                      // to create an immersive window. Window creation must be done by design tools which
                                      // load the necessary components by communicating with a designer-specified service on
                                      // the site chain established on the activation manager.  The splash screen normally
                                      // shown when an application is activated will also not appear.  Most activations
                                      // will not use this flag.
            NoErrorUI = 0x00000002,  // Do not show an error dialog if the app fails to activate.                                
            NoSplashScreen = 0x00000004,  // Do not show the splash screen when activating the app.
            PreLaunch = 0x02000000,  // Launch the application in the PreLaunch state. This state will be maintained
                                     // for an undetermined time until the app is transitioned out of this state by Windows.
                                     // https://docs.microsoft.com/uwp/api/windows.applicationmodel.activation.activationkind
        }

        /// <summary>
        /// ComImport interfaces are called by vtable slot, so these three methods must keep this
        /// order and these signatures.
        /// </summary>
        [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IApplicationActivationManager
        {
            // Activates the specified immersive application for the "Launch" contract, passing the provided arguments
            // string into the application.  Callers can obtain the process Id of the application instance fulfilling this contract.
            IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out uint processId);

            [Obsolete("This method only works for UWP applications. For WinUI 3 apps use the ActivateApplication method")]
            IntPtr ActivateForFile([In] string appUserModelId, [In] IShellItemArray itemArray, [In] string verb, out uint processId);
            
            IntPtr ActivateForProtocol([In] string appUserModelId, [In] IShellItemArray itemArray, out uint processId);
        }

        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
        }

        [ComImport, Guid("b63ea76d-1f85-456f-a19c-48159efa858b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemArray
        {
        }

        /// <summary>
        /// Creating this ComImport class with new instantiates the COM class named by its Guid, and
        /// the runtime routes each InternalCall method to the matching interface slot.
        /// </summary>
        [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]//Application Activation Manager
        private class ApplicationActivationManager : IApplicationActivationManager
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            public extern IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out uint processId);

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            public extern IntPtr ActivateForFile([In] string appUserModelId, [In] IShellItemArray itemArray, [In] string verb, out uint processId);

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            public extern IntPtr ActivateForProtocol([In] string appUserModelId, [In] IShellItemArray itemArray, out uint processId);
        }

        /// <summary>
        /// Only the completion notification is acted on; progress notifications return at once. The
        /// lock keeps this update from overlapping callers of the public methods.
        /// </summary>
        private void OnInstalling(PackageCatalog a, PackageInstallingEventArgs args)
        {
            if (!args.IsComplete)
            {
                return;
            }

            lock (_isPackageAvailable)
            {
                // Every key that equals the installed name ignoring case is updated, so keys such
                // as "Viewer" and "viewer" each receive the event.
                foreach (var packageName in _isPackageAvailable.Keys)
                {
                    if (string.Equals(packageName, args.Package.Id.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // enforce pushes the value even when it equals the current one, so
                        // subscribers are notified on every install event.
                        _isPackageAvailable[packageName].Set(true, enforce: true);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnInstalling: on completion, every tracked name equal to the removed package
        /// ignoring case is forced to false so subscribers hear it.
        /// </summary>
        private void OnUninstalling(PackageCatalog a, PackageUninstallingEventArgs args)
        {
            if (!args.IsComplete)
            {
                return;
            }

            lock (_isPackageAvailable)
            {
                foreach (var packageName in _isPackageAvailable.Keys)
                {
                    if (string.Equals(packageName, args.Package.Id.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _isPackageAvailable[packageName].Set(false, enforce: true);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one shell item in a one-element array. The IID passed is the same one declared on
        /// IShellItemArray, so the out parameter is marshaled as that interface.
        /// </summary>
        private IShellItemArray GetShellItemArray(IShellItem shellItem)
        {
            IShellItemArray iShellItemArray;
            var iidIShellItemArray = new Guid("b63ea76d-1f85-456f-a19c-48159efa858b");
            SHCreateShellItemArrayFromShellItem(shellItem, iidIShellItemArray, out iShellItemArray);
            return iShellItemArray;
        }

        /// <summary>
        /// Parses a file path or a URI string into a shell item. A string the shell cannot parse
        /// throws, because PreserveSig is false.
        /// </summary>
        private IShellItem GetShellItem(string path)
        {
            IShellItem iShellItem;
            SHCreateItemFromParsingName(path, IntPtr.Zero, new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe") /*IID_IShellItem*/, out iShellItem);
            return iShellItem;
        }

        private IShellItemArray GetShellItemArray(string path)
        {
            return GetShellItemArray(GetShellItem(path));
        }

        /// <summary>
        /// Launches by app user model ID with no options; a zero return counts as success.
        /// </summary>
        private bool Activate(string appUserModelId, string arguments = null)
        {
            uint procId;
            return _manager.ActivateApplication(appUserModelId, arguments, ActivateOptions.None, out procId) == IntPtr.Zero;
        }

        private bool Activate(string appUserModelId, LTSFile f, string verb = "Open")
        {
            uint procId;
            // This will work if and only if the RuntimeBroker is configured with the file extension
            // See also: Associating your app with a file type
            // HKCU\Software\Clients\RuntimeBroker\Extensions\Internal            
            return _manager.ActivateForFile(appUserModelId, GetShellItemArray(f.Path), verb, out procId) == IntPtr.Zero;
        }

        /// <summary>
        /// Sends the protocol string through the same shell parsing as a file path, then activates
        /// for the protocol contract.
        /// </summary>
        private bool ActivateFromProtocol(string appUserModelId, string protocol)
        {
            uint procId;
            return _manager.ActivateForProtocol(appUserModelId, GetShellItemArray(protocol), out procId) == IntPtr.Zero;
        }

        /// <summary>
        /// Scans the user's packages for names equal to packageName ignoring case and returns the
        /// first app list entry ending in "!App". Example: a package named "Sample.Viewer" with the
        /// entry "Sample.Viewer_xyz!App" yields that full ID. It returns string.Empty when no
        /// package matches or no matching package has such an entry, and every caller treats that
        /// as not found.
        /// </summary>
        private async Task<string> GetAppUserModelIDAsync(string packageName)
        {
            var list = _packages.FindPackagesForUser(string.Empty);
            foreach (var package in list)
            {
                if (string.Equals(package.Id.Name, packageName, StringComparison.OrdinalIgnoreCase))
                {
                    var entries = await package.GetAppListEntriesAsync();
                    foreach (var entry in entries)
                    {
                        if (entry.AppUserModelId.EndsWith("!App", StringComparison.OrdinalIgnoreCase))
                        {
                            return entry.AppUserModelId;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same search as GetAppUserModelIDAsync, so installed here means the name would
        /// resolve to an ID there. A matching package without an "!App" entry counts as not
        /// installed, and the scan goes on to later packages.
        /// </summary>
        private async Task<bool> IsInstalledCoreAsync(string packageName)
        {
            var list = _packages.FindPackagesForUser(string.Empty);
            foreach (var package in list)
            {
                if (string.Equals(package.Id.Name, packageName, StringComparison.OrdinalIgnoreCase))
                {
                    var entries = await package.GetAppListEntriesAsync();
                    if (entries.Any(entry => entry.AppUserModelId.EndsWith("!App", StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Queries fresh, then records the result in the shared property, creating the property if
        /// needed. A null or empty name returns false and is not recorded.
        /// </summary>
        public async Task<bool> IsInstalledAsync(string packageName)
        {
            if (string.IsNullOrEmpty(packageName))
            {
                return false;
            }

            // The query runs before the lock because a lock block cannot contain an await.
            bool available = await IsInstalledCoreAsync(packageName);
            lock (_isPackageAvailable)
            {
                if (!_isPackageAvailable.ContainsKey(packageName))
                {
                    _isPackageAvailable.Add(packageName, new Property<bool>());
                }

                // enforce makes subscribers hear the result even when it is unchanged.
                _isPackageAvailable[packageName].Set(available, enforce: true);
            }

            return available;
        }

        /// <summary>
        /// An unresolved name returns false. A failure from COM activation arrives as an exception,
        /// is logged, and also returns false.
        /// </summary>
        public async Task<bool> ActivateAsync(string packageName, string arguments = null)
        {
            var id = await GetAppUserModelIDAsync(packageName);
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            try
            {
                uint procId;
                return _manager.ActivateApplication(id, arguments, ActivateOptions.None, out procId) == IntPtr.Zero;
            }
            catch (Exception exc)
            {
                RunningLog.Instance.LogException(exc);
                return false;
            }
        }

        /// <summary>
        /// Uses the plain launch contract and passes the file as part of the argument string
        /// instead of as a shell item.
        /// </summary>
        public async Task<bool> ActivateAsync(string packageName, LTSFile f, string verb = "Open")
        {
            var id = await GetAppUserModelIDAsync(packageName);
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // Example: verb "Open" and path C:\Data\scan.lts give the argument string Open
            // "C:\Data\scan.lts". The quotes keep a path with spaces as one argument.
            string args = verb + " \"" + f.Path + "\"";
            try
            {
                uint procId;
                return _manager.ActivateApplication(id, args, ActivateOptions.None, out procId) == IntPtr.Zero;
            }
            catch (Exception exc)
            {
                RunningLog.Instance.LogException(exc);
                return false;
            }
        }

        /// <summary>
        /// Tries the file contract first. If that throws, it logs and retries through ActivateAsync
        /// with the verb and quoted path as arguments, so a failure here can still end in a
        /// successful launch.
        /// </summary>
        public async Task<bool> ActivateOverForFileMethodAsync(string packageName, LTSFile f, string verb = "Open")
        {
            var id = await GetAppUserModelIDAsync(packageName);
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            try
            {
                uint procId;
                // This will work if and only if the RuntimeBroker is configured with the file extension
                // See also: Associating your app with a file type
                // HKCU\Software\Clients\RuntimeBroker\Extensions\Internal            
                return _manager.ActivateForFile(id, GetShellItemArray(f.Path), verb, out procId) == IntPtr.Zero;
            }
            catch (Exception exc)
            {
                RunningLog.Instance.LogException(exc);
                // The fallback resolves the app user model ID a second time.
                return await ActivateAsync(packageName, f, verb);
            }
        }

        public async Task<bool> ActivateFromProtocolAsync(string packageName, string protocol)
        {
            var id = await GetAppUserModelIDAsync(packageName);
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            try
            {
                uint procId;
                // Shell parsing of the protocol string happens inside the try, so an unparseable
                // URI is logged and returns false instead of throwing.
                return _manager.ActivateForProtocol(id, GetShellItemArray(protocol), out procId) == IntPtr.Zero;
            }
            catch (Exception exc)
            {
                RunningLog.Instance.LogException(exc);
                return false;
            }
        }

        /// <summary>
        /// Returns the tracked property for a name, creating and registering one on first request.
        /// An existing property comes back unchanged, with no new check. A null or empty name gets
        /// a fresh property that is never registered, so catalog events and RefreshAsync do not
        /// update it.
        /// </summary>
        public Property<bool> GetPackageAvailability(string packageName)
        {
            if (string.IsNullOrEmpty(packageName))
            {
                return new Property<bool>();
            }

            Property<bool> result;
            lock (_isPackageAvailable)
            {
                if (_isPackageAvailable.ContainsKey(packageName))
                {
                    return _isPackageAvailable[packageName];
                }

                // result is captured inside the lock, so the background check sets the same object
                // that was registered.
                result = new Property<bool>();
                _isPackageAvailable.Add(packageName, result);
            }

            // Not awaited: the caller gets the property at once and the value arrives later on a
            // pool thread. Callers should subscribe to it instead of reading it immediately.
            Task.Run(async () =>
            {
                bool available = await IsInstalledCoreAsync(packageName);
                result.Set(available, enforce: true);
            });

            return result;
        }

        /// <summary>
        /// Re-checks every tracked name one after another and forces each result into its property.
        /// </summary>
        public async Task RefreshAsync()
        {
            KeyValuePair<string, Property<bool>>[] items;
            lock (_isPackageAvailable)
            {
                // Copying under the lock lets the awaits below run without holding it. Names added
                // while the refresh runs wait for the next refresh.
                items = _isPackageAvailable.ToArray();
            }

            foreach (var item in items)
            {
                var p = item.Value;                    
                bool available = await IsInstalledCoreAsync(item.Key);

                p.Set(available, enforce: true);
            }
        }

        // For a packaged app
        public async Task<LTSFolder> GetUserFolderAsync(string packageName)
        {
            // Finds another package's LocalState folder by walking from this app's local folder:
            // two parents up, then into the folder named by the target's package family name, then
            // into LocalState. Any missing step returns null. Example: the ID
            // Sample.Viewer_xyz!App becomes the folder name Sample.Viewer_xyz.
            var appUserModelID = await GetAppUserModelIDAsync(packageName);
            if (string.IsNullOrEmpty(appUserModelID))
            {
                return null;
            }

            // Replace removes "!App" anywhere in the ID, ignoring case, which leaves the package
            // family name.
            appUserModelID = appUserModelID.Replace("!App", string.Empty, StringComparison.OrdinalIgnoreCase);
            var localFolder = await DataStorage.LocalFolder.GetLTSAsync();
            if (localFolder == null)
                return null;

            // Assuming the local folder sits at Packages\<family name>\LocalState, these two
            // climbs reach the folder that holds every package folder.
            localFolder = await localFolder.GetParentAsync();
            if (localFolder == null)
                return null;

            localFolder = await localFolder.GetParentAsync();
            if (localFolder == null)
                return null;

            localFolder = await localFolder.TryGetFolderAsync(appUserModelID);
            if (localFolder == null)
                return null;

            localFolder = await localFolder.TryGetFolderAsync("LocalState");
            if (localFolder == null)
                return null;

            return localFolder;
        }

        // For a packaged app
        public async Task<LTSFolder> GetPublisherFolderAsync(string packageName, string publisherCacheFolder)
        {
            // Does the same kind of lookup for a publisher cache folder. The ID is cut to the text
            // after its last underscore, and the walk goes three parents up, then into Publishers,
            // that text, and publisherCacheFolder. Example: Sample.Viewer_xyz!App gives xyz.
            var appUserModelID = await GetAppUserModelIDAsync(packageName);
            if (string.IsNullOrEmpty(appUserModelID))
            {
                return null;
            }

            appUserModelID = appUserModelID.Replace("!App", string.Empty, StringComparison.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(appUserModelID))
            {
                // With no underscore, LastIndexOf returns -1, so Substring(0) keeps the whole ID.
                int index = appUserModelID.LastIndexOf('_');
                appUserModelID = appUserModelID.Substring(index + 1);
            }
            var localFolder = await DataStorage.LocalFolder.GetLTSAsync();
            if (localFolder == null)
                return null;

            localFolder = await localFolder.GetParentAsync();
            if (localFolder == null)
                return null;

            localFolder = await localFolder.GetParentAsync();
            if (localFolder == null)
                return null;

            // The third climb goes one level above the folder holding package folders, where
            // Publishers is looked for.
            localFolder = await localFolder.GetParentAsync();
            if (localFolder == null)
                return null;

            localFolder = await localFolder.TryGetFolderAsync("Publishers");
            if (localFolder == null)
                return null;

            localFolder = await localFolder.TryGetFolderAsync(appUserModelID);
            if (localFolder == null)
                return null;

            localFolder = await localFolder.TryGetFolderAsync(publisherCacheFolder);
            if (localFolder == null)
                return null;

            return localFolder;
        }
    }
}
