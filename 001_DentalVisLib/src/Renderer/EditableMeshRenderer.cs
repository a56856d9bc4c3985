/*
 * Turns a mesh renderer into an editable surface that carries named points, polylines (curves),
 * vertex regions and direction vectors, and edits them from mouse input according to the target's
 * current editing mode. The four content lists are guarded by one lock object in nearly every
 * access; methods copy them out under the lock and await child-renderer calls outside it. New
 * content passes through shared helpers that link the child renderer, apply style, colour and
 * legend entries, set the Edited flag and raise MeshContentChangedAsync with a snapshot of the
 * content. Content is read from and written to XML, with the mesh itself saved as STL. Gingiva
 * lines and deformation control regions are computed by native mesh API calls run as dispatched
 * tasks.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Core3D_WinRT;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Color3 = Vortice.Mathematics.Color3;
using Color4 = Vortice.Mathematics.Color4;
using Dental.VisLibPP.Interaction;
using Dental.Utils.Core.Async;
using Ray = Vortice.Mathematics.Ray;

namespace Dental.VisLib.Renderer
{
  public class EditableMeshRenderer : RendererBase
  {
    /// <summary>
    /// Tolerance passed to the native outline, refine, simplify and gingiva-suggestion calls in the
    /// Gingiva region below.
    /// </summary>
    private const float SimplificationErr = 0.2f;
    public const bool InstancePrimitives = true;
    public bool OrientationFallback { get; set; }
    
    public const string AllowMultiple = "Multiple";
    public const string XMLTitle = "EditableMesh";
    /// <summary>
    /// True only for a non-blank string containing "Multiple" in any case, so "PointMultiple" gives
    /// true and null gives false; AllowsMultipleOrNull also treats null and blank as allowing. A
    /// point replaces its same-named siblings only when its style suffix fails the first test and
    /// its name fails the second, so unnamed points are never replaced.
    /// </summary>
    public static bool AllowsMultiple(string s) { return string.IsNullOrWhiteSpace(s) == false && s.Contains(AllowMultiple, StringComparison.OrdinalIgnoreCase); }
    public static bool AllowsMultipleOrNull(string s) { return string.IsNullOrWhiteSpace(s) || s.Contains(AllowMultiple, StringComparison.OrdinalIgnoreCase); }

    /// <summary>
    /// Popup id returned by AddPopup while Edited is true; RemovePopup takes it by ref.
    /// </summary>
    private int _editedPopupID;
    /// <summary>
    /// Set for the duration of MirrorOfAsync so that OnAfterMovingAsync does not raise Manipulated
    /// for a mirrored placement.
    /// </summary>
    private bool _inMirroring;
    /// <summary>
    /// Set when a drag moved the whole mesh through the base class; cleared at grab start and on
    /// release, where it gates AfterManipulated.
    /// </summary>
    private bool _manipulated;
    /// <summary>
    /// Marks that the current press changed point content; MouseGrabReleasedAsync clears it and
    /// raises MeshContentManipulationEndedAsync once.
    /// </summary>
    private bool _contentChanged;
    /// <summary>
    /// When true, disposal leaves the native dental object alive instead of destroying it.
    /// </summary>
    private bool _retainCoreObject;
    private LTSFolder _saveAtFolder;
    private string _saveSTLAtFile, _saveXMLAtFile, _saveTFMAtFile;
    public string SaveXMLAtFile { get { return _saveXMLAtFile; } set { _saveXMLAtFile = value; } }
    public string SaveSTLAtFile { get { return _saveSTLAtFile; } set { _saveSTLAtFile = value; } }
    public string SaveTFMAtFile { get { return _saveTFMAtFile; } set { _saveTFMAtFile = value; } }
    public LTSFolder SaveAtFolder { get { return _saveAtFolder; } set { _saveAtFolder = value; } }
    /// <summary>
    /// Created in the constructor; its callback pushes the value to every curve currently held.
    /// </summary>
    public readonly AsyncProperty<bool> IsEditable;
    public readonly Property<float> CurveThickness;
    public readonly AsyncProperty<float> CurveTickDistance;
    /// <summary>
    /// Copied into the Info property of points created by clicking on the mesh.
    /// </summary>
    public readonly Property<string> PointInfoToSet;

    #region Body
    /// <summary>
    /// Guards _curves, _points, _vectors and _regions. Because await cannot happen inside a lock,
    /// methods take array or list copies here and work on the copies afterwards.
    /// </summary>
    private readonly object _lockG = new object();
    private readonly List<CurveRenderer> _curves = new List<CurveRenderer>();
    private readonly List<PointRenderer> _points = new List<PointRenderer>();
    private readonly List<MeshVector> _vectors = new List<MeshVector>();
    private readonly List<MeshRegion> _regions = new List<MeshRegion>();

    /// <summary>
    /// Set when a right-click press removed something, so MouseGrabMoveAsync ignores the rest of
    /// that press; cleared at grab start and on release.
    /// </summary>
    private bool _deletedAnything;
    /// <summary>
    /// Last editing-mode kind seen by the mode responder, used to detect the switch out of Region
    /// mode.
    /// </summary>
    private OnToothObject.EKind _mode;
    /// <summary>
    /// Created on the first frame that has instanced spheres and reused afterwards; disposed once
    /// in InternalDisposeAsync through Interlocked.Exchange.
    /// </summary>
    private MaterialSpheresRenderer _pointsInstanceRenderer;

    public readonly AsyncEventHandler<EditableMeshRenderer> ManipulatedAsync = new();
    public readonly Property<bool> FixedNeighbor = new(null);
    public readonly Property<bool> SelectByClick = new(null);
    public readonly Property<bool> WithHoles = new(null);
    public readonly Property<bool> IsModified = new(null);

    private CurveRenderer _selectedCurve;
    public CurveRenderer SelectedCurve { get { return _selectedCurve; } }

    /// <summary>
    /// Interlocked.Exchange stores the new curve and returns the old one in one step. Passing the
    /// current curve again returns without side effects; otherwise the hover flag moves from old to
    /// new, and the synchronous and asynchronous events fire with the new curve, which may be null.
    /// </summary>
    public async Task SetSelectedCurveAsync(CurveRenderer newC)
    {
      CurveRenderer oldC = Interlocked.Exchange(ref _selectedCurve, newC);
      if(oldC == newC) return;
      if(oldC != null) await oldC.IsHovered.SetAsync(false);
      if(newC != null) await newC.IsHovered.SetAsync(true);

      SelectedCurveChanged?.Invoke(this, newC);
      await SelectedCurveChangedAsync.InvokeAsync(newC);
    }
    public readonly AsyncEventHandler<CurveRenderer> SelectedCurveChangedAsync = new();

    private PointRenderer _selectedPoint;
    public PointRenderer SelectedPoint { get { return _selectedPoint; } }

    /// <summary>
    /// Same exchange and hover handling as for curves, but no event is raised.
    /// </summary>
    public async Task SetSelectedPointAsync(PointRenderer newP)
    {
      PointRenderer oldP = Interlocked.Exchange(ref _selectedPoint, newP);
      if(oldP == newP) return;
      if(oldP != null) await oldP.IsHovered.SetAsync(false);
      if(newP != null) await newP.IsHovered.SetAsync(true);
    }

    public GingivaDeformer GingivaDeformController { get; set; }

    public readonly AsyncEventHandler<EditableMeshRenderer> SelectedByClick = new();

    public readonly AsyncEventHandler<MeshContentEA> MeshContentChangedAsync = new();
    public readonly AsyncEventHandler<bool> MeshContentManipulationEndedAsync = new();

    /// <summary>
    /// Filled and emptied only while TraceDynamicLegend holds; its entries are matched by name,
    /// ignoring case.
    /// </summary>
    public readonly System.Collections.ObjectModel.ObservableCollection<OnToothObject> DynamicLegend = new();

    public readonly Property<bool> IsPaired = new(null);
    #endregion

    #region Renderer Interface Implementation
    #region Construction/Destruction
    public EditableMeshRenderer(D3DApp target) : base(target)
    {
      // One callback object is shared by DisplayContent and ForceDisplayContent, so changing
      // either one re-styles every point and curve through UpdateContentOpacityAsync.
      AsyncPropertyCA<bool> displayContentCA = new AsyncPropertyCA<bool>(async () => await UpdateContentOpacityAsync());
      DisplayContent = new AsyncProperty<bool>(displayContentCA);
      ForceDisplayContent = new AsyncProperty<bool>(displayContentCA);
      // Both subscriptions are removed again in InternalDisposeAsync. Selection changes re-style
      // the children; finished vertex selections update regions.
      target.SelectionChangedAsync.Add(UpdateContentOpacityAsync);
      target.VertexSelectionDoneAsync.Add(OnVertexSelectionDoneAsync);
      PointInfoToSet = new Property<string>(null);
      // Whenever Edited changes, a saving-required popup is shown if it became true and messages
      // are not suppressed, or the previous popup is removed otherwise; EditedChanged fires in
      // both cases.
      Edited = new Property<bool>(new PropertyCA<bool>(
        () =>
        {
          if((Edited.Value == true) && (_suppressMessages == false))
          {
            _editedPopupID = D3DApp.AddPopup(Dental.Utils.Resources.GetString("ToothManager_SavingRequired"), -1);
          }
          else
          {
            D3DApp.RemovePopup(ref _editedPopupID);
          }
          EditedChanged?.Invoke(this, this);
        }
      ));

      // Defaults to true. The curve list is copied under the lock and all curves are updated
      // concurrently with Task.WhenAll.
      IsEditable = new AsyncProperty<bool>(new AsyncPropertyCA<bool>(
        defaultValue: true,
        callback: async () =>
        {
          CurveRenderer[] curves;
          lock (_lockG)
          {
            curves = _curves.ToArray();
          }
          await Task.WhenAll(curves.Select(curve => curve.IsEditable.SetAsync(IsEditable.Value)));
        }
      ));
      // Defaults to 1; applied synchronously to every curve present at the time of the change,
      // while curves added later take the current value in AddCurveAsync.
      CurveThickness = new Property<float>(new PropertyCA<float>(
        defaultValue: 1f,
        callback: () =>
        {
          CurveRenderer[] curves;
          lock (_lockG)
          {
            curves = _curves.ToArray();
          }
          foreach(CurveRenderer curve in curves)
          {
            curve.Thickness.Set(CurveThickness.Value);
          }
        }
      ));
      // Defaults to 0. A change reaches only the curve selected at that moment; curves added later
      // take the current value in AddCurveAsync.
      CurveTickDistance = new AsyncProperty<float>(new AsyncPropertyCA<float>(
        defaultValue: 0f,
        callback: async () =>
        {
          if(_selectedCurve is not null)
          {
            await _selectedCurve.TickDistance.SetAsync(CurveTickDistance.Value);
          }
        }
      ));
      // Mirrors target.EditingMode through AutoCompute, and its change callback drives region
      // display. It does nothing while this renderer is hidden or the mode is null.
      _editingModeChangeResponder = new Property<OnToothObject>((PropertyCA<OnToothObject>)AutoCompute.Get<OnToothObject, OnToothObject>(target.EditingMode, m => m, new Property<OnToothObject>.OnChanged(() =>
      {
        if(IsVisible == false) return;
        OnToothObject m = _editingModeChangeResponder.Value;
        if(m is null) return;

        // Leaving Region mode clears the vertex selection that displayed the region and resets the
        // selection color.
        if((m.Kind != OnToothObject.EKind.Region) && (_mode == OnToothObject.EKind.Region))
        {
          Target.ResetVertexSelection(null);
          Target.SelectionColor.Set(unchecked((int)0xff0000ff));
        }
        _mode = m.Kind;
        if(m.Kind != OnToothObject.EKind.Region) return;

        // Stays empty when no region matches, so entering Region mode for a new name shows an
        // empty selection.
        int[] idx = [];
        string nm = m.Name;
        lock (_lockG)
        {
          foreach(MeshRegion r in _regions)
          {
            if(string.Equals(nm, r.Name.Value, StringComparison.OrdinalIgnoreCase))
            {
              // If several regions share the name ignoring case, the last match wins because the
              // loop does not break.
              idx = r.ToArray();
            }
          }
        }
        Windows.UI.Color t = Dental.Utils.Extensions.ToColor(m.Color).GetValueOrDefault();
        // Packs the mode color as A, B, G, R from high byte to low; for example A=255, B=0, G=128,
        // R=64 gives 0xFF008040. GetValueOrDefault yields all zero channels when the color string
        // cannot be converted.
        Target.SelectionColor.Set(t.A << 24 | t.B << 16 | t.G << 8 | t.R);
        Target.SetSelectedVertices(idx);
      })));
    }
    private readonly Property<OnToothObject> _editingModeChangeResponder;
    public string ChildrenStyleOverrideSuffix { get; set; } = null; // by default, use "generic" style for children renderers of this (since they also have a category that describes their function)
    protected override async Task InternalDisposeAsync(bool disposing)
    {
      // Setting Edited to false first removes any saving-required popup before the renderer goes
      // away.
      Edited.Set(false);
      // Exchanging to null means a second disposal finds nothing to dispose.
      MaterialSpheresRenderer ir = Interlocked.Exchange(ref _pointsInstanceRenderer, null);
      if(ir is not null) await ir.DisposeAsync();
      Target?.SelectionChangedAsync.Remove(UpdateContentOpacityAsync);
      Target?.VertexSelectionDoneAsync.Remove(OnVertexSelectionDoneAsync);
      _editingModeChangeResponder.Dispose();
      eDentalObject dh = CurrentDentalObject;
      // The native object is destroyed and the handle zeroed only when it exists and
      // RetainCoreObject is false.
      if(dh.IsNull() == false && _retainCoreObject == false)
      {
        await Tools.Destroy(dh).WaitUntilFinished();
        CurrentDentalObject = 0;
      }
      await DisposeOnToothObjectsAsync();

      await base.InternalDisposeAsync(disposing);
    }
    /// <summary>
    /// Empties all four lists under the lock, then disposes the child renderers outside it. It then
    /// raises both content events with the now empty content and clears the legend in outline
    /// modes.
    /// </summary>
    private async Task DisposeOnToothObjectsAsync()
    {
      PointRenderer[] ps;
      CurveRenderer[] cs;
      lock (_lockG)
      {
        ps = _points.ToArray();
        _points.Clear();

        cs = _curves.ToArray();
        _curves.Clear();

        foreach(MeshRegion r in _regions)
        {
          // Regions get Cleanup before the list is dropped.
          r.Cleanup();
        }
        _regions.Clear();

        _vectors.Clear();
      }
      foreach(PointRenderer p in ps)
      {
        await p.DisposeAsync();
      }
      foreach(CurveRenderer c in cs)
      {
        await c.DisposeAsync();
      }
      await TriggerMeshContentChangedAsync(induced: false);
      await TriggerMeshContentManipulationEndedAsync(induced: false);
      if(TraceDynamicLegend) await DynamicLegend.UIClearAsync();
    }
    #endregion
    #region Hit Test Related
    /// <summary>
    /// Starts from the base hit on the mesh surface. In NoEdit, Polyline, and Arch or Region with
    /// vertex selection active, that hit is returned unchanged, so points and curves cannot be
    /// picked there.
    /// </summary>
    public override HitTestResult HitTest()
    {
      HitTestResult hit = base.HitTest();
      OnToothObject.EKind kind = Target.EditingModeKind.Value;
      OnToothObject.EVerticesSelection vs = Target.VerticesSelection.Value;
      if(
        (kind == OnToothObject.EKind.NoEdit) ||
        ((kind == OnToothObject.EKind.Arch || kind == OnToothObject.EKind.Region) && (vs != OnToothObject.EVerticesSelection.None)) ||
        (kind == OnToothObject.EKind.Polyline)
        )
      {
        return hit;
      }
      // Only in Polyline2, PolylineSelect and FixObject on a partly transparent mesh does a child
      // hit win even when it lies behind the mesh surface.
      bool allowPointPickingThroughTransparency = (kind == OnToothObject.EKind.Polyline2 || kind == OnToothObject.EKind.PolylineSelect || kind == OnToothObject.EKind.FixObject) && Opacity < 1;
      lock (_lockG)
      {
        // Points are tested before curves, and the first qualifying child in list order is
        // returned, so priority among children follows list order rather than distance.
        foreach(PointRenderer r in _points)
        {
          if(r.IsVisible == false) continue;
          HitTestResult res = r.GetFirstHit();
          if(res is null) continue;
          if(hit is null || hit.Distance >= res.Distance || allowPointPickingThroughTransparency)
          {
            // In PolylineSelect a point hit is reported as Nothing, while a curve hit there is
            // reported as Curve.
            res.HitMedium = kind == OnToothObject.EKind.PolylineSelect ? EHitMedium.Nothing : EHitMedium.Sphere;
            res.ProjectTo(this);
            return res;
          }
        }
        foreach(CurveRenderer c in _curves)
        {
          if(c.IsVisible == false) continue;
          HitTestResult res = c.HitTest();
          if(res is not null)
          {
            float CurveHitTestMaterialThickness = c.Thickness.Value;
            if(Target.ExtHitTestMode)
            {
              CurveHitTestMaterialThickness = 10;
            }
            // The embed is negative, so the test becomes hit.Distance plus 0.0001 times the
            // thickness. With thickness 1 and the mesh hit at 10.0, a curve hit up to 10.0001
            // still wins; in ExtHitTestMode the margin grows to 0.001, letting curves lying on the
            // surface beat the mesh.
            const float CurveHitTestMaterialEmbed = -0.0001f;
            float embed = CurveHitTestMaterialEmbed * CurveHitTestMaterialThickness;
            if(hit is null || hit.Distance - embed >= res.Distance || allowPointPickingThroughTransparency)
            {
              res.HitMedium = kind == OnToothObject.EKind.PolylineSelect ? EHitMedium.Curve : res.HitMedium;
              res.ProjectTo(this);
              return res;
            }
          }
        }
      }
      return hit;
    }
    #endregion
    #region Rendering
    /// <summary>
    /// Draws the mesh first, then overlays for regions and vectors. The overlays are skipped during
    /// lasso, brush and skip vertex tests, and whenever the elements are not visible.
    /// </summary>
    protected override void DoRenderPossiblyTransparentParts()
    {
      this.SetFlatShadingFromAttributes();
      SetMatrixConversion();
      DrawBuffers();
      if(Target.ExtVertexLassoTest || Target.ExtVertexBrushTest || Target.ExtVertexSkip || !ElementsVisible)
      {
        return;
      }
      lock (_lockG)
      {
        bool r = _regions.Any();
        bool v = _vectors.Any();
        if((r || v) == false) return;

        // BaseMaterial is overwritten for every region and vector draw. The flag records whether
        // it had a value so that the end of the method restores either that value or null.
        bool changedMat = BaseMaterial.HasValue;
        PerMaterial mat = (BaseMaterial ?? default);
        if(r)
        {
          string nm = Target.EditingMode.Value?.Name;
          OnToothObject m = Target.EditingMode.Value;
          // The region currently being edited is not drawn as an overlay, since its vertices are
          // shown through the vertex selection.
          if(m is null || m.Kind != OnToothObject.EKind.Region) nm = null;
          const float RegionOffset = -2e-5f; // in clip space
          SetMatrixConversion(RegionOffset);
          // Without an index buffer, the identity list 0..n-1 over all vertices is used as the
          // mesh index set.
          int[] wholeMesh = Indices ?? Enumerable.Range(0, Vertices.Length).ToArray();
          foreach(MeshRegion rr in _regions)
          {
            // Each region builds its own index buffer from the mesh indices; a null buffer draws
            // nothing for that region.
            DX_Buffer_Index buf = rr.GenerateAndGetCustomIndexBuffer(Target.Device.IC, wholeMesh);
            if(buf is not null && string.Equals(nm, rr.Name.Value, StringComparison.OrdinalIgnoreCase) == false)
            {
              PerMaterial mt = mat;
              mt.DiffuseFront = new Color3(rr.Color.R, rr.Color.G, rr.Color.B);
              // Back faces of overlays are drawn black; only the front diffuse color comes from
              // the region or vector.
              mt.DiffuseBack = Color3s.Black;
              BaseMaterial = mt;
              DrawBuffers(buf, rr.Color.A);
            }
          }
        }
        if(v)
        {
          // Each vector is an arrow through the mesh's bounding sphere. With centroid (0,0,0),
          // radius 5 and direction (0,0,2), normalized to (0,0,1), the shaft runs from (0,0,-5) to
          // (0,0,5), and the cone runs from (0,0,5) to (0,0,6) because Gain is 1.
          foreach(MeshVector vv in _vectors)
          {
            const float Gain = 1f;
            const float Opening = 0.1f;
            const float Length = 0.5f;

            DX_Buffer_Vertex<Vertex> shaftV = Target.CylinderGeometry.Value.VertexBuffer;
            DX_Buffer_Index shaftI = Target.CylinderGeometry.Value.IndexBuffer;
            DX_Buffer_Vertex<Vertex> headV = Target.ConeGeometry.Value.VertexBuffer;
            DX_Buffer_Index headI = Target.ConeGeometry.Value.IndexBuffer;
            Vector3 c = Centroid;
            float radius = Radius;
            Vector3 norm = vv.Vector().PatchedNormalize();
            Matrix4x4 shaftT = CorelessMeshRenderer.TransformAs(c - norm * radius, c + norm * radius, Opening);
            Matrix4x4 headT = CorelessMeshRenderer.TransformAs(c + norm * radius, c + norm * (radius + Gain), Length);
            const float VectorOffset = -2e-5f; // in clip space
            PerMaterial mt = mat;
            mt.DiffuseFront = new Color3(vv.Color.R, vv.Color.G, vv.Color.B);
            mt.DiffuseBack = Color3s.Black;
            BaseMaterial = mt;
            SetMatrixConversion(VectorOffset, true, shaftT);
            DrawBuffers(shaftI, vv.Color.A, shaftV);
            SetMatrixConversion(VectorOffset, true, headT);
            DrawBuffers(headI, vv.Color.A, headV);
          }
        }
        // Resets the matrix conversion offset and transform used by the overlays so that later
        // draws are unaffected.
        SetMatrixConversion();
        if(changedMat) BaseMaterial = mat;
        else BaseMaterial = null;
      }
    }
    /// <summary>
    /// Collects sphere instances from every point and curve into shared lists and draws them in one
    /// instanced call; curves then get InstancePointsAfter. PostWorld is refreshed each frame so
    /// the children follow the mesh's visible transform.
    /// </summary>
    protected override void DoRenderOpaqueParts()
    {
      if(Target.ExtVertexLassoTest || Target.ExtVertexBrushTest || Target.ExtVertexSkip) return;
      List<MaterialInstancedRenderer<Vector4>.MaterialT> instances = new();
      List<PerMaterial> materials = new();
      lock (_lockG)
      {
        foreach(PointRenderer r in _points)
        {
          r.OwnedObject = true;
          r.PostWorld = VisibleWorld;
          r.InstancePoints(instances, materials);
        }
        foreach(CurveRenderer r in _curves)
        {
          r.OwnedObject = true;
          r.PostWorld = VisibleWorld;
          r.InstancePoints(instances, materials);
        }
      }
      if(instances.Any())
      {
        // The instance renderer is created only when instances exist, and is kept for later
        // frames.
        MaterialSpheresRenderer pr = _pointsInstanceRenderer ?? new(Target);
        pr.SetInstances(instances, true);
        Target.SetMaterials(materials);
        pr.InstancedRendering();
        _pointsInstanceRenderer = pr;
      }
      lock (_lockG)
      {
        foreach(CurveRenderer r in _curves)
        {
          r.InstancePointsAfter();
        }
      }
    }
    #endregion
    #region Misc
    protected override async Task OnOpacityChangedAsync()
    {
      await UpdateContentOpacityAsync();
      await base.OnOpacityChangedAsync();
    }
    /// <summary>
    /// Handles finished vertex selections on this renderer in Region mode only. The region with the
    /// mode's name gets the new vertex set and is dropped when it becomes empty; if no region has
    /// that name, a new one is created in the mode color. Byte channels become floats, so 255 gives
    /// 1.0 and 128 about 0.502.
    /// </summary>
    private Task OnVertexSelectionDoneAsync(Tuple<RendererBase, IEnumerable<int>, InteractionSource> arg)
    {
      if(this != arg.Item1) return Task.CompletedTask;
      OnToothObject m = Target.EditingMode.Value;
      if(m is null || m.Kind != OnToothObject.EKind.Region) return Task.CompletedTask;
      string nm = m.Name;
      Windows.UI.Color col = m.Color.ToColor().GetValueOrDefault();
      bool handled = false;
      bool removed = false;
      lock (_lockG)
      {
        foreach(MeshRegion r in _regions)
        {
          if(string.Equals(r.Name.Value, nm, StringComparison.OrdinalIgnoreCase))
          {
            r.Set(arg.Item2);
            if(r.IsEmpty())
            {
              // Removing from the list while enumerating it is followed by break, so the
              // enumeration never continues after the change.
              _regions.Remove(r);
              removed = true;
            }
            handled = true;
            break;
          }
        }
        if(handled == false)
        {
          MeshRegion r = new();
          r.Name.Set(nm);
          r.Color = new Color4(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f, col.A / 255.0f);
          r.Set(arg.Item2);
          _regions.Add(r);
        }
      }
      // The legend gains an entry for a new region and loses it when a region becomes empty; a
      // region whose vertices are only replaced leaves the legend alone.
      if(handled == false)
      {
        AddToLegendNoWait(m);
      }
      else if(removed == true)
      {
	      DeleteFromLegendNoWait(nm);
      }

      Edited.Set(true);

      return Task.CompletedTask;
    }
    #endregion
    #endregion

    #region YAML Related
    /// <summary>
    /// True when the renderer is visible and either it is UI-selected with DisplayContent on, or
    /// ForceDisplayContent is on.
    /// </summary>
    public bool ElementsVisible { get { return (UISelectionProperty.Value && DisplayContent.Value && IsVisible) || (ForceDisplayContent.Value && IsVisible); } }
    public readonly AsyncProperty<bool> DisplayContent;
    public readonly AsyncProperty<bool> ForceDisplayContent;

    /// <summary>
    /// The style shows the children when elements are visible or Context is set. The parameter only
    /// matches the SelectionChangedAsync handler signature and is not read.
    /// </summary>
    private async Task UpdateContentOpacityAsync(RendererBase[] ditto = null)
    {
      Style s = new(ElementsVisible || Context.Value);
      List<PointRenderer> prs;
      List<CurveRenderer> crs;
      lock (_lockG)
      {
        prs = _points.ToList();
        crs = _curves.ToList();
      }
      foreach(PointRenderer r in prs)
      {
        await r.RefreshToStyle(s);
      }
      foreach(CurveRenderer r in crs)
      {
        await r.RefreshToStyle(s);
      }
    }

    public bool RetainCoreObject { get { return _retainCoreObject; } set { _retainCoreObject = value; } }
    private bool _suppressMessages;
    public bool SuppressMessages { get { return _suppressMessages; } set { _suppressMessages = value; } }
    private int _messageID;

    /// <summary>
    /// Pushes the new Context value to every child before re-styling it with the same visibility
    /// rule as UpdateContentOpacityAsync.
    /// </summary>
    protected override async Task OnContextChangedAsync()
    {
      bool toValue = Context.Value;
      Style s = new(ElementsVisible || toValue);
      List<PointRenderer> prs;
      List<CurveRenderer> crs;
      lock (_lockG)
      {
        prs = _points.ToList();
        crs = _curves.ToList();
      }
      foreach(PointRenderer r in prs)
      {
        await r.Context.SetAsync(toValue);
        await r.RefreshToStyle(s);
      }
      foreach(CurveRenderer r in crs)
      {
        await r.Context.SetAsync(toValue);
        await r.RefreshToStyle(s);
      }
    }
    /// <summary>
    /// Shows either the failure or the success text for 5000.
    /// </summary>
    public void SetFailed(bool failed)
    {
      D3DApp.AddPopup(Dental.Utils.Resources.GetString(failed ? "ToothManager_SavingFailed" : "ToothManager_SavingSucceeded"), 5000);
    }
    public readonly Property<bool> Edited;

    public void SetModified()
    {
      IsModified.Set(true);
    }
    public void ResetModified()
    {
      IsModified.Set(false);
    }

    /// <summary>
    /// Places this mesh as the mirror counterpart of r. The new world is r.WorldM, then the inverse
    /// of srcM, then dstM, applying System.Numerics row-vector order; with srcM equal to dstM it is
    /// simply r.WorldM. Edited is set and OnAfterMovingAsync runs with Manipulated suppressed.
    /// </summary>
    public async Task MirrorOfAsync(EditableMeshRenderer r, Matrix4x4 srcM, Matrix4x4 dstM)
    {
      _inMirroring = true;
      WorldM = r.WorldM * srcM.InvertM() * dstM;
      Edited.Set(true);
      EditedChanged?.Invoke(this, this);
      await OnAfterMovingAsync(showAxes: false);
      _inMirroring = false;
    }
    
    public event EventHandler<EditableMeshRenderer> EditedChanged;
    public event EventHandler<CurveRenderer> SelectedCurveChanged;
    #endregion
    #region Min Interface Elements
    public event EventHandler<EditableMeshRenderer> Manipulated;
    public event EventHandler<EditableMeshRenderer> AfterManipulated;

    /// <summary>
    /// Decides on mouse press what the gesture will do. The return value tells the caller which
    /// medium was grabbed: Point keeps the press for content editing, Nothing ends it, and base
    /// handling moves the view or mesh.
    /// </summary>
    public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
    {
      _manipulated = false;
      _deletedAnything = false;
      // With SelectByClick on, a left click only announces selection and claims the press for the
      // renderer.
      if(source.IsLeftMouseButtonClicked && SelectByClick.Value)
      {
        await SelectedByClick.InvokeAsync(this);
        return EHitMedium.Renderer;
      }
      CurveRenderer curve = SelectedCurve;
      PointRenderer p = SelectedPoint;
      PointRenderer p2 = null;
      OnToothObject m = Target.EditingMode.Value;
      // A null mode (translation and rotation) touches no point or curve: the grab goes to the
      // base class, as in NoContact.
      OnToothObject.EKind kind = m?.Kind ?? OnToothObject.EKind.NoContact;
      if(kind == OnToothObject.EKind.NoEdit) return EHitMedium.Nothing;
      // Left click in an editing mode. A hovered point starts a drag that MouseGrabMoveAsync
      // carries out; otherwise the mode kind decides what to create.
      if(source.IsLeftMouseButtonClicked && kind != OnToothObject.EKind.NoContact)
      {
        if(p != null)
        {
          // BeforeContentsChanged here is matched by AfterContentsChanged in
          // MouseGrabReleasedAsync, whenever a point is still selected on release.
          BeforeContentsChanged?.Invoke(this, curve is null ? EChange.MovedPoint : EChange.MovedPolylinePoint);
          return EHitMedium.Point;
        }
        switch (kind)
        {
          case OnToothObject.EKind.Vector:
          {
            string nm = m.Name;
            Windows.UI.Color col = m.Color.ToColor().GetValueOrDefault();
            // The vector points along screen -Z mapped into object space, and clicking again with
            // the same mode name overwrites the direction.
            Vector3 v = Vector3.TransformNormal(-Vector3.UnitZ, FromScreenToObject).PatchedNormalize();
            lock (_lockG)
            {
              bool handled = false;
              foreach(MeshVector r in _vectors)
              {
                if(string.Equals(r.Name.Value, nm, StringComparison.OrdinalIgnoreCase))
                {
                  r.Set(v);
                  handled = true;
                  break;
                }
              }
              if(handled == false)
              {
                MeshVector r = new();
                r.Name.Set(nm);
                r.Color = new Color4(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f, col.A / 255.0f);
                r.Set(v);
                _vectors.Add(r);
                AddToLegendNoWait(m);
              }
            }
            Edited.Set(true);
            Target.RequestUpdate();
          }
            break;
          case OnToothObject.EKind.Point:
          case OnToothObject.EKind.Gum:
          case OnToothObject.EKind.MandibularDensity:
          case OnToothObject.EKind.RootPivot:
          case OnToothObject.EKind.OcclusionAssistant:
            // (_points.Count & 1) == 1 is the OddEven value the new point will get. With 3 points
            // it lands at index 3, which is odd. The hit must also belong to this renderer or to
            // no specific projection.
            if(
              m.PassRestrictions(source.HitTestResult, (_points.Count & 1) == 1) &&
              (this == source.HitTestResult?.OriginalProjection || source.HitTestResult?.OriginalProjection is null)
            )
            {
              switch (kind)
              {
                case OnToothObject.EKind.Gum:
                  await AddPointAsync(kind, source.HitTestResult, m.Name, styleOverrideSuffix: m.StyleOverrideSuffix);
                  break;
                case OnToothObject.EKind.MandibularDensity:
                {
                  HitTestResult h = GetFirstHit();
                  HitTestResult h2 = GetSecondHit();
                  // Adds the first and second surface hits along the click ray as a pair, when
                  // both exist and differ. The second point's parity check uses (_points.Count &
                  // 1) == 0: with 2 points the pair lands at indices 2 and 3. The first point of
                  // the pair becomes selected.
                  if(h is not null && h2 is not null && m.PassRestrictions(h2, (_points.Count & 1) == 0) && (h.PointObjectSpace - h2.PointObjectSpace).IsZero() == false)
                  {
                    PointRenderer first = await AddPointAsync(kind, h, string.Empty);
                    await AddPointAsync(kind, h2, string.Empty);
                    await SetSelectedPointAsync(first);
                  }
                }
                  break;
                case OnToothObject.EKind.OcclusionAssistant:
                {
                  HitTestResult h = GetFirstHit();
                  if(h is null) break;
                  try
                  {
                    // NeedsAreaTests reports true only during this GPU hit test over a region of
                    // size 5, and the finally resets it even if the test throws.
                    _needsAreaTests = true;
                    Target.HitTestOnGPU(source, [this], regionSize: 5);
                  }
                  finally
                  {
                    _needsAreaTests = false;
                  }

                  HitTestResult t = source.HitTestResult;
                  if(t is null) break;
                  // Starts just inside the surface and casts a ray against the averaged normal to
                  // find the opposite wall. A hit at (0,0,10) with normal (0,0,1) starts at
                  // (0,0,9.99) and casts towards (0,0,-1).
                  Vector3 elevated = t.PointObjectSpace;
                  Vector3 dirt = t.AverageObjectNormal.PatchedNormalize();
                  const float HitSurfaceEmbed = 0.01f;
                  elevated -= dirt * HitSurfaceEmbed;
                  Target.RayHit(this, new Ray(elevated, -dirt));
                  HitTestResult h2 = GetFirstHit();
                  if(
                    h2 is not null &&
                    m.PassRestrictions(h2, (_points.Count & 1) == 0) &&
                    (h.PointObjectSpace - h2.PointObjectSpace).IsZero() == false
                  )
                  {
                    PointRenderer first = await AddPointAsync(kind, h, string.Empty);
                    await AddPointAsync(kind, h2, string.Empty);
                    await SetSelectedPointAsync(first);
                  }
                }
                  break;
                case OnToothObject.EKind.Point:
                  await AddPointAsync(kind, source.HitTestResult, m.Name);
                  break;
              }
            }
            break;
          case OnToothObject.EKind.PolylineOpen:
          case OnToothObject.EKind.PolylineClosed:
          case OnToothObject.EKind.Polyline:
          {
            // Polyline kinds reuse the curve whose name matches the mode, ignoring case, and need
            // a surface hit to add a point.
            HitTestResult h1 = GetFirstHit();
            if(h1 is null) break;
            CurveRenderer selectedByC = null;
            lock (_lockG)
            {
              foreach(CurveRenderer x in _curves)
              {
                if(string.Equals(x.Name, m.Name, StringComparison.OrdinalIgnoreCase) == false) continue;
                selectedByC = x;
                break;
              }
            }
            if(selectedByC is null && kind == OnToothObject.EKind.Polyline)
            {
              // find last polyline, and continue it if it is still open
              lock (_lockG)
              {
                // Generic Polyline mode continues the last curve only while it has fewer than 3
                // points; otherwise a new curve is started.
                selectedByC = _curves.LastOrDefault();
              }
              if(
                selectedByC is not null &&
                selectedByC.GetOriginalPoints().Count >= 3
              )
              {
                selectedByC = null;
              }
              D3DApp.RemovePopup(ref _messageID);
              // The prompt is shown when starting a curve or continuing one with fewer than 2
              // points. A resource named after the base key plus "_" and the mode name replaces
              // the base text when it exists.
              if(selectedByC is null || selectedByC.GetOriginalPoints().Count < 2)
              {
                string nm = m.Name;
                string baseKey = "Interaction_Poly_ThreePointsAwaited";
                string str = Dental.Utils.Resources.GetString(baseKey);
                string testKey = baseKey + "_" + nm;
                if(Dental.Utils.Resources.HasString(testKey))
                {
                  str = Dental.Utils.Resources.GetString(testKey);
                }
                _messageID = D3DApp.AddPopup(str, 30000);
              }
            }
            await SetSelectedCurveAsync(selectedByC);
            if(selectedByC is null)
            {
              // AddCurveAsync(list, closure) also selects the new curve. The other path does not
              // select, so selection falls back to the last curve.
              if(kind == OnToothObject.EKind.Polyline)
              {
                await AddCurveAsync(new List<Vector3>(), m.PolylineClosure);
              }
              else
              {
                CurveRenderer newC = new(Target) { CurrentToolObject = eToolObject.CurveConnection };
                bool closed = m.PolylineClosure;
                // The Open and Closed kinds override the mode's own closure setting.
                if(kind == OnToothObject.EKind.PolylineOpen) closed = false;
                if(kind == OnToothObject.EKind.PolylineClosed) closed = true;
                await ContinueCurveInitializationAsync(newC, m.Name, closed);
              }
            }
            CurveRenderer selectedC;
            lock (_lockG)
            {
              selectedC = SelectedCurve ?? _curves.Last();
            }
            PointRenderer added = await selectedC.AddPointAsync(h1);
            await SetSelectedPointAsync(added);
            // After the third point of a generic polyline, the mode switches to Polyline2, where
            // later clicks extend the selected curve.
            if(kind == OnToothObject.EKind.Polyline && selectedC.GetOriginalPoints().Count == 3)
            {
              await Target.EditingMode.SetAsync(new OnToothObject("ContinuePolylineEditing") { Kind = OnToothObject.EKind.Polyline2 });
            }
            Edited.Set(true);
          }
            break;
          case OnToothObject.EKind.FixObject:
          {
            // Selects the visible curve that was hit directly or whose child was hit; the
            // selection is cleared first, so a click elsewhere leaves nothing selected.
            RendererBase hit = source?.HitTestResult?.OriginalProjection;
            RendererBase par = hit?.Parent;
            List<CurveRenderer> crs;
            lock (_lockG)
            {
              crs = _curves.ToList();
            }
            await SetSelectedCurveAsync(null);
            foreach(CurveRenderer cr in crs)
            {
              if(cr.IsVisible == false || (cr != hit && cr != par)) continue;
              await SetSelectedCurveAsync(cr);
            }
          }
            break;
          case OnToothObject.EKind.Polyline2:
          {
            HitTestResult h = GetFirstHit();
            if(h is null) break;
            CurveRenderer selected;
            lock (_lockG)
            {
              selected = SelectedCurve;
            }
            // With a curve selected, the click appends to it; otherwise it adds a standalone point
            // under the same parity and renderer checks as point modes.
            if(selected is not null)
            {
              BeforeContentsChanged?.Invoke(this, EChange.AddedPolylinePoint);
              PointRenderer added = await selected.AddPointAsync(h);
              await SetSelectedPointAsync(added);
              AfterContentsChanged?.Invoke(this, EChange.AddedPolylinePoint);
            }
            else
            {
              if(
                m.PassRestrictions(source.HitTestResult, (_points.Count & 1) == 1) == false ||
                (this != source.HitTestResult?.OriginalProjection && source.HitTestResult?.OriginalProjection is not null)
              )
              {
                return EHitMedium.Nothing;
              }
              // Follows the PointObject chain to its last definition, whose name and style suffix
              // are used for the new point.
              OnToothObject pointDef = m;
              while(pointDef.PointObject is not null) pointDef = pointDef.PointObject;
              BeforeContentsChanged?.Invoke(this, EChange.AddedPoint);
              await AddPointAsync(kind, source.HitTestResult, pointDef.Name, pointDef.StyleOverrideSuffix);
              AfterContentsChanged?.Invoke(this, EChange.AddedPoint);
            }
            Edited.Set(true);
          }
            break;
        }
        return EHitMedium.Point;
      }
      else if(source.IsRightMouseButtonClicked && kind != OnToothObject.EKind.NoContact && kind != OnToothObject.EKind.RootPivot)
      {
        // In Vector mode, the vector named after the mode is removed, and the press always ends
        // here.
        if(m.Kind == OnToothObject.EKind.Vector)
        {
          string nm = m.Name;
          lock (_lockG)
          {
            for(int i = 0; i < _vectors.Count; i++)
            {
              if(string.Equals(_vectors[i].Name.Value, nm, StringComparison.OrdinalIgnoreCase))
              {
                Edited.Set(true);
                _vectors.RemoveAt(i);
                DeleteFromLegendNoWait(nm);
                break;
              }
            }
          }
          return EHitMedium.Nothing;
        }
        // With PolylineSelect or Ctrl held, a surface hit removes the whole selected curve.
        // Without a selected curve nothing happens and the press ends.
        if(m.Kind == OnToothObject.EKind.PolylineSelect || source.IsCtrlPressed)
        {
          HitTestResult h = GetFirstHit();
          if(h is not null)
          {
            CurveRenderer curve1;
            lock (_lockG)
            {
              curve1 = SelectedCurve;
            }
            if(curve1 is null)
            {
              return EHitMedium.Nothing;
            }
            BeforeContentsChanged?.Invoke(this, EChange.RemovedPolyline);

            await RemoveCurveAsync(c => c == curve1);

            AfterContentsChanged?.Invoke(this, EChange.RemovedPolyline);
            Edited.Set(true);
            _deletedAnything = true;
            return EHitMedium.Nothing;
          }
        }
        if(p is null)
        {
          // no point was selected, allow right mouse click to rotate view
          return await base.MouseGrabStartAsync(source);
        }
        // First removes the hovered point from every curve that contains it. A curve left with
        // points becomes selected; an emptied curve leaves the list and is later removed from the
        // legend and disposed.
        bool removedCurve = false;
        CurveRenderer[] cs;
        lock (_lockG)
        {
          cs = _curves.ToArray();
        }
        CurveRenderer chosenC = null;
        foreach(CurveRenderer r in cs)
        {
          if(r.HasPoint(p) == false) continue;
          BeforeContentsChanged?.Invoke(this, EChange.RemovedPolylinePoint);

          await r.RemovePointAsync(p);

          AfterContentsChanged?.Invoke(this, EChange.RemovedPolylinePoint);
          if(r.Count != 0)
          {
            await SetSelectedCurveAsync(r);
          }
          else
          {
            // remove curves that became empty
            chosenC = r;
            lock (_lockG)
            {
              _curves.Remove(r);
            }
          }
          Edited.Set(true);
          removedCurve = true;
        }
        lock (_lockG)
        {
          if(removedCurve == false)
          {
            // A standalone point is removed by index. In paired modes its partner goes too,
            // because the index is rounded down to even and the element there is removed. With
            // [A,B,C,D] and D removed, C goes; with C removed, D moves to index 2 and goes.
            int idx = _points.IndexOf(p);
            if(idx != -1)
            {
              BeforeContentsChanged?.Invoke(this, EChange.RemovedPoint);
              _points.RemoveAt(idx);
              if(kind == OnToothObject.EKind.MandibularDensity || kind == OnToothObject.EKind.OcclusionAssistant)
              {
                if((idx & 1) == 1) idx--;
                if(idx < _points.Count)
                {
                  p2 = _points[idx];
                  _points.RemoveAt(idx);
                }
              }
              AfterContentsChanged?.Invoke(this, EChange.RemovedPoint);
              Edited.Set(true);
            }
          }
          // Parity is recomputed after any removal so that pairs stay aligned.
          UpdateOddEven();
        }
        // The content event is raised here only for standalone point removal; _contentChanged
        // makes the release raise manipulation-ended.
        if(removedCurve == false)
        {
	        await TriggerMeshContentChangedAsync(induced: false);
          _contentChanged = true;
        }
        if(chosenC is not null)
        {
          await DeleteFromLegendAsync(chosenC);
          await SetSelectedCurveAsync(null);
        }
        if(p2 is not null) await DeleteFromLegendAsync(p2);
        // DeleteFromLegendAsync disposes the point after its legend entry is gone, so the
        // selection is cleared afterwards.
        p.SetModificationMessageVisibility(true);
        await DeleteFromLegendAsync(p);
        await SetSelectedPointAsync(null);
        RequestUpdate();
        _deletedAnything = true;
        return EHitMedium.Nothing;
      }
      return await base.MouseGrabStartAsync(source);
    }
    /// <summary>
    /// Carries out a drag. Once the press has deleted something, the press is consumed. A left drag
    /// re-hit-tests on the GPU against this mesh and moves the selected point when the hit passes
    /// the restrictions for that point's own parity.
    /// </summary>
    public override async Task<bool> MouseGrabMoveAsync(InteractionSource source)
    {
      OnToothObject m = Target.EditingMode.Value;
      OnToothObject.EKind kind = m?.Kind ?? OnToothObject.EKind.NoContact;
      if(kind == OnToothObject.EKind.NoEdit) return false;
      if(_deletedAnything)
      {
        return true; // no further operation for this mouse button press
      }
      PointRenderer p = SelectedPoint;
      if(source.IsLeftMouseButtonClicked && kind != OnToothObject.EKind.NoContact)
      {
        Target.HitTestOnGPU(source, [this]);
        HitTestResult h = GetFirstHit();
        if(h is null || p is null) return true;
        bool moved = m.PassRestrictions(h, p.OddEven);
        if(moved)
        {
          moved = await p.SetSpherePositionAsync(h);
        }
        if(moved)
        {
          Edited.Set(true);
          // lastOne is forwarded from the input source so listeners can tell the final move of a
          // drag from intermediate ones.
          await TriggerMeshContentChangedAsync(induced: false, lastOne: source.LastOne);
          _contentChanged = true;
          RequestUpdate();
        }
        return true;
      }
      else if(source.IsRightMouseButtonClicked && kind != OnToothObject.EKind.NoContact)
      {
        // A right drag is consumed only while a point or curve is hovered; it does not move
        // anything.
        return p != null || SelectedCurve != null;
      }
      // Other drags go to the base class, and a successful base move marks the press as a
      // manipulation and raises both Manipulated events.
      bool mouseGrabMove = await base.MouseGrabMoveAsync(source);
      if(mouseGrabMove)
      {
        _manipulated = true;
        Manipulated?.Invoke(this, this);
        await ManipulatedAsync.InvokeAsync(this);
      }
      return mouseGrabMove;
    }
    /// <summary>
    /// Runs base release handling first, then closes the change notifications opened at grab start.
    /// Manipulation-ended and AfterManipulated fire at most once per press.
    /// </summary>
    public override async Task MouseGrabReleasedAsync(InteractionSource source)
    {
      _deletedAnything = false;
      await base.MouseGrabReleasedAsync(source);
      PointRenderer p = SelectedPoint;
      CurveRenderer curve = SelectedCurve;
      if(p is not null) AfterContentsChanged?.Invoke(this, curve is null ? EChange.MovedPoint : EChange.MovedPolylinePoint);
      if(_contentChanged)
      {
        _contentChanged = false;
        await TriggerMeshContentManipulationEndedAsync(induced: false);
      }
      if(_manipulated == false) return;
      _manipulated = false;
      AfterManipulated?.Invoke(this, this);
    }
    /// <summary>
    /// Mirroring suppresses Manipulated so that a mirrored placement does not echo back as a user
    /// manipulation.
    /// </summary>
    public override async Task OnAfterMovingAsync(bool showAxes = true)
    {
      await base.OnAfterMovingAsync(showAxes);
      if(_inMirroring == false)
      {
        Manipulated?.Invoke(this, this);
        await ManipulatedAsync.InvokeAsync(this);
      }
    }
    public async Task LockWorldAsync()
    {
      // Bakes the world transform into the vertices so World becomes identity. Normals use the
      // matrix from GetNormalTransformation; an identity world returns at once.
      Matrix4x4 originalWorld = World;
      Matrix4x4 originalWorldIT = Vertex.GetNormalTransformation(originalWorld);
      if(originalWorld == Matrix4x4.Identity) return;

      World = Matrix4x4.Identity;
      for(int i = 0; i < Vertices.Length; i++)
      {
        Vertices[i] = Vertices[i].Transform(ref originalWorld, ref originalWorldIT);
      }
      UpdateVertexBuffer();
      await Tools.UploadMeshToCoreAsync(this);

      MeshVector[] vs;
      PointRenderer[] prs;
      CurveRenderer[] crs;
      // Vector directions are turned by the old world under the lock; points and curves are moved
      // outside it, because those calls are awaited.
      lock (_lockG)
      {
        vs = _vectors.ToArray();
        prs = _points.ToArray();
        crs = _curves.ToArray();

        foreach(MeshVector v in vs)
        {
          v.Set(Vector3.TransformNormal(v.Vector(), originalWorld));
        }
      }
      // Read after World was reset, so children receive the current visible transform as their
      // post-world.
      Matrix4x4 pre = VisibleWorld;
      foreach(PointRenderer r in prs)
      {
        await r.SetSpherePositionAsync(Vector3.Transform(r.SpherePosition, originalWorld));
        r.PostWorld = pre;
      }
      foreach(CurveRenderer c in crs)
      {
        await c.LockWorldAsync(originalWorld, pre);
      }
      Edited.Set(true);
      await TriggerMeshContentChangedAsync(induced: false);
      await TriggerMeshContentManipulationEndedAsync(induced: false);

      // capture a preview image of the mesh side
      if(Dental.Utils.Resources.AppModeProperty.Value == EAppMode.Outlines)
      {
        // In Outlines app mode, a 200 by 200 image of the mesh is written as a .png next to
        // DataPath, using the normalization matrix as world.
        eToolObject origCurToolObject = CurrentToolObject;
        Matrix4x4 origCurWorld = World;
        try
        {
          CurrentToolObject = eToolObject.Screenshot_SampleDentalMeshSide;
          World = GetNormalizationMatrix2D();
          string pre2 = Legacy.GetFilePathWithoutExtension(DataPath) + ".png";
          // The view scales by 3, then rotates by -90 degrees about Y and then by -90 degrees
          // about Z, applied in row-vector order.
          Matrix4x4 t = Matrix4x4.CreateScale(3) * Matrix4x4.CreateRotationY(-MathF.PI / 2) * Matrix4x4.CreateRotationZ(-MathF.PI / 2);
          D3DApplicationBase.ScreenshotSettings shot = new()
          {
            Width = 200,
            Height = 200,
            View = t,
            AdjustView = true,
          };
          shot.OnlyRenderers.Add(this);
          shot.AutoStyleRenderers = true;
          bool success;
          try
          {
            success = await Target.CaptureScreenshotsAsync(shot);
          }
          catch
          {
            success = false;
          }
          if(success)
          {
            var si = Target.ConsumeLastCapturedImage();
            await Dental.Utils.Graphics.ImageFormats.Instance.WriteBGRAImageAsync(si, pre2, supportsTransparency: false);
          }
          else
          {
            // When capture fails or throws, a 1 by 1 image built from four bytes is written at the
            // same path, so a .png is produced either way.
            var si = new Dental.Utils.Graphics.SoftwareImage4(new byte[4], 1, 1);
            await Dental.Utils.Graphics.ImageFormats.Instance.WriteBGRAImageAsync(si, pre2, supportsTransparency: false);
          }
        }
        finally
        {
          // restore from/to screenshot operation
          CurrentToolObject = origCurToolObject;
          // The finally puts back both the tool object and the world, even when writing the image
          // throws.
          World = origCurWorld;
        }
      }
    }
    #endregion

    #region Bussiness
    public async Task LockPointAsync(Vector3 p, bool setEdited = true)
    {
      // apply the negative point position in object space
      Transform(Matrix4x4.CreateTranslation(-p));
      // Translating by -p moves p to the origin: for p = (1,2,3) a vertex at (1,2,3) ends at
      // (0,0,0). The shifted mesh is then uploaded to the native object.
      await Tools.UploadMeshToCoreAsync(this);
      if(setEdited) Edited.Set(true);
    }
    public async Task<CurveRenderer> GetCurveAsync(string name, bool canGenerate = true)
    {
      lock (_lockG)
      {
        // Looks up the first curve by name, ignoring case. When it is missing and generation is
        // allowed, a new closed curve with that name is created and added.
        CurveRenderer r = _curves.Find(c => string.Compare(c.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        if(r is not null) return r;
        if(canGenerate == false) return null;
      }
      CurveRenderer c = new(Target)
      {
        CurrentToolObject = eToolObject.CurveConnection
      };
      return await ContinueCurveInitializationAsync(c, name, closed: true);
    }
    public CurveRenderer[] GetCurves(string name)
    {
      lock (_lockG)
      {
        // Returns every curve with the name, ignoring case, as a copy, so the caller may iterate
        // without holding the lock.
        return _curves.Where(c => string.Compare(c.Name, name, StringComparison.OrdinalIgnoreCase) == 0).ToArray();
      }
    }
    #endregion

    #region Xml Parsing Helpers
    public async Task ParseXMLAsync(XElement e, int number)
    {
      // Each child element is tried as a vector, a region, a point and then a curve. The first
      // parser that accepts it wins, and only elements no parser recognizes are logged.
      foreach(XElement subE in e.Elements())
      {
        if(AddVector(subE, number)) continue;
        if(AddRegion(subE, number)) continue;
        if(await AddPointAsync(subE, number)) continue;
        if(await AddCurveAsync(subE, number)) continue;
        RunningLog.Instance.WriteLine("EditableMeshRenderer: XML Parsing failed here:\r\n{0}", subE);
      }
    }
    /// <summary>
    /// Returns the points of the first closed Curve element named either gingiva line, ignoring
    /// case. A Point lacking X, Y or Z is skipped, and a value that does not convert becomes 0.
    /// With no such curve, the result is an empty array.
    /// </summary>
    public static Vector3[] ParseEquatorLine(XElement e, int number)
    {
      foreach(XElement curveE in e.Elements())
      {
        if(curveE.Name != "Curve") continue;
        bool closed = false;
        XElement closedE = curveE.Element("Closed");
        if(closedE != null)
        {
          closed = Conversions.AsBool(closedE.Value).GetValueOrDefault();
        }
        string name = string.Empty;
        XElement nameE = curveE.Element("Name");
        if(nameE != null)
        {
          name = nameE.Value;
        }
        List<Vector3> pts = new();
        foreach(XElement pointE in curveE.Elements("Point"))
        {
          XElement x = pointE.Element("X");
          XElement y = pointE.Element("Y");
          XElement z = pointE.Element("Z");
          if(x != null && y != null && z != null)
          {
            pts.Add(new Vector3(Conversions.AsFloat(x.Value).GetValueOrDefault(), Conversions.AsFloat(y.Value).GetValueOrDefault(), Conversions.AsFloat(z.Value).GetValueOrDefault()));
          }
        }
        if(closed && (string.Equals(name, GingivaLine1, StringComparison.OrdinalIgnoreCase) || string.Equals(name, GingivaLine2, StringComparison.OrdinalIgnoreCase)))
        {
          return pts.ToArray();
        }
      }
      return [];
    }
    /// <summary>
    /// Strikes every definition found in the XML from testSet, then drops the non-required rest.
    /// The result is true when all required definitions were present; the caller's list is changed
    /// in place.
    /// </summary>
    public static bool ValidateXML(XElement e, List<OnToothObject> testSet)
    {
      foreach(XElement subE in e.Elements())
      {
        if(ValidateVector(subE, testSet)) continue;
        if(ValidateRegion(subE, testSet)) continue;
        if(ValidatePoint(subE, testSet)) continue;
        ValidateCurve(subE, testSet);
      }
      testSet.RemoveAll(o => o.Required == false);
      return testSet.Any() == false;
    }
    /// <summary>
    /// Returns false only when the element is not a vector. A vector whose definition fails
    /// CheckConditions for the given number still returns true, so the element counts as consumed
    /// without being added.
    /// </summary>
    private bool AddVector(XElement e, int number)
    {
      MeshVector v = MeshVector.ParseXML(e);
      if(v is null) return false;
      OnToothObject m = OnToothObjects.Instance.Get(v.Name.Value);
      if(m is not null && m.CheckConditions(number) == false) return true;
      lock (_lockG)
      {
        _vectors.Add(v);
      }
      OnToothObject o = OnToothObjects.Instance.Get(v.Name.Value);
      if(o is not null) AddToLegendNoWait(o);
      return true;
    }
    private static bool ValidateVector(XElement e, List<OnToothObject> testSet)
    {
      MeshVector v = MeshVector.ParseXML(e);
      if(v is null) return false;
      OnToothObject m = OnToothObjects.Instance.Get(v.Name.Value);
      if(m is null) return true; // nothing to remove
      return testSet.Remove(m);
    }
    /// <summary>
    /// Same acceptance rules as AddVector, applied to regions.
    /// </summary>
    private bool AddRegion(XElement e, int number)
    {
      MeshRegion r = MeshRegion.ParseXML(e);
      if(r is null) return false;
      OnToothObject m = OnToothObjects.Instance.Get(r.Name.Value);
      if(m is not null && m.CheckConditions(number) == false) return true;
      lock (_lockG)
      {
        _regions.Add(r);
      }
      OnToothObject o = OnToothObjects.Instance.Get(r.Name.Value);
      if(o is not null) AddToLegendNoWait(o);
      return true;
    }
    private static bool ValidateRegion(XElement e, List<OnToothObject> testSet)
    {
      MeshRegion r = MeshRegion.ParseXML(e);
      if(r is null) return false;
      OnToothObject m = OnToothObjects.Instance.Get(r.Name.Value);
      if(m is null) return true; // nothing to remove
      return testSet.Remove(m);
    }
    /// <summary>
    /// Only hits on this renderer are used. When multiples are not allowed, an existing point of
    /// the same name is moved to the hit instead of a new one being created; RootPivot never
    /// creates a new point, it can only move one.
    /// </summary>
    private async Task<PointRenderer> AddPointAsync(OnToothObject.EKind kind, HitTestResult h, string name, string styleOverrideSuffix = null)
    {
      if(this == h.Renderer)
      {
        PointRenderer pr = null;
        if(AllowsMultiple(styleOverrideSuffix) == false && AllowsMultipleOrNull(name) == false)
        {
          lock (_lockG)
          {
            pr = _points.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); // edit
          }
        }
        if(pr is not null)
        {
          await pr.SetSpherePositionAsync(h.PointObjectSpace);
          RequestUpdate();
          Edited.Set(true);
          await TriggerMeshContentChangedAsync(induced: false);
          _contentChanged = true;
          return pr;
        }

        if(kind == OnToothObject.EKind.RootPivot) return null;
        pr = new PointRenderer(this, h, Target)
        {
          CurrentToolObject = eToolObject.PointConnection,
          Name = name
        };
        string iName = PointInfoToSet.Value;
        // The mapping is registered before the empty check, so it is called for every new clicked
        // point.
        StyleManager.Instance.AddGroupInfoMapping(iName);
        if(string.IsNullOrEmpty(iName) == false)
        {
          await pr.Info.SetAsync(iName);
        }
        // The new point is selected after it joins the list and the content event has fired.
        await AddPointAsync(pr, styleOverrideSuffix);
        await TriggerMeshContentChangedAsync(induced: false);
        await SetSelectedPointAsync(pr);
        _contentChanged = true;
        return pr;
      }
      return null;
    }
    /// <summary>
    /// Parses a new point renderer from a given string.
    /// </summary>
    public async Task<bool> AddPointAsync(string s)
    {
      // Null or empty input gives false; XElement.Parse throws on malformed XML.
      bool status = !string.IsNullOrEmpty(s);
      if(status) status = await AddPointAsync(XElement.Parse(s));
      return status;
    }
    public async Task<bool> AddPointsAsync(string s)
    {
      // Stops at the first element that is not a point and returns false; points added before it
      // stay.
      if(string.IsNullOrEmpty(s)) return false;
      XElement e = XElement.Parse(s);
      foreach(XElement ee in e.Elements())
      {
        if(await AddPointAsync(ee) == false) return false;
      }
      return true;
    }
    private async Task AddPointAsync(PointRenderer p, string styleOverrideSuffix = null, bool isNew = true, bool skipIfSet = false, bool setEdited = true)
    {
      // The child style name extends the renderer's CustomStyleName with "Point". With skipIfSet,
      // a suffix already on the point, such as one loaded from XML, is kept; otherwise the
      // explicit suffix or ChildrenStyleOverrideSuffix is used.
      string cn = CustomStyleName;

      p.TooltipVisible = false;
      p.CustomStyleName = string.IsNullOrEmpty(cn) ? null : cn + "Point";
      if(skipIfSet == false || string.IsNullOrEmpty(p.StyleOverrideSuffix))
      {
        p.StyleOverrideSuffix = string.IsNullOrEmpty(styleOverrideSuffix) ? ChildrenStyleOverrideSuffix : styleOverrideSuffix;
      }

      // Children are styled as grabbable, with visibility following ElementsVisible.
      await p.RefreshToStyle(new(ElementsVisible) { CanGrab = true });
      await ContinuePointInitializationAsync(p, isNew, setEdited);
    }
    private async Task SetupCurveAsync(CurveRenderer c)
    {
      // Curves get the CustomStyleName plus "Curve" and always take ChildrenStyleOverrideSuffix.
      string cn = CustomStyleName;

      c.TooltipVisible = false;
      c.CustomStyleName = string.IsNullOrEmpty(cn) ? null : cn + "Curve";
      c.StyleOverrideSuffix = ChildrenStyleOverrideSuffix;

      await c.RefreshToStyle(new(ElementsVisible) { CanGrab = true });
    }
    public async Task<bool> AddPointAsync(XElement e)
    {
      PointRenderer p = await PointRenderer.ParseXMLAsync(this, Target, e);
      if(p is null) return false;
      // Points loaded from XML do not mark the renderer as Edited.
      await AddPointAsync(p, skipIfSet: true, setEdited: false);
      return true;
    }
    public async Task<bool> AddPointAsync(XElement e, int number)
    {
      PointRenderer p = await PointRenderer.ParseXMLAsync(this, Target, e);
      if(p is null) return false;
      OnToothObject m = OnToothObjects.Instance.Get(p.Name);
      // A parsed point excluded by its definition's conditions is disposed, and true is returned
      // so parsing moves on.
      if(m is not null && m.CheckConditions(number) == false)
      {
        await p.DisposeAsync();
        return true;
      }
      await AddPointAsync(p, skipIfSet: true, setEdited: false);
      return true;
    }
    private static bool ValidatePoint(XElement e, List<OnToothObject> testSet)
    {
      string name = PointRenderer.ValidateXML(e);
      if(string.IsNullOrEmpty(name)) return false;
      OnToothObject m = OnToothObjects.Instance.Get(name);
      if(m is null) return true; // nothing to remove
      return testSet.Remove(m);
    }
    private async Task<bool> AddCurveAsync(XElement e, int number)
    {
      // Mirrors the point variant: an excluded curve is disposed, and an accepted one is added
      // without marking Edited.
      CurveRenderer c = await CurveRenderer.ParseXMLAsync(this, Target, e);
      if(c is null) return false;
      OnToothObject m = OnToothObjects.Instance.Get(c.Name);
      if(m is not null && m.CheckConditions(number) == false)
      {
        await c.DisposeAsync();
        return true;
      }
      await AddCurveAsync(c, setEdited: false);
      return true;
    }
    private static bool ValidateCurve(XElement e, List<OnToothObject> testSet)
    {
      string name = CurveRenderer.ValidateXML(e);
      if(string.IsNullOrEmpty(name)) return false;
      OnToothObject m = OnToothObjects.Instance.Get(name);
      if(m is null) return true; // nothing to remove
      return testSet.Remove(m);
    }
    #endregion

    #region Higher Levels
    /// <summary>
    /// Adds a PointRenderer at given position.
    /// </summary>
    public async Task<PointRenderer> AddPointAsync(Vector3 pt, string name = null, string styleOverrideSuffix = null, string modificationMessageTemplate = null, Action modificationAction = null)
    {
      // The name is applied before the point joins the list, so the same-name replacement in
      // ContinuePointInitializationAsync sees it.
      PointRenderer p = await PointRenderer.GenerateAsync(this, Target, pt);
      if(string.IsNullOrEmpty(name) == false) p.Name = name;
      if(p is null) return null;
      await AddPointAsync(p, styleOverrideSuffix);
      p.ModificationMessageTemplate = modificationMessageTemplate;
      p.ModificationAction = modificationAction;
      return p;
    }
    /// <summary>
    /// Re-applies name, style and modification handling to the PointRenderer at the given position.
    /// </summary>
    public async Task<PointRenderer> AssignPointAsync(Vector3 pt, string name = null, string styleOverrideSuffix = null, string modificationMessageTemplate = null, Action modificationAction = null)
    {
      // Finds a point by exact position equality, optionally filtered by name, and re-applies
      // name, style and legend with isNew false, so it is not added a second time.
      PointRenderer p;
      lock (_lockG)
      {
        p = _points.FirstOrDefault(r => r.SpherePosition.Equals(pt) && (string.IsNullOrEmpty(name) || string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)));
      }
      if(p is null) return null;
      if(string.IsNullOrEmpty(name) == false) p.Name = name;
      await AddPointAsync(p, styleOverrideSuffix, isNew: false);
      p.ModificationMessageTemplate = modificationMessageTemplate;
      p.ModificationAction = modificationAction;
      return p;
    }
    public async Task<List<PointRenderer>> AssignPointsAsync(string name = null, string styleOverrideSuffix = null, string modificationMessageTemplate = null, Action modificationAction = null)
    {
      // With an empty name, every point is re-initialized; otherwise only points with that name,
      // ignoring case.
      List<PointRenderer> ps = new();
      lock (_lockG)
      {
        ps.AddRange(_points.Where(r => string.IsNullOrEmpty(name) || string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)));
      }
      foreach(PointRenderer p in ps)
      {
        if(string.IsNullOrEmpty(name) == false) p.Name = name;
        await AddPointAsync(p, styleOverrideSuffix, isNew: false);
        p.ModificationMessageTemplate = modificationMessageTemplate;
        p.ModificationAction = modificationAction;
      }
      return ps;
    }
    private async Task RemovePointsAsync(Func<PointRenderer, bool> criteria)
    {
      // Removed points leave the legend and are disposed outside the lock; Edited is set even when
      // nothing matched.
      List<PointRenderer> removed = new();
      lock (_lockG)
      {
        removed.AddRange(_points.Where(criteria));
        _points.RemoveAll(p => criteria(p));
        UpdateOddEven();
        Edited.Set(true);
      }
      foreach(PointRenderer p in removed) await DeleteFromLegendAsync(p);
      await TriggerMeshContentChangedAsync(induced: false);
    }
    public Task RemovePointAsync(Vector3 pt, string name = null)
    {
      return RemovePointsAsync(p => p.SpherePosition.Equals(pt) && (string.IsNullOrEmpty(name) || string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)));
    }
    public Task RemovePointsAsync(string name = null)
    {
      return RemovePointsAsync(p => string.IsNullOrEmpty(name) || string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private async Task RemoveCurveAsync(Func<CurveRenderer, bool> criteria)
    {
      // Besides dropping matching curves, a matching selected curve is cleared directly, without
      // hover reset or selection events.
      List<CurveRenderer> removed = new();
      lock (_lockG)
      {
        removed.AddRange(_curves.Where(criteria));
        _curves.RemoveAll(c => criteria(c));
        if(_selectedCurve is not null && criteria(_selectedCurve)) _selectedCurve = null;
        UpdateOddEven();
        Edited.Set(true);
      }
      foreach(CurveRenderer r in removed) await DeleteFromLegendAsync(r);
      await TriggerMeshContentChangedAsync(induced: false);
    }
    public Task RemoveCurvesAsync(string name = null)
    {
      return RemoveCurveAsync(p => string.IsNullOrEmpty(name) || string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
    /// <summary>
    /// Adds a CurveRenderer at given positions.
    /// </summary>
    public async Task<CurveRenderer> AddCurveAsync(IList<Vector3> pts, bool closed, string info = null)
    {
      // Brackets the creation with AddedPolyline notifications; when generation returns null, the
      // method returns before AfterContentsChanged.
      BeforeContentsChanged?.Invoke(this, EChange.AddedPolyline);

      string cn = CustomStyleName;
      CurveRenderer c = await CurveRenderer.GenerateAsync(this, Target, pts, closed, string.IsNullOrEmpty(cn) ? null : cn + "Curve", info);
      if(c is null) return null;
      await ContinueCurveInitializationAsync(c);

      AfterContentsChanged?.Invoke(this, EChange.AddedPolyline);
      return c;
    }
    #endregion

    #region Helper/Accessors
    public List<Vector3> GetPoints(string name = null)
    {
      lock (_lockG)
      {
        // Returns a copy of sphere positions, for all points or for those with the name, ignoring
        // case.
        return string.IsNullOrEmpty(name) ? _points.Select(r => r.SpherePosition).ToList() : _points.Where(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)).Select(r => r.SpherePosition).ToList();
      }
    }
    public List<PointInfo> GetPointInfos(string name = null)
    {
      lock (_lockG)
      {
        return string.IsNullOrEmpty(name) ? _points.Select(p => new PointInfo(p.SpherePosition, p.Info.Value)).ToList() : _points.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Select(p => new PointInfo(p.SpherePosition, p.Info.Value)).ToList();
      }
    }
    public List<Tuple<string, Vector3>> GetPointsWithNames()
    {
      lock (_lockG)
      {
        return _points.Select(r => new Tuple<string, Vector3>(r.Name, r.SpherePosition)).ToList();
      }
    }
    public List<CurveInfo> GetCurveInfos()
    {
      lock (_lockG)
      {
        // Each CurveInfo carries tick distance, closure, info and a copy of the curve's original
        // points.
        return _curves.Select(c =>
        {
          CurveInfo ci = new(c.TickDistance.Value, c.Closed.Value, c.Info.Value);
          ci.Points.AddRange(c.GetOriginalPoints());
          return ci;
        }).ToList();
      }
    }
    #endregion

    #region Internal Initialization Routines
    public async Task AddCurveAsync(OnToothObject def, IEnumerable<Vector3> pts)
    {
      // Builds a curve named after the definition, closed only for PolylineClosed. The points are
      // appended in order and the last one added becomes selected, or null when pts is empty.
      CurveRenderer c = new(Target) { CurrentToolObject = eToolObject.CurveConnection };
      await ContinueCurveInitializationAsync(c, def.Name, closed: def.Kind == OnToothObject.EKind.PolylineClosed);
      await SetSelectedCurveAsync(c);
      PointRenderer p = null;
      foreach(Vector3 pt in pts) p = await c.AddPointAsync(pt, true);
      await SetSelectedPointAsync(p);
      Edited.Set(true);
    }

    private async Task ContinuePointInitializationAsync(PointRenderer newP, bool isNew, bool setEdited = true)
    {
      if(isNew)
      {
        // New points are initialized and linked as children of this renderer; existing points skip
        // both steps.
        newP.Initialize();
        // link sphere and whole system
        Link(this, newP);
      }

      // Replaced points are collected here and removed from the legend and disposed after the lock
      // is released.
      List<PointRenderer> toDispose = new(); // avoid async call within lock
      lock (_lockG)
      {
        if(isNew)
        {
          string nm = newP.Name;
          if(AllowsMultiple(newP.StyleOverrideSuffix) == false && AllowsMultipleOrNull(nm) == false)
          {
            // replace any existing point of the same name
            toDispose.AddRange(_points.Where(p => string.Equals(p.Name, nm, StringComparison.OrdinalIgnoreCase)));
            _points.RemoveAll(p => string.Equals(p.Name, nm, StringComparison.OrdinalIgnoreCase));
          }
          _points.Add(newP);
        }
        // Parity is refreshed even when nothing was added, which keeps OddEven right after
        // renaming.
        UpdateOddEven();
        if(setEdited) Edited.Set(true);
      }
      // colorize the object based on its definition
      OnToothObject m = OnToothObjects.Instance.Get(newP.Name);
      // A known definition gives the point its forced color and a legend entry.
      if(m is not null)
      {
        Windows.UI.Color col = m.Color.ToColor().GetValueOrDefault();
        newP.ForcedDiffuseColor = new Color3(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f);
	      await AddToLegendAsync(m);
      }
      foreach(PointRenderer p in toDispose) await DeleteFromLegendAsync(p);
      await TriggerMeshContentChangedAsync(induced: false);
    }
    /// <summary>
    /// Index parity decides OddEven: points at indices 0 to 4 get false, true, false, true, false.
    /// Callers hold the lock.
    /// </summary>
    private void UpdateOddEven()
    {
      for(int i = 0;i < _points.Count;i++)
      {
        _points[i].OddEven = (i & 1) == 1;
      }
    }

    private async Task AddCurveAsync(CurveRenderer newC, bool setEdited = true)
    {
      // The new curve takes the renderer's current editability, thickness, tick distance and
      // native mesh handle before it joins the list.
      await SetupCurveAsync(newC);

      Link(this, newC);
      await newC.IsEditable.SetAsync(IsEditable.Value);
      newC.Thickness.Set(CurveThickness.Value);
      await newC.TickDistance.SetAsync(CurveTickDistance.Value);
      await newC.OnMeshAsync.SetAsync(CurrentDentalObject);

      lock (_lockG)
      {
        _curves.Add(newC);
      }
      // A known definition colors the curve and adds it to the legend, as for points.
      OnToothObject m = OnToothObjects.Instance.Get(newC.Name);
      if(m is not null)
      {
        Windows.UI.Color col = m.Color.ToColor().GetValueOrDefault();
        newC.ForcedDiffuseColor = new Color3(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f);
	      await AddToLegendAsync(m);
      }

      if(setEdited) Edited.Set(true);
    }
    private async Task<CurveRenderer> ContinueCurveInitializationAsync(CurveRenderer newC, string name, bool closed)
    {
      // Initializes and styles the curve before naming it, so the name is in place when
      // AddCurveAsync looks up the definition.
      await newC.InitializeAsync();
      newC.Initialize();
      await newC.RefreshToStyle(codeStyle: null);
      newC.Name = name;
      await newC.Closed.SetAsync(closed);
      await AddCurveAsync(newC);
      return newC;
    }
    /// <summary>
    /// Used for curves generated from point lists; it also selects the curve and raises the content
    /// event.
    /// </summary>
    private async Task ContinueCurveInitializationAsync(CurveRenderer newC) // set new curve into context
    {
      await AddCurveAsync(newC);
      await SetSelectedCurveAsync(newC);
      await TriggerMeshContentChangedAsync(induced: false);
    }
    #endregion

    #region Gingiva
    public async Task SetDeformationControlVerticesAsync(List<Vector3> controlPoints)
    {
      // Seeds a mesh region from a closed control polyline on the reference mesh. The projection
      // starts 1000 units behind the centroid along +Z, or -Z for a lower object; for points
      // (0,0,0) and (2,0,0) on an upper object the start is (1,0,-1000).
      eDentalObject src = ReferenceDentalObject;
      DentalMeshRenderer r = Target.GetRenderer<DentalMeshRenderer>(src);
      int numVertices = r.ExtVertices.Length;
      Vector3 projDir = Vector3.UnitZ;
      if(src.IsLower()) projDir *= -1;
      Vector3 cog = controlPoints.Aggregate(Vector3.Zero, (a, b) => a + b) / controlPoints.Count - 1000 * projDir;

      int? hitVertex = await new DispatchedParallelTaskS<int>(delegate (DispatchedParallelTaskS<int> t)
      {
        if(t.FailTaskIf(API.projectOnMesh((ulong)src, cog.ToArray(), projDir.ToArray(), out _, out float[] i), "projectDiscOnMesh", src) ||
          t.FailTaskIf(API.searchNearestVertex((ulong)src, i, out int nearest), "searchNearestVertex", src))
        {
          return;
        }
        t.SetTaskResult(nearest);
      },
        new[] { src }).WaitUntilFinishedAndGetResult();

      // Without a projected vertex, the middle vertex index serves as seed: 10000 vertices give
      // 5000.
      int insideVertex = hitVertex ?? (numVertices / 2);
      float[] ctrPointsSerial = controlPoints.CombineUniformIntoArray(Extensions2.ToArray);

      List<int> indices = await new DispatchedParallelTaskC<List<int>>(delegate (DispatchedParallelTaskC<List<int>> t)
      {
        using TemporaryDentalHandle t2 = new(t, eDentalObject.Polyline);
        List<int> insideVertices = new();
        int[] meshSegment2 = null;
        // The polyline is refined and the region around the seed is segmented. When that segment
        // holds at least half of the vertices, the invertMeshSegment result is used instead; any
        // failed call leaves the result null.
        if(t.FailTaskIf(API.setPolyline(t2.Cast, (ulong)src, ctrPointsSerial), "setPolyline", src) ||
           t.FailTaskIf(API.refinePolyline(t2.Cast, 0.5f), "refinePolyline", t2.Handle) ||
           t.FailTaskIf(API.segmentMeshRegion(t2.Cast, insideVertex, out int[] meshSegment), "segmentMeshRegion", t2.Handle) ||
           ((meshSegment.Length >= (numVertices / 2)) &&
            t.FailTaskIf(API.invertMeshSegment((ulong)src, meshSegment, out meshSegment2), "invertMeshSegment", src))
          )
        {
          return;
        }
        insideVertices.AddRange(meshSegment2 ?? meshSegment);
        t.SetTaskResult(insideVertices);
      },
        new[] { src }).WaitUntilFinishedAndGetResult();

      // A failed computation leaves an empty list rather than null.
      ControlIndices = indices ?? [];
    }
    public List<int> ControlIndices;
    public async Task ComputeGingivaLineAsync(eDentalObject gingivaMeshHandle)
    {
      // Prefers an existing GingivaLine2 curve and otherwise gets or creates the GingivaLine1
      // curve. A curve that already has points is left untouched.
      CurveRenderer curve = await GetCurveAsync(GingivaLine2, canGenerate: false);
      curve ??= await GetCurveAsync(GingivaLine1, canGenerate: true);
      if((curve.GetOriginalPoints()?.Count ?? 0) > 0)return;

      List<int> insideToothVertices = await ComputeGingivaIntersectionAsync(gingivaMeshHandle);
      if(insideToothVertices is null)return;

      // Outlines the gingiva vertices inside the tooth, then refines and simplifies them with the
      // shared tolerance.
      List<Vector3> meshOutline = await new DispatchedParallelTaskC<List<Vector3>>(delegate (DispatchedParallelTaskC<List<Vector3>> t)
      {
        using TemporaryDentalHandle t2 = new(t, eDentalObject.WorkLevel);
        if(t.FailTaskIf(API.computeMeshSegmentOutline((ulong)gingivaMeshHandle, insideToothVertices.ToArray(), SimplificationErr, t2.Cast), "computeMeshSegmentOutline", gingivaMeshHandle) ||
           t.FailTaskIf(API.refinePolyline(t2.Cast, SimplificationErr), "refinePolyline", t2.Handle) ||
           t.FailTaskIf(API.getSimplifiedRefinedPolyline(t2.Cast, out float[] outlinePoints, SimplificationErr), "getSimplifiedRefinedPolyline", t2.Handle))
        {
          return;
        }
        List<Vector3> outVertices = [];
        int i = 0;
        while(i < outlinePoints.Length)
        {
          // The native result is a flat x,y,z array, so [1,2,3,4,5,6] becomes (1,2,3) and (4,5,6).
          outVertices.Add(new Vector3(outlinePoints[i++], outlinePoints[i++], outlinePoints[i++]));
        }
        t.SetTaskResult(outVertices);
      },
        new[] { gingivaMeshHandle }).WaitUntilFinishedAndGetResult();
      if(meshOutline is null) return;

      // The outline is mapped back through the inverse of GetTransform before it becomes the
      // curve's points.
      Matrix4x4 t0 = GetTransform().InvertM();
      Extensions.TransformPolyline(meshOutline, t0);
      await curve.SetPointsAsync(meshOutline.ToArray());
    }
    public async Task<List<int>> ComputeGingivaIntersectionAsync(eDentalObject gingivaMeshHandle)
    {
      // Collides the gingiva with this mesh and keeps the entries of Indices1 whose matching
      // Weight1 is negative. Returns null when the collision was cancelled or produced no weights.
      Tools.CollisionResult cr = await Tools.CollideMeshes(gingivaMeshHandle, CurrentDentalObject, GetTransform(), cancellable: false);
      return cr.Cancelled ? null : (cr.Weight1 == null ? null : cr.Indices1.Where((t, i) => cr.Weight1[i] < 0).ToList());
    }

    /// <summary>
    /// (Editor-Operation for Gingiva. Do not call manually.)
    /// </summary>
    public async Task EnsureGingivaLineExistsAsync(bool enforce = false)
    {
      // Edited is captured first because GetCurveAsync may create a curve and set it. The early
      // returns put the previous value back.
      bool state = Edited.Value;
      CurveRenderer curve = await GetCurveAsync(GingivaLine2, canGenerate: false);
      curve ??= await GetCurveAsync(GingivaLine1, canGenerate: true);
      if(enforce == false && (curve.GetOriginalPoints()?.Count ?? 0) > 0)
      {
        Edited.Set(state);
        return;
      }

      switch (Dental.Utils.Resources.AppModeProperty.Value)
      {
        case EAppMode.Outlines:
        case EAppMode.Outlines_Coweb:
        case EAppMode.Outlines_NoGingivaLine:
          // suggest a gingiva line from the mesh itself
          eDentalObject before = CurrentDentalObject;
          // Uses the existing native object, or a temporary mesh that is destroyed again in the
          // finally together with the restored handle.
          eDentalObject mesh = before.IsNull() ? await Tools.CreateObjectAsync(eDentalObject.TypeTriangularMesh, true, true, false, null) : before;
          CurrentDentalObject = mesh;
          await Tools.UploadMeshToCoreAsync(this);
          try
          {
            Vector3[] ps = await SuggestGingivaLineAsync(mesh, Vector3.UnitZ);
            await curve.SetPointsAsync(ps);
          }
          finally
          {
            if(before != mesh)
            {
              CurrentDentalObject = before;
              await Tools.Destroy(mesh).WaitUntilFinishedAndReportStatusEx();
            }
          }
          break;
        default:
          // compute from the intersection with the gingiva
          if(Extensions.ExistsInSm(ReferenceDentalObject) == false)
          {
            // The default path needs the reference object to exist and returns otherwise.
            Edited.Set(state);
            return;
          }
          // The collideable gingiva is requested only when it differs from the one cached in
          // _lastGingivaObject, after the earlier one is released. The tooth mesh is requested on
          // each call and released afterwards.
          eDentalObject gingiva = ReferenceDentalObject;
          if(_lastGingivaObject != gingiva)
          {
            await DropGingivaComputationAsync();
            _lastGingivaObject = gingiva;
            await Tools.RequestCollideableMeshAsync(gingiva, 5f, 0f, true, false);
          }
          await Tools.RequestCollideableMeshAsync(CurrentDentalObject, 0.3f, 0f, true, false);
          await ComputeGingivaLineAsync(gingiva);
          await Tools.ReleaseCollideableMeshes([CurrentDentalObject]).WaitUntilFinished();
          break;
      }
    }
    private static Task<Vector3[]> SuggestGingivaLineAsync(eDentalObject mesh, Vector3 up)
    {
      // Binds an empty polyline to the mesh, lets suggestGingivaLine fill it from the up
      // direction, and reads the points back as float triples.
      return new DispatchedParallelTaskC<Vector3[]>(delegate (DispatchedParallelTaskC<Vector3[]> t)
      {
        using TemporaryDentalHandle t2 = new(t, eDentalObject.Polyline);
        if(t.FailTaskIf(API.setPolyline(t2.Cast, (ulong)mesh, []), "setPolyline", mesh) ||
           t.FailTaskIf(API.suggestGingivaLine((ulong)mesh, up.ToArray(), SimplificationErr, t2.Cast), "suggestGingivaLine", mesh) ||
           t.FailTaskIf(API.getPolyline(t2.Cast, out float[] outlinePoints), "getPolyline", t2.Handle)) return;
        t.SetTaskResult(outlinePoints.SplitByIntoArray(3, p => p.ToVector3()).ToArray());
      }, new[] { mesh }).WaitUntilFinishedAndGetResultEx();
    }
    /// <summary>
    /// Static, so the cached gingiva object is shared by all instances until
    /// DropGingivaComputationAsync releases it.
    /// </summary>
    private static eDentalObject? _lastGingivaObject;
    public static async Task DropGingivaComputationAsync()
    {
      if(_lastGingivaObject is null) return;
      await Tools.ReleaseCollideableMeshes([_lastGingivaObject.Value]).WaitUntilFinished();
      _lastGingivaObject = null;
    }

    /// <summary>
    /// Curve names used by the gingiva lookups, ParseEquatorLine and GetCurveAsync.
    /// </summary>
    public const string GingivaLine1 = "Equator";
    public const string GingivaLine2 = "Gingiva Line";
    public const string InsertionDirection = "Insertion Direction";
    public const string RootPivotPosition = "Root Pivot Point";
    #endregion

    #region Xml Volume Tests
    /// <summary>
    /// Passed to BeforeContentsChanged and AfterContentsChanged to describe the kind of edit.
    /// </summary>
    public enum EChange
    {
      AddedPoint,
      MovedPoint,
      RemovedPoint,
      RemovedPolyline,
      AddedPolylinePoint,
      MovedPolylinePoint,
      RemovedPolylinePoint,
      AddedPolyline,
      Task,
      Region,
      Configuration,
      CameraView,
    }
    public event EventHandler<EChange> BeforeContentsChanged, AfterContentsChanged;

    #region Saving/Exporting
    public System.Xml.Linq.XElement GenerateXML()
    {
      // Writes points, curves, regions and vectors in that order; ParseXMLAsync tries each element
      // against all four kinds, so the order does not affect loading.
      var e = new XElement(XMLTitle);
      foreach(PointRenderer r in _points)
      {
        e.Add(r.GenerateXML());
      }
      foreach(CurveRenderer r in _curves)
      {
        e.Add(r.GenerateXML());
      }
      foreach(MeshRegion r in _regions)
      {
        e.Add(r.GenerateXML());
      }
      foreach(MeshVector v in _vectors)
      {
        e.Add(v.GenerateXML());
      }
      return e;
    }
    public async Task SaveAsync(bool lockWorld = false)
    {
      // Returns without writing unless there are edits or a world lock was asked for, and unless
      // both file name and folder are set.
      if((Edited.Value || lockWorld) == false) return; // no change -> no need to save
      if(string.IsNullOrEmpty(_saveXMLAtFile)) return;
      if(_saveAtFolder is null) return;
      // XML is written before STL. Edited is cleared only when both writes succeed; a failure or
      // exception keeps it true and shows the failure popup.
      try
      {
        if(lockWorld) await LockWorldAsync();
        if(await SaveXMLAsync() == false)
        {
          Edited.Set(true);
          SetFailed(true);
          return; // don't set Edited.Set(false) here
        }
        if(await SaveSTLAsync() == false)
        {
          Edited.Set(true);
          SetFailed(true);
          return; // don't set Edited.Set(false) here
        }
        Edited.Set(false);
        SetFailed(false);
      }
      catch(Exception)
      {
        Edited.Set(true);
        SetFailed(true);
      }
    }
    private Task<bool> SaveXMLAsync()
    {
      return DataStorage.WriteFileAsync(_saveAtFolder, _saveXMLAtFile, GenerateXML().ToString());
    }
    private async Task<bool> SaveSTLAsync()
    {
      // Writes the mesh as STL, then re-uploads it to the native object when one exists.
      if(await Target.GeometryManager.Write(_saveSTLAtFile, this) == false) return false;
      if(CurrentDentalObject.IsNull() == false) await Tools.UploadMeshToCoreAsync(this);
      return true;
    }
    #endregion
    #region Loading/Importing
    public async Task CopyOfAsync(EditableMeshRenderer t, int number)
    {
      // Copies the source vertices into this mesh's array, then refreshes the GPU buffer and the
      // native object before copying the content.
      t.ExtVertices.CopyTo(ExtVertices, 0);
      UpdateVertexBuffer();
      await Tools.UploadMeshToCoreAsync(this);
      await CopyContentOfAsync(t, number);
    }
    public async Task CopyContentOfAsync(EditableMeshRenderer t, int number)
    {
      // Clears own content, snapshots the source lists under the source's lock, and rebuilds each
      // item through an XML round trip filtered by number. Edited ends false afterwards.
      await DisposeOnToothObjectsAsync();
      List<PointRenderer> prs;
      List<CurveRenderer> crs;
      List<MeshRegion> mrs;
      List<MeshVector> mvs;
      lock (t._lockG)
      {
        prs = t._points.ToList();
        crs = t._curves.ToList();
        mrs = t._regions.ToList();
        mvs = t._vectors.ToList();
      }
      foreach(PointRenderer r in prs)
      {
        await AddPointAsync(r.GenerateXML(), number);
      }
      foreach(CurveRenderer r in crs)
      {
        await AddCurveAsync(r.GenerateXML(), number);
      }
      foreach(MeshRegion r in mrs)
      {
        AddRegion(r.GenerateXML(), number);
      }
      foreach(MeshVector v in mvs)
      {
        AddVector(v.GenerateXML(), number);
      }
      Edited.Set(false);
    }
    #endregion

    #region Hovering Handling + Visualization
    /// <summary>
    /// Hover tracking. A directly hit point becomes the selected point with no curve; a hit on a
    /// curve or its child selects the curve and its selected point. Otherwise both are cleared
    /// before base handling.
    /// </summary>
    public override async Task MouseMoveAsync(InteractionSource source)
    {
      // In FixObject mode, hover and hide events are skipped, so the curve chosen by clicking
      // stays selected.
      if(Target.EditingModeKind.Value == OnToothObject.EKind.FixObject) return; // no move events in fix mode
      RendererBase hit = source?.HitTestResult?.OriginalProjection;
      RendererBase par = hit?.Parent;
      List<PointRenderer> prs;
      List<CurveRenderer> crs;
      lock (_lockG)
      {
        prs = _points.ToList();
        crs = _curves.ToList();
      }
      foreach(PointRenderer r in prs)
      {
        if(r.IsVisible == false) continue;
        if(r == hit)
        {
          await SetSelectedCurveAsync(null);
          await SetSelectedPointAsync(r);
          return;
        }
      }
      foreach(CurveRenderer r in crs)
      {
        if(r.IsVisible == false) continue;
        if(r == hit || r == par)
        {
          await SetSelectedCurveAsync(r);
          await SetSelectedPointAsync(r.SelectedPoint);
          return;
        }
      }
      await SetSelectedCurveAsync(null);
      await SetSelectedPointAsync(null);
      await base.MouseMoveAsync(source);
    }
    public override async Task MouseHideAsync()
    {
      if(Target.EditingModeKind.Value == OnToothObject.EKind.FixObject) return; // no move events in fix mode
      await SetSelectedCurveAsync(null);
      await SetSelectedPointAsync(null);
      await base.MouseHideAsync();
    }
    #endregion
    #endregion

    public async Task TriggerMeshContentChangedAsync(bool induced, bool lastOne = true)
    {
      // The event argument takes its content snapshot under the lock when this is called.
      await MeshContentChangedAsync.InvokeAsync(new(this, lastOne, induced));
    }
    public async Task TriggerMeshContentManipulationEndedAsync(bool induced)
    {
      await MeshContentManipulationEndedAsync.InvokeAsync(induced);
    }

    /// <summary>
    /// Snapshot of the content at event time. AllPoints lists every point in list order with its
    /// name, so same-named points all appear there; AllRegions copies each region's vertex indices.
    /// </summary>
    public class MeshContentEA
    {
      public readonly EditableMeshRenderer Src;
      public readonly bool LastOne;
      public readonly bool Induced;
      public Dictionary<string, PointRenderer> Points = new();
      public Dictionary<string, CurveRenderer> Curves = new();
      public List<Tuple<string, PointRenderer>> AllPoints = new();
      public List<Tuple<string, int[]>> AllRegions = new();

      public MeshContentEA(EditableMeshRenderer src, bool lastOne, bool induced)
      {
        Src = src;
        LastOne = lastOne;
        Induced = induced;
        lock (src._lockG)
        {
          foreach(PointRenderer p in src._points)
          {
            Points.AddOrReplaceNoCase(p.Name, p);
            AllPoints.Add(new Tuple<string, PointRenderer>(p.Name, p));
          }
          foreach(CurveRenderer c in src._curves)
          {
            Curves.AddOrReplaceNoCase(c.Name, c);
          }
          foreach(MeshRegion r in src._regions)
          {
            AllRegions.Add(new Tuple<string, int[]>(r.Name.Value, r.ToArray()));
          }
        }
      }
    }

    #region Misc
    public Task ClearDataAsync()
    {
      return DisposeOnToothObjectsAsync();
    }
    /// <summary>
    /// Reports true only while MouseGrabStartAsync runs its OcclusionAssistant GPU hit test.
    /// </summary>
    public override bool NeedsAreaTests => _needsAreaTests;
    private bool _needsAreaTests = false;

    #region Hashing
    /// <summary>
    /// Folds point hashes and then curve hashes in list order, so reordering changes the result;
    /// regions and vectors are not included.
    /// </summary>
    public int GetContentHash()
    {
      int hash = 0.GetHashCode();
      lock (_lockG)
      {
        foreach(PointRenderer p in _points)
        {
          hash = Dental.VisLibPP.Core.Algorithm.HashCode.JoinHashCodes(hash, p.GetContentHash());
        }
        foreach(CurveRenderer c in _curves)
        {
          hash = Dental.VisLibPP.Core.Algorithm.HashCode.JoinHashCodes(hash, c.GetContentHash());
        }
      }
      return hash;
    }
    #endregion
    #endregion
    #region DynamicLegend
    /// <summary>
    /// Collects distinct Info strings in first-seen order, points before curves.
    /// </summary>
    public List<string> GetInfos()
    {
      List<string> output = new();
      lock (_lockG)
      {
        foreach(PointRenderer p in _points)
        {
          string i = p.Info.Value;
          if(output.Contains(i) == false) output.Add(i);
        }
        foreach(CurveRenderer c in _curves)
        {
          string i = c.Info.Value;
          if(output.Contains(i) == false) output.Add(i);
        }
      }
      return output;
    }
    #endregion

    public bool HasAttachedRegions()
    {
      return _attachedRegions.Any();
    }
    private readonly List<CorelessMeshRenderer.VertexAttribute> _attachedRegions = new();
    public void SetAttachedRegions(IEnumerable<CorelessMeshRenderer.VertexAttribute> regions)
    {
      _attachedRegions.Clear();
      if(regions is null) return;
      _attachedRegions.AddRange(regions);
    }
    public CorelessMeshRenderer.VertexAttribute[] GetAttachedRegions()
    {
      return _attachedRegions.ToArray();
    }
    /// <summary>
    /// Returns the first attached range that contains idx, with both ends inclusive: From 10, To 14
    /// and idx 12 give the five indices 10 to 14. With no matching range the result is an empty
    /// array.
    /// </summary>
    public int[] GetConnectedRegion(int idx)
    {
      if(_attachedRegions.Any())
      {
        foreach(CorelessMeshRenderer.VertexAttribute r in _attachedRegions)
        {
          if(r.From <= idx && idx <= r.To)
          {
            return Enumerable.Range(r.From, r.To - r.From + 1).ToArray();
          }
        }
      }
      return [];
    }
    /// <summary>
    /// When attached regions exist, each range becomes one component instead of the base
    /// segmentation.
    /// </summary>
    public override List<int>[] SegmentMeshComponents()
    {
      if(_attachedRegions.Any())
      {
        return _attachedRegions.Select(r => Enumerable.Range(r.From, r.To - r.From + 1).ToList()).ToArray();
      }
      return base.SegmentMeshComponents();
    }

    /// <summary>
    /// Legend tracing is on only in the three Outlines app modes.
    /// </summary>
    public bool TraceDynamicLegend => Dental.Utils.Resources.AppModeProperty.Value is EAppMode.Outlines or EAppMode.Outlines_Coweb or EAppMode.Outlines_NoGingivaLine;
    private async Task AddToLegendAsync(OnToothObject m)
    {
      // Definitions that are null or unnamed never enter the legend.
      if(TraceDynamicLegend && string.IsNullOrEmpty(m?.Name) == false)
      {
        await DynamicLegend.UIAddAsync(m, null);
      }
    }
    private void AddToLegendNoWait(OnToothObject m)
    {
      if(TraceDynamicLegend && string.IsNullOrEmpty(m?.Name) == false)
      {
        DynamicLegend.UIAdd(m);
      }
    }
    /// <summary>
    /// Removes every legend entry with the renderer's name, ignoring case, then disposes the
    /// renderer whether or not the legend is traced.
    /// </summary>
    private async Task DeleteFromLegendAsync(RendererBase r)
    {
      string nm = r.Name;
      if(TraceDynamicLegend && string.IsNullOrEmpty(nm) == false)
      {
        await DynamicLegend.UIRemoveAllAsync((to, _, _) => string.Equals(to.Name, nm, StringComparison.OrdinalIgnoreCase), false);
      }
      await r.DisposeAsync();
    }
    private void DeleteFromLegendNoWait(string nm)
    {
      // Starts the removal without awaiting it, so callers inside a lock or on a synchronous path
      // are not blocked.
      if(TraceDynamicLegend && string.IsNullOrEmpty(nm) == false) _ = DynamicLegend.UIRemoveAllAsync((to, _, _) => string.Equals(to.Name, nm, StringComparison.OrdinalIgnoreCase), false);
    }

    #region Hole diagnosis for outline meshes
    protected override void AfterGeometryUpdated()
    {
      base.AfterGeometryUpdated();
      // Only in Outlines app mode is the updated geometry checked for holes, and WithHoles reports
      // the result.
      if(Dental.Utils.Resources.AppModeProperty.Value != EAppMode.Outlines) return;
      var tmp = new UniversalMesh(this);
      bool hole = tmp.DiagnoseAndCloseHoles(false);
      WithHoles.Set(hole);
    }
    #endregion
  }
}
