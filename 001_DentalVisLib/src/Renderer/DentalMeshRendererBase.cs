/*
 * Serves as the shared base for mesh renderers of dental objects. Loading goes through
 * ShouldUpdate and then the abstract download methods, while the UpdateVertexBuffer overloads
 * recolor and reposition vertices in place from an updated mesh. Vertices written by those
 * overloads carry the value -20, which FreezeEditings later picks up (anything at or below -10)
 * and turns into the edited color. Hit testing maps the dental object handle to a hit medium. The
 * WorldM members route transforms either to the base world or to CurrentMoveWorld, depending on
 * ModifyWhateverWorld.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer
{
  public abstract class DentalMeshRendererBase : DentalObjectRenderer
  {
    protected uint[] FalseColors;
    protected float[] _values;

    public DentalMeshRendererBase(eDentalObject handle, eDentalObject refHandle, D3DApp target)
      : base(handle, refHandle, target)
    {
    }

    public abstract void UpdateVertexBuffer( uint[] falseColors, float[] values = null);

    protected abstract void UpdateBuffers();

    public bool ModifyWhateverWorld { get; set; }

    /// <summary>
    /// Applies World, then CurrentMoveWorld, then JawTransform in System.Numerics row-vector order.
    /// The chain is built from base.World directly instead of extending the inherited
    /// VisibleWorldWithoutPostEffects.
    /// </summary>
    public override Matrix4x4 VisibleWorldWithoutPostEffects
    {
      get
      {
        return base.World*CurrentMoveWorld* JawTransform;
      }
    }

    /// <summary>
    /// Returns an empty message without loading when ShouldUpdate reports no change. ShouldUpdate
    /// also records the current handle state, so this check uses up the pending change.
    /// </summary>
    public override Task<string> LoadObjectAsync()
    {
      if (!ShouldUpdate())
      {
        return Task.FromResult(string.Empty);
      }

      return DownloadMeshFromCoreAsync(CurrentDentalObject, string.Empty);
    }

    public abstract Task<string> DownloadMeshFromCoreAsync(eDentalObject handleToLoad, string errMsg);

    public abstract string DownloadMeshFromCore(DispatchedParallelTask t, eDentalObject handleToLoad, string errMsg);

    /// <summary>
    /// Each color is looked up in StyleManager on every access, with the given RGB value passed as
    /// the default.
    /// </summary>
    public static Color EditingColor
    {
      get { return StyleManager.Instance.GetColor("System:Editing", new Color(80, 255, 255)); }
    }
    public static Color EditedColor
    {
      get { return StyleManager.Instance.GetColor("System:Edited", new Color(255, 128, 128)); }
    }
    public static Color CollidingColor
    {
      get { return StyleManager.Instance.GetColor("System:Colliding", new Color(255, 255, 128)); }
    }

    /// <summary>
    /// Gives EditedColor to every vertex whose Value is -10 or below, such as the -20 written by
    /// the UpdateVertexBuffer overloads, and leaves all other vertices untouched. Position, normal
    /// and Value are kept because only Color is reassigned.
    /// </summary>
    internal unsafe void FreezeEditings()
    {
      var editedIndicesValue = EditedColor;

      fixed (Vertex* pVertices = Vertices)
      {
        for (var i = 0; i < Vertices.Length; ++i)
        {
          var    v = pVertices[i];
          if (v.Value > -10f) continue;

          v.Color    = editedIndicesValue;
          pVertices[i] = v;
        }
      }

      // Vertices changed
      UpdateVertexBuffer(false);
    }
    /// <summary>
    /// Writes one vertex per entry of updatedMesh.Indices. The k-th index takes its position, and
    /// without flat shading its normal, from floats 3k to 3k+2, so Vertices and Normals must hold
    /// three floats per index. For example, indices {7, 2} set Vertices[7] from verts[0..2] and
    /// Vertices[2] from verts[3..5]. Each written vertex gets the editing or edited color and Value
    /// -20, and a repeated index keeps the last write. Indices must be below Vertices.Length
    /// because the writes go through a raw pointer without bounds checks.
    /// </summary>
    internal unsafe void UpdateVertexBuffer(VertexData updatedMesh, bool inEditing)
    {
      var editedIndicesValue = inEditing ? EditingColor : EditedColor;

      var verts = updatedMesh.Vertices;
      var indices = updatedMesh.Indices;

      if (FlatShading)
      {
        fixed (Vertex* pVertices = Vertices)
        {
          var i = 0;
          foreach (var index in indices)
          {
            pVertices[index] = new Vertex(new Vector3(verts[i], verts[i+1], verts[i+2]), editedIndicesValue, 0U, -20.0f);
            i += 3;
          }
        }
      }
      else
      {
        var normals      = updatedMesh.Normals;
        fixed (Vertex* pVertices = Vertices)
        {
          var i = 0;
          foreach (var index in indices)
          {
            pVertices[index] = new Vertex(new Vector3(verts[i], verts[i+1], verts[i+2]), new Vector3(normals[i], normals[i+1], normals[i+2]), editedIndicesValue, 0U, -20.0f,
              false, false);
            i += 3;
          }
        }
      }

      // Vertices changed
      UpdateVertexBuffer(false);
    }
    /// <summary>
    /// Uses the same index-to-float mapping as the overload above, but an index contained in
    /// collidingIndices gets CollidingColor instead of the editing or edited color.
    /// collidingIndices must not be null.
    /// </summary>
    internal unsafe void UpdateVertexBuffer(VertexData updatedMesh, bool inEditing, HashSet<int> collidingIndices)
    {
      var editedIndicesValue = inEditing ? EditingColor : EditedColor;
      var collidingIndicesValue = CollidingColor;

      var verts = updatedMesh.Vertices;
      var indices = updatedMesh.Indices;

      if (FlatShading)
      {
        fixed (Vertex* pVertices = Vertices)
        {
          var i = 0;
          foreach (var index in indices)
          {
            pVertices[index] = new Vertex(new Vector3(verts[i], verts[i+1], verts[i+2]),
              collidingIndices.Contains(index) ? collidingIndicesValue : editedIndicesValue, 0U, -20.0f);
            i += 3;
          }
        }
      }
      else
      {
        var normals      = updatedMesh.Normals;
        fixed (Vertex* pVertices = Vertices)
        {
          var i = 0;
          foreach (var index in indices)
          {
            pVertices[index] = new Vertex(new Vector3(verts[i], verts[i+1], verts[i+2]),
              new Vector3(normals[i], normals[i+1], normals[i+2]),
              collidingIndices.Contains(index) ? collidingIndicesValue : editedIndicesValue, 0U, -20.0f, false, false);
            i += 3;
          }
        }
      }

      // Vertices changed
      UpdateVertexBuffer( false);
    }

    /// <summary>
    /// Forces alpha to 255 on every false color except uint.MaxValue entries, then hands the array
    /// to the abstract UpdateVertexBuffer. The caller's array is rewritten in place.
    /// </summary>
    public void UpdateVertexBufferMaskWhite(uint[] falseColors, float[] values = null)
    {
      for (var i = 0; i < falseColors.Length; i++)
      {
        if (falseColors[i] == uint.MaxValue) continue;

        var color = new Color(falseColors[i]);
        // Only the alpha byte changes; R, G and B are copied from the unpacked value.
        var mask  = new Color(color.R, color.G, color.B, (byte)255);
        falseColors[i] = (uint)mask.ToRgba();
      }
      UpdateVertexBuffer( falseColors, values);
    }

    public override HitTestResult HitTest()
    {
      return HitTest(CurrentDentalObject);
    }

    /// <summary>
    /// A hit counts only if its distance is positive and not float.MaxValue; otherwise the result,
    /// possibly null, is returned unchanged. IdentifyAbutment takes precedence over the handle.
    /// Handles not listed in the switch keep the HitMedium set by the base hit test.
    /// </summary>
    internal HitTestResult HitTest(eDentalObject handle)
    {
      if(!IsVisible) return null;

      var htr = GetHit();
      if (htr != null && htr.Distance > 0 && htr.Distance != float.MaxValue)
      {
        if (IdentifyAbutment)
          htr.HitMedium = EHitMedium.Abutment;
        else
        {
          switch (handle)
          {
            case eDentalObject.Lower:    htr.HitMedium = EHitMedium.Lower; break;
            case eDentalObject.Upper:    htr.HitMedium = EHitMedium.Upper; break;
            case eDentalObject.LowerAntagonist:
            case eDentalObject.LowerAntagonistOriginal: htr.HitMedium = EHitMedium.Lower; break;
            case eDentalObject.UpperAntagonist: htr.HitMedium = EHitMedium.Upper; break;
            case eDentalObject.LowerBite: htr.HitMedium = EHitMedium.Lower; break;
            case eDentalObject.GingivaUB:
            case eDentalObject.GingivaLB: htr.HitMedium = EHitMedium.GingivaUB; break;
            case eDentalObject.UpperGingiva:
            case eDentalObject.UpperGingivaMask:
            case eDentalObject.LowerGingiva:
            case eDentalObject.LowerGingivaMask:
            case eDentalObject.UpperGingivaDesign:
            case eDentalObject.LowerGingivaDesign:
              htr.HitMedium = EHitMedium.DefaultTooltip; // otherwise, doesnt show tooltip for e.g. gingiva
              htr.Renderer.TooltipVisible = false; // unset tooltips that might show text which is not quite part of the scene
              break;
          }
        }
      }
      return htr;
    }

    /// <summary>
    /// No hit test is run for the Null handle, so a renderer without an object reports no hit.
    /// </summary>
    private HitTestResult GetHit()
    {
      return CurrentDentalObject == eDentalObject.Null
        ? null
        : base.HitTest();
    }

    public override Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
    {
      if (IdentifyAbutment)
        return Task.FromResult( EHitMedium.Abutment);

      return base.MouseGrabStartAsync(source);
    }

    /// <summary>
    /// Only the last interaction source is forwarded to the base; earlier ones report success
    /// without moving anything.
    /// </summary>
    public override Task<bool> MouseGrabMoveAsync(InteractionSource source)
    {
      if (!source.LastOne)
        return Task.FromResult(true);

      return base.MouseGrabMoveAsync(source);
    }

    /// <summary>
    /// Downloads directly and skips the ShouldUpdate check used by LoadObjectAsync, so the mesh is
    /// reloaded even when the handle state looks unchanged.
    /// </summary>
    public async Task RefreshMeshFromCoreAsync()
    {
      await DownloadMeshFromCoreAsync(CurrentDentalObject, string.Empty);
    }

    public async Task RemoveTeethCollisionsAsync( DentalMeshRenderer @fixed)
    {
      if (@fixed == null) return;

      // In System.Numerics row-vector order, this maps points from this mesh's object space
      // through screen space into the object space of the fixed mesh.
      var m = FromObjectToScreen * @fixed.FromScreenToObject;
      var meshHandle = CurrentDentalObject;

      // Waits for the core task to finish before reloading, so the download sees its result.
      await Tools.RemoveTeethCollisions( @fixed.CurrentDentalObject, meshHandle, m).WaitUntilFinished();

      await RefreshMeshFromCoreAsync();
    }

    /// <summary>
    /// When ModifyWhateverWorld is set, reads and writes go to CurrentMoveWorld, which
    /// VisibleWorldWithoutPostEffects applies after World, and the base world stays untouched.
    /// </summary>
    public override Matrix4x4 WorldM
    {
      get { return ModifyWhateverWorld ? CurrentMoveWorld : base.WorldM; }
      set
      {
        if (ModifyWhateverWorld)
        {
          CurrentMoveWorld = value;
        }
        else
        {
          base.WorldM = value;
        }
      }
    }

    public override void ModifyWorldM(Func<Matrix4x4, Matrix4x4> f)
    {
      if (ModifyWhateverWorld)
      {
        ModifyCurrentMoveWorld(f);
      }
      else
      {
        base.ModifyWorldM(f);
      }
    }

    /// <summary>
    /// Returns Vector3.Zero for a null handle, for a handle without the Abstract flag, and when the
    /// core returns no value.
    /// </summary>
    public async Task<Vector3> GetMedianNormalAsync()
    {
      var dO = CurrentDentalObject;
      if (dO.IsNull()) return Vector3.Zero;

      if (!dO.HasFlag(eDentalObject.Abstract)) return Vector3.Zero;

      var val = await Tools.GetMedianNormal( dO).WaitUntilFinishedAndGetResultEx();
      return val ?? Vector3.Zero;
    }
  }
}
