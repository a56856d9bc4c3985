/*
 * Renders a measure point as a sphere whose position is loaded from the core with Tools.GetPoint.
 * During a grab the world matrix is pushed, so an undo can pop it and write the restored position
 * back to the core. While the pointer is near, the sphere grows as visual feedback. The visible
 * world is scaled by the reciprocal of the global view scale before the inherited transforms.
 */
using System;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

namespace Dental.VisLib.Renderer
{
  public class DentalPointRenderer : SphereRenderer
  {
    public const float MousePointerDelta = 1.0f;

    float _scalingMouseNearSphere;

    public DentalPointRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target, EType type = EType.Normal)
      : base(handle, refHandle, target, type)
    {
      ScaleMouseNearSphere = true;
    }

    public bool ScaleMouseNearSphere { get; set; }

    public override HitTestResult HitTest()
    {
      if (!IsVisible) return null;
      if (!CanGrab) return null;

      var htr = base.HitTest();
      if (htr != null)
        htr.HitMedium = EHitMedium.MeasurePoint;

      return htr;
    }
    
    /// <summary>
    /// Grows the sphere from scale 1 to 2 as the pointer approaches. The screen offset from the
    /// sphere origin, with Z dropped, is turned into an object-space vector, and its length d gives
    /// the factor clamp(RadiusScale + 1 - d, 0, 1). For example, with RadiusScale 0.5 and d 0.7 the
    /// factor is 0.8 and the scale 1.8; a d of 1.5 or more gives scale 1.
    /// </summary>
    public override void AdjustInScreenSpace(Vortice.Mathematics.Ray r)
    {
      if (!IsVisible) return;
      if (!CanGrab) return;
      if (Type.HasFlag(EType.Unmoveable)) return;

      if (!ScaleMouseNearSphere) return;

      if (D3DApp.SimpleInteractionOnly)
        return;

      // We care for a differentiated treatment of spheres (that are used as regions) wrt other hit targets.

      // We scale the point in screen space only as a spatial feedback (for the software users) to which point 3D (single) interactions might be applied to.

      var sphereOriginInScreen = Vector4.Transform( Vector4.UnitW, ExtFromObjectToScreen).XYZ();
      var delta = r.Position - sphereOriginInScreen;
      delta.Z = 0;
      var deltaScreen = delta;

      deltaScreen.X /= Target.Width;
      deltaScreen.Y /= Target.Height;
      // we assume a constant mouse tolerance
      delta = Vector4.Transform(new Vector4(delta, 0), ExtFromScreenToObject).XYZ();


      var k = RadiusScale + MousePointerDelta;
      var newScalMouseNearSphere = Math.Min(Math.Max( k - delta.Length(), 0), 1);

      // The world is modified only when the factor differs from the stored one, which avoids
      // redundant updates.
      var oldScalingMouseNearSphere = Interlocked.Exchange(ref _scalingMouseNearSphere, newScalMouseNearSphere);
      if (newScalMouseNearSphere == oldScalingMouseNearSphere) return;

      ModifyWorldM(m =>
      {
        m.SetScale( new Vector3(1 + newScalMouseNearSphere));
        return m;
      });
    }

    
    protected override void DoRenderPossiblyTransparentParts()
    {
      // The offset is -0.001 in hit-test mode and -0.0004 otherwise.
      SetMatrixConversion( -0.0001f * (Target.ExtHitTestMode ? 10.0f : 4.0f), true, null);
      base.DoRenderPossiblyTransparentParts();
    }

    public override Matrix4x4 VisibleWorldWithoutPostEffects
    {
      get
      {
        // The reciprocal scale is applied first, so with a global view scale of 2 the sphere is
        // halved before the inherited world.
        return Matrix4x4.CreateScale( 1/Target.GlobalView.Scale) * base.VisibleWorldWithoutPostEffects;
      }
    }


    /// <summary>
    /// A missing point hides the renderer, and an exception becomes the message. Any non-blank
    /// message is logged in finally before it is returned.
    /// </summary>
    public override async Task<string> LoadObjectAsync()
    {
      var errMsg = string.Empty;
      
      if (!ShouldUpdate())
      {
        return errMsg;
      }

      if (CurrentDentalObject.IsNull())
      {
        return errMsg;
      }

      try
      {
        var pt = await Tools.GetPoint(CurrentDentalObject);

        if (pt == null)
        {
          errMsg = Resources.GetString("ErrorNoPoint");
          await RefreshToStyle(Style.Invisible, false);
        }
        else
          World = Matrix4x4.CreateTranslation(pt.Value);
      }
      catch (Exception e)
      {
        errMsg = Resources.GetString("ErrorShowPoint", e.Message);
      }
      finally
      {
        if (!string.IsNullOrWhiteSpace(errMsg))
        {
          RunningLog.Instance.WriteLine("{1}.{2}: {0}", errMsg, nameof(DentalPointRenderer), nameof(LoadObjectAsync));
        }
      }

      return errMsg;
    }

    public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
    {
      // Saves the current world so MouseGrabReleaseUndoChangesAsync can restore it with PopWorldM.
      PushWorldM();

      // after this METHOD, the CurrentDentalObject is not updated yet (for existing points)
      if(CanGrab && !D3DApp.SimpleInteractionOnly) 
        if (Parent is DentalLineRenderer)
          await Parent.MouseMoveAsync(source);
      

      return await Task.FromResult( EHitMedium.MeasurePoint);
    }

    public override Task<bool> MouseGrabMoveAsync(InteractionSource source)
    {
      UpdateFLIfPossible();
      return base.MouseGrabMoveAsync(source);
    }

    public override async Task MouseGrabReleaseUndoChangesAsync(InteractionSource source)
    {
      // Without a saved world, nothing is restored. Otherwise the restored translation is written
      // to the core, and listeners are notified only when that write succeeds.
      if (!PopWorldM()) return;
      
      var pos = WorldM.Translation;

      var task = Tools.SetPoint( CurrentDentalObject, pos);
      await task.WaitUntilFinished();
      if (!task.Succeeded) return;

      await OnPositionChangedAsync(pos);
    }
    

    /// <summary>
    /// The projection is ignored; the point reloads, and that reload still depends on ShouldUpdate.
    /// </summary>
    public async Task GrabSphereChangedAsync(Vector3 projection)
    {
      await LoadObjectAsync();
    }


    public override Task MouseGrabReleasedAsync(InteractionSource source)
    {
      UpdateFLIfPossible();
      return base.MouseGrabReleasedAsync(source);
    }

    /// <summary>
    /// Hotfix for FL not being updated when Core is updated via CoreRemote which is another process
    /// </summary>
    void UpdateFLIfPossible()
    {
      if (!Enum.IsDefined(typeof(eDentalObject), CurrentDentalObject)) return; // then it is not DentalObject

      Tools.UpdateFunctionalLinks();
    }
  }
}
