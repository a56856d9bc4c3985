/*
 * Builds a printer-selection button for the print export screen, together with the command that
 * sends the current print through it. The constructor that takes only the root sets the default
 * file-system text and icon. The two-argument constructor runs it first, then stores the export
 * settings in ExportVM and relabels the button from them. When the command runs,
 * ExportVM.ExportType picks the route: network targets pass the target address (and, for RepRap,
 * the password) as overrides, while File and UNC targets first create an output file in the target
 * folder. The root's ExportVM then performs the export.
 */
using Dental.CAD.Logic.PrSt;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using System;

namespace Dental.CAD.ViewModels
{
    using Dental.CAD.ViewModels.PrSt;
    using static Dental.CAD.ViewModels.SettingsPSExportViewModel;

    public class PSPrinterSelectionVM : ViewModelBase
    {
        /// <summary>
        /// Assigned only by the two-argument constructor; the command's switch reads ExportType,
        /// Target and Pswd from it.
        /// </summary>
        public readonly PSExportViewModel ExportVM = null;

        public string ButtonText { get; }
        public string TooltipText { get; }
        public string IconName { get; }
        public IRelayCommand TransferPrint2USBCmd { get; }

        public PSPrinterSelectionVM(PSExportVM root)
        {
            ButtonText = Resources.GetString("PrintStudio_Button_File_System");
            TooltipText = Resources.GetString("PrintStudio_Button_File_System_Tooltip");
            IconName = "Images/icons/SolFlexPrinter.xaml";

            TransferPrint2USBCmd = new AsyncRelayCommand(RCCA(nameof(TransferPrint2USBCmd)), null, async () =>
            {
                PSExportSubVM exportVM = root.ExportVM;

                string ftpOverride = null;
                string passwordOverride = null;
                PrintStudioCore.ExportHelper press;
                switch (ExportVM.ExportType)
                {
                    case EPSExportType.RepRap:
                        exportVM.SelectedExportPrint.Set(PrintStudioCore.EExportTarget.Network, false, true, true);
                        press = new(PrintStudioCore.EExportTarget.Default, null, null, null, ExportVM.Target.Value, null);
                        ftpOverride = ExportVM.Target.Value;
                        // Only RepRap passes a password override; FTP leaves it null.
                        passwordOverride = ExportVM.Pswd.Value;
                        break;
                    case EPSExportType.FTP:
                        exportVM.SelectedExportPrint.Set(PrintStudioCore.EExportTarget.Network, false, true, true);
                        press = new(PrintStudioCore.EExportTarget.Default, null, null, null, ExportVM.Target.Value, null);
                        ftpOverride = ExportVM.Target.Value;
                        break;
                    case EPSExportType.File:
                    case EPSExportType.UNC:
                        // The target value is used as a folder path. The file name is the
                        // sanitized project name plus the print output extension, and
                        // GenerateUniqueName stops an existing file of that name from being
                        // overwritten.
                        LTSFolder folder = await LTSFolder.GetFolderFromPathAsync(ExportVM.Target.Value);
                        LTSFile file = await folder.CreateFileAsync($"{DataStorage.Sanitize(App.Current.ProjectFile.Value.Name.Value)}{PrintStudioCore.Instance.PrintOutputExtension}", CreationCollisionOption.GenerateUniqueName);
                        exportVM.SelectedExportPrint.Set(PrintStudioCore.EExportTarget.USB, false, true, true);
                        exportVM.SelectedPrintFile.Set(file, false, true, true);

                        // Unlike the network cases, the helper gets an empty target string here;
                        // the destination is the file set on SelectedPrintFile above.
                        press = new(PrintStudioCore.EExportTarget.Default, null, null, null, string.Empty, null);
                        break;                   
                    // Cloud exports and any unlisted type throw ArgumentOutOfRangeException before
                    // anything is exported.
                    case EPSExportType.RALTARENCloud:
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                await exportVM.ExportAsync(press, false, ftpOverride, passwordOverride);
            });
        }

        public PSPrinterSelectionVM(PSExportVM root, PSExportViewModel exportVM)
            : this(root)
        {
            ExportVM = exportVM;
            // Takes the first non-null of printer name, target and the generic file-system text;
            // an empty string is not skipped.
            ButtonText = ExportVM.PrinterName.Value ?? ExportVM.Target.Value ?? Resources.GetString("PrintStudio_Button_File_System");
            TooltipText = string.Format(Resources.GetString("PrintStudio_Button_ExportTo_Tooltip"), ExportVM.Target.Value);
        }
    }
}
