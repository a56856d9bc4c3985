/*
 * Moves, rotates and scales the selected renderers with sliders, pivoting about the centre of
 * their combined bounding box, and records undo steps. StartDirectInteraction resets the sliders
 * and snapshots each renderer's world matrix into two undo maps and a pivot map.
 * Respond2DirectInteraction then builds one matrix from the sliders and applies it through each
 * renderer's pivot. Commit records undo entries, raises manipulation events and restarts; revert
 * restores the earliest snapshots; end commits and clears everything. ExitingDirectInteraction is
 * true only while a commit raises its events.
 */
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Renderers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.VisLibPP.Application3D {//designed for operations on solids (meshes)
  public partial class D3DApp {
    public bool ExitingDirectInteraction { get; private set; } = false;

    /// <summary>
    /// Puts all nine sliders back to the identity transform: translations and rotations 0, scales
    /// 1.
    /// </summary>
    private void ResetDirectInteraction() {
      _directInteractionToPivot.Clear();
      TranslationX.Set(0, false, true, true);
      TranslationY.Set(0, false, true, true);
      TranslationZ.Set(0, false, true, true);
      RotationX.Set(0, false, true, true);
      RotationY.Set(0, false, true, true);
      RotationZ.Set(0, false, true, true);
      ScalingX.Set(1, false, true, true);
      ScalingY.Set(1, false, true, true);
      ScalingZ.Set(1, false, true, true);
    }

    public void StartDirectInteraction() {
      ResetDirectInteraction();

      RendererBase[] rs = [.. _selectedObjects];

      QuickBoundingBox qbb = new(GetQBBs(rs));

      foreach (RendererBase r in rs) {
        Matrix4x4 curr = r.PeekWorldM();
        // TryAdd keeps an existing entry, so _directInteractionUndo holds the matrix from when the
        // renderer first entered direct interaction until EndDirectInteractionAsync clears it,
        // while the delayed map is moved forward by each commit.
        _directInteractionUndo.TryAdd(r, curr);
        _directInteractionUndoDelayed.TryAdd(r, curr);
        // The pivot matrix shifts the renderer's move-world frame so the bounding-box centre
        // becomes the origin.
        _directInteractionToPivot.TryAdd(r, r.CurrentMoveWorld * Matrix4x4.CreateTranslation(-qbb.Center));
        r.PushWorldM();
      }

      // W is the larger of half the box's biggest extent and 2, plus 0.5: extent 10 gives 5.5,
      // extent 1 gives 2.5.
      InteractionPosition.Set(new Vector4(qbb.Center, Math.Max(qbb.Size.MaxComponent() * .5f, 2f) + .5f), false, true, true);
    }

    public async Task CommitDirectInteractionAsync() {//must provide feedback on commit in order to enable the revert button
      await CommitCoreAsync([.. _directInteractionUndoDelayed]);
      StartDirectInteraction();
    }

    public async Task EndDirectInteractionAsync() {
      // Copied before the clears below, which would otherwise empty the pairs to commit.
      KeyValuePair<RendererBase, Matrix4x4>[] pairs = [.. _directInteractionUndoDelayed];
      _directInteractionUndo.Clear();
      _directInteractionUndoDelayed.Clear();
      ResetDirectInteraction();

      if (pairs.Any()) {
        await CommitCoreAsync(pairs);
        // Cleared again because CommitCoreAsync refills the delayed map with AddOrReplace.
        _directInteractionUndoDelayed.Clear();
      }
    }

    private async Task CommitCoreAsync(KeyValuePair<RendererBase, Matrix4x4>[] pairs) {
      if (!pairs.Any()) {
        return;
      }

      //seal world matrices
      foreach ((RendererBase r, Matrix4x4 curr) in pairs) {
        Matrix4x4 before = curr;
        Matrix4x4 after = r.WorldM;
        // An unchanged matrix is still registered, with a null transformation; a changed one
        // stores the matrix from before the change.
        if (after == before) {
          _ = D3DAppUndoRedoProvider.Instance.AddLocalTransformation(r, null);
        } else {
          var transformation = new LocalTransformation {
            RendererID = r.UniqueKey,
            World = before
          };
          _ = D3DAppUndoRedoProvider.Instance.AddLocalTransformation(r, transformation);
        }
        // The current matrix becomes the baseline for the next commit.
        _directInteractionUndoDelayed.AddOrReplace(r, after);
      }

      RendererBase[] rs = [.. pairs.Select(pair => pair.Key)];
      D3DAppUndoRedoProvider.Instance.AddGlobalTransformation(rs);

      try {
        // The finally block resets the flag even if an event handler throws.
        ExitingDirectInteraction = true;
        await CastManipulationEventsAsync(null, rs);
        await CastInteractionEventsAsync(null, rs);
        await OnAfterManipulatedAsync(); //hints re-computations
      } finally {
        ExitingDirectInteraction = false;
      }
    }

    public async Task RevertDirectInteractionAsync() {
      _directInteractionUndoDelayed.Clear();
      // Restores the earliest snapshots; disposed renderers are skipped and left out of the
      // delayed map.
      foreach (KeyValuePair<RendererBase, Matrix4x4> pair in _directInteractionUndo) {
        RendererBase r = pair.Key;
        if (!r.Disposed) {
          _directInteractionUndoDelayed.Add(pair.Key, pair.Value);
          r.PeekModifyWorldM(_ => pair.Value);
          await r.OnAfterMovingAsync(false);
        }
      }

      await CastManipulationEventsAsync(null, [.. _directInteractionUndo.Keys]);
      StartDirectInteraction();
    }

    private void Respond2DirectInteraction() {//UI action from slider change
      D3DApp.EConstraints c = Constraints.Value;
      if (c is D3DApp.EConstraints.DirectInteractionRotation or D3DApp.EConstraints.DirectInteractionScaling or D3DApp.EConstraints.DirectInteractionTranslation) {
        // 0.017453292 converts degrees to radians; with System.Numerics row vectors, rotation X,
        // Y, Z, then scale, then translation are applied in that order.
        Matrix4x4 m =
            Matrix4x4.CreateRotationX(0.017453292f * (float)RotationX.Value)
          * Matrix4x4.CreateRotationY(0.017453292f * (float)RotationY.Value)
          * Matrix4x4.CreateRotationZ(0.017453292f * (float)RotationZ.Value)
          * Matrix4x4.CreateScale(new Vector3((float)ScalingX.Value, (float)ScalingY.Value, (float)ScalingZ.Value))
          * Matrix4x4.CreateTranslation((float)TranslationX.Value, (float)TranslationY.Value, (float)TranslationZ.Value);

        foreach (RendererBase r in _selectedObjects) {
          if (_directInteractionToPivot.TryGetValue(r, out Matrix4x4 toPivot)) {
            // Moves into the pivot frame, applies the slider matrix, and moves back, so rotation
            // and scaling happen about the box centre.
            Matrix4x4 mphs = toPivot * m * toPivot.InvertM();

            r.PeekModifyWorldM(w => w * mphs);
            // The moved notification runs on the thread pool and is not awaited.
            _ = Task.Run(() => r.OnAfterMovingAsync(false));
          }
        }
      }
      RequestUpdate();
    }
  }
}
