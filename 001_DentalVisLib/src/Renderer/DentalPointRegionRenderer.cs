/*
 * Shows a point that belongs to a region polyline. After loading the point, it fetches the
 * polyline renderer for the region handle, subscribes to its changes and links both renderers.
 * When the polyline changes, the point is either repositioned from the core or aligned with the
 * polyline center. Hit results are projected onto the polyline.
 */
using System;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using SkiaSharp;

namespace Dental.VisLib.Renderer
{
  public class DentalPointRegionRenderer : DentalPointRenderer
  {
    readonly bool _calcCenterPointByCore;
    readonly eDentalObject _regionHandle;
    DentalLineRenderer _polyline;

    public DentalPointRegionRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target, EType type = EType.Normal,   eDentalObject regionHandle = eDentalObject.Null, bool calculateCenterPointByCore = false)
      : base(handle, refHandle,target, type)
    {
      _regionHandle      = regionHandle;
      // Core-computed centers are used only when requested and when the handle has neither the
      // Orthonormal nor the Symmetric index type.
      _calcCenterPointByCore = calculateCenterPointByCore
                               && !handle.HasIndexType(eDentalObject.Orthonormal)
                               && !handle.HasIndexType(eDentalObject.Symmetric);

      ScaleMouseNearSphere = false;
    }
    protected override async Task OnOpacityChangedAsync()
    {
      await base.OnOpacityChangedAsync();
      await Dental.Utils.Extensions.AwaitIfNonNull(_polyline?.RefreshToStyle(new Style(IsVisible), false));
    }

    protected override async Task OnCanGrabChangedAsync()
    {
      await base.OnCanGrabChangedAsync();
      await Dental.Utils.Extensions.AwaitIfNonNull(_polyline?.RefreshToStyle( new Style
      { Opacity = null, CanGrab = CanGrab, CanGrabAsWhole = CanGrab}, false));
    }

    public override async Task<string> LoadObjectAsync()
    {
      var msg = await base.LoadObjectAsync();
      if (!string.IsNullOrEmpty(msg))
        return msg;

      // The polyline is fetched again whenever the base load returns no message, which includes
      // the case where ShouldUpdate skipped the point load. The cast throws if the factory returns
      // a renderer of another type.
      var polyline = (DentalLineRenderer)await RendererFactory.GetDentalRendererForAsync(Target, _regionHandle, ReferenceDentalObject);
      var old      = Interlocked.Exchange(ref _polyline, polyline);
      // A replaced polyline is unsubscribed before it is disposed, so its change events no longer
      // reach this point.
      if (old != polyline && old != null)
      {
        old.ChangedAsync.Remove( PolylineChangedAsync);
        await old.DisposeAsync();
        old = null;
      }

      if (polyline != null)
      {
        polyline.ChangedAsync.Add(PolylineChangedAsync);
        await polyline.RefreshToStyle(new Style {Opacity = null, CanGrab = CanGrab, CanGrabAsWhole = CanGrab}, false);
        Link( this, polyline);
      }
      else
      {
        msg = string.Format("DentalPointRenderer.LoadObject: {0}", "Polyline does not exist");
      }
      return msg;
    }
    /// <summary>
    /// Without core centers, the polyline is asked to align with this point; if no polyline is
    /// loaded, nothing happens. With core centers, nothing happens when the core reports no point.
    /// </summary>
    public async Task PolylineChangedAsync()
    {
      if (_calcCenterPointByCore )
      {
        var pt = await Tools.GetPoint(CurrentDentalObject);
        if (!pt.HasValue) return;

        // first get core point to world (since _centerSphere and this were linked), then perform core point to screen using below call
        ModifyWorldM(m =>
        {
          m.Translation = pt.Value;
          return m;
        });

        await OnPositionChangedAsync(pt.Value);
      }
      else
        await Dental.Utils.Extensions.AwaitIfNonNull(_polyline?.AlignWithCenterAsync(this));
    }

    /// <summary>
    /// Unmoveable points are never hit; other hits are tagged as region hits and projected onto the
    /// polyline.
    /// </summary>
    public override HitTestResult HitTest()
    {
      if (!IsVisible) return null;
      if (Type.HasFlag(EType.Unmoveable)) return null;
      
      var htr = base.HitTest();
      if (htr == null) return null;
      
      htr.HitMedium = EHitMedium.DentalRegion;
      htr.ProjectTo(_polyline);
      return htr;
    }

  }
}
