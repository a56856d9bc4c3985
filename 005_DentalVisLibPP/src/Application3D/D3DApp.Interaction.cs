/*
 * Turns mouse drags into scene rotation or translation, and handles view matrices, pivot
 * conversion, unprojection and zoom. SceneInteractionAsync picks a mode from the buttons and
 * modifiers: one button rotates, with Ctrl turning about an axis in the screen plane, Shift alone
 * turning a point on a sphere from start to end, and otherwise a trackball; both buttons translate
 * the camera or the slices. Rotations go through RotateGlobally, which updates the global view
 * under RenderLock and the clipping-plane read lock and then the other views. Zoom methods bound
 * the scale to the range 0.01 to 10 and rescale _slicingOffset to match.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Interaction;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;

using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Windows.Foundation;

namespace Dental.VisLibPP.Application3D;
public partial class D3DApp {

  #region High-level interaction

  private async Task SceneInteractionAsync(InteractionSource s) {
    if (!_displayRenderings || s.IsMiddleMouseButtonClicked) {
      return;
    }
    // True when exactly one of left and right is pressed; translate is true when both are.
    bool IsLeftOrRight = s.IsLeftMouseButtonClicked == !s.IsRightMouseButtonClicked;
    bool translate = s.IsLeftMouseButtonClicked && s.IsRightMouseButtonClicked;
    if (!IsLeftOrRight && !translate) {
      return; //not supported
    }
    if (IsLeftOrRight && s.IsLeftMouseButtonClicked && ForbidLeftMouseRotation) {
      return;
    }

    LegendFocus = null;

    // retrieve from private messy rotation parameters
    Vector3 startSS = _interactionStartSS;
    Vector3 pivotSS = _interactionPivotSS;
    Vector3 endSS = GetEndPositionSS(s);

    EventDispatcher.MouseCursorProc? proc = EventDispatcher.MouseCursor;

    //common: rotation or translation
    if (IsLeftOrRight) {
      // Maps screen-space points back through the inverse view-projection of the last clicked
      // view, so from and to are measured from the pivot in that space.
      Matrix4x4 invWVP = GetViewProjection(_lastClickedRendererPosition).InvertM();

      Vector3 start = Vector3.Transform(startSS, invWVP);
      Vector3 pivot = Vector3.Transform(pivotSS, invWVP);
      Vector3 endPos = Vector3.Transform(endSS, invWVP);

      Vector3 from = start - pivot;
      Vector3 to = endPos - pivot;

      bool hasMove = !from.IsZero() || !to.IsZero();

      // Ctrl constrains only when the points are not both at the pivot; Shift selects the sphere
      // mode only without Ctrl.
      bool blockZ = s.IsCtrlPressed && hasMove;
      bool blockXY = s.IsShiftPressed && !s.IsCtrlPressed;

      Vector3 axis, siteX;
      float angle;
      if (blockZ) {
        Vector3 _start = startSS - pivotSS;
        Vector3 _end = endSS - pivotSS;
        // Pulls the end point in to the start's distance from the pivot.
        if (_end.LengthSquared() > _start.LengthSquared()) {
          _end = _end.PatchedNormalize();
          _end *= _start.Length();
        }
        // The drag vector turned 90 degrees in the screen plane, (x, y) to (-y, x), so the
        // rotation axis lies across the drag.
        Vector3 mouseLeftRight = new(-(_end + pivotSS - startSS).Y, (_end + pivotSS - startSS).X, 0);
        axis = Vector3.TransformNormal(mouseLeftRight, invWVP);
        // Shift snaps the axis direction in XY to the nearest multiple of 90 degrees: 30 degrees
        // gives 30/90 = 0.33, rounded to 0, axis (1, 0); 50 degrees gives 0.56, rounded to 1, axis
        // (0, 1).
        if (s.IsShiftPressed) {
          double dAngle = 90;
          double rAngle = Math.Atan2(axis.Y, axis.X);
          double dAngleN = rAngle * 57.29577951308232;
          dAngleN /= dAngle;
          rAngle = Math.Round(dAngleN);
          rAngle *= dAngle;
          rAngle /= 57.29577951308232;
          axis.Y = (float)Math.Sin(rAngle);
          axis.X = (float)Math.Cos(rAngle);

        }
        axis = axis.PatchedNormalize();
        // Projects both vectors onto the plane perpendicular to the axis so the angle between them
        // is about that axis.
        from -= axis * Vector3.Dot(axis, from);
        to -= axis * Vector3.Dot(axis, to);
        siteX = mouseLeftRight;
      } else {
        axis = Vector3.Zero;
        siteX = Vector3.UnitX;
      }

      float radius = from.Length();
      if (blockZ) {
        // Depth sign comes from to.Z, else from.Z, else +1.
        int sign = Math.Sign(to.Z);
        if (sign == 0) {
          sign = Math.Sign(from.Z);
        }
        if (sign == 0) {
          sign = 1;
        }
        to.Z = 0;
        // Lifts to onto the sphere of radius |from|: radius 5 and XY (3, 0) give Z = 4; points
        // outside the sphere get Z = 0.
        float z2 = radius * radius - to.LengthSquared();
        if (z2 < 0) {
          z2 = 0;
        }
        to.Z = (float)Math.Sqrt(z2) * sign;
        if (Math.Abs(to.Z) < 0.001f) {
          to.Z = 0;
        }
        // Keeps to just inside the sphere, at most 0.9999 of the radius.
        if (to.Length() >= radius * 0.9999f) {
          to = to.PatchedNormalize();
          to *= radius * 0.9999f;
        }

        Vector3 localZ = Vector3.TransformNormal(Vector3.UnitZ, invWVP);
        if (Vector3.Dot(to, localZ) > 0) {
          (to, from) = (from, to);
        }//ensure similar line y

        from = from.PatchedNormalize();
        to = to.PatchedNormalize();
        // The dot product is bounded to [-1, 1] so Acos never sees a rounding overshoot.
        angle = (float)Math.Acos(Math.Min(Math.Max(Vector3.Dot(from, to), -1f), 1f));

        RotateGlobally(Matrix4x4.CreateFromAxisAngle(axis, angle), _interactionPivotR);
      } else if (blockXY) {
        if (to.Length() >= radius) {
          to = to.PatchedNormalize();
          to *= radius;
        }
        int sign = Math.Sign(to.Z);
        if (sign == 0) {
          sign = Math.Sign(from.Z);
        }
        if (sign == 0) {
          sign = 1;
        }
        to.Z = 0;
        float z2 = radius * radius - to.LengthSquared();
        if (z2 < 0) {
          z2 = 0;
        }
        to.Z = (float)Math.Sqrt(z2) * sign;
        if (Math.Abs(to.Z) < 0.001f) {
          to.Z = 0;
        }
        if (to.Length() >= radius * 0.9999f) {
          to = to.PatchedNormalize();
          to *= radius * 0.9999f;
        }

        Vector3 localZ = Vector3.TransformNormal(Vector3.UnitZ, invWVP);
        if (Vector3.Dot(to, localZ) > 0) {
          (to, from) = (from, to);
        }

        RotateGlobally(RendererBase.RotateFromTo(from, to), _interactionPivotR);
      } else {
        // Height over width, passed to the trackball with the fixed updownangle value.
        float ar = (float)Height / Width;
        float updownangle = 0.309f;

        Matrix4x4 m = InteractionFunctions.TrackballRotation(new(startSS.X, startSS.Y), new(pivotSS.X, pivotSS.Y), new(endSS.X, endSS.Y), invWVP, updownangle, ar);
        RotateGlobally(m, _interactionPivotR);

      }

      // The cursor callback runs on the UI thread without being awaited.
      if (proc != null) {
        AsyncTasks.RunInUINoWait(() => proc(s, new HitTestResult {
          HitMedium = EHitMedium.RotateScene
        }));
      }

      // The rotation display uses the inverse world-view-projection; siteX is the
      // drag-perpendicular vector in Ctrl mode and unit X otherwise.
      Matrix4x4 invWorldVP = GetWorldViewProjection(_lastClickedRendererPosition).InvertM();
      await ShowRotationFromToAsync(
        Vector3.Transform(startSS, invWorldVP),
        Vector3.Transform(pivotSS, invWorldVP),
        Vector3.Transform(endSS, invWorldVP),
        Vector3.TransformNormal(siteX, invWorldVP));
    }
    if (translate) {
      //translation
      switch (VisualizationMethod) {
        // Undefined, Meshes and Volume move the camera; Slices moves the slices.
        case EVisualizationMethod.Undefined:
        case EVisualizationMethod.Meshes:
        case EVisualizationMethod.Volume: {
          MoveCamera(startSS, endSS);
          break;
        } case EVisualizationMethod.Slices: {
          MoveSlices(startSS, endSS);
          break;
        }
      }

      if (proc != null) {
        AsyncTasks.RunInUINoWait(() => proc(s, new HitTestResult {
          HitMedium = EHitMedium.TranslateScene
        }));
      }

      await ShowRotationFromToAsync(null, null, null, null);
    }
  }

  #endregion

  #region Low-level operations

  #region Common

  public static bool IsGlobal(ERendererPosition e) => e == ERendererPosition.Global;
  public static bool IsSnapshot(ERendererPosition e) => e == ERendererPosition.ScannerSnapshot;
  /// <summary>
  /// Quadrant and sedecimant views are independent: rotation and zoom of the other views skip them.
  /// </summary>
  public static bool IsIndependentMini(ERendererPosition e) => IsSedecimant(e) || IsQuadrant(e);
  public static bool IsQuadrant(ERendererPosition e) => e == ERendererPosition.LeftUpperQuadrant
    || e == ERendererPosition.RightUpperQuadrant || e == ERendererPosition.LeftLowerQuadrant || e == ERendererPosition.RightLowerQuadrant;
  public static bool IsSedecimant(ERendererPosition e) => e == ERendererPosition.RightLowerSedecimant;
  public static bool IsUpperLowerCut(ERendererPosition e) => e == ERendererPosition.UpperHalf || e == ERendererPosition.LowerHalf;

  public Matrix4x4[] GetViews() => [.. ViewMapping.Select(view => view.Value.View)];

  /// <summary>
  /// Null input or a length differing from ViewMapping is ignored; views are assigned in
  /// ViewMapping's enumeration order, the same order GetViews reads, so GetViews output can be
  /// passed back while the mapping is unchanged.
  /// </summary>
  public void SetViews(Matrix4x4[] ms) {
    if (ms == null) {
      return;
    }
    if (ms.Length != ViewMapping.Count) {
      return;
    }
    int i = 0;
    foreach ((ERendererPosition _, ViewSettings viewBox) in ViewMapping) {
      viewBox.View = ms[i++];
    }
  }

  /// <summary>
  /// The global view turns only when the last clicked view is neither a snapshot nor an independent
  /// mini view; disposal is checked again inside the lock because it can change while waiting.
  /// </summary>
  public void RotateGlobally(Matrix4x4 m, Vector3? overridePivotPointR = null, bool standalone = false) {
    if (IsDisposed || IsDisposing) {
      return;
    }
    if (!IsSnapshot(_lastClickedRendererPosition) && !IsIndependentMini(_lastClickedRendererPosition)) {
      lock (RenderLock) {
        if (IsDisposed || IsDisposing) {
          return;
        }

        _clippingPlanesLock.EnterReadLock();
        bool update = false;
        try {
          // The pivot is set only for this Multiply and then reset to null; RequestUpdate runs
          // only if Multiply reported a change, after the read lock is released.
          GlobalView.PivotPointR = overridePivotPointR ?? _pivotPointR;
          if (standalone) {
            GlobalView.RememberRotateSettings();
          }
          if (GlobalView.Multiply(m, _clippingPlanes, true)) {
            update = true;
          }
          GlobalView.PivotPointR = null;
        } finally {
          _clippingPlanesLock.ExitReadLock();
          if (update) {
            RequestUpdate();
          }
        }
      }
    }

    // When synchronous or the global view was clicked, the matrix goes to every non-global,
    // non-snapshot, non-mini view; otherwise only the clicked view gets it.
    if (SynchronousRotation || IsGlobal(_lastClickedRendererPosition)) {
      foreach ((var _, ViewSettings d) in ViewMapping.Where(v => !IsGlobal(v.Key) && !IsSnapshot(v.Key) && !IsIndependentMini(v.Key))) {
        d.Multiply(m);

      }

    } else {
      ViewSettings sWVP = ViewMapping[_lastClickedRendererPosition];
      sWVP.Multiply(m);
    }
  }

  #endregion

  #region Pivot point

  /// <summary>
  /// Normalised coordinates (-1 to 1, Y up) to pixels: flip Y, shift by 1, halve, scale; for 800 by
  /// 600, (0, 0) gives (400, 300) and (-1, 1) gives (0, 0).
  /// </summary>
  public Vector3 FromScreenSpaceToPixelSpaceP(Vector2 p) {
    int w = Width; int h = Height;
    Vector3 first = new(p, 0);
    first.Y *= -1;
    first += new Vector3(1f);
    first *= .5f;
    first *= new Vector3(w, h, 0);
    return first;
  }

  /// <summary>
  /// Vector form skips the +1 shift, so (1, 0) gives (400, 0) at width 800.
  /// </summary>
  public Vector3 FromScreenSpaceToPixelSpaceV(Vector2 v) {
    int w = Width; int h = Height;
    Vector3 first = new(v, 0);
    first.Y *= -1;
    first *= .5f;
    first *= new Vector3(w, h, 0);
    return first;
  }

  /// <summary>
  /// Projects the object-space pivot to screen space, keeping the previous depth Z when one exists;
  /// no pivot gives null.
  /// </summary>
  public void RecomputePivotPointSS() { //ugly
    if (_pivotPointR.HasValue) {
      // ortho assumption: input in object space, pivot point in object space
      float? m = _pivotPointSS?.Z;
      Vector3 p = Vector3.Transform(_pivotPointR.Value, GetWorldViewProjectionMinusRotation(_lastClickedRendererPosition));
      if (m.HasValue) {
        p.Z = m.Value;
      }
      _pivotPointSS = p;
    } else {
      _pivotPointSS = null;
    }
  }

  #endregion

  #region Mouse utilities

  /// <summary>
  /// Inverse viewport transform from pixels to normalised coordinates; for a viewport at 0,0 sized
  /// 800 by 600, pixel (400, 300) becomes (1, 1), then after the -1 shift (0, 0).
  /// </summary>
  public Matrix4x4 UnprojectionMatrix() {
    Matrix4x4 viewportTranslationInverse = Matrix4x4.CreateTranslation(new Vector3(-Viewport.X, -Viewport.Y, -Viewport.MinDepth));
    Matrix4x4 viewportScaleInverse = viewportTranslationInverse * Matrix4x4.CreateScale(new Vector3(2.0f / Viewport.Width, 2.0f / Viewport.Height, 1.0f / (Viewport.MaxDepth - Viewport.MinDepth)));
    Matrix4x4 unproject = viewportScaleInverse * Matrix4x4.CreateTranslation(new Vector3(-1, -1, 0));
    Matrix4x4 unprojectAll = unproject * Matrix4x4.CreateScale(new Vector3(1, -1, 1));
    return unprojectAll;
  }

  public Vector3 Unproject(Matrix4x4 wvp, Vector3 source) {
    Matrix4x4 unprojectAll = UnprojectionMatrix();
    Matrix4x4 inverse = wvp.InvertM();
    Vector3 result = Vector3.Transform(source, unprojectAll);
    // Homogeneous w from the inverse matrix's fourth column; the divide is skipped when w is
    // exactly 1.
    float w = result.X * inverse.M14 + result.Y * inverse.M24 + result.Z * inverse.M34 + inverse.M44;
    result = Vector3.Transform(result, inverse);
    if (w == 1.0) {
      return result;
    }
    result /= w;
    return result;
  }

  /// <summary>
  /// The ray runs from the unprojected point at depth 0 toward the one at depth 1.
  /// </summary>
  public Vortice.Mathematics.Ray GetPickRay(Matrix4x4 wvp, Vortice.Mathematics.Int2 p) {
    Vector3 nearSource = new(p.X, p.Y, 0.0f);
    Vector3 farSource = new(p.X, p.Y, 1.0f);

    Vector3 nearPoint = Unproject(wvp, nearSource);
    Vector3 farPoint = Unproject(wvp, farSource);

    Vector3 direction = (farPoint - nearPoint).PatchedNormalize();
    return new Vortice.Mathematics.Ray(nearPoint, direction);
  }

  #endregion

  #region Zooming

  public event EventHandler<float>? ZoomFactorChanged;
  /// <summary>
  /// Out-of-range values are clamped; all non-snapshot, non-mini views take the scale with the
  /// pivot set only during the change, and an unchanged scale returns before the offset and event.
  /// </summary>
  public void SetZoomFactor(float after) {
    if (!_displayRenderings) {
      return;
    }
    ReleaseSelectionObjects(true);

    after = Math.Clamp(after, .01f, 10f);

    float before = GlobalView.Scale;
    GlobalView.PivotPointR = _pivotPointR;
    foreach ((ERendererPosition _, ViewSettings v) in ViewMapping.Where(v => !IsSnapshot(v.Key) && !IsIndependentMini(v.Key))) {
      v.Scale = after;
    }
    GlobalView.PivotPointR = null;

    if (before.Equals(after)) {
      return;
    }

    // The offset scales with zoom: before 2, after 4, offset (10, 0) becomes (20, 0).
    Vector2 slicingOffset = _slicingOffset;
    slicingOffset /= before;
    slicingOffset *= after;
    _slicingOffset = slicingOffset;

    ZoomFactorChanged?.Invoke(this, GlobalView.Scale);
  }

  public void SetZoomDelta(float delta, Windows.Foundation.Point? p = null) {
    if (!_displayRenderings) {
      return;
    }
    ReleaseSelectionObjects(true);

    // A hovered independent mini view zooms alone; otherwise the global group zooms.
    ERendererPosition focus = IsIndependentMini(LastHoveredRendererPosition) ? LastHoveredRendererPosition : ERendererPosition.Global;
    ViewSettings vs = GetViewOf(focus);
    float target = vs.Scale + delta;
    // A target outside the open range 0.01 to 10 is rejected, not clamped, unlike SetZoomFactor.
    if (target is <= .01f or >= 10f) {
      return;
    }
    float before = vs.Scale;
    vs.PivotPointR = _pivotPointR;
    if (IsGlobal(focus)) {
      foreach ((ERendererPosition _, ViewSettings v) in ViewMapping.Where(v => !IsSnapshot(v.Key) && !IsIndependentMini(v.Key))) {
        v.Scale = target;
      }
    } else {
      vs.Scale = target;
    }
    vs.PivotPointR = null;

    if (before.Equals(target)) {
      return;
    }

    if (IsGlobal(focus)) {
      float scale = DPIScale;
      Vector2 centerSS = new(Width / 2f, Height / 2f);
      // Zooms about the cursor: centre (400, 300), cursor (500, 300), offset 0, scale 1 to 2 gives
      // deltaSS (100, 0) and offset (0 - 100) * 2 + 100 = (-100, 0).
      Vector2 deltaSS = (p.HasValue ? new Vector2((float)p.Value.X * scale, (float)p.Value.Y * scale) : centerSS) - centerSS;
      Vector2 slicingOffset = _slicingOffset;
      slicingOffset -= deltaSS;
      slicingOffset /= before;
      slicingOffset *= target;
      slicingOffset += deltaSS;
      _slicingOffset = slicingOffset;

      ZoomFactorChanged?.Invoke(this, vs.Scale);
    }
  }


  //Zooms exclusively meshes by default, only when unset clipping planes are in use this will alter clipping plane position and not the mesh zoom value
  public void ZoomMouse(float delta, Windows.Foundation.Point? p = null) {
    // When AdjustClippingPlane takes the delta, the zoom is left unchanged.
    if (AdjustClippingPlane(delta)) {
      return;
    }
    SetZoomDelta(delta, p);
  }

  public float GetZoomFactor() {
    return GlobalView.Scale;
  }
  #endregion

  #endregion

}
