/*
 * Builds the list of export targets the Baltic export view offers and picks which one is
 * preselected. The list starts with skip, OKET and scans. It then gains blanks, internal printing
 * and CAM entries, depending on the case configuration and the installed modules. In printing
 * workplaces it is cut down to STL and skip. A stored default is kept only if it is still in the
 * list, and the list is synced into the export target collection before the chosen id is returned.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.XMLUtils;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.Windows.ApplicationModel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using static Dental.Utils.Resources;

namespace Dental.CAD.ViewModels
{
  public partial class BalticExportViewModel : ExportViewModelBase
  {
    public async Task<Guid> DefaultExportTargetAsync()
    {
      // Drops responses from an earlier run, because the CAM loop below registers a new one for
      // each internal-printing CAM.
      DestroyResponses();
      var main = BalticCore.Instance;
      var targets = new List<Guid> { ToSkip, ToOKET, ToScans };
      var usesMilling = DataManager.Instance.GetConditionValue("usesmilling");
      
      // Printed bases force the stored milling condition off, but milled teeth on either jaw then
      // force it back on, so the teeth check wins when both apply.
      if (main.UpperBaseConfiguration.Value == EBaseConfiguration.Printed || main.LowerBaseConfiguration.Value == EBaseConfiguration.Printed)
        usesMilling = false;
      
      if (main.UpperTeethConfiguration.Value == ETeethConfiguration.Milled || main.LowerTeethConfiguration.Value == ETeethConfiguration.Milled)
        usesMilling = true;
      
      if (usesMilling)
      {
        targets.Add(ToBlanks);
      }

      var internalPrintingModule = App.Current.ModuleConfiguration.ModuleConfigurations.FirstOrDefault(o => o.Shortcut == EAppMode.PRS.ToString());
      if (internalPrintingModule != null)
      {
        targets.Add(ToInternalPrinting);
      }

      var cams = LibraryLoader.Current.CamLibrary.Cams(true).ToList();
      foreach (var cam in cams)
      {
        // CAMs that export to blanks are shown only when milling is in use.
        if (cam?.ToBlanks == true && !usesMilling) continue;
        if (cam.InternalPrinting == true)
        {
          // Internal-printing CAMs are offered only when their store package is installed; the
          // response registered here on the package's availability clears all responses when it
          // fires.
          _responses.Add(new ChangeResponse<bool>(StoreActivator.Instance.GetPackageAvailability(cam.PackageName), o => { this.DestroyResponses(); }, false));
          var installed = await StoreActivator.Instance.IsInstalledAsync(cam.PackageName);
          if (!installed) continue;
        }
        targets.Add(cam.Id);
      }

      if (AppModeProperty.Value == EAppMode.InternalPrintingWorkplace || AppModeProperty.Value == EAppMode.ExternalPrintingWorkplace)
      {
        // Printing workplaces keep only STL and skip, and STL is added even if nothing earlier
        // offered it.
        targets.RemoveAll(o => o != ToSTL && o != ToSkip);
        if (!targets.Contains(ToSTL)) targets.Add(ToSTL);
      }

      var defaultTarget = SettingsStoreBase.GetDefaultExportId();

      // A saved default that is no longer offered falls back to the first target other than skip;
      // if skip is the only entry, this gives the default Guid.
      if (!targets.Contains(defaultTarget)) defaultTarget = targets.FirstOrDefault(g => g != ToSkip);
      DefaultExportTarget.Set(defaultTarget, false, true, true);

      // The collection is synced and its pending operations are awaited, so the full list is in
      // place when the caller uses the returned id.
      await _exportTargets.SyncCollectionAsync(targets);
      await ExportTargets.WaitOperationsCompletionAsync();
      return defaultTarget;
    }
  }
}
