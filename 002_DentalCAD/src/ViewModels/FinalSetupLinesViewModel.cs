/*
 * Tool view model that resets to a left view at 0.75 zoom. Slot-1 dental objects and the mount
 * plate get non-grabbable styles that carry GetReference().
 */
using Dental.Utils;
using Dental.VisLibPP.XMLUtils;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.ViewModels;
public class FinalSetupLinesViewModel : ToolViewModelBase {
    public FinalSetupLinesViewModel() : this(CtorArgs.Default) { }
    public FinalSetupLinesViewModel(CtorArgs args) : base(args) { }

    public override void ResetToStandardView() {
        base.ResetToStandardView();
        PreferredView = EViewProjection.LeftView;
        PreferredZoom = 0.75f;
    }

    public override Style? GetStyle(int slot, VisLibPP.Core.eDentalObject o) {
        switch (slot) {
            // Slot 0 gets a default style, slot 1 is locked with a reference, and any other slot
            // returns null.
            case 0: return new();
            case 1: return new() { CanGrab = false, Reference = GetReference() };
        }
        return null;
    }

    public override Style? GetStyle(eToolObject o) {
        // Only the mount plate is overridden here; every other tool object keeps the base style.
        return o switch {
            eToolObject.MOUNTPLATE => new Style { CanGrab = false, Reference = GetReference() },
            _ => base.GetStyle(o),
        };
    }
}
