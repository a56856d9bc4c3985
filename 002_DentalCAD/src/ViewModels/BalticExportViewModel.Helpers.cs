/*
 * Gathers the small predicates, text builders and background steps that the Baltic export view
 * model uses to check base settings, licence and app mode, to build the credit and cost texts, to
 * merge meshes through native API calls, and to collect the materials of the enabled jaw parts.
 * The material helpers read the six Enabled flags (upper and lower U1–U3, L1–L3), plus the export
 * targets in one case, through the given chain before querying DataManager. Several methods start
 * work with Task.Run and return without waiting for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.UserControls;
using Dental.CAD.XMLUtils;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.License;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;

namespace Dental.CAD.ViewModels;

public partial class BalticExportViewModel : ExportViewModelBase
{
    /// <summary>
    /// Returns false at once when ignore is set. Milled load types count as incomplete unless the
    /// base is both enabled and selected: enabled=true, selected=false with MilledLoad gives true.
    /// Undefined and NoSelection are always incomplete.
    /// </summary>
    private static bool IsBaseConfigurationIncomplete(bool enabled, bool selected, EBaseConfiguration baseType, bool ignore)
    {
        if (ignore)
        {
            return false;
        }

        if (!(enabled && selected) && baseType is EBaseConfiguration.MilledLoad or EBaseConfiguration.MilledConfigurableLoad)
        {
            return true;
        }

        return baseType is EBaseConfiguration.Undefined or EBaseConfiguration.NoSelection;
    }

    /// <summary>
    /// Passes when a non-default mode is set, or when neither flag is set; the default mode with
    /// first=true gives false.
    /// </summary>
    private static bool IsAppModeAllowed(EAppMode mode, bool first, bool second) => mode != default(EAppMode) || !first && !second;

    private static bool Negate(bool value) => !value;

    private static MaterialConfigurationInVM CreateMaterialConfiguration(string material, BalticExportViewModel owner) => new MaterialConfigurationInVM(material, owner);

    /// <summary>
    /// Logical implication through the non-short-circuit |, so both arguments are evaluated: only
    /// condition=true with result=false yields false.
    /// </summary>
    private static bool Implies(bool condition, bool result) => !condition | result;

    private static bool HasBalticLicense(ELicense license) => license == ELicense.Valid;

    private static string GetCostText(GetCreditsV1? credits)
    {
        // With null credits, the lifted comparison null != 0 is true, so the not-exported text is
        // chosen and given a null cost.
        return credits?.Costs != 0
            ? Resources.GetString("BalticExportCost_NotExported", credits?.Costs)
            : Resources.GetString("BalticExportCost_AlreadyExported", credits?.Costs);
    }

    private static string GetAvailableCreditsText(GetCreditsV1? credits)
    {
        // The expiry date is shown in local time as day.month.year; a null date formats to an
        // empty string.
        return Resources.GetString(
            "BalticExportAvailableCredits",
            credits?.CurrentCredits,
            $"{credits?.ExpirationDate?.ToLocalTime():dd.MM.yyyy}");
    }

    private static ExportMessageDialog.EResult GetDialogResult(ExportMessageDialog dialog) => dialog.Result;

    private static bool IsNullObject(eDentalObject o) => o.IsNull();

    private static bool IsBalticModule(XMLModuleConfiguration o) => o.Shortcut == EAppMode.BDS.ToString();

    private static bool IsNotSkipped(Guid g) => g != ToSkip;

    private void RequestExportTargetsUpdate(IPropertyByType<bool> property)
    {
        // The changed property is not used; each call starts DefaultExportTargetAsync in the
        // background and discards its result.
        Task.Run<Guid>(this.DefaultExportTargetAsync);
    }

    private static bool IsBlanksTarget(List<CAM> cams, Guid target)
    {
        // A target is a blanks target if it is the ToBlanks id itself or the id of a CAM flagged
        // ToBlanks; a null flag counts as false.
        return target == ToBlanks || cams.Any(cam => cam.ToBlanks.GetValueOrDefault() && cam.Id == target);
    }

    private static ExportMessageDialog CreateExportMessageDialog(LTSFolder? destinationFolder)
    {
        // Falls back to the project folder path when no destination folder or path is given.
        return new ExportMessageDialog(destinationFolder?.Path ?? DataStorage.ProjectFolder.Value.Path);
    }

    private static void SecureDentureUnion(DispatchedParallelTask t, List<eDentalObject> combine, eDentalObject o)
    {
        // Handles pass through long to ulong for the native call, whose result goes to FailTaskIf
        // with the operation name and target object.
        t.FailTaskIf(API.secureDentureUnion(combine.Select(h => (ulong)(long)h).ToArray(), (ulong)(long)o), "secureDentureUnion", o);
    }

    private static void MeshUnion(DispatchedParallelTask t, List<eDentalObject> combine, eDentalObject o)
    {
        // Same handle conversion as SecureDentureUnion, with the extra flag of meshUnion set to
        // true.
        t.FailTaskIf(API.meshUnion(combine.Select(h => (ulong)(long)h).ToArray(), true, (ulong)(long)o), "meshUnion", o);
    }

    private static bool IsCam(CAM cam, Guid id) => cam.Id == id;

    private void UpdateExportTargetsAsync_Post(Property<bool> isCAMSelected, Property<bool> isStartableCAMSelected, List<ExportTargetInVM> vms)
    {
        // The last export is reset before the selection flags are recomputed from the new target
        // list.
        this.ResetLastExport();

        isCAMSelected.Set(vms.Any(), false, true, true);

        isStartableCAMSelected.Set(vms.Any(o => o.IsCAMStartable), false, true, true);

        // An empty list clears the CAM selection, startable and printing flags together.
        this.CanSetupPrinting.Set(vms.Any(o => o.InternalPrinting), false, true, true);
    }

    private static bool IsNotExceptMaterial(string[] exceptMaterials, string m)
    {
        // The decorated material name is compared case-insensitively, so exceptMaterials must hold
        // decorated names; an empty array excludes nothing.
        return exceptMaterials.All(s => !string.Equals(s, Decorate(m), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Adds the decorated materials of all enabled parts to _materialConfigurations and always
    /// returns an empty string.
    /// </summary>
    private string IsValidMaterial(ITypeSafeChain cc, string[] exceptMaterials)
    {
        (IPropertyByType<bool> enabled, EDataManagerDataType material)[] parts =
        [
            (this.EnabledU1, EDataManagerDataType.MaterialProstheticGingiva_UpperJaw),
            (this.EnabledU2, EDataManagerDataType.MaterialProstheticTooth_UpperJaw),
            (this.EnabledU3, EDataManagerDataType.MaterialProstheticMonoblock_UpperJaw),
            (this.EnabledL1, EDataManagerDataType.MaterialProstheticGingiva_LowerJaw),
            (this.EnabledL2, EDataManagerDataType.MaterialProstheticTooth_LowerJaw),
            (this.EnabledL3, EDataManagerDataType.MaterialProstheticMonoblock_LowerJaw),
        ];

        DataManager dataManager = DataManager.Instance;
        List<string> m = parts
            .Where(z => z.enabled.ChainValue(cc))
            .Select(z => dataManager.GetDataProperty(z.material).ChainValue(cc))
            .ToList();

        // The second Distinct drops names that become equal only after decoration.
        this._materialConfigurations
            .UIAddRange(m
                .Distinct()
                .Where(material => IsNotExceptMaterial(exceptMaterials, material))
                .Select(Decorate)
                .Distinct(), true, null, true);
        return string.Empty;
    }
        
    /// <summary>
    /// Looks only at enabled parts whose export target uses internal printing, and returns the
    /// first remaining material or null if none remain.
    /// </summary>
    private string? IsThisMaterialCorrect(ITypeSafeChain cc, string[] exceptMaterials)
    {
        (IPropertyByType<bool> enabled, IPropertyByType<Guid> target, EDataManagerDataType material)[] parts =
        [
            (this.EnabledU1, this.SelectedExportTargetU1, EDataManagerDataType.MaterialProstheticGingiva_UpperJaw),
            (this.EnabledU2, this.SelectedExportTargetU2, EDataManagerDataType.MaterialProstheticTooth_UpperJaw),
            (this.EnabledU3, this.SelectedExportTargetU3, EDataManagerDataType.MaterialProstheticMonoblock_UpperJaw),
            (this.EnabledL1, this.SelectedExportTargetL1, EDataManagerDataType.MaterialProstheticGingiva_LowerJaw),
            (this.EnabledL2, this.SelectedExportTargetL2, EDataManagerDataType.MaterialProstheticTooth_LowerJaw),
            (this.EnabledL3, this.SelectedExportTargetL3, EDataManagerDataType.MaterialProstheticMonoblock_LowerJaw),
        ];

        DataManager dataManager = DataManager.Instance;
        List<string> m = parts
            .Where(z => z.enabled.ChainValue(cc) && InternalPrinting(z.target.ChainValue(cc)))
            .Select(z => dataManager.GetDataProperty(z.material).ChainValue(cc))
            .ToList();

        m = m
            .Distinct()
            .Where(material => IsNotExceptMaterial(exceptMaterials, material))
            .ToList();

        string? material = m.FirstOrDefault();
        // A single distinct material is selected automatically: gingiva and tooth both set to one
        // material leave one entry. With two or more nothing is selected, but the first is still
        // returned.
        if (m.Count == 1 && !string.IsNullOrEmpty(material))
        {
            // Runs in the background, so the returned value does not wait for the selection.
            Task.Run(async () =>
            {
                this.ResetLastExport();
                await this.SetupControl.SelectMaterialAsync(Decorate(material), false, true);

                // The project name is updated from whatever the setup control reports after the
                // awaited selection.
                Material? selected = this.SetupControl.GetSelectedMaterial();
                this.UpdateProjectName(selected);
            });
        }

        return material;
    }
}
