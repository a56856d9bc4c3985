/*
 * Condition helpers for the export view model, built on six jaw slots (U1–U3, L1–L3), each with an
 * enabled flag and a selected export target Guid. Methods taking an ITypeSafeChain read every slot
 * through ChainValue on that chain. IsActiveCamTarget instead reads each property's current Value.
 * Handlers for enabled and text changes call ResetLastExport. Both export entry points go through
 * ExportHandlerAsync and differ only in the boolean they pass.
 */
#nullable enable
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.CAD.Logic.Baltic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
    
    public partial class BalticExportViewModel : ExportViewModelBase
    {
        /// <summary>
        /// Counts slots that are enabled and not set to ToSkip, and returns true when that count is
        /// zero. For example, U1 enabled with ToSkip and every other slot disabled gives 0, so
        /// true.
        /// </summary>
        private bool IsNothingToExport(ITypeSafeChain c)
        {
            int activeCount = 0;
            if (EnabledU1.ChainValue(c) && SelectedExportTargetU1.ChainValue(c) != ToSkip) { activeCount++; }
            if (EnabledU2.ChainValue(c) && SelectedExportTargetU2.ChainValue(c) != ToSkip) { activeCount++; }
            if (EnabledU3.ChainValue(c) && SelectedExportTargetU3.ChainValue(c) != ToSkip) { activeCount++; }
            if (EnabledL1.ChainValue(c) && SelectedExportTargetL1.ChainValue(c) != ToSkip) { activeCount++; }
            if (EnabledL2.ChainValue(c) && SelectedExportTargetL2.ChainValue(c) != ToSkip) { activeCount++; }
            if (EnabledL3.ChainValue(c) && SelectedExportTargetL3.ChainValue(c) != ToSkip) { activeCount++; }
            return (activeCount == 0 ? true : false);
        }

        /// <summary>
        /// Gathers the distinct targets of enabled slots and drops ToSkip and the empty Guid.
        /// ToOKET, ToBlanks and ToScans may be combined with one another, but not with anything
        /// else. Example: U1=ToOKET and L1=ToScans leave nothing after the removal, so false.
        /// ToOKET plus one other Guid leaves one, so true. Without those three, two different Guids
        /// give a count of 2, so true.
        /// </summary>
        private bool HasMixedExportTargets(ITypeSafeChain c)
        {
            HashSet<Guid> targets = new HashSet<Guid>();
            if (EnabledU1.ChainValue(c)) { targets.Add(SelectedExportTargetU1.ChainValue(c)); }
            if (EnabledU2.ChainValue(c)) { targets.Add(SelectedExportTargetU2.ChainValue(c)); }
            if (EnabledU3.ChainValue(c)) { targets.Add(SelectedExportTargetU3.ChainValue(c)); }
            if (EnabledL1.ChainValue(c)) { targets.Add(SelectedExportTargetL1.ChainValue(c)); }
            if (EnabledL2.ChainValue(c)) { targets.Add(SelectedExportTargetL2.ChainValue(c)); }
            if (EnabledL3.ChainValue(c)) { targets.Add(SelectedExportTargetL3.ChainValue(c)); }
            targets.Remove(ToSkip);
            targets.Remove(Guid.Empty);
            targets.Remove(default(Guid));
            if (targets.Contains(ToOKET) || targets.Contains(ToBlanks) || targets.Contains(ToScans))
            {
                targets.Remove(ToOKET);
                targets.Remove(ToBlanks);
                targets.Remove(ToScans);
                return targets.Count > 0;
            }
            return targets.Count > 1;
        }

        /// <summary>
        /// Export entry point that passes false to ExportHandlerAsync. ExportWithOptionAsync passes
        /// true.
        /// </summary>
        private Task ExportAsync() => ExportHandlerAsync(false);

        /// <summary>
        /// True only when a is a CAM target and its Data matches the selection of at least one
        /// enabled slot.
        /// </summary>
        private bool IsActiveCamTarget(ExportTargetInVM a)
        => ((a.Data == SelectedExportTargetU1.Value && EnabledU1.Value)
                || (a.Data == SelectedExportTargetL1.Value && EnabledL1.Value)
                || (a.Data == SelectedExportTargetU2.Value && EnabledU2.Value)
                || (a.Data == SelectedExportTargetL2.Value && EnabledL2.Value)
                || (a.Data == SelectedExportTargetU3.Value && EnabledU3.Value)
                || (a.Data == SelectedExportTargetL3.Value && EnabledL3.Value)
                ) && a.IsCAM;

        /// <summary>
        /// Only whether the list is empty matters: printing setup becomes available when any active
        /// CAM target exists.
        /// </summary>
        private void OnActiveCamTargetsChanged(List<ExportTargetInVM> vms, ObservableCollection<ExportTargetInVM> _)
            => CouldSetupPrinting.Set(vms.Any());

        private Task ExportWithOptionAsync() => ExportHandlerAsync(true);

        /// <summary>
        /// Toggling any slot clears the remembered last export.
        /// </summary>
        private void OnEnabledChanged(bool _, bool __, UIPropertyBase<bool>? ___) => ResetLastExport();

        /// <summary>
        /// Each enabled slot must lead to OKET, either directly or through the GetCAM entry for its
        /// target with ToOKET true. A null GetCAM result fails that slot. Disabled slots pass, so
        /// all slots disabled yields true.
        /// </summary>
        private bool AllTargetsToOKET(ITypeSafeChain cc)
        {
            var targetU1 = SelectedExportTargetU1.ChainValue(cc);
            var enabledU1 = EnabledU1.ChainValue(cc);
            var targetL1 = SelectedExportTargetL1.ChainValue(cc);
            var enabledL1 = EnabledL1.ChainValue(cc);
            var targetU2 = SelectedExportTargetU2.ChainValue(cc);
            var enabledU2 = EnabledU2.ChainValue(cc);
            var targetL2 = SelectedExportTargetL2.ChainValue(cc);
            var enabledL2 = EnabledL2.ChainValue(cc);
            var targetU3 = SelectedExportTargetU3.ChainValue(cc);
            var enabledU3 = EnabledU3.ChainValue(cc);
            var targetL3 = SelectedExportTargetL3.ChainValue(cc);
            var enabledL3 = EnabledL3.ChainValue(cc);
            return (!enabledU1 || targetU1 == ToOKET || GetCAM(targetU1)?.ToOKET == true)
                && (!enabledL1 || targetL1 == ToOKET || GetCAM(targetL1)?.ToOKET == true)
                && (!enabledU2 || targetU2 == ToOKET || GetCAM(targetU2)?.ToOKET == true)
                && (!enabledL2 || targetL2 == ToOKET || GetCAM(targetL2)?.ToOKET == true)
                && (!enabledU3 || targetU3 == ToOKET || GetCAM(targetU3)?.ToOKET == true)
                && (!enabledL3 || targetL3 == ToOKET || GetCAM(targetL3)?.ToOKET == true);
        }

        /// <summary>
        /// Every value other than Printed and MilledGeneric maps to "Load".
        /// </summary>
        internal static string BaseConfigurationKey(EBaseConfiguration b) => b switch
        {
            EBaseConfiguration.Printed => "Printed",
            EBaseConfiguration.MilledGeneric => "Milled",
            _ => "Load",
        };

        /// <summary>
        /// Every value other than Printed and Milled maps to "Premanufactured".
        /// </summary>
        internal static string TeethConfigurationKey(ETeethConfiguration a) => a switch
        {
            ETeethConfiguration.Printed => "Printed",
            ETeethConfiguration.Milled => "Milled",
            _ => "Premanufactured",
        };

        /// <summary>
        /// Text edits also clear the remembered last export.
        /// </summary>
        private void OnTextChanged(bool _, bool __, UIPropertyBase<string>? ___) => ResetLastExport();

        /// <summary>
        /// Checks enabled slots in the order U1, L1, U2, L2, U3, L3 and stops at the first whose
        /// target passes InternalPrinting, returning ":TeethMasterPrint". If none passes, it
        /// returns ":MI_CAM".
        /// </summary>
        private string GetCamAppKey(ITypeSafeChain cc)
        => (EnabledU1.ChainValue(cc) && InternalPrinting(SelectedExportTargetU1.ChainValue(cc)))
                || (EnabledL1.ChainValue(cc) && InternalPrinting(SelectedExportTargetL1.ChainValue(cc)))
                || (EnabledU2.ChainValue(cc) && InternalPrinting(SelectedExportTargetU2.ChainValue(cc)))
                || (EnabledL2.ChainValue(cc) && InternalPrinting(SelectedExportTargetL2.ChainValue(cc)))
                || (EnabledU3.ChainValue(cc) && InternalPrinting(SelectedExportTargetU3.ChainValue(cc)))
                || (EnabledL3.ChainValue(cc) && InternalPrinting(SelectedExportTargetL3.ChainValue(cc)))
                ? ":TeethMasterPrint" : ":MI_CAM";
    }
}
