/*
 * Lays out the items of a print platform, either by nesting them into vertical strips of a
 * rectangular platform or by orienting and grouping them around plungers. LayoutAsync first
 * prepares renderers and styles, then branches on Rectangular. The rectangular branch picks
 * global, incremental or advanced nesting from the NewItem flags, LaidOit and PreselectedEntities.
 * The plunger branch pins item meshes in a shared collision cache, asks for per-plunger and
 * multi-plunger layouts, and writes the results into each item's MeshRendererWorld and
 * MeshRendererPostWorld. LaidOit is set at the end, so later calls do nothing unless enforce is
 * passed.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Transactions;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT;

namespace Dental.CAD.Logic.PrSt
{
	public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
	{
		/// <summary>
		/// LayoutAsync as the core and balancing call it: simulated annealing is the advanced
		/// nesting.
		/// </summary>
		public Task<bool> AutomaticLayoutAsync(bool enforce, bool differential, bool simulatedAnnealing)
			=> LayoutAsync(enforce, simulatedAnnealing, differential);

		/// <summary>
		/// Returns false without changing anything when a layout already exists and enforce is
		/// false; every other path ends by returning true.
		/// </summary>
		public async Task<bool> LayoutAsync(bool enforce, bool advancedNesting, bool differential)
		{
			if (LaidOit.Value && !enforce)
				return false;

			// Read once, before the connectors are reset, and passed later to both the per-plunger
			// and the multi-plunger layout calls.
			var currentDist = Parent.ActualCollisionDToMuffle;
			await SetConnectorsAsync(null);

			// Renderers are created before styles are refreshed and before the plunger branch's
			// platform collision test reads item.MeshRenderer.
			foreach (var item in EnumItems(false))
				await item.GetOrCreateRendererAsync();

			foreach (var item in Items.Source)
				await item.RefreshToStyleAsync(true);
			foreach (var item in Plungers.Source)
				await item.RefreshToStyleAsync(true);
			if (Rectangular.Value)
			{
				var ps = PrintStudioCore.Instance;
				var mainVolumeBBox = GetPlatformBoundingBox();
				var bboxes = new List<QuickBoundingBox>();
				var globXMin = mainVolumeBBox.Min.X;
				var globXSize = mainVolumeBBox.Size.X;
				// Each strip loses half of XMarginPX on every inner edge, so two neighbouring
				// strips end up a full XMarginPX apart, while the outer platform edges get no
				// margin.
				var margin = ps.XMarginPX.Value / 2.0f;
				var splits = ps.XSplitNumber.Value;
				// Builds XSplitNumber + 1 strips of equal width along X, each spanning the full Y
				// and Z of the platform. Example: Min.X 0, Size.X 120, XSplitNumber 2 and
				// XMarginPX 10 give strips 0–35, 45–75 and 85–120.
				for (var split = 0; split <= splits; split++)
				{
					var marginL = split == 0 ? 0 : margin;
					var marginR = split == splits ? 0 : margin;
					var bboxMin = globXMin + globXSize * split / (ps.XSplitNumber.Value + 1) + marginL;
					var bboxMax = globXMin + globXSize * (split + 1) / (ps.XSplitNumber.Value + 1) - marginR;
					bboxes.Add(new QuickBoundingBox(new Vector3(bboxMin, mainVolumeBBox.Min.Y, mainVolumeBBox.Min.Z), new Vector3(bboxMax, mainVolumeBBox.Max.Y, mainVolumeBBox.Max.Z)));
				}
				var items = Items.ToArray();
				// Every item's orientation is optimized only for a plain layout. In differential
				// mode only the new items are optimized below, and advanced nesting skips this
				// step.
				if (!differential && !advancedNesting) 
					await OptimizeOrientationAsync(items);

				var existing = items.Where(pi => !pi.NewItem.Value).ToArray();
				var newer = items.Where(pi => pi.NewItem.Value).ToArray();
				// The NewItem flags are cleared right after the split, so the next layout treats
				// these items as existing.
				foreach (var x in newer)
					x.NewItem.Set(false, false);

				if (differential && newer.Any() && !advancedNesting)
					await OptimizeOrientationAsync(newer);

				var transformationMask = 1.0f;

				// True when nothing was added since the last completed layout; advancedNesting
				// then chooses between advanced nesting and the global simple nesting.
				var UserLayoutExists = !newer.Any() && existing.Any() && LaidOit.Value;
				var diffLaid = PrintStudioCore.Instance.PreselectedEntities.Value;
				if(UserLayoutExists)
                {
					if (advancedNesting)
						using (new Dental.Utils.BusyMessage.RegionByResource("PrintStudio_ComputingAdvancedLayout"))
							ApplyAdvancedNesting(items, bboxes);
					else
						ApplySimpleNestingGlobal(items, bboxes, transformationMask);
                }
				else if(newer.Any())
                {
					// With new items, PreselectedEntities or a change the user made to an existing
					// item leads to ApplySimpleNesting with existing and new items passed
					// separately. Otherwise the whole platform is nested again.
					if (diffLaid)
					{
						ApplySimpleNesting(existing, newer, bboxes, transformationMask);
					}
					else
					{
						if (DidTheUserChangeAnyItem(existing, bboxes, transformationMask))
						{
							ApplySimpleNesting(existing, newer, bboxes, transformationMask);
						}
						else
						{
							ApplySimpleNestingGlobal(items, bboxes, transformationMask);
						}
					}
				}
				else
                {
					// Reached when there are no new items and either no existing items or no
					// earlier layout. Here PreselectedEntities, not advancedNesting, selects the
					// advanced nesting.
					if (diffLaid)
					{
						using (new Dental.Utils.BusyMessage.RegionByResource("PrintStudio_ComputingAdvancedLayout"))
							ApplyAdvancedNesting(items, bboxes);
					}
					else
					{
						ApplySimpleNestingGlobal(items, bboxes, transformationMask);
					}
				}
            }
			else
			{
				bool enforceUp = true;

				// Repeats the whole plunger layout when the 100g collision test below switches the
				// configuration.
				while (enforceUp)
				{
					enforceUp = false;
					var itemMats = new Dictionary<PrintStudioPlunger, Matrix4x4[]>();
					var itemSharpness = new Dictionary<PrintStudioPlunger, eDentalObject[]>();
					var itemInitDir = new Dictionary<PrintStudioPlunger, Vector3[]>();
					var connItems = new List<PrintStudioItem>();
					var connPlungers = new List<PrintStudioPlunger>();
					var connGroupSizes = new List<int>();
					var connInitDirs = new List<Matrix4x4>();
					var connInitPositions = new List<Matrix4x4>();
					var connCurrentOri = new List<Matrix4x4>();
					var platformHeight = Height.Value;
					// Collects, per plunger, the items that have a mesh, a connector point and an
					// axis point. connItems, connPlungers and connInitDirs are filled in the same
					// order, and connGroupSizes records each plunger's count so the flat lists can
					// be split back into groups.
					foreach (var plunger in Plungers)
					{
						var plungerHeight = plunger.Height.Value;
						// Height difference between platform and plunger, passed to the
						// orientation suggestion.
						var movingDown = platformHeight - plungerHeight;
						var defConnIts = new List<PrintStudioItem>();
						var defSharpness = new List<eDentalObject>();
						var defTasks = new List<Task<Matrix4x4?>>();
						var defInitDir = new List<Vector3>();
						var connItSize = 0;
						foreach (var item in plunger.Items)
						{
							var mesh = item.MeshHandle.Value;
							var connPoint = item.ConnectorPoint.Value;
							var axisPoint = item.AxisPoint.Value;
							// PlungerPoint is cleared for every item of the plunger, including
							// items skipped for lacking data.
							item.PlungerPoint.Set(null);
							if (!mesh.IsNull() && connPoint.HasValue && axisPoint.HasValue)
							{
								defConnIts.Add(item);
								connItems.Add(item);
								defSharpness.Add(mesh);
								defInitDir.Add((axisPoint.Value - connPoint.Value).NormalizeVector());
								await item.ComputeSegmentationAsync(false);
								defTasks.Add(PrintStudioTasks.SuggestItemOrientationAsync(mesh, item.Indication.Value.ToString(), item.SegmentationMask, connPoint.Value, axisPoint.Value, movingDown, 1f));
								connPlungers.Add(plunger);
								connItSize++;
							}
						}

						connGroupSizes.Add(connItSize); 					

						// Results are read by index against defConnIts, so they must come back in
						// the order the tasks were added; a missing orientation becomes the
						// identity matrix.
						var mats = (await defTasks.WhenAllNonNull()).ToArray();
						connInitDirs.AddRange(mats.Select(m => m.HasValue ? m.Value : Matrix4x4.Identity));

						for(var i = 0; i < connItSize; i++)
						{
							var m = mats[i];
							var item = defConnIts[i];
							if(m.HasValue)
	                        {
								// This orientation does not last: the next step resets
								// MeshRendererWorld to identity, and the orientation is carried on
								// in connCurrentOri instead.
								item.MeshRendererWorld.Set(m.Value.Cvt());
							}
	                    }

						itemMats.Add(plunger, mats.Select((mat) => mat.HasValue ? mat.Value : Matrix4x4.Identity).ToArray());
						itemSharpness.Add(plunger, defSharpness.ToArray());
						itemInitDir.Add(plunger, defInitDir.ToArray());
					}

					var oldplunger = Plungers.FirstOrDefault();
					Vector3 plungerInitdir = new Vector3(0, 0, oldplunger?.Height.Value ?? 0);

					//Move into init position
					foreach (var item in Items)
					{
						item.MeshRendererWorld.Set(Matrix4x4.Identity.Cvt());
						// Every item starts at the platform Shift raised by the first plunger's
						// height, so the height range below is computed from this common start.
						item.MeshRendererPostWorld.Set(Matrix4x4.CreateTranslation((Shift.Value??Vector3.Zero) + plungerInitdir).Cvt());
					}

					//Compute Heights
					var vals = await ComputeItemMaxHeightRangeAsync();
					var minAxis = vals.Item1;
					var maxAxis = vals.Item2;
					// Midpoint of the computed height range, passed as the global axis to each
					// per-plunger layout.
					var globalAxis = (minAxis + maxAxis) / 2;

					var collisionCache = VolumeCollisionsCC.Instance;

					var manualCluster = new List<eDentalObject>();
					var manualClusterPin = new List<long>();
					foreach (var plunger in Plungers)
					{
						if (itemSharpness.TryGetValue(plunger, out var sharpnessArr) && itemMats.TryGetValue(plunger, out var matsArr) && itemInitDir.TryGetValue(plunger, out var diosArr))
						{
							// Each mesh is pinned in the shared collision cache at identity with
							// the parent's mesh offset. The pin ids are kept so that every pin,
							// including those of skipped plungers, is released after the
							// multi-plunger layout.
							var pins = await Task.WhenAll(sharpnessArr.Select(o => collisionCache.InitAsync(o, Tuple.Create(Matrix4x4.Identity, Parent.ActualMeshOffset, PrintStudioCore.CollisionCellsize, PrintStudioCore.CollisionRad), true)));
							manualClusterPin.AddRange(pins);

							var pinned = pins.Select(collisionCache.GetResultOf).ToArray();

							// A plunger whose pinned objects are not all available is skipped. Its
							// items get no init positions, so connInitPositions may be shorter than
							// connItems.
							if (pinned.Any(t => t.IsNull()))
							{
								connCurrentOri.AddRange(matsArr);
								continue;
							}

							// Orientation entries are added in the same count as the returned
							// positions so connCurrentOri stays index-aligned with connItems; if
							// the call fails, only the orientations are added.
							var res = await PrintStudioTasks.SuggestPlungerLayoutAsync(pinned, diosArr, matsArr, plunger.Radius.ReadonlyValue, (uint)Plungers.Items.Count, globalAxis, currentDist);

							if (res != null)
							{
								connInitPositions.AddRange(res.Select((r, i) => r));
								connCurrentOri.AddRange(res.Select((r, i) => matsArr[i]));
							}
							else
							{
								connCurrentOri.AddRange(matsArr);
							}

							manualCluster.AddRange(pinned);
						}
					}

					// Combines all plunger groups into one layout. The result is read as one
					// matrix per entry of connGroupSizes, and a null result leaves every group at
					// identity.
					var multiCluster = await PrintStudioTasks.SuggestMultiPlungerLayoutAsync(
						manualCluster.ToArray(),
						connInitDirs.ToArray(),
						connInitPositions.ToArray(),
						connGroupSizes.ToArray(),
						connPlungers.FirstOrDefault()?.Radius.ReadonlyValue ?? 1.0f,
						Radius.Value,
						1.0f,
						currentDist);
					
					foreach(var item in manualClusterPin)
						collisionCache.Unpin(item);

					var j = 0;
					var k = 0;
					foreach (var itemGroup in connGroupSizes)
					{
						// k advances once per group and j once per item, so j walks connItems,
						// connPlungers and connCurrentOri in the order they were filled.
						var m = multiCluster == null ? Matrix4x4.Identity : multiCluster[k++];
						var pos = m.Translation;
						// The translation becomes the plunger shift and is cleared, leaving m with
						// only its rotational part.
						m.M41 = m.M42 = m.M43 = 0;
						for (var i = 0; i < itemGroup; i++)
						{
							var plunger = connPlungers[j++];

							// Set once per item, so a plunger ends up with the position of its
							// group's matrix.
							plunger.Shift.Set(pos);
							var worldShift = plunger.WorldShift;
							var item = connItems[j - 1];

							var orMat = connCurrentOri[j - 1];

							var additionalTranslation = Matrix4x4.CreateTranslation(new Vector3(0, 0, plunger.Height.Value));

                            // With row-vector System.Numerics matrices, this applies the item
                            // orientation first, then the group rotation, then a lift by the
                            // plunger height, then the plunger's world shift.
                            var mm = orMat * m * additionalTranslation * Matrix4x4.CreateTranslation(worldShift);

							item.MeshRendererPostWorld.Set((mm).Cvt());
						}
					}

					// For a single plunger in the 100g configuration, each item's stored matrices
					// are applied to its renderer and tested against the platform. The first
					// collision switches to 200g, syncs the parent and reruns the loop, which then
					// skips this test unless the sync sets 100g again.
					if (Plungers.Count == 1 && string.Equals(Configuration.Value, "100g", StringComparison.OrdinalIgnoreCase))
					{
						var mustError = false;
						foreach (var item in Items)
						{
							var iterr = item.MeshRenderer;
							if (iterr == null)
								continue;
							var pomatIter = iterr.World;
							var prmatIter = iterr.CurrentMoveWorld;
							iterr.World = item.MeshRendererWorld.Value.Cvt();
							iterr.CurrentMoveWorld = item.MeshRendererPostWorld.Value.Cvt();
							if (item.CollideWithPlatform(true, true))
							{
								mustError = true;
								break;
							}
							// Renderer matrices are restored after a test without collision.
							iterr.World = pomatIter;
							iterr.CurrentMoveWorld = prmatIter;
						}
						if (mustError)
						{
							Configuration.Set("200g");
							await Parent.SyncConfigurationAsync(true);
							enforceUp = true;
						}
					}
				}

				var firstPlunger = Plungers.FirstOrDefault();
				var minZDev = Height.Value - (firstPlunger?.Height.Value ?? 0);
				// Tracks mass per plunger, starting from MassUsage, so each item goes to the
				// currently lightest plunger.
				var lastHitDict = new Dictionary<PrintStudioPlunger, float>();
				foreach(var p in Plungers) 
					lastHitDict.Add(p, p.MassUsage.Value);
				foreach (var item in Items)
				{
					var mesh = item.MeshHandle.Value;
					var connPoint = item.ConnectorPoints.Value;
					if (mesh.IsNull() || connPoint == null || connPoint.Length == 0)
						continue;

					var pMat = await PrintStudioTasks.SuggestItemOrientationAsync(mesh, item.Indication.Value.ToString(), connPoint, minZDev, 1f);
					var mat = pMat.HasValue ? pMat.Value : Matrix4x4.Identity;
					// Lifts the item 4.5 units in Z after orienting it.
					mat *= Matrix4x4.CreateTranslation(0, 0, 4.5f);

					// The comparison is strict, so on a tie the earlier plunger wins. Example:
					// masses 10 and 4 with items of mass 3 send the first item to the second
					// plunger (now 7), the next there too (now 10), and the third to the first
					// plunger.
					var bestLastHit = firstPlunger;
					foreach(var pla in Plungers)
                    {
						if (lastHitDict[bestLastHit] > lastHitDict[pla])
							bestLastHit = pla;
                    }

					mat *= Matrix4x4.CreateTranslation(bestLastHit?.Shift.Value ?? Vector3.Zero);

					// With no plungers, the item is only oriented and lifted.
					if (bestLastHit != null)
						lastHitDict[bestLastHit] = lastHitDict[bestLastHit] + (item.MassWithConnector.Value??0);

					item.MeshRendererWorld.Set((mat).Cvt());
				}

				foreach(var item in Items)
                {
					var pts = new List<Vector3>();
					// Final item placement; its inverse carries world directions back into item
					// coordinates.
					var itemPlacement = item.MeshRendererWorld.Value.Cvt() * item.MeshRendererPostWorld.Value.Cvt();
					var itemIPlacementI = itemPlacement.InvertM();
					var connPts = item.ConnectorPoints.Value;
					if (connPts == null)
						continue;
					for(var i = 0; i < connPts.Length; i++)
                    {
						var incentiveCPoint = connPts[i];
						var cpT = Vector3.Transform(incentiveCPoint, itemPlacement);
						PrintStudioPlunger closestMainPlunger = firstPlunger;
						var closestMViewOrigin = closestMainPlunger?.CoreCSOrigin ?? Vector3.Zero;
						foreach (var plunger in Plungers)
						{
							var tplungerOrigin = plunger?.CoreCSOrigin ?? Vector3.Zero;
							// The nearest plunger is chosen by XY distance to its CoreCSOrigin
							// only; ties keep the earlier plunger.
							if ((cpT - closestMViewOrigin).XY().LengthSquared() > (cpT - tplungerOrigin).XY().LengthSquared())
							{
								closestMainPlunger = plunger;
								closestMViewOrigin = tplungerOrigin;
							}
						}
						var dif = closestMViewOrigin - cpT;
						// TransformNormal ignores translation, so only the direction toward the
						// plunger origin is taken into item space, and the axis point is placed 10
						// times that direction away from it.
						dif = Vector3.TransformNormal(dif, itemIPlacementI).PatchedNormalize();
						pts.Add(incentiveCPoint - 10 * dif);
					}
					item.AxisPoints.Set(pts.ToArray());
					item.PlungersPoints.Set(null);
				}
			}

			// Set on every path that reaches here, so a later call without enforce returns false.
			LaidOit.Set(true);
			return true;
		}
	}
}
