/*
 * Entry for one export target, found by its Guid, inside a BalticExportViewModel. It works out
 * whether the target is a CAM or internal printing, and whether it can be started. It gives a
 * localized display name. For each of six slots (U1, L1, U2, L2, U3, L3) it offers a command that
 * picks it in the parent, a flag that is true while it is picked, and a key built from the display
 * name. MaterialConfigurationInVM maps the slots to gingiva, tooth and monoblock material for the
 * upper and lower jaw.
 */
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
    public partial class ExportTargetInVM : Contexted<Guid, BalticExportViewModel>
    {
        public readonly UIPropertyS<bool> IsActiveU1;
        public readonly UIPropertyS<bool> IsActiveL1;
        public readonly UIPropertyS<bool> IsActiveU2;
        public readonly UIPropertyS<bool> IsActiveL2;
        public readonly UIPropertyS<bool> IsActiveU3;
        public readonly UIPropertyS<bool> IsActiveL3;
        public readonly UIPropertyC<string> DisplayName;
        public readonly UIPropertyC<string> KeyU1;
        public readonly UIPropertyC<string> KeyL1;
        public readonly UIPropertyC<string> KeyU2;
        public readonly UIPropertyC<string> KeyL2;
        public readonly UIPropertyC<string> KeyU3;
        public readonly UIPropertyC<string> KeyL3;
        public readonly bool IsCAM;
        public readonly bool IsCAMStartable;
        public readonly bool InternalPrinting;

        public ExportTargetInVM(Guid a, BalticExportViewModel b)
          : base(a, b)
        {
            // cam is null when GetCAM finds no CAM for this Guid, and the flags below allow for
            // that.
            CAM cam = BalticExportViewModel.GetCAM(a);
            this.InternalPrinting = BalticExportViewModel.InternalPrinting(a);
            // True for a CAM target or for internal printing; for example, a null cam with
            // InternalPrinting false gives false.
            this.IsCAM = cam != null || this.InternalPrinting;
            // A null cam gives false from the ?? fallback, so only a CAM with HasTemplate or
            // internal printing can be started.
            this.IsCAMStartable = (((ExternalAppBase)cam)?.HasTemplate ?? false) || this.InternalPrinting;
            // The name is computed again whenever UIAutoCompute requests it.
            this.DisplayName = new UIPropertyC<string>(this.UID("DisplayName"), UIAutoCompute.Get<string>((Func<string>)(() =>
            {
                // The fixed targets are checked first, each giving its own resource string.
                if (a == BalticExportViewModel.ToOKET)
                    return Dental.Utils.Resources.GetString("Export_Target_AlignedToOKET");
                if (a == BalticExportViewModel.ToScans)
                    return Dental.Utils.Resources.GetString("Export_Target_AlignedToScans");
                if (a == BalticExportViewModel.ToBlanks)
                    return Dental.Utils.Resources.GetString("Export_Target_AlignedToBlanks");
                if (a == BalticExportViewModel.ToInternalPrinting)
                    return Dental.Utils.Resources.GetString("Export_Target_InternalPrinting");
                if (a == BalticExportViewModel.ToSkip)
                    return Dental.Utils.Resources.GetString("Export_Target_Skip");
                // Any other Guid shows the CAM's display name in a format string, or an empty
                // string when no CAM was found.
                return cam == null ? string.Empty : Dental.Utils.Resources.GetString("Export_Target_AlignedToCAM", cam.DisplayName);
            })));
            // Each command writes this entry's Guid into the parent's selection for its slot; U1
            // sets SelectedExportTargetU1, and so on.
            this.ActivateSelfU1 = new AsyncRelayCommand(this.RCCA("ActivateSelfU1", false, false, false, false), null, () => b.SelectedExportTargetU1.SetAsync(this.Data, false, true, false));
            this.ActivateSelfL1 = new AsyncRelayCommand(this.RCCA("ActivateSelfL1", false, false, false, false), null, () => b.SelectedExportTargetL1.SetAsync(this.Data, false, true, false));
            this.ActivateSelfU2 = new AsyncRelayCommand(this.RCCA("ActivateSelfU2", false, false, false, false), null, () => b.SelectedExportTargetU2.SetAsync(this.Data, false, true, false));
            this.ActivateSelfL2 = new AsyncRelayCommand(this.RCCA("ActivateSelfL2", false, false, false, false), null, () => b.SelectedExportTargetL2.SetAsync(this.Data, false, true, false));
            this.ActivateSelfU3 = new AsyncRelayCommand(this.RCCA("ActivateSelfU3", false, false, false, false), null, () => b.SelectedExportTargetU3.SetAsync(this.Data, false, true, false));
            this.ActivateSelfL3 = new AsyncRelayCommand(this.RCCA("ActivateSelfL3", false, false, false, false), null, () => b.SelectedExportTargetL3.SetAsync(this.Data, false, true, false));
            // Each flag is derived from the parent's selection for its slot and is true only while
            // that selection equals this Guid, so at most one entry per slot shows as active.
            this.IsActiveU1 = new UIPropertyS<bool>(this.UID("IsActiveU1"), UIAutoCompute.Get<bool, Guid>(b.SelectedExportTargetU1, new Func<Guid, bool>((Guid r) => this.Data == r)));
            this.IsActiveL1 = new UIPropertyS<bool>(this.UID("IsActiveL1"), UIAutoCompute.Get<bool, Guid>(b.SelectedExportTargetL1, new Func<Guid, bool>((Guid r) => this.Data == r)));
            this.IsActiveU2 = new UIPropertyS<bool>(this.UID("IsActiveU2"), UIAutoCompute.Get<bool, Guid>(b.SelectedExportTargetU2, new Func<Guid, bool>((Guid r) => this.Data == r)));
            this.IsActiveL2 = new UIPropertyS<bool>(this.UID("IsActiveL2"), UIAutoCompute.Get<bool, Guid>(b.SelectedExportTargetL2, new Func<Guid, bool>((Guid r) => this.Data == r)));
            this.IsActiveU3 = new UIPropertyS<bool>(this.UID("IsActiveU3"), UIAutoCompute.Get<bool, Guid>(b.SelectedExportTargetU3, new Func<Guid, bool>((Guid r) => this.Data == r)));
            this.IsActiveL3 = new UIPropertyS<bool>(this.UID("IsActiveL3"), UIAutoCompute.Get<bool, Guid>(b.SelectedExportTargetL3, new Func<Guid, bool>((Guid r) => this.Data == r)));
            // Keys add the slot name to the display name, so "X" gives "XU1", "XL1" and so on, one
            // for each slot.
            this.KeyU1 = new UIPropertyC<string>(this.UID("KeyU1"), UIAutoCompute.Get<string, string>(this.DisplayName, name => name + "U1"));
            this.KeyL1 = new UIPropertyC<string>(this.UID("KeyL1"), UIAutoCompute.Get<string, string>(this.DisplayName, name => name + "L1"));
            this.KeyU2 = new UIPropertyC<string>(this.UID("KeyU2"), UIAutoCompute.Get<string, string>(this.DisplayName, name => name + "U2"));
            this.KeyL2 = new UIPropertyC<string>(this.UID("KeyL2"), UIAutoCompute.Get<string, string>(this.DisplayName, name => name + "L2"));
            this.KeyU3 = new UIPropertyC<string>(this.UID("KeyU3"), UIAutoCompute.Get<string, string>(this.DisplayName, name => name + "U3"));
            this.KeyL3 = new UIPropertyC<string>(this.UID("KeyL3"), UIAutoCompute.Get<string, string>(this.DisplayName, name => name + "L3"));
        }

        public IRelayCommand ActivateSelfU1 { get; }

        public IRelayCommand ActivateSelfL1 { get; }

        public IRelayCommand ActivateSelfU2 { get; }

        public IRelayCommand ActivateSelfL2 { get; }

        public IRelayCommand ActivateSelfU3 { get; }

        public IRelayCommand ActivateSelfL3 { get; }
    }
}
