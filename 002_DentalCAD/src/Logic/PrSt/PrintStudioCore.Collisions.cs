/*
 * Detects collisions between print-studio items, updates their collision flags and render styles,
 * and re-runs item analysis after interactive moves or scaling. Moved renderers are tested against
 * the other items on the same platform through CollideMeshesFast. Colliding pairs of mesh handles
 * go into _colliding, guarded by _collidingL, and UpdateCollisionStateAsync reads that list back
 * to flag and highlight each item. Before any queries or analysis, each affected item's stored
 * world and post-world matrices are copied from its renderer, so the checks use what is on screen.
 * The file also checks candidate transforms during interaction and computes the camera's center
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using static Dental.VisLib.Core.Tools;
using EConstraints = Dental.VisLibPP.Application3D.D3DApp.EConstraints;
using Task = System.Threading.Tasks.Task;
using static Dental.Utils.Resources;

namespace Dental.CAD.Logic.PrSt
{
	using ObjectHandleTuple = System.Tuple<eDentalObject, eDentalObject>;

	public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked, IHistoryProvider
	{
		/// <summary>
		/// Returns false when a proposed world matrix for renderer r is rejected. The first plunger
		/// item owning r decides alone, checked against its owning plunger with connector index -1.
		/// A multi-teeth platform item owning r must pass the check for every connector against
		/// that connector's plunger. A renderer that matches no item is accepted.
		/// </summary>
		private bool InteractionValidator(RendererBase r, Matrix4x4 world)
		{
			foreach (var pi in _plungerItems)
				if (r == pi.MeshRenderer)
				{
					// The stored post-world is applied after the proposed world, so the check sees
					// the full placement including the pending move.
					var m = world * pi.MeshRendererPostWorld.Value.Cvt();
					return pi.ValidateNewWorld(m, pi.OwnerPlu.Value, -1);
				}

			foreach (var pi in _platformItems)
			{
				if (!pi.MultiTeeth.Value || r != pi.MeshRenderer) continue;
				var m = world * pi.MeshRendererPostWorld.Value.Cvt();
				for (int c = 0; c < pi.NumConnectors; c++)
					if (!pi.ValidateNewWorld(m, pi.GetConnector2Plunger(c), c))
						return false;
			}
			return true;
		}

		public async Task CollideAsync()
		{
			// Except drops items without a renderer, and it also leaves duplicate renderers out.
			var sources = Platforms.SelectMany(pla => pla.EnumItems(false)).Select(pi => pi.MeshRenderer).Except([null]).ToArray();

			if(sources.Any())
				await CollideItemsAsync(sources,false,true);
			else
			{
				// With no renderers there is nothing to query, so the pair list is emptied and
				// every renderer's flag is cleared directly.
				using (await _collidingL.WriterLockAsync())
					_colliding.Clear();
				
				foreach (var pla in Platforms)
					foreach (var pi in pla.EnumItems(false))
					{
						pi.UpdateRenderer(true);
						var r = pi.MeshRenderer;
						if (r != null)
							await r.Colliding.SetAsync(false);
					}
			}
		}
		
		private Task CollideItemsAsync(Tuple<RendererBase[], bool> evt)
			=> CollideItemsAsync(evt.Item1,true,evt.Item2);

		public Task PlungersMovedAsync(RendererBase[] sources)
			=> CollideItemsAsync(sources,true,true);

		/// <summary>
		/// Pairs that involve a source are removed and then tested again, while pairs between
		/// unmoved items are kept. A source is tested against each non-source item on the same
		/// platform, and each pair of sources is tested once. A non-cancellable call always counts
		/// as the last one.
		/// </summary>
		private async Task CollideItemsAsync(RendererBase[] sources, bool cancellable, bool lastOne)
		{
			if (!cancellable) lastOne = true;

			if(cancellable)
				foreach (var r in sources)
					foreach (var pla in Platforms)
						foreach (var pi in pla.EnumItems(false))
							if (r != pi.MeshRenderer) continue;
							else
							{
								pi.MeshRendererWorld.Set(r.World.Cvt(), false);
								pi.MeshRendererPostWorld.Set(r.CurrentMoveWorld.Cvt(), false);
							}

			foreach (var srcR in sources)
			{
				var srcH = srcR.CurrentDentalObject;
				// Each source and destination renderer gets SetMatrixConversion(0, false) before
				// their Ext matrices are combined below.
				srcR.SetMatrixConversion(0, false);
				
				using (await _collidingL.WriterLockAsync())
					_colliding.RemoveAll(t => t.Item1 == srcH || t.Item2 == srcH);
			}

			var items = Platforms.SelectMany(pla => pla.EnumItems(false)).ToArray();
			var queries = new List<CollisionTestQuery>();
			foreach (var dst in items)
			{
				var dstR = dst.MeshRenderer;
				dstR?.SetMatrixConversion(0,false);
			}
			
			var ccc = VolumeCollisionsCC.Instance;
			foreach (var srcR in sources)
			{
				var src = items.FirstOrDefault(o => o.MeshHandle.Value == srcR.CurrentDentalObject);
				if(src is null) continue;
				long srcM = src.ColliderVolume;
				var srcO = ccc.GetResultOf(srcM);
				if (srcO.IsNull()) continue;

				foreach (var dst in items)
				{
					long dstM = dst.ColliderVolume;
					var dstO = ccc.GetResultOf(dstM);
					if (dstO.IsNull()) continue;

					var dstR = dst.MeshRenderer;
					if (srcR == dstR) continue;
					// A destination that is itself a source is skipped here; the source-to-source
					// loop below covers that pair once instead of twice.
					if(-1 != sources.IndexOf(p=>dstR==p)) continue;

					if (src.PlatformOrigin != dst.PlatformOrigin) continue;
					
					// Maps the source's object space into the destination's object space through
					// screen space.
					var m = dstR.ExtFromObjectToScreen * srcR.ExtFromScreenToObject;
					queries.Add(new CollisionTestQuery(srcO,dstO,m,src,dst));
				}
			}

			for (int i = 0; i < sources.Length; i++)
			{
				var srcR = sources[i];
				var src = items.FirstOrDefault(o => o.MeshHandle.Value == srcR.CurrentDentalObject);
				if(src is null) continue;
				
				long srcM = src.ColliderVolume;
				var srcO = ccc.GetResultOf(srcM);
				if (srcO.IsNull()) continue;

				// Starting j at i+1 gives each unordered pair once; with three sources the pairs
				// are (0,1), (0,2) and (1,2).
				for (int j = i+1; j < sources.Length; j++)
				{
					var dstR =sources[j];
					var dst = items.FirstOrDefault(o => o.MeshHandle.Value == dstR.CurrentDentalObject);
					if (dst is null) continue;

					var m = dstR.ExtFromObjectToScreen * srcR.ExtFromScreenToObject;
					long dstM = dst.ColliderVolume;
					var dstO = ccc.GetResultOf(dstM);
					if (dstO.IsNull()) continue;

					if (src.PlatformOrigin != dst.PlatformOrigin) continue;

					queries.Add(new CollisionTestQuery(srcO,dstO,m,src,dst));
				}
			}

			var results = await CollideMeshesFast(queries);

			for(int i=0;i< results.Length;++i)
			{
				var result = results[i];
				if (result.Cancelled) continue;

				// The item is found through the query addon first, then by matching collider
				// result, and for the first object also by mesh handle.
				var i1 = (result.Addon1 as PrintStudioItem)??items.FirstOrDefault(o=>ccc.GetResultOf(o.ColliderVolume)==result.Object1)??items.FirstOrDefault(o => o.MeshHandle.Value == result.Object1);
				var i2 = (result.Addon2 as PrintStudioItem)??items.FirstOrDefault(o=>ccc.GetResultOf(o.ColliderVolume)==result.Object2);
				if (i1 is null) continue;
				
				// For a full test a pair is recorded only if the collision is not partial and
				// either colliding fraction exceeds 0.01; fractions 0.005 and 0.02 count, while
				// 0.005 and 0.008 do not.
				if (result.FastCollision)
				{
					if (result.FastCollisionResult)
						using (await _collidingL.WriterLockAsync())
							_colliding.Add(new ObjectHandleTuple(i1.MeshHandle.Value, i2.MeshHandle.Value));
				}
				else if (i2 is null) continue;
				else if(!result.PartialCollision && (result.CollidingFraction1 > 0.01f || result.CollidingFraction2 > 0.01f))
					using (await _collidingL.WriterLockAsync())
						_colliding.Add(new ObjectHandleTuple(i1.MeshHandle.Value, i2.MeshHandle.Value));
			}

			// lastOne controls whether each item's renderer is refreshed once the flags are set.
			await UpdateCollisionStateAsync(items,lastOne);
		}

		/// <summary>
		/// An item collides if its handle appears on either side of any stored pair. The red state
		/// is shown only for items on the selected platform and plunger, unless no platform or
		/// plunger is selected, the scene is rectangular, or an interaction step is running.
		/// Non-selected items still get their flag and issue update.
		/// </summary>
		private async Task UpdateCollisionStateAsync(PrintStudioItem[] items, bool lastOne)
		{
			foreach (var o in items)
			{
				var r = o.MeshRenderer;
				if (r is null) continue;
				var srcH = o.MeshHandle.Value;
				bool colliding;
				using (await _collidingL.ReaderLockAsync())
					colliding = _colliding.Any(t => t.Item1 == srcH || t.Item2 == srcH);

				o.CollisionsDetected.Set(colliding, false);
				var plu = o.OwnerPlu.Value;
				var pla = o.OwnerPla.Value ?? plu?.Parent;
				var selPla = pla?.Parent._selectedPlatform;
				var selPlu = plu?.Parent.SelectedPlunger ?? pla?.SelectedPlunger;
				// A null selection matches every item, so with no platform selected every
				// platform's items count as on selection.
				bool onSelection = (selPla == pla || selPla == null) && (selPlu == plu || selPlu == null || Rectangular.Value);
				await r.Colliding.SetAsync(colliding && (onSelection||InInteractionStep),false);
				if (lastOne) o.UpdateRenderer(false);
				await r.RefreshToStyle(GetItemStyle(onSelection));
				o.ItemIssues.UpdateSelfAndDependent();
			}
		}
		
		private async Task UpdateCollisionStateAsync()
		{
			var items = Platforms.SelectMany(pla => pla.EnumItems(false)).ToArray();
			await UpdateCollisionStateAsync(items,true);
		}
		
		/// <summary>
		/// The listed constraint modes are the ones whose moves need item analysis.
		/// </summary>
		private bool RequiresAnalysis =>
			_target.Constraints.Value switch
			{ EConstraints.X or EConstraints.Y or EConstraints.horizontal12to15s or EConstraints.horizontal48 or EConstraints.vertical => true, _ => false };

		/// <summary>
		/// Runs during a drag, so analysis is the frequent kind and normalization is only
		/// signalled, not executed. In ScaleN mode only the preview renderer goes through the
		/// scaling check.
		/// </summary>
		private async Task ReanalyzeSceneFrequentlyAsync(RendererBase[] sources)
		{
			if (RequiresAnalysis && !Rectangular.Value)
				await ReanalyzeItemsAsync(sources,false);
			if (_target.Constraints.Value == EConstraints.ScaleN)
				foreach(var r in sources)
					if(r == _preview)
						ScalingProcedure(r);
		}

		/// <summary>
		/// Runs when a move settles. It also covers the Z constraint and leaving direct
		/// interaction, but needs a rectangular scene or at least one platform item. Every item
		/// then gets CompleteCA whether or not analysis ran.
		/// </summary>
		private async Task ReanalyzeSceneRarelyAsync(RendererBase[] sources)
		{
			if ((RequiresAnalysis || _target.Constraints.Value == EConstraints.Z || _target.ExitingDirectInteraction) && (Rectangular.Value || Platforms.Any(p => p.Items.Any())))
				await ReanalyzeItemsAsync(sources,true);
			foreach(var pla in Platforms.Source)
				foreach(var pi in pla.EnumItems(false))
					pi.CompleteCA();
		}
		
		/// <summary>
		/// Only interactive items that match a source renderer are analysed. Height equalization
		/// runs directly after rare analysis and is only notified after frequent analysis.
		/// </summary>
		private async Task ReanalyzeItemsAsync(RendererBase[] sources, bool rare)
		{
			foreach (var r in sources)
				foreach (var pla in Platforms)
					foreach (var pi in pla.EnumItems(false))
						if (r != pi.MeshRenderer) continue;
						else
						{
							pi.MeshRendererWorld.Set(r.World.Cvt(), false);
							pi.MeshRendererPostWorld.Set(r.CurrentMoveWorld.Cvt(), false);
						}

			bool triggerEqualization = false;
			var items = GetInteractiveItems2();
			foreach (var o in items) 
			{
				if(-1==sources.IndexOf(r=>o.MatchRenderer(r))) continue;
				await o.PerformAnalysisAsync(false,rare);
				triggerEqualization = true;
			}
			
			if (triggerEqualization)
				if (rare) await ForceHeightEqualization.DirectExecuteAsync();
				else ForceHeightEqualization.NotifyStateChange();
		}

		/// <summary>
		/// Same flow keyed by items instead of renderers. Each item's MeshRenderer is read without
		/// a null check, so every item passed in needs a renderer.
		/// </summary>
		public async Task ReanalyzeItemsAsync(PrintStudioItem[] pis, bool rare)
		{
			foreach (var pi in pis)
			{
				var r = pi.MeshRenderer;
				pi.MeshRendererWorld.Set(r.World.Cvt(), false);
				pi.MeshRendererPostWorld.Set(r.CurrentMoveWorld.Cvt(), false);
			}

			bool triggerEqualization = false;
			var items = GetInteractiveItems2();
			foreach (var o in items) 
			{
				if(-1 == pis.IndexOf(o)) continue;
				await o.PerformAnalysisAsync(false,rare);
				triggerEqualization = true;
			}
			
			if (triggerEqualization)
				if (rare) await ForceHeightEqualization.DirectExecuteAsync();
				else ForceHeightEqualization.NotifyStateChange();
		}

		/// <summary>
		/// Does nothing unless the ScaleN constraint is active and a preview renderer exists.
		/// </summary>
		public Task ScaleItemAsync(float newScale)
		{
			if (_target.Constraints.Value != EConstraints.ScaleN) 
				return Task.CompletedTask;
			var r = _preview;
			if (_preview == null) 
				return Task.CompletedTask;
			r.InteractiveScaleTo(newScale);
			return ScalingProcedureAsync(r);
		}

		private PrintStudioItem[] GetInteractiveItems1()
		{
			return  Rectangular.Value? _platformItems.ToArray():
					_plungerItems.Any()? _plungerItems.ToArray():
					_platformItems.ToArray();
		}

		/// <summary>
		/// Same choice as GetInteractiveItems1, except that in the platform case only multi-teeth
		/// items are returned.
		/// </summary>
		private PrintStudioItem[] GetInteractiveItems2()
		{
			return Rectangular.Value? _platformItems.ToArray():
					_plungerItems.Any()? _plungerItems.ToArray():
					_platformItems
						.Where(pi=>pi.MultiTeeth.Value).ToArray();
		}

		/// <summary>
		/// The scale is the length of the world-transformed Z unit vector. A uniform 1.2 scale
		/// gives 1.2 and queues the selected item for normalization, while 1.00005 is within the
		/// 0.0001 tolerance and needs nothing. The queued item is SelectedItem, not looked up from
		/// r.
		/// </summary>
		private bool ScalingProcedureCore(RendererBase r) //returns true if post-processing is necessary
		{
			var m = r.World;
			float scale = Vector3.TransformNormal(Vector3.UnitZ, m).Length();
			if (MathF.Abs(scale - 1) <= 0.0001f) return false;
			SignalChanges();
			var pi = SelectedItem.Value;
			using (_normalizationLock.Lock()) //no two tasks will attempt to normalize the same thing at the same time.
				_toNormalize.Add(pi);
			return true;
		}

		private void ScalingProcedure(RendererBase r)
		{
			if (ScalingProcedureCore(r)) ForceNormalization.NotifyStateChange();
		}

		private Task ScalingProcedureAsync(RendererBase r)
			=> ScalingProcedureCore(r) ? ForceNormalization.DirectExecuteAsync() : Task.CompletedTask;

		/// <summary>
		/// The Merge style follows LatePlatformMerge, and PreUnify is active only when late merge
		/// is off and some platform already has a united mesh. Tools not listed get null.
		/// </summary>
		public VisLibPP.XMLUtils.Style GetStyle(eToolObject e)
		{
			switch (e)
			{
				case eToolObject.PrintStudioMerge:
					return new VisLibPP.XMLUtils.Style(LatePlatformMerge.Value);
				case eToolObject.PrintStudioPreUnify:
					return new VisLibPP.XMLUtils.Style(Platforms.Any(pla => !LatePlatformMerge.Value && pla.UnitedMesh.Value != null));
				case eToolObject.PrintStudioSelect:
					return GetItemStyle(true);
			}
			return null;
		}

		/// <summary>
		/// Acts only in the PRS, PrintStudio23D and PrintStudioSel modes. Without a plunger in a
		/// non-rectangular scene, the height is the first plunger's height, or else half the
		/// platform height, so a plunger-less platform of height 10 gives 5. In a rectangular scene
		/// it is the Z middle of the united mesh, or else the largest item Z middle, floored at 0.
		/// A plunger replaces that height with its own shift and height.
		/// </summary>
		private async Task SetToCenterOverrideAsync(PrintStudioPlatform anyPlatform, PrintStudioPlatform platform, PrintStudioPlunger plunger)
		{
			var am = AppModeProperty.Value;
			if (am != EAppMode.PRS && am != EAppMode.PrintStudio23D && am != EAppMode.PrintStudioSel)
				return;

			
			var viewShift = Vector3.Zero;
			if (plunger is null)
			{
				if (!Rectangular.Value)
				{
					var anyPlunger = anyPlatform?.Plungers.FirstOrDefault();
					viewShift = viewShift + new Vector3(0,0,anyPlunger?.Height.Value??(anyPlatform?.Height.Value??0)/2);
				}
				else
				{
					var r = _united ?? anyPlatform?.UnitedMesh.Value;
					if (r != null) viewShift += new Vector3(0, 0, RendererBase.ComputeZMiddle(r.ExtVertices.Select(v => v.Position)));
					else
					{
						float dz = 0;
						if (anyPlatform != null)
							foreach (var pi in anyPlatform.Items.Source)
							{
								var r1 = pi.MeshRenderer;
								if (r1 is null) continue;
								var m = pi.MeshRendererWorld.Value.Cvt() * pi.MeshRendererPostWorld.Value.Cvt();
								dz = MathF.Max(dz,RendererBase.ComputeZMiddle(r1.ExtVertices.Select(v => Vector3.Transform(v.Position, m))));
							}
						viewShift += new Vector3(0,0,dz);
					}
				}

			}

			if (platform != null)
				viewShift += platform.Shift.Value ?? Vector3.Zero;

			if (plunger != null)
			{
				viewShift.Z = 0;
				viewShift += plunger.Shift.Value;
				viewShift += new Vector3(0, 0, plunger.Height.Value);
			}

			// During interaction the computed point becomes the rotation pivot, and the offset is
			// reduced to the first plunger's height.
			if (InInteractionStep && !Rectangular.Value) //allows 3D rotation.
			{
				await _target.SetPivotPointAsync(viewShift);
				viewShift = new(0,0,Platforms.SelectMany(pla => pla.Plungers)?.FirstOrDefault()?.Height.Value??0);
			}

			// The offset is negated so that the computed point moves to the view center.
			_target.ToCenterOverride = -viewShift;
		}
	}
}
