/*
 * Shows a dialog for choosing which export CAD system to target, filled from the loaded library's
 * export CAD list. The selected index is tied to that list through a helper. The OK button starts
 * disabled and is enabled by a change callback given to the index property, so a choice has to be
 * made before OK.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Data = Dental.Utils.Library.ExternalApps.ExportCAD;

namespace Dental.Utils.Popups;

public sealed partial class SettingsExportOptionsDialogControl : ContentDialog
{
    public readonly ObservableCollection<Data> ExportCADs = [];

    public readonly UIPropertyS<int> SelectedCADIndex;
    public readonly Extensions.IndexCollectionHelperC<Data> SelectedCADHelper;

    public SettingsExportOptionsDialogControl()
    {
        this.InitializeComponent();
        ExportCADs.UIAddRange(Library.LibraryLoader.Current.ExportCADLibrary?.ExportCADList);
        // The callback ignores its three arguments and only enables OK.
        SelectedCADIndex = new(new UniqueID(null, nameof(SelectedCADIndex)), ExportCADs.GetCA((_, _, _) => IsPrimaryButtonEnabled = true));
        // The helper keeps the selected index and the collection in step.
        SelectedCADHelper = ExportCADs.BindIndexAndCollectionC(SelectedCADIndex);
        this.Title = Utils.Resources.GetString("Export_Target_System_Dialog_Text");
        this.PrimaryButtonText = Utils.Resources.GetString("OK");
        // This runs after the property setup on purpose, so OK starts disabled until the callback
        // fires.
        this.IsPrimaryButtonEnabled = false;
        RequestedTheme = Themer.Instance.GetAppTheme();
    }
}
