/*
 * Resolves the scanner program or CAM to use. The entry matching the stored default id is returned
 * at once, and a modal dialog to pick one is shown only when none matches. Both methods follow the
 * same shape: the dialog's OK command writes the choice into a local that the method returns after
 * the dialog closes. Choosing to make the pick the default stores it and then re-reads it through
 * the same default lookup. Cancelling leaves the result null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core.Async;
using Dental.Utils.DataServices;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.UserControls;

namespace Dental.CAD.Manager
{
    public static class ExternalSelectionService
    {
        /// <summary>
        /// Callers must handle null, which comes back when no default matches and the dialog is
        /// cancelled.
        /// </summary>
        public static async Task<ExternalProgramModel?> SelectScannerUI()
        {
            var selectedScanner = GetDefaultScanner();

            if (selectedScanner is null)
            {
                var dlgResult = await AsyncTasks.ShowDialogAsync(() =>
                {
                    var ctrlModel = new ExternalSoftwareViewModel();

                    var contentCtrl = new ScannerSelectionControl()
                    {
                        TypedDataContext = ctrlModel
                    };

                    // OK stays disabled until a scanner is selected, and Cancel runs an empty
                    // command, leaving selectedScanner null.
                    return new()
                    {
                        Title = Resources.GetString("SelectScannerToStartMessage"),
                        Content = contentCtrl,
                        RequestedTheme = Themer.Instance.GetAppTheme(),
                        Background = Resources.GetResource<Microsoft.UI.Xaml.Media.Brush>("ApplicationPageBackgroundThemeBrush"),
                        PrimaryButtonText = Resources.GetString("OK"),
                        PrimaryButtonCommand = new RelayCommand(rcca: new RCCA(null, "PrimaryButtonCommand"), executeFunc: () =>
                        {
                            // After storing the default, the scanner is read back from the
                            // available list by id, so the result is null if the stored id matches
                            // no available program.
                            if (ctrlModel.MakeScannerDefault.Value)
                            {
                                ctrlModel.StoreSelectedScannerAsDefault();
                                selectedScanner = GetDefaultScanner();
                            }
                            else
                            {
                                selectedScanner = ctrlModel.SelectedScanner.Value;
                            }
                        },
                        ca: new(() => ctrlModel.SelectedScanner.Value is not null)),
                        SecondaryButtonText = Resources.GetString("Cancel"),
                        SecondaryButtonCommand = new RelayCommand(new RCCA(null, "SecondaryButtonCommand"), () => { })
                    };
                });
            }

            return selectedScanner;
        }

        private static ExternalProgramModel? GetDefaultScanner()
        {
            // Yields null when no available scanner has the stored default id, which is what leads
            // to the dialog.
            return ExternalProgramsDataService.Instance.AvailableScannerPrograms.FirstOrDefault(x => x.Id == SettingsStoreBase.GetDefaultScannerId());
        }

        /// <summary>
        /// Same flow as SelectScannerUI, drawing candidates from the CAM library instead of the
        /// scanner list.
        /// </summary>
        public static async Task<CAM?> SelectCAMUI()
        {
            var selectedCAM = GetDefaultCAM();

            if (selectedCAM is null)
            {
                var dlgResult = await AsyncTasks.ShowDialogAsync(() =>
                {
                    var ctrlModel = new ExternalSoftwareViewModel();
                    var contentCtrl = new CAMSelectionControl()
                    {
                        TypedDataContext = ctrlModel
                    };
                    return new()
                    {
                        Title = Resources.GetString("SelectDefaultCAMMessage"),
                        Content = contentCtrl,
                        RequestedTheme = Themer.Instance.GetAppTheme(),
                        Background = Resources.GetResource<Microsoft.UI.Xaml.Media.Brush>("ApplicationPageBackgroundThemeBrush"),
                        PrimaryButtonText = Resources.GetString("OK"),
                        PrimaryButtonCommand = new RelayCommand(rcca: new RCCA(null, "PrimaryButtonCommand"), executeFunc: () =>
                        {
                            // As for scanners, a CAM made default is read back through
                            // GetDefaultCAM rather than taken from the selection.
                            if (ctrlModel.MakeCAMDefault.Value)
                            {
                                ctrlModel.StoreSelectedCAMAsDefault();
                                selectedCAM = GetDefaultCAM();
                            }
                            else
                            {
                                selectedCAM = ctrlModel.SelectedCAM.Value;
                            }
                        },
                        ca: new(() => ctrlModel.SelectedCAM.Value is not null)),
                        SecondaryButtonText = Resources.GetString("Cancel"),
                        SecondaryButtonCommand = new RelayCommand(new RCCA(null, "SecondaryButtonCommand"), () => { })
                    };
                });
            }

            return selectedCAM;
        }

        private static CAM? GetDefaultCAM()
        {
            // Compares each CAM's Id with the stored default CAM id and returns the first match,
            // or null.
            return LibraryLoader.Current.CamLibrary.Cams(true)
                .FirstOrDefault(x => x.Id == SettingsStoreBase.GetDefaultCAMId());
        }
    }
}
