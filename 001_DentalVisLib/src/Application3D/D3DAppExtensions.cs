/*
 * Extension methods on D3DApp that get, create, style, load and remove the renderers kept in its
 * DList and TList. Renderers come from RendererFactory and are styled with RefreshToStyle, usually
 * using the style Styler.Instance holds for the object. UpdateRendererDataAsync loads renderer
 * data; if the load reports a message, it removes the renderer through SafeDestroyObjectAsync and
 * disposes it. CallOnGeometryUpdate resets the view centre for the current application mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using static Dental.Utils.Extensions;
using static Dental.VisLibPP.Extensions;
using static Dental.VisLibPP.Application3D.D3DApp;
using static Dental.Utils.Core.EAppMode;
using static Dental.VisLib.Core.StateMachine;

namespace Dental.VisLib.Application3D;

public static class D3DAppExtensions {

    public static async Task<bool> ShowHideDObjectAsync(this D3DApp @this, eDentalObject o, float opacity,
        bool doNotSearchVMStyles = false) {

        var r = @this.DList.GetRenderer<RendererBase>(o);

        // when rendering behind make sure that the renderer exists
        if(r is null && opacity > 0) {
            // A renderer is only created for a positive opacity, so hiding an object that has no
            // renderer does nothing and returns false.
            r = await RendererFactory.GetDentalRendererForAsync(@this, o, eDentalObject.Undefined);
        }

        if(r is not null) {
            // The new Style carries only the opacity, and doNotSearchVMStyles is passed on
            // unchanged.
            await r.RefreshToStyle(new Style { Opacity = opacity }, doNotSearchVMStyles);
        }

        return r is not null;

    }

    public static float? GetVisibilityDObject(this D3DApp @this, eDentalObject o) {

        // Returns null when no renderer is registered for the object, so callers can tell an
        // absent object from one at opacity 0.
        return @this.DList.GetRenderer<RendererBase>(o)?.Opacity;

    }

    public static float? GetVisibilityTObject(this D3DApp @this, eToolObject o) {

        return @this.TList.GetRenderer<RendererBase>(o)?.Opacity;

    }

    [Obsolete("This method returns only visible objects!")]
    public static async Task<IReadOnlyDictionary<eDentalObject, RendererBase>> FetchObjectsAsync(this D3DApp @this,
        IEnumerable<eDentalObject> dentalObjects) {

        // Objects that do not exist in the state machine are skipped and get no renderer.
        foreach(eDentalObject o in dentalObjects.Where(Extensions.ExistsInSm)) {

            var style = Styler.Instance.GetStyle(o);
            // The style's Reference is passed to the factory, or Undefined when there is no style.
            var renderer = await RendererFactory.GetDentalRendererForAsync(@this, o, style?.Reference ?? eDentalObject.Undefined);

            if(NotNullOrDisposed(renderer)) {
                await renderer.RefreshToStyle(style, true);
            }

        }

        // Recentring, notifying DList observers and requesting a redraw happen once for the whole
        // batch, after every renderer is refreshed.
        CallOnGeometryUpdate(@this);
        @this.DList.Updated.NotifyStateChange();
        @this.RequestUpdate();

        // The result holds every visible renderer in DList, not just the requested ones, and a
        // requested object that is hidden is left out.
        return @this.DList.ToArray().Where(o => NotNullOrDisposed(o.Value) && o.Value.IsVisible)
            .ToDictionary(k => k.Key, v => v.Value);

    }

    public static async Task<RendererBase?> FetchObjectAsync(this D3DApp @this, eDentalObject dentalObject) {

        var o = await FetchObjectsAsync(@this, new[] { dentalObject });

        // Null when the object was skipped, has no usable renderer, or is not visible.
        return o.ContainsKey(dentalObject) ? o[dentalObject] : null;

    }

    public static async Task<bool> RefreshStylesOfAsync(this D3DApp @this, IEnumerable<eToolObject> os) {

        // Becomes false if any object lacks a usable renderer, but the other objects are still
        // refreshed.
        bool rc = true;

        foreach(eToolObject o in os) {

            var style = Styler.Instance.GetStyle(o);
            var renderer = await RendererFactory.GetToolRendererForAsync(@this, o, style?.Reference ?? eDentalObject.Undefined);

            if(NotNullOrDisposed(renderer) is false) {
                rc = false;
                continue;
            }

            await renderer.RefreshToStyle(style, true);

        }

        return rc;

    }

    // sv_sync.M:SyncTeethRenderer()
    public static async Task<bool> RefreshStylesOfAsync(this D3DApp @this, IEnumerable<eDentalObject> os) {

        bool rc = true;

        foreach(eDentalObject o in os) {

            // Only an existing renderer is used here, and none is created.
            var renderer = @this.GetRenderer<RendererBase>(o);

            if(NotNullOrDisposed(renderer) is false) {
                rc = false;
                continue;
            }

            await renderer.RefreshToStyle(null, false);

        }

        return rc;

    }

    public static async Task FetchCoreObjectsAsync(this D3DApp @this, IEnumerable<eDentalObject> os, bool refresh = false) {

        // Undefined is removed, and a load is started for each remaining object before they are
        // all awaited together.
        await os.Except(new[] { eDentalObject.Undefined }).Select(o => UpdateRendererDataAsync(@this, o, refresh)).WhenAllNonNull();
        @this.RequestUpdate();

    }

    public static async Task<RendererBase?> UpdateRendererDataAsync(this D3DApp @this, eDentalObject o, bool refresh = false) {

        var renderer = @this.GetRenderer<RendererBase>(o);

        if(renderer is null) {
            return null;
        }

        // An empty message means the load succeeded, and any other text means it failed.
        string msg = await renderer.LoadObjectAsync();

        // we finally got a message and the renderer is invalid - get rid of it
        if(msg != string.Empty) {
            // The renderer is first removed from DList and only disposed afterwards; passing false
            // leaves the core object in place.
            await @this.SafeDestroyObjectAsync(o, false);
            await renderer.DisposeAsync();
            return null;
        }

        if(refresh) {
            await renderer.RefreshToStyle(null);
        }

        return renderer;

    }

    public static async Task SafeDestroyObjectAsync(this D3DApp @this, eDentalObject o, bool cleanUpCore = true) {

        // Null objects are ignored.
        if(o.IsNull()) {
            return;
        }

        if(cleanUpCore && o.ExistsInSm()) {
            // The core object is destroyed only when asked and when it exists in the state
            // machine, and it must finish before the renderer is removed.
            await Tools.Destroy(o).WaitUntilFinished();
        }

        await @this.DList.RemoveAsync(o);

    }

    public static void CallOnGeometryUpdate(this D3DApp @this) {

        // The listed modes always centre on the origin; every other mode shifts the centre to (20,
        // 0, 0) when the "occlpos" attribute is set.
        switch(Resources.AppModeProperty.Value) {
            case SingleUnite:
            case SingleUniteFreeForming:
            case Crossbite:
            case MidlineMovement:
            case MolarKey:
            case ArchAnalysis:
            case FreeForming:
            case RestorationCompare:
            case SegmentMove:
            case ToothFilling:
            case EndGame:
                @this.ToCenter = Vector3.Zero;
                @this.RequestUpdate();
                break;
            default:
                @this.ToCenter = Instance.TestAttribute("occlpos") ? new Vector3(20, 0, 0) : Vector3.Zero;
                @this.RequestUpdate();
                break;
        }

    }

}
