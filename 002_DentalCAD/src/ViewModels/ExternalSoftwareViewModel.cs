/*
 * Preselects a scanner, a model creator and a CAM by matching stored default ids against the
 * available entries after either initialization path. It also writes the current selection back as
 * the new default on request. Both init overrides run the base initialization first and only then
 * do the lookup.
 */
using Dental.Utils;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using Dental.Utils.WorkTypes.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dental.CAD.ViewModels;

public class ExternalSoftwareViewModel : ExternalSoftwareViewModelBase {

    public ExternalSoftwareViewModel(List<WorkType> workTypes) : base(workTypes) { }

    public ExternalSoftwareViewModel() { }

    protected override void OnInit() {
        base.OnInit();

        // Apply the preselected scanner, modelcreator and cam
        var defaultScanner = SettingsStoreBase.GetDefaultScannerId();
        var defaultCam = SettingsStoreBase.GetDefaultCAMId();
        var defaultModel = SettingsStoreBase.GetDefaultModelCreatorId();

        // FirstOrDefault yields null when the stored id matches no available entry, so null is
        // passed to the selection.
        SelectedScanner.Set(AvailableScanners.FirstOrDefault(x => x.Id == defaultScanner));
        SelectedModelCreator.Set(AvailableModelCreators.FirstOrDefault(x => x.Id == defaultModel));
        SelectedCAM.Set(AvailableCAMs.FirstOrDefault(x => x.Id == defaultCam));
    }

    /// <summary>
    /// initialize work types
    /// </summary>
    protected override void OnInitWithWorkTypes(List<WorkType> workTypes) {
        // Repeats the preselection done in OnInit for the work-type initialization path, so the
        // two bodies must be kept in step.
        base.OnInitWithWorkTypes(workTypes);

        // Apply the preselected scanner, modelcreator and cam
        var defaultScanner = SettingsStoreBase.GetDefaultScannerId();
        var defaultModelCreator = SettingsStoreBase.GetDefaultModelCreatorId();
        var defaultCam = SettingsStoreBase.GetDefaultCAMId();

        SelectedScanner.Set(AvailableScanners.FirstOrDefault(x => x.Id == defaultScanner));
        SelectedModelCreator.Set(AvailableModelCreators.FirstOrDefault(x => x.Id == defaultModelCreator));
        SelectedCAM.Set(AvailableCAMs.FirstOrDefault(x => x.Id == defaultCam));
    }

    /// <summary>
    /// A null selection leaves the stored default unchanged.
    /// </summary>
    public override void StoreSelectedScannerAsDefault() {
        if(SelectedScanner.Value != null) {
            SettingsStoreBase.SetDefaultScanner(SelectedScanner.Value.Id);
        }
    }

    public override void StoreSelectedModelCreatorAsDefault() {
        if (SelectedModelCreator.Value != null) {
            SettingsStoreBase.SetDefaultModelCreator(SelectedModelCreator.Value.Id);
        }
    }

    public override void StoreSelectedCAMAsDefault() {
        if (SelectedCAM.Value != null) {
            // Unlike the scanner and model creator, the CAM default is stored from the selected
            // object itself rather than from its Id.
            SettingsStoreBase.SetDefaultCAM(SelectedCAM.Value);
        }
    }
}
