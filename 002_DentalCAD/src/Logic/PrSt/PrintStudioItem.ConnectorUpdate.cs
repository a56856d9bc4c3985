/*
 * Handles mouse interaction with an item's connectors in the 3D view and rebuilds or redraws the
 * connector renderers. PlungerPointReaction picks an action from D3DMain's axis constraint. A
 * right click under MOVE_Z removes a connector and calls UpdateConnectorAsync. A drag under MOVE_Y
 * moves the connector point onto the mesh. Other drags move the plunger point in the plunger's
 * plane, and those drags and MOVE_Y end in LightUpdateConnectorAsync. PlungerPointBackup and
 * PlungersPointsBackup keep the plunger point from a drag's first move; they are cleared on
 * release and in SetInteractionAsync. Both update methods zero _multiTeethExactMassUsage under a
 * lock before drawing and publish it to MultiTeethExactMassUsage afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using SkiaSharp;
using Vector3 = System.Numerics.Vector3;
using Windows.UI;
using Windows.UI.Core;
using Dental.Utils.Logic;
using Dental.Utils.MVVM;

namespace Dental.CAD.Logic.PrSt
{
  public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
  {
    /// <summary>
    /// Returns a false task without changing anything when connector interaction mode is off, the
    /// start has no active renderer, or, in multi mode, that renderer is not one of this item's
    /// connectors.
    /// </summary>
    private Task<bool> PlungerPointReaction( InteractionSource start, InteractionSource end,
      bool captured, bool released )
    {
      // The backups are cleared before any early return. The next drag therefore captures a fresh
      // starting point even when this call returns false.
      if ( released ) // reset
      {
        PlungerPointBackup.Set( default );
        PlungersPointsBackup.Set( default );
      }

      var core = PrintStudioCore.Instance;
      if ( !core.ConnectorInteractionMode.Value )
      {
        return Task.FromResult( false );
      }

      var connectorRenderer = start.ActiveRenderer;
      if ( connectorRenderer is null )
      {
        return Task.FromResult( false );
      }

      bool multi = MultiTeeth.Value;
      int c = -1;
      if ( multi )
      {
        var connectors = _connectors.Value;
        #region For-Loop Version
        // The search compares references. If the same renderer appeared twice, the last index
        // would win. In single mode c stays -1.
        for ( int ci = 0; ci < connectors.Length; ci++ )
        {
          if ( connectors[ci] == connectorRenderer )
          {
            c = ci;
          }
        }
        if ( c == -1 )
        {
          return Task.FromResult( false );
        }
        #endregion
      }

      // Single mode uses the owner plunger with c = -1, and multi mode uses the plunger mapped to
      // connector c.
      var plu = multi &&
                c != -1 ?
        this.GetConnector2Plunger( c ) :
        this.OwnerPlu.Value;

      // Use app constraints
      var target = App.Current.D3DMain;
      var axisConstraints = target.Constraints.Value;

      if ( captured )
      {
        // Removal requires multi mode and at least two connectors, so at least one connector
        // always remains.
        if ( axisConstraints == D3DApp.EConstraints.MOVE_Z
          && start.IsRightMouseButtonClicked )
        {
          if ( !multi )
          {
            return Task.FromResult( false );
          }

          var nc = this.NumConnectors;
          if ( nc < 2 )
          {
            return Task.FromResult( false );
          }

          // The undo snapshot is taken before the arrays change, so undo restores the connector
          // that is removed.
          core.UndoRedo4.BackupData( [this], Resources.GetString( "UndoRedo_Item_RemoveConnector", SourceName ) );

          // Index c is removed from ConnectorPoints, its XML, AxisPoints and PlungersPoints. This
          // keeps the parallel arrays aligned by connector index. A null PlungersPoints stays
          // null.
          var newCPs = this.ConnectorPoints.Value.ToList();
          newCPs.RemoveAt( c );
          this.ConnectorPoints.Set( newCPs.ToArray() );
          this.ConnectorPointsXML.Set( PointRenderer.GenerateXML( newCPs.ToArray(), -1, "MultipleConnectorPoints", "MultipleConnectorPoints" ).ToString() );

          var newAPs = this.AxisPoints.Value.ToList();
          newAPs.RemoveAt( c );
          this.AxisPoints.Set( [.. newAPs] );

          var l = this.PlungersPoints.Value?.ToList();
          l?.RemoveAt( c );
          this.PlungersPoints.Set( l?.ToArray() );

          // The connector count changed, so the pivot is recomputed and the renderers are fully
          // rebuilt rather than redrawn.
          this.SetPivotPoint();

          return this.UpdateConnectorAsync();
        }
        else
        {
          // On capture, MOVE_X and MOVE_Y only record an undo snapshot. The move itself happens in
          // the following non-captured calls.
          if ( axisConstraints == D3DApp.EConstraints.MOVE_X )
          {
            PrintStudioCore.Instance.UndoRedo5.BackupData( [this], Resources.GetString( "UndoRedo_Item_MoveLowerPoint", SourceName ) );
          }
          if ( axisConstraints == D3DApp.EConstraints.MOVE_Y )
          {
            PrintStudioCore.Instance.UndoRedo5.BackupData( [this], Resources.GetString( "UndoRedo_Item_MoveUpperPoint", SourceName ) );
          }
          return Task.FromResult( false );
        }
      }
      else
      {
        // MOVE_Y drags the connector point over the surface by hit-testing the end position
        // against this item's MeshRenderer only.
        if ( axisConstraints == D3DApp.EConstraints.MOVE_Y )
        {
          var renderer = MeshRenderer;
          target.HitTestOnGPU( end, [renderer] );
          var hits = renderer.GetHits();
          if ( hits.Any() )
          {
            ConstrainedMode.Set( false );
            var nearestMesh = hits[0];
            // The hit with the smallest visible-world Z is kept: of hits at Z 3 and Z 1, the one
            // at 1 wins. Its object-space point is stored.
            foreach ( var testResult in hits )
            {
              if ( nearestMesh.PointInVisibleWorldSpace.Z > testResult.PointInVisibleWorldSpace.Z )
              {
                nearestMesh = testResult;
              }
            }
            var p = nearestMesh.PointObjectSpace;
            if ( multi )
            {
              int nc = this.NumConnectors;
              var val = this.ConnectorPoints.Value;
              // val is passed by ref, so it may be replaced before index c is written.
              Dental.Utils.Extensions.EnsureCapacity( ref val, nc );
              val[c] = p;
              this.ConnectorPoints.Set( val );
              this.ConnectorPointsXML.Set( PointRenderer.GenerateXML(
                val,
                -1,
                "MultipleConnectorPoints",
                "MultipleConnectorPoints" ).ToString() );
            }
            else // normal 1 connector/group
            {
              this.ConnectorPoint.Set( p );
              this.ConnectorPointXML.Set( PointRenderer.GenerateXML(
                p,
                -1,
                "connectorpointrequirement" ).ToString() );
            }
          }
        }
        else
        {
          // Without a global plunger point there is nothing to drag, and the method returns false
          // without the light update.
          var globalPlungerPoint = this.GetPlungerPointInGlobal( plu, c );
          if ( globalPlungerPoint == null )
          {
            return Task.FromResult( false );
          }

          var globalPP = globalPlungerPoint.Value;
          // Without a plunger, the plane falls back to the one through the origin with normal Z.
          var cp = plu?.CoreCSPlane ?? Vector3.Zero.ToPlane(Vector3.UnitZ);

          #region Fixing The Point to Plane upon start/end

          // Both rays must hit the plane. If either misses, the offset is zero and the point stays
          // where the drag started.
          bool success = true;

          var ray1 = start.GetGlobalRay();
          Vector3 mr1 = Vector3.Zero;
          Vector3 hit1 = default;
          if ( ray1.Intersects( cp, ref hit1 ) )
          {
            mr1 = hit1;
          }
          else
          {
            success = false;
          }

          var ray2 = end.GetGlobalRay();
          Vector3 mr2 = Vector3.Zero;
          Vector3 hit2 = default;
          if ( ray2.Intersects( cp, ref hit2 ) )
          {
            mr2 = hit2;
          }
          else
          {
            success = false;
          }
          // The offset is measured from the drag start. Start hit (1,2,5) and end hit (4,6,5) give
          // (3,4,0), with Z zeroed to keep the move horizontal.
          var offset = success ? mr2 - mr1 : Vector3.Zero;
          offset.Z = 0;
          #endregion

          if ( !released )
          {
            if ( multi )
            {
              // The backup is filled only while empty, so it holds the first-move position for the
              // whole drag until release clears it.
              var val = this.PlungersPointsBackup.Value;
              Dental.Utils.Extensions.EnsureCapacity( ref val, c + 1 );
              if ( !val[c].HasValue )
              {
                val[c] = new Vector3( globalPP.X, globalPP.Y, globalPP.Z );
              }

              this.PlungersPointsBackup.Set( val );
            }
            else
            {
              var ppNu = this.PlungerPointBackup.Value;
              if ( !ppNu.HasValue )
              {
                this.PlungerPointBackup.Set( new Vector3( globalPP.X, globalPP.Y, globalPP.Z ) );
              }
            }

            Vector3 global;
            #region For-Loop Version

            global = plu?.CoreCSOrigin ?? Vector3.Zero;

            #endregion

            Vector3 pp;
            if ( multi )
            {
              // pp is the backed-up start point, or the plunger origin if no backup exists for
              // index c.
              pp = this.PlungersPointsBackup.Value?.ElementAtOrNullN( c ) ?? global;
            }
            else
            {
              pp = this.PlungerPointBackup.Value ?? global;
            }

            if ( multi )
            {
              // The moved point may switch to whichever platform plunger origin is nearest in XY.
              // Each comparison uses the current plu, so after the loop plu is the nearest; ties
              // keep the earlier one. Index c is not changed.
              var nppN = pp + offset;
              foreach ( var pluSingle in this.OwnerPla.Value.Plungers )
              {
                var globalPP1 = plu?.CoreCSOrigin ?? Vector3.Zero;
                var globalPP2 = pluSingle?.CoreCSOrigin ?? Vector3.Zero;
                var ppsDelta1 = nppN - globalPP2;
                ppsDelta1.Z = 0;
                var ppsDelta2 = nppN - globalPP1;
                ppsDelta2.Z = 0;
                if ( ppsDelta1.LengthSquared() < ppsDelta2.LengthSquared() )
                {
                  plu = pluSingle;
                }
              }

              #region For-Loop Version

              global = plu?.CoreCSOrigin ?? Vector3.Zero;

              #endregion
            }

            // points is the horizontal vector from the chosen plunger origin to the start point.
            var points = pp - global;
            points.Z = 0;

            // Constrained movement applies while Ctrl is held, or in single mode unless
            // FreeEditing is on.
            ConstrainedMode.Set( end.IsCtrlPressed ||
                                 !this.MultiTeeth.Value && !core.FreeEditing.Value );
            if ( ConstrainedMode.Value )
            {
              // In constrained mode the offset is reduced to its length along np, signed by its
              // dot product with np; a perpendicular drag gives sign 0 and no move. Inward moves
              // are capped just short of the origin. With np of unit length, points (3,0,0) and
              // offset (-5,1,0) give length ≈5.10, capped to ≈2.99999.
              var np = points.PatchedNormalize();

              float nLength = offset.Length();
              int sign = Math.Sign( Vector3.Dot( np, offset ) );
              if ( sign < 0 )
              {
                var res1 = ( points.Length() - 1e-5f );
                if ( nLength > res1 )
                {
                  nLength = res1;
                }
              }
              offset = nLength * np * sign;
            }

            // The new position keeps the Z of the plunger point and is stored for plunger plu at
            // index c.
            var pos = global + points + offset;
            pos.Z = globalPP.Z;
            this.SetPlungerPointFromGlobal( pos, plu, c );
          }
        }

        // Light-calculation
        return this.LightUpdateConnectorAsync();
      }
    }

    /// <summary>
    /// Returns null for a null point or a null plunger. Otherwise the result sits at the plunger's
    /// Height, within ConnectorPointsRadius of CoreCSOrigin in XY.
    /// </summary>
    private Vector3? FixPlungerPoint( Vector3? newP, PrintStudioPlunger plu, int c,
      bool fixAll = false )
    {
      if ( !newP.HasValue )
      {
        return default;
      }

      if ( plu == null )
      {
        return default;
      }

      var z = plu.Height.Value;
      var p = this.MultiTeeth.Value ? this.ConnectorPoints.Value?.ElementAtOrNullS( c ) : this.ConnectorPoint.Value;
      var w = MeshRenderer?.VisibleWorld;
      var gp = plu.CoreCSOrigin;
      // Free case: the direction is kept and only the distance is clamped. With the origin at XY
      // (0,0), newP (6,8) and radius 5, the result is (3,4,Height).
      if ( !p.HasValue || w == null || !this.ConstrainedMode.Value )
      {
        newP = new Vector3( newP.Value.X, newP.Value.Y, z );

        var diff1 = ( newP.Value - gp );
        diff1.Z = 0;
        var ndiff = diff1;
        ndiff.Z = 0;
        ndiff = ndiff.PatchedNormalize();

        var length = diff1.Length();
        length = Math.Min( length, plu.ConnectorPointsRadius );
        var np = gp + length * ndiff;
        np.Z = z;

        return np;
      }
      else
      {
        // Constrained case: only the distance of newP is kept. The direction is the XY direction
        // from the origin toward the connector point transformed into world space.
        var diff1 = ( newP.Value - gp );
        diff1.Z = 0;
        var ndiff = Vector3.Transform( p.Value, w.Value ) - gp;
        ndiff.Z = 0;
        ndiff = ndiff.PatchedNormalize();

        var length = diff1.Length();
        // Only with fixAll or in multi mode is the length clamped to the radius. There, a drag
        // almost opposite the connector direction (dot ≤ -0.98) collapses to 5e-6. Single mode
        // without fixAll is not clamped.
        if ( fixAll || this.MultiTeeth.Value )
        {
          var diff2 = diff1;
          diff2 = diff2.PatchedNormalize();
          if ( Vector3.Dot( ndiff, diff2 ) <= -0.98 )
          {
            length = 0.000_005f;
          }

          length = Math.Min( length, plu.ConnectorPointsRadius );
        }

        var np = gp + length * ndiff;
        np.Z = z;
        return np;
      }
    }

    /// <summary>
    /// Full rebuild: renderers are reused, created or dropped to match the current points. Warning
    /// texts are cleared first. Always returns true.
    /// </summary>
    public async Task<bool> UpdateConnectorAsync()
    {
      var target = App.Current.D3DMain;

      // Hide texts of connector whose indicate warning
      bool needNew = true;
      // needNew tracks the single-connector path and needNews the multi path. Each path sets the
      // other flag to false, so their OR below means the active path succeeded.
      bool needNews = true;
      RendererBase? r = default;

      TooShortConnector.Set( string.Empty );
      TooLongConnector.Set( string.Empty );
      BadAngleConnector.Set( string.Empty );
      ForcedConnectorMin.Set( string.Empty );
      ForcedConnectorMax.Set( string.Empty );
      ForcedConnectorBounds.Set( string.Empty );

      int c;
      Vector3? cp;
      Vector3? ap;

      // For Light-try
      lock (MultiTeethExactMassUsage)
      {
        // INFO ~: To avoid occasionally changing un-identical mass
        _multiTeethExactMassUsage = 0.0f;
      }
      if ( this.MultiTeeth.Value )
      {
        var cps = new Vector3[0];
        var aps = new Vector3[0];
        needNew = false;
        var pla = this.OwnerPla.Value;
        if ( pla == null )
        {
          needNews = false;
        }
        else
        {
          r = this.MeshRenderer;
          int nc = this.NumConnectors;
          if ( r == null )
          {
            needNews = false;
          }
          else
          {
            cps = this.ConnectorPoints.Value;
            if ( cps == null || cps.Length == 0 )
            {
              needNews = false;
            }
            aps = this.AxisPoints.Value;
            if ( aps == null || aps.Length == 0 )
            {
              needNews = false;
            }
            for ( c = 0; c < nc; c++ )
            {
              this.GetPlungerPointInGlobal( this.GetConnector2Plunger( c ), c );
            }
          }

          // If the platform, mesh renderer or any point array is missing, the arrays are emptied
          // so the drawing loop below skips every connector.
          if ( needNews == false ) // activate if some condition above failed
          {
            cps = new Vector3[0];
            aps = new Vector3[0];
          }


          // Existing renderers are reused by index, and missing ones are created with the cylinder
          // geometry. When needNews is false every slot is null, and the later loops skip such
          // slots.
          var dsts = new CorelessMeshRenderer[nc];
          var existingDsts = this._connectors.Value;
          for ( c = 0; c < nc; c++ )
          {
            dsts[c] = needNews ? existingDsts?.ElementAtOrNullC( c ) ?? new CorelessMeshRenderer(target,target.CylinderGeometry.Value) : null ;
          }
          await this._connectors.SetAsync( dsts );

          // Connectors lacking a connector or axis point are skipped; a null renderer is skipped
          // inside SetConnectorStateAsync.
          for ( c = 0; c < nc; c++ )
          {
            var plu = this.GetConnector2Plunger( c );
            cp = cps?.ElementAtOrNullS( c );
            if ( cp == null )
            {
              continue;
            }
            ap = aps?.ElementAtOrNullS( c );
            if ( ap == null )
            {
              continue;
            }
            CorelessMeshRenderer dst = dsts?.ElementAtOrDefault( c );
            await SetConnectorStateAsync( cp.Value, ap.Value, default, r, plu, c, dst, isVisible: true );
          }

          if ( needNews == false )

          {
            this.ConnectorsB.Set( default );
          }
        }
      }
      else
      {
        // c = -1 marks the single-connector case for the plunger-point and drawing calls.
        c = -1;
        cp = default;
        ap = default;
        needNews = false;
        var plu = this.OwnerPlu.Value;
        if ( plu == null )
        {
          needNew = false;
        }
        else
        {
          r = this.MeshRenderer;
          if ( r == null )
          {
            needNew = false;
          }
          else
          {
            cp = this.ConnectorPoint.Value;
            if ( cp == null )
            {
              needNew = false;
            }
            ap = this.AxisPoint.Value;
            if ( ap == null )
            {
              needNew = false;
            }
            var global = this.GetPlungerPointInGlobal( plu, c );
          }
        }

        var existingDst = _connector.Value;
        // The existing renderer is reused, created when absent, or replaced by null when any input
        // is missing.
        var dst = needNew ? existingDst ?? new CorelessMeshRenderer( target, target.CylinderGeometry.Value ) : null;
        await this._connector.SetAsync( dst );
        if ( needNew )
        {
          // cp.Value and ap.Value are non-null here because needNew stays true only when both were
          // found.
          await SetConnectorStateAsync( cp.Value, ap.Value, default, r, plu, c, dst, isVisible: true );
        }
        else
        {
          this.ConnectorA.Set( default );
          this.ConnectorB.Set( default );
        }
      }

      // After a successful rebuild, both arrow renderers are set to move with the item's mesh
      // renderer.
      if ( needNew | needNews )
      {
        var arrows1 = this._arrows1.Value;
        if ( arrows1 != null )
        {
          arrows1.MoveWith = r;
        }
        var arrows2 = this._arrows2.Value;
        if ( arrows2 != null )
        {
          arrows2.MoveWith = r;
        }
      }

      // Light-calculation
      float contribution;
      // The total is read under the same lock used to reset it, then published to the property.
      lock (MultiTeethExactMassUsage)
      {
        contribution = _multiTeethExactMassUsage;
      }

      MultiTeethExactMassUsage.Set(contribution);

      return true;
    }

    /// <summary>
    /// Does nothing for a null renderer. Otherwise it draws with false as the last argument, where
    /// LightUpdateConnectorAsync passes true.
    /// </summary>
    private async Task SetConnectorStateAsync( Vector3 cp, Vector3 ap, Vector3? pp,
      RendererBase r, PrintStudioPlunger plu, int c, CorelessMeshRenderer dst, bool isVisible )
    {
      if ( dst is null )
      {
        return;
      }
      await DrawConnectorAsync( cp, ap, pp, r, plu, c, dst, isVisible, false );
    }


    /// <summary>
    /// Redraws only renderers that already exist and never creates or removes them. Returns false
    /// when the mesh renderer, the multi-mode platform, or any single-mode input is missing.
    /// </summary>
    public async Task<bool> LightUpdateConnectorAsync()
    {
      var r = this.MeshRenderer;
      if ( r == null )
      {
        return false;
      }

      this.TooShortConnector.Set( string.Empty );
      this.TooLongConnector.Set( string.Empty );
      this.BadAngleConnector.Set( string.Empty );
      this.ForcedConnectorMin.Set( string.Empty );
      this.ForcedConnectorMax.Set( string.Empty );
      this.ForcedConnectorBounds.Set( string.Empty );

      // For Light-try
      lock (MultiTeethExactMassUsage)
      {
        // INFO ~: To avoid occasionally changing un-identical mass
        _multiTeethExactMassUsage = 0.0f;
      }
      if ( MultiTeeth.Value )
      {
        var pla = OwnerPla.Value;
        if ( pla is null )
        {
          return false;
        }

        var dsts = this._connectors.Value;
        var aps = this.AxisPoints.Value;
        var cps = this.ConnectorPoints.Value;
        // In multi mode, a connector missing its plunger, renderer, axis point or connector point
        // is skipped, and the others are still drawn.
        for ( int c = 0; c < NumConnectors; c++ )
        {
          var plu = this.GetConnector2Plunger( c );
          if ( plu == null )
          {
            continue;
          }

          var dst = dsts?.ElementAtOrNullC( c );
          if ( dst == null )
          {
            continue;
          }
          var ap = aps?.ElementAtOrNullS( c );
          if ( ap == null )
          {
            continue;
          }

          var cp = cps?.ElementAtOrNullS( c );
          if ( cp == null )
          {
            continue;
          }

          await DrawConnectorAsync( cp.Value, ap.Value, default, r, plu, c, dst, true, true );
        }
      }
      else
      {
        var plu = this.OwnerPlu.Value;
        if ( plu == null )
        {
          return false;
        }

        var dst = this._connector.Value;
        if ( dst == null )
        {
          return false;
        }

        var ap = this.AxisPoint.Value;
        if ( ap == null )
        {
          return false;
        }

        var cp = this.ConnectorPoint.Value;
        if ( cp == null )
        {
          return false;
        }

        // The single connector is drawn with index -1, matching c in the single path of
        // PlungerPointReaction.
        await DrawConnectorAsync( cp.Value, ap.Value, default, r, plu, -1, dst, true, true );
      }

      // Light-calculation
      float contribution;
      lock (MultiTeethExactMassUsage)
      {
        contribution = _multiTeethExactMassUsage;
      }

      MultiTeethExactMassUsage.Set( contribution );

      return true;
    }

    /// <summary>
    /// Called when interaction mode changes. It updates the pivot and which renderers react to the
    /// mouse, then clears the drag backups.
    /// </summary>
    public async Task SetInteractionAsync( bool itemInteractionMode )
    {
      // Again update pointer for multi-offset
      this.SetPivotPoint();

      var mesh = MeshRenderer;
      // The mesh stays interactive in item mode, and also in multi mode while the constraint is
      // MOVE_Z.
      if ( mesh != null )
        await mesh.IsInteractive.SetAsync(itemInteractionMode || ( this.MultiTeeth.Value && mesh.Target.Constraints.Value == D3DApp.EConstraints.MOVE_Z ));
      var core = PrintStudioCore.Instance;
      bool itemMode = this.OwnerPlu.Value == null;
      bool platformMode = core.PlungerIdx.Value == -1;
      // Connectors are interactive only outside item mode: for an item without an owner plunger
      // while PlungerIdx is -1, or when the owner plunger is the selected one.
      var connectorsInteractive = !itemInteractionMode &&
                                  ( ( itemMode && platformMode )
                                    || ( !itemMode
                                         && this.OwnerPlu.Value == core.SelectedPlungerProperty.Value ) );
      {
        var r = this._connector.Value;
        if ( r != null )
          await r.IsInteractive.SetAsync(connectorsInteractive);
      }
      var connectors = this._connectors.Value;
      // Null slots from a failed rebuild are skipped.
      foreach ( var r in connectors )
      {
        if ( r == null )
        {
          continue;
        }
        await r.IsInteractive.SetAsync(connectorsInteractive);
      }

      // Clearing the backups makes the next drag capture its starting point again.
      this.PlungerPointBackup.Set( default );
      this.PlungersPointsBackup.Set( default );
    }
  }
}
