/*
 * Serves as the base for renderers bound to a dental object handle. It decides through
 * ShouldUpdate whether the handle's core state changed since the last load, and it applies a jaw
 * transform after the inherited visible world.
 */
using System.Numerics;
using System.Threading;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using SkiaSharp;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer
{
  public abstract class DentalObjectRenderer : RendererBase
  {
    protected DentalObjectRenderer(eDentalObject currentHandle, eDentalObject referenceDentalObject, D3DApp target)
      : base(target)
    {
      CurrentDentalObject  = currentHandle;
      ReferenceDentalObject = referenceDentalObject;
    }

    #region Updating
    long     _lastUpdateTime;
    HandleEx _lastUpdateHandle;

    /// <summary>
    /// Records the current HandleEx and its time on every call, so a second call without a core
    /// change returns false. Example: a first call with time 5 finds a stored time of 0 and returns
    /// true; the next call with the same HandleEx, time 5 and not invalid returns false.
    /// </summary>
    protected bool ShouldUpdate()
    {
      var currentHandle = CurrentDentalObject;
      if (currentHandle.IsNull())
      {
        return true;
      }

      var currentHandleEx = StateMachine.Instance.GetHandleExOfNoBlock(currentHandle);

      var lastUpdateHandleExValue = Interlocked.Exchange(ref _lastUpdateHandle, currentHandleEx);
      var lastUpdateTimeValue     = Interlocked.Exchange(ref _lastUpdateTime, currentHandleEx?.Time ?? 0);

      if (currentHandleEx == null) // that is usually a sign of querying a handle that was not yet properly registered
      {
        return true;
      }

      return currentHandleEx.Time > lastUpdateTimeValue // the handle was updated while we considered it as not updated
             || lastUpdateTimeValue == 0 // it has never ever been updated
             || currentHandleEx != lastUpdateHandleExValue
             || lastUpdateHandleExValue?.Invalid == true;
    }
    #endregion

    Matrix4x4 _jawTransform = Matrix4x4.Identity;
    
    public Matrix4x4 JawTransform
    {
      get
      {
        return _jawTransform;
      }
      // Requests a redraw only when the value actually changes.
      set
      {
        if (_jawTransform == value) return;
        _jawTransform = value;
        Target.RequestUpdate();
      }
    }

    public override Matrix4x4 VisibleWorldWithoutPostEffects
    {
      get
      {
        return base.VisibleWorldWithoutPostEffects * _jawTransform;
      }
    }
  }
}
