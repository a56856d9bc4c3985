/*
 * Backs a settings page that lists print export targets. InitializeAsync loads the printers and
 * the saved export entries, the add and remove commands edit PSExportList, and SaveSettings writes
 * that list back to SettingsStoreCAD. Each entry is a PSExportViewModel whose user, password and
 * target fields share one change callback. That callback validates the target and, once there is
 * enough input, hands a connection check to LoginEvent. SaveSettings stores PSExportList as it
 * stands, so it should follow InitializeAsync; called earlier, it would store an empty list.
 */
using System.ComponentModel.DataAnnotations;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.CAD.Models;
using Dental.CAD.Pages;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Pages;
using Dental.Utils.ViewModels;
using Dental.Utils.WorkTypes.Json;
using System.Collections.ObjectModel;
using System.Net;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Dental.CAD.ViewModels;

public class SettingsPSExportViewModel : AsyncInitViewModel
    {          
        public SettingsPSExportViewModel()
        {
            // Wraps each PSExportList item in a SettingsPSExportInParentViewModel that also holds
            // this parent. RemoveExportCmd later gets one of these wrappers and uses its Data to
            // find the item to remove.
            PSExportsVMInSettingsViewModel =
                new Contexter<PSExportViewModel, SettingsPSExportViewModel, SettingsPSExportInParentViewModel>(
                    PSExportList, this, (a, b) => new SettingsPSExportInParentViewModel(a, b));
            PrinterSelection = new UIPropertyC<WorkType>(UID(nameof(PrinterSelection)));
            // The three add commands differ only in export type. Each one can execute only when a
            // printer is passed in, so AddExport always has a non-null WorkType.
            AddFTPExportCmd = new RelayCommand<WorkType>(RCCA(nameof(AddFTPExportCmd)),
                new RelayCommand<WorkType>.CA(p => p != null), p => AddExport(EPSExportType.FTP, p));
            AddUNCExportCmd = new RelayCommand<WorkType>(RCCA(nameof(AddUNCExportCmd)),
                new RelayCommand<WorkType>.CA(p => p != null), p => AddExport(EPSExportType.UNC, p));
            AddRepRapExportCmd = new RelayCommand<WorkType>(RCCA(nameof(AddRepRapExportCmd)),
                new RelayCommand<WorkType>.CA(p => p != null), p => AddExport(EPSExportType.RepRap, p));
            RemoveExportCmd = new RelayCommand<SettingsPSExportInParentViewModel>(RCCA(nameof(RemoveExportCmd)), null,
                p => PSExportList.Remove(p.Data));            
            // Opens the general settings page first and then its local cache subpage, so the
            // second navigation has a page to act on.
            ManageLPLsCmd = new RelayCommand(RCCA(nameof(ManageLPLsCmd)), null, () =>
            {
                AppInitializer.Instance.SN.NavigateTo<Dental.Utils.Pages.SettingsPage>();
                Dental.Utils.Pages.SettingsPage.NavigateTo<SettingsLocalCachePage>();                
            });
        }

        public IRelayCommand AddFTPExportCmd { get; }
        public IRelayCommand AddUNCExportCmd { get; }
        public IRelayCommand AddRepRapExportCmd { get; }
        public IRelayCommand RemoveExportCmd { get; }     
        public IRelayCommand ManageLPLsCmd { get; }

        public readonly Contexter<PSExportViewModel, SettingsPSExportViewModel, SettingsPSExportInParentViewModel>
            PSExportsVMInSettingsViewModel;
        public readonly ObservableCollection<PSExportViewModel> PSExportList = [];

        public readonly UIPropertyC<WorkType> PrinterSelection;        
        public readonly ObservableCollection<WorkType> Printers = [];
        /// <summary>
        /// Used as the lock object in InitializeAsync and refilled there with every material of the
        /// loaded printers.
        /// </summary>
        private readonly ObservableCollection<Material> _materials = [];
        


        /// <summary>
        /// Loads the printer library once, then builds the visible printer list and the export
        /// entries from the stored settings. A cloud entry is added when the brand asks for one.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            var lib = PrintingWTDLPL.Instance;

            await lib.LoadOnceAsync();
            IReadOnlyList<WorkType>? printers;
            lock (_materials)
            {
                printers = lib.EnumeratePrinters(true)?.ToList();
                // Unless the brand enables Feature_MorePrinters, only four printer short names are
                // kept, compared without regard to case. Any other printer, and every material
                // that only other printers use, drops out here.
                if (!BrandConfig.GetBrandConfigBooleanValue("Feature_MorePrinters"))
                    printers = printers?.
                        Where(p => string.Equals(p.ShortName, "BuilderRectangular", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(p.ShortName, "TrixPressDoubleFull", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(p.ShortName, "BuilderRectangularFocused", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(p.ShortName, "TRX", StringComparison.OrdinalIgnoreCase))
                                .ToList();

                // all available printing materials
                var allMaterials = printers?.SelectMany(p => p.GetMaterialsAssociated()).OrderBy(o=>o.OrderNr).Distinct();
                // Materials are sorted by OrderNr before Distinct, so the first copy of each
                // material keeps its sorted place.
                _materials.UIDisposeAndAddRange(allMaterials);
            }

            // Hidden printers are removed only after the materials are gathered, so their
            // materials still count while the printers themselves are not offered for selection.
            printers = (printers!).Where(h=>!h.IsHidden).ToList();
            await Printers.UIAddRangeAsync(printers, true, true);
           
            var exports = SettingsStoreCAD.HORNET_Export.ToList();

            // Fills the display name of each saved export from its stored PrinterID. Printers
            // holds only non-hidden printers, so an export whose printer is hidden or missing gets
            // a null PrinterMUL.
            exports.ForEach(o => 
                o.PrinterMUL = Printers.FirstOrDefault(w=>w.ShortName == o.PrinterID)?.DisplayNameMUL);

            // Adds exactly one cloud entry, at the top of the list, when the brand enables the
            // cloud service and none was saved. Its credentials come from the separate RALTAREN
            // settings.
            if (BrandConfig.GetBrandConfigBooleanValue("PrintCloudService") &&
                !exports.Any(f=>f.ExportType == EPSExportType.RALTARENCloud))
            {
                var cloud = new PSExportViewModel(EPSExportType.RALTARENCloud);
                cloud.User.Set(SettingsStoreCAD.RALTAREN_User);
                cloud.Pswd.Set(SettingsStoreCAD.RALTAREN_Pswd);
                exports.Insert(0,cloud);
            }

            // write back to the settings page list
            PSExportList.UIDisposeAndAddRange(exports.ToList());
        }       

        // write back to the data store, not practical to do it on every item
        // so explicitely do it when the Settings Page is closed
        public void SaveSettings()
        {
            // Replaces the whole stored export list. Entries removed on the page are dropped from
            // the store here.
            SettingsStoreCAD.HORNET_Export = PSExportList.ToList(); // write back
            // The cloud credentials are also stored apart from the list. Copying them back keeps
            // them in step with what InitializeAsync reads when it creates a new cloud entry. Only
            // the first cloud entry counts.
            var cloud = PSExportList.FirstOrDefault(w => w.ExportType == EPSExportType.RALTARENCloud);
            if (cloud != null)
            {
                SettingsStoreCAD.RALTAREN_User = cloud.User.Value;
                SettingsStoreCAD.RALTAREN_Pswd = cloud.Pswd.Value;
            }
        }

        /// <summary>
        /// Passes the tuple (display name, short name), so the new entry gets both PrinterMUL and
        /// PrinterID from the chosen printer.
        /// </summary>
        private void AddExport(EPSExportType type, WorkType p) =>
            PSExportList.Add(new PSExportViewModel(type, (p.DisplayNameMUL, p.ShortName)));

        [Flags]
        public enum EPSExportType : byte { File = 0x00, FTP = 0x01, UNC = 0x02, RepRap = 0x03, RALTARENCloud = 0x4}

        /// <summary>
        /// One export destination with its credentials, target, assigned material IDs and
        /// connection state. IsLoggingIn is true during a check and false after one, and null when
        /// the input is too incomplete to check.
        /// </summary>
        public class PSExportViewModel : ViewModelBase
        {
            public readonly UIProperty<string> PrinterName;
            public readonly UIProperty<string> User;
            public readonly UIProperty<string> Pswd;
            public readonly UIProperty<string> Target;

            public readonly UIPropertyN<bool> IsLoggingIn;
            public readonly UIPropertyS<bool> IsLoggedIn;
            public readonly UIPropertyS<bool> IsTargetValid;

            /// <summary>
            /// LoginEventAsync is registered as its handler, with Delay set to 2000. Input changes,
            /// a change in internet availability and OnShowAsync all signal it through
            /// NotifyStateChange.
            /// </summary>
            protected readonly LazyAsyncEvent LoginEvent;

            public readonly ObservableCollection<string> MaterialIDs = [];

            // this one needs to be visible for the data store
            public readonly EPSExportType ExportType;
            /// <summary>
            /// These computed flags are marked JsonIgnore, so only ExportType and the stored fields
            /// describe an entry in the data store.
            /// </summary>
            [JsonIgnore] public bool IsRALTAREN => ExportType == EPSExportType.RALTARENCloud;
            [JsonIgnore] public bool IsPrinter => ExportType != EPSExportType.RALTARENCloud;
            [JsonIgnore] public bool ShowSelectFolder => ExportType == EPSExportType.UNC;
            [JsonIgnore] public bool IsFTP => ExportType == EPSExportType.FTP;
            [JsonIgnore] public bool IsRepRap => ExportType == EPSExportType.RepRap;

            public string? PrinterMUL { get; set; }
            public string PrinterID { get; }
            
            /// <summary>
            /// Watches InternetAvailability.IsAvailable and signals LoginEvent on a change, so the
            /// check runs again when connectivity moves. It is disposed in DisposeManaged.
            /// </summary>
            private readonly ChangeResponse<bool> _response;
            

            /// <summary>
            /// Tests the destination for the entry's type. result starts as true, so the File type,
            /// which has no case, ends up logged in.
            /// </summary>
            private async Task LoginEventAsync(CancellationToken ct)
            {
                var result = true;
                IsLoggingIn.Set(true);

                try
                {
                    switch (ExportType)
                    {
                        case EPSExportType.FTP:
                            result = await
                                PrintStudioTasks.TestFTPAsync(Target.Value, ct);
                            break;

                        case EPSExportType.UNC:
                            result = (await LTSFolder.TryGetFolderFromPathAsync(Target.Value)) != null;
                            break;

                        case EPSExportType.RALTARENCloud:
                            result = await CircleAccess.LoginAsync(User.Value, Pswd.Value, ct);
                            break;

                        case EPSExportType.RepRap:
                            result = await WelvirelExporter.CheckPrinterConnection(Target.Value, Pswd.Value);
                            break;
                    }
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    result = false;
                }
                finally
                {
                    IsLoggingIn.Set(false);
                    IsLoggedIn.Set(result);
                }
            }

            /// <summary>
            /// IsLoggingIn, IsLoggedIn, LoginEvent and IsTargetValid are created before the shared
            /// callback and the fields that use it, since the callback reads and sets them.
            /// </summary>
            public PSExportViewModel(EPSExportType exportType, (string, string)? printer=null)
            {
                ExportType = exportType;

                IsLoggingIn = new UIPropertyN<bool>(UID(nameof(IsLoggingIn)));
                IsLoggedIn = new UIPropertyS<bool>(UID(nameof(IsLoggedIn)));

                LoginEvent = new LazyAsyncEvent(LoginEventAsync) {Delay = 2000 };

                IsTargetValid = new UIPropertyS<bool>(UID(nameof(IsTargetValid)),
                    new UIPropertyCA<bool>(validator: null));
                // Shared by User, Pswd and Target, so a change to any of the three reruns
                // validation. Calls where invoked is true are ignored.
                var ccComm = new UIPropertyCA<string>((_, invoked, _) =>
                {
                    if (invoked) return;
                    // isUser is true when either User or Target has text. For example, an FTP
                    // entry with only a target filled in passes, while an entry with both fields
                    // empty resets the state instead of checking.
                    var isUser = !string.IsNullOrEmpty(User.Value)||!string.IsNullOrEmpty(Target.Value);
                    var isTarget = ValidateTarget(Target.Value);
                    if (isUser && isTarget)
                    {
                        IsLoggedIn.Set(false);
                        LoginEvent.NotifyStateChange();
                    }
                    else
                    {
                        IsLoggingIn.Set(null);
                        IsLoggedIn.Set(false);
                    }
                });

                // When printer is null, as in the internal constructor's (null, printerID) case,
                // only the parts actually given are set.
                PrinterMUL = printer?.Item1;
                PrinterID = printer?.Item2;
                PrinterName = new UIProperty<string>(UID(nameof(PrinterName)), new UIPropertyCA<string>(validator: null));
                User = new UIProperty<string>(UID(nameof(User)), ccComm);
                
                Pswd = new UIProperty<string>(UID(nameof(Pswd)), ccComm);
                Target = new UIProperty<string>(UID(nameof(Target)), ccComm);
               
                _response = new ChangeResponse<bool>(InternetAvailability.Instance.IsAvailable,
                    _ => LoginEvent.NotifyStateChange());

                SelectFolderCommand = new AsyncRelayCommand(RCCA(nameof(SelectFolderCommand)),
                    new AsyncRelayCommand.CA(null), SelectFolderAsync);
            }

            /// <summary>
            /// Rebuilds an entry from stored values. PrinterMUL stays null here and is filled in
            /// later by InitializeAsync from the printer list.
            /// </summary>
            internal PSExportViewModel(EPSExportType exportType, string? printerID, string? printerName,
                string? user, string? pswd, string? target, IEnumerable<string> materialIDs)
                :this(exportType, (null, printerID))
            {
                PrinterName.Set(printerName);
                User.Set(user);
                Pswd.Set(pswd);
                Target.Set(target);
                MaterialIDs.UIAddRange(materialIDs);
            }

            protected override void DisposeManaged()
            {
                _response.Dispose();
                base.DisposeManaged();
            }

            

            public IRelayCommand SelectFolderCommand { get; }

            /// <summary>
            /// Only File and FTP destinations are handled here. File succeeds at once with no
            /// transfer, FTP uploads, and UNC, RepRap and the cloud type all return false.
            /// </summary>
            public async Task<bool> ExportFile(LTSFile? srcFile)
            {
                switch (ExportType)
                {
                    case EPSExportType.File:                        
                        return true;
                    case EPSExportType.FTP:
                        return await UploadToFTPAsync(srcFile);
                    case EPSExportType.RALTARENCloud:
                    default:
                        // is handled differently
                        return false;
                }
            }

            /// <summary>
            /// Works in three stages: create the request, read the file, and send it. A failed
            /// stage logs the error, shows a dialog and returns false, so the caller only needs the
            /// bool.
            /// </summary>
            private async Task<bool> UploadToFTPAsync(LTSFile? srcFile)
            {
                if (srcFile == null)
                    return false;

                FtpWebRequest? request;
                try
                {
                    request = (FtpWebRequest?)
                              WebRequest.Create($@"ftp://{Target}/{srcFile.Name}");
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    request = null;
                }

                if (request == null)
                {
                    await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFTPOpen",
                        "PrintStudio_Message_FailedFTPOpen",new DialogID());
                    return false;
                }

                byte[]? fileContents;
                try
                {
                    fileContents = await DataStorage.ReadBinaryFileAsync(srcFile);
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    fileContents = null;
                }

                if (fileContents == null)
                {
                    await MainViewModel.InformationDialogByResources(
                        "PrintStudio_Title_FailedFileOpen",
                        "PrintStudio_Message_FailedFileOpen",new DialogID());
                    return false;
                }

                var success = false;
                try
                {
                    // ContentLength is set before the request stream is opened, so the request
                    // carries the full size of the upload.
                    request.ContentLength = fileContents.Length;
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(fileContents, 0, fileContents.Length);
                    }

                    using var response = (FtpWebResponse) await request.GetResponseAsync();
                    // Only status 226 (ClosingData), which confirms the transfer finished, counts
                    // as success. Any other status shows the same failure dialog as an exception.
                    success = (response.StatusCode == FtpStatusCode.ClosingData);
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    success = false;
                }

                if (!success)
                {
                    await MainViewModel.InformationDialogByResources(
                        "PrintStudio_Title_FailedFTPOpen",
                        "PrintStudio_Message_FailedFTPOpen",new DialogID());
                }

                return success;
            }

            /// <summary>
            /// Shows the entry as checking and asks for a new connection test whenever the entry is
            /// shown, without waiting for an input change.
            /// </summary>
            public void OnShowAsync()
            {
                IsLoggedIn.Set(false);
                IsLoggingIn.Set(true);
                LoginEvent.NotifyStateChange();
            }
            /// <summary>
            /// A cancelled folder picker returns null and leaves Target unchanged.
            /// </summary>
            private async Task SelectFolderAsync()
            {
                var newDownloadFolder = await DataStorage.PickFolderAsync(new DialogID());

                // save persistently
                if (newDownloadFolder != null)
                {
                    Target.Set(newDownloadFolder.Path, false, true, false);
                }
            }
            /// <summary>
            /// Only RepRap targets are checked for format; the other types accept any text. The
            /// outcome is also published to IsTargetValid for the view. An ExportType value outside
            /// the five named ones throws.
            /// </summary>
            private bool ValidateTarget(string? target)
            {
                var isValid = ExportType switch
                {
                    EPSExportType.File => true,
                    EPSExportType.FTP => true,
                    EPSExportType.UNC => true,
                    EPSExportType.RepRap => target != null && IpAddressOrDomainNameRegex.IsMatch(target),
                    EPSExportType.RALTARENCloud => true,
                    _ => throw new ArgumentOutOfRangeException()
                };
                IsTargetValid.Set(isValid);
                return isValid;
            }

            // Validate IP address or Domain name
            private static readonly Regex IpAddressOrDomainNameRegex =
                new(
                    @"^(?:\b(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b)$|^(?!-)(?:[A-Za-z0-9-]{1,63}\.)+[A-Za-z]{2,20}$"
                    , RegexOptions.Compiled);
        }
    }
