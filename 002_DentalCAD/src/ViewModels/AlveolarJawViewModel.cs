/*
 * Edits alveolar jaws. The constructor decides whether basic model analysis applies, GetStyle
 * gives per-slot interaction styles, and visibility changes adjust the renderers of the input
 * objects. In basic analysis, reference line objects of slot 1 are marked unused when visibility
 * changes. Sphere renderers of slot 2 get a callback that records a history item whenever a
 * grabbed point is released, attached on show and removed on hide.
 */
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;

namespace Dental.CAD.ViewModels;

public class AlveolarJawViewModel : ViewModelWithPolylines
{
    /// <summary>
    /// Set in the constructor: true only in dental app mode with advanced model analysis switched
    /// off.
    /// </summary>
    public          bool   BasicModelAnalysis;

    public AlveolarJawViewModel() : this(CtorArgs.Default)
    {
    }

    public AlveolarJawViewModel(CtorArgs args) : base(args)
    {
        bool is_dental = Resources.AppModeProperty.Value == EAppMode.dental;
        // The non-short-circuit & evaluates both operands but gives the same result as && for
        // these bools.
        BasicModelAnalysis = !SettingsStoreCAD.AdvancedModelAnalysisIsOn & is_dental;
    }
   

    public override Style GetStyle(int slot, eDentalObject o)
    {
        EAppMode app_mode = Resources.AppModeProperty.Value;
        bool is_protrusion = app_mode == EAppMode.protrusion || app_mode == EAppMode.pipstop;
        bool is_upper_antagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");
        bool is_lower_antagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
       
        // Slots 1 to 4 are the editable alveolar inputs; any other slot falls through to the base
        // style.
        if (slot is 0) return new Style();        // alveolarJaws must react to messages.
        // The object initializer binds only to the second constructor, so in protrusion or pipstop
        // mode the style carries none of these settings. Otherwise slots 3 and 4 cannot be
        // grabbed, and an object can be grabbed as a whole only if it has the AlveolarJawSpace
        // flag and not the AlveolarJawSpacePoint index type.
        if (slot is >=1 and <= 4) return is_protrusion ? new Style(o.IsAlveolar()) : new Style(!o.IsSuggestion())
        {
            CanGrab  = slot is not 3 and not 4,
            Reference = GetReference(),
            CanGrabAsWhole = o.HasFlag(eDentalObject.AlveolarJawSpace) &
                             !o.HasIndexType(eDentalObject.AlveolarJawSpacePoint)
        };
        return base.GetStyle(slot, o);
    }

    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Runs after base initialization so the reference data it derives the view from is already
        // in place.
        DerivePreferredViewFromReference(true);
    }
   
    public override async Task OnVisibilityChanged(bool show)
    {
        if (BasicModelAnalysis)
        {
            foreach (var o in ConvertInputSlot(1, outputs: false))
            {
                var r = App.Current.D3DMain.GetRenderer<DentalLineRenderer>(o);
                // The renderer is assumed to exist here, unlike the slot 2 loop below, which skips
                // missing ones.
                foreach (var child in r!.DescendantsAndSelf)
                {
                    // Only the listed reference kinds pass this filter. A ReferenceBuccal child,
                    // for example, is marked unused, while any non-reference child is skipped.
                    if (child.CurrentDentalObject != eDentalObject.ReferenceApical &&
                        child.CurrentDentalObject != eDentalObject.ReferenceBuccal &&
                        child.CurrentDentalObject != eDentalObject.ReferenceLabial &&
                        child.CurrentDentalObject != eDentalObject.ReferenceUmbo &&
                        child.CurrentDentalObject != eDentalObject.ReferencePalatin &&
                        child.CurrentDentalObject != eDentalObject.ReferenceMesiodistal &&
                        child.CurrentDentalObject != eDentalObject.ReferenceIncisivPapilla &&
                        child.CurrentDentalObject != eDentalObject.ReferenceProximal &&
                        child.CurrentDentalObject != eDentalObject.ReferenceHab &&
                        child.CurrentDentalObject != eDentalObject.ReferenceOralOccluding &&
                        child.CurrentDentalObject != eDentalObject.ReferenceOralNotOccluding &&
                        child.CurrentDentalObject != eDentalObject.ReferenceOrthogonalDisplay) continue;
                    // Awaited per child, so the flags are set one after another.
                    await child.Unused.SetAsync(true);
                }
            }
        }
        foreach (var o in ConvertInputSlot(2, outputs: false))
        {
            var r = App.Current.D3DMain.GetRenderer<SphereRenderer>(o);
            if (r is null) continue;
            // Adding on show and removing on hide ties the history callback to visibility, so
            // point releases are recorded only while the view is shown.
            if (show) r.OnMouseGrabReleasedAsync.Add(CallbackAsync);
            else r.OnMouseGrabReleasedAsync.Remove(CallbackAsync);
        }
        // The base handler runs last, after the renderers have been adjusted.
        await base.OnVisibilityChanged(show);
    }

    private Task CallbackAsync(RendererBase e)
    {
        // Each release of a grabbed sphere adds one history item for this view model, under the
        // "HistoryItem_Move_Point" resource key.
        return History.HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Move_Point");
    }
}
