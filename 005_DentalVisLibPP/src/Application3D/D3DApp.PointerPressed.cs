/*
 * Handles a pointer press and a right tap in the 3D view. PointerPressedAsync records the press
 * and handles pivot assignment first. It then lets the boundary, CC, lasso and brush tools consume
 * the press. Otherwise it hit-tests and goes one of two ways: in simple mode it picks the nearest
 * translation, rotation or scaling handle and stores it in the _directInteraction fields; in multi
 * mode it updates the selection inside a SelectionManipulationRegion and starts grabbing through
 * ProceedWithAddedPointAsync. RightTapAsync deletes the hit renderer when the hit allows it, or
 * else passes the tap to the dispatcher's tap handler on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Input;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Interaction;
using static Dental.VisLibPP.Interaction.OnToothObject;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Vortice;
using Vortice.Mathematics;
using WinRT;

// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable RedundantBoolCompare

namespace Dental.VisLibPP.Application3D
{
	public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
	{
		        #region Interaction

		/// <summary>
		/// Returns null when renderings are hidden, when the press set the pivot, or when a tool
		/// consumed it. Otherwise it returns the hit test result, which ProceedWithAddedPointAsync
		/// may replace. regionSize is passed through to every MouseHitTest call.
		/// </summary>
		public async Task<HitTestResult> PointerPressedAsync(InteractionSource source, int regionSize = 0)
		{
			// Stored before the display check, so even an ignored press updates the last
			// interaction source.
			_lastPressedInteractionSource = source;

			// The same four-way test appears in ProceedWithAddedPointAsync and RightTapAsync, so a
			// new direct-interaction constraint has to be added in all three places.
			var simpleInteractionOnly =
				_simpleInteractionOnly || 
				Constraints.Value == EConstraints.DirectInteractionTranslation ||
				Constraints.Value == EConstraints.DirectInteractionRotation ||
				Constraints.Value == EConstraints.DirectInteractionScaling;

            if (!_displayRenderings)
			{
				return null;
			}
			
			// Set only after the display check, so a press made while renderings are hidden keeps
			// the previous press's point and button flags.
			_lastClickedPoint = source.ClickPointInterface;
			_wasLeftButtonPressed = source.IsLeftMouseButtonClicked;
			_wasRightButtonPressed = source.IsRightMouseButtonClicked;

			HitTestResult hit;
			// AssignPivotPoint is a one-shot request and is cleared before use. The press ends
			// here with null, so neither selection nor grabbing happens.
			if (source.IsMiddleMouseButtonClicked || AssignPivotPoint)
			{
				AssignPivotPoint = false;
				hit = MouseHitTest(source, regionSize, false);
				await SetPivotPointAsync(hit);
				return null;
			}

            if (!simpleInteractionOnly)
            {
	            // The vertex selection is dropped only on a plain press: no Ctrl, no Shift, no
	            // sticky selection, no right button and a method other than Retain. It also needs
	            // at least one selected vertex.
	            if (!source.IsCtrlPressed && 
	                !source.IsShiftPressed &&
	                !StickySelection.Value &&
	                !source.IsRightMouseButtonClicked &&
	                _selectedVertices.Count > 0 && 
	                VertexSelectionMethod.Value != EVertexSelectionMethod.Retain)
	            {
		            // new selection discriminates old selection
		            ResetVertexSelection();
	            }

                // The tools are tried in a fixed order and short-circuit, so at most one consumes
                // the press. CC runs only if boundary returned false, then lasso, then brush.
                var retInt = await ProcessBoundaryInteractionAsync(source);
	            if (!retInt) retInt = await ProcessCCInteractionAsync(source);
                if (retInt || 
	                ProcessLassoInteraction(source, true) || 
	                ProcessBrushInteraction(source, true))
                {
	                // A consumed press returns before any hit test. The interaction start and
	                // state keep their previous values.
	                _cleanupVertexSelection = true;
					return null;
                }
            }

            hit = MouseHitTest(source, regionSize);

            // A drag start is recorded only for a pure left press, in rendering space.
            // _interactionState then becomes a snapshot of the selection at press time.
            _interactionStart = source.IsLeftMouseButtonClicked && !source.IsRightMouseButtonClicked ? source.ClickPointRendering : null;
			_interactionEnd = null;
            _interactionState.Clear();
            _interactionState.AddRange(_selectedObjects);

            SetStartPositionSS(source);

		    if (simpleInteractionOnly) // 'singleInteraction' default-mode (click on objects, show haxis)
		    {
			    // Hover highlighting is cleared before handle picking.
			    await UpdateHoverEffectAsync(null);
			    if (Constraints.Value == EConstraints.DirectInteractionRotation ||
			        Constraints.Value == EConstraints.DirectInteractionScaling ||
			        Constraints.Value == EConstraints.DirectInteractionTranslation
			        )
			    {
				    var objs = _selectedObjects.ToArray();
				    // Handles are picked only for a left press with a non-empty selection. The
				    // right-button branch below is checked separately and can run in the same
				    // press.
				    if (objs.Any() && source.IsLeftMouseButtonClicked)
				    {
						var ip = InteractionPosition.Value;
						// W of the interaction position sets the gizmo size, and each handle
						// length is W times that axis's current scale. For example, W = 2 and
						// ScalingX = 1.5 give asx = 3.
						var cx = ip.W;
						var asx = cx * (float) ScalingX.Value;
						var asy = cx * (float) ScalingY.Value;
						var asz = cx * (float) ScalingZ.Value;

						_directInteractionScale = new Decimal3(ScalingX.Value, ScalingY.Value, ScalingZ.Value);

						// Degrees are converted to radians. With System.Numerics row vectors, the
						// X rotation applies first, then Y, then Z. This matrix is stored but does
						// not orient the handles below.
						var r = Matrix4x4.CreateRotationX((float) RotationX.Value * (MathF.PI / 180f)) *
								 Matrix4x4.CreateRotationY((float) RotationY.Value * (MathF.PI / 180f)) *
								 Matrix4x4.CreateRotationZ((float) RotationZ.Value * (MathF.PI / 180f));
						_directInteractionRotation = r;

						// The handles sit at the current translation offset by the interaction
						// position. The gizmo itself is axis-aligned and not rotated.
						var modelTranslation = Matrix4x4.CreateTranslation(
							(float) TranslationX.Value,
							(float) TranslationY.Value,
							(float) TranslationZ.Value);

						// transform into 'local' coordinate system
						modelTranslation *= Matrix4x4.CreateTranslation(
							ip.XYZ());

						// Each candidate replaces the best one only when strictly closer, so on a
						// tie the handle tested earlier wins. If nothing is hit, mode, minLp and
						// param stay null.
						var minD = float.MaxValue;
						Vector3? minLp = null;
						int? mode = null;
						decimal? param = null;

						switch (Constraints.Value)
						{
							case EConstraints.DirectInteractionTranslation:
							{
								// Each enabled axis has two candidates: the arrow tip, a cylinder
								// scaled 0.8/2.4/0.8 and moved out by the axis length (modes 1–3),
								// and the shaft (modes 4–6).
								var scale = Matrix4x4.CreateScale(0.8f, 2.4f, 0.8f);

								if (CanTranslateX.Value)
								{
									// The handle is built along Y and turned -90° about Z to lie
									// on X. The primitive tests use fixed unit sizes, so a
									// handle's size and placement come only from the matrix given
									// to ComputeRayTo.
									var m = scale * Matrix4x4.CreateTranslation(0, asx, 0) *
											   Matrix4x4.CreateRotationZ(-MathF.PI / 2) *
											   modelTranslation;
									// The shaft is shifted half a unit down before it is stretched
									// to twice the axis length, e.g. asx = 3 gives a Y scale of 6.
									var m2 = Matrix4x4.CreateTranslation(0, -0.5f, 0) * Matrix4x4.CreateScale(0.8f, asx * 2f, 0.8f) *
											   Matrix4x4.CreateRotationZ(-MathF.PI / 2) * modelTranslation;

									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 1;
											param = TranslationX.Value;
										}
									}

									ray = ComputeRayTo(source.PointScreenSpace, m2);
									d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 4;
											param = TranslationX.Value;
										}
									}
								}

								if (CanTranslateY.Value)
								{
									// The Y handles need no rotation because they are built along
									// Y.
									var m = scale * Matrix4x4.CreateTranslation(0, asy, 0) * modelTranslation;
									var m2 = Matrix4x4.CreateTranslation(0, -0.5f, 0) * Matrix4x4.CreateScale(0.8f, asy * 2f, 0.8f) * modelTranslation;

									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 2;
											param = TranslationY.Value;
										}
									}

									ray = ComputeRayTo(source.PointScreenSpace, m2);
									d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 5;
											param = TranslationY.Value;
										}
									}
								}

								if (CanTranslateZ.Value)
								{
									// A +90° turn about X moves the Y-built handle onto the Z
									// axis.
									var m = scale * Matrix4x4.CreateTranslation(0, asz, 0) * Matrix4x4.CreateRotationX(MathF.PI / 2) *
											  modelTranslation;
									var m2 = Matrix4x4.CreateTranslation(0, -0.5f, 0) * Matrix4x4.CreateScale(0.8f, asz * 2f, 0.8f) *
											  Matrix4x4.CreateRotationX(MathF.PI / 2) * modelTranslation;

									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 3;
											param = TranslationZ.Value;
										}
									}

									ray = ComputeRayTo(source.PointScreenSpace, m2);
									d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 6;
											param = TranslationZ.Value;
										}
									}
								}
							}
								break;

							case EConstraints.DirectInteractionRotation:
							{
								if (CanRotateX.Value)
								{
									// There is one ring per axis, scaled by the other two axis
									// lengths and flattened to 0.3. The X ring is turned about Y,
									// the Y ring about X, and the Z ring is left unturned. param
									// holds the current angle in degrees.
									var m = Matrix4x4.CreateScale(asz, asy, 0.3f) * Matrix4x4.CreateRotationY(MathF.PI / 2) * modelTranslation;
									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectRing(ray, 1.0f, 0.01f, 1.0f, false, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 1;
											param = RotationX.Value;
										}
									}
								}

								if (CanRotateY.Value)
								{
									var m = Matrix4x4.CreateScale(asx, asz, 0.3f) * Matrix4x4.CreateRotationX(MathF.PI / 2) * modelTranslation;
									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectRing(ray, 1.0f, 0.01f, 1.0f, false, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 2;
											param = RotationY.Value;
										}
									}
								}

								if (CanRotateZ.Value)
								{
									var m = Matrix4x4.CreateScale(asx, asy, 0.3f) * modelTranslation;
									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectRing(ray, 1.0f, 0.01f, 1.0f, false, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 3;
											param = RotationZ.Value;
										}
									}
								}
							}
								break;

							case EConstraints.DirectInteractionScaling:
							{
								// Each axis has a unit box at the end of the axis (modes 1–3) and
								// a shaft cylinder (modes 4–6). The boxes are moved along their
								// own axis without rotation, while the shafts are rotated like the
								// translation handles.
								var scale = Matrix4x4.CreateScale(1);

								if (CanScaleX.Value)
								{
									var m = scale * Matrix4x4.CreateTranslation(asx, 0, 0) * modelTranslation;
									// The shaft's length is the axis length minus half a unit,
									// e.g. asx = 3 gives a Y scale of 2.5.
									var m2 = Matrix4x4.CreateScale(0.5f, asx - 0.5f, 0.5f) * Matrix4x4.CreateRotationZ(-MathF.PI / 2) * modelTranslation;

									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectBox(ray, 1f, 1f, 1f, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 1;
											param = ScalingX.Value;
										}
									}

									ray = ComputeRayTo(source.PointScreenSpace, m2);
									d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 4;
											param = ScalingX.Value;
										}
									}
								}

								if (CanScaleY.Value)
								{
									var m = scale * Matrix4x4.CreateTranslation(0, asy, 0) * modelTranslation;
									var m2 = Matrix4x4.CreateScale(0.5f, asy - 0.5f, 0.5f) * modelTranslation;

									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectBox(ray, 1f, 1f, 1f, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 2;
											param = ScalingY.Value;
										}
									}

									ray = ComputeRayTo(source.PointScreenSpace, m2);
									d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 5;
											param = ScalingY.Value;
										}
									}
								}

								if (CanScaleZ.Value)
								{
									var m = scale * Matrix4x4.CreateTranslation(0, 0, asz) * modelTranslation;
									var m2 = Matrix4x4.CreateScale(0.5f, asz - 0.5f, 0.5f) * Matrix4x4.CreateRotationX(MathF.PI / 2) * modelTranslation;

									var ray = ComputeRayTo(source.PointScreenSpace, m);
									var d = GeometricPrimitives.IntersectBox(ray, 1f, 1f, 1f, out var lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 3;
											param = ScalingZ.Value;
										}
									}

									ray = ComputeRayTo(source.PointScreenSpace, m2);
									d = GeometricPrimitives.IntersectCylinder(ray, 1f, 1f, false, out lp);
									if (d.HasValue)
									{
										if (d.Value < minD)
										{
											minD = d.Value;
											minLp = lp;
											mode = 6;
											param = ScalingZ.Value;
										}
									}
								}
							}
								break;
						}

						// These fields are overwritten on every left press with a selection,
						// including with nulls when no handle was hit. param is the property value
						// at the moment of the press.
						_directInteractionCase = mode;
						_directInteractionBase = minLp;
						_directInteractionParameter = param;
						_directionInteractionModel = modelTranslation;
					}

					// In simple mode a right press with Shift toggles the hit renderer in the
					// selection, and without Shift it makes the hit renderer the only selection.
					// Only interactive, completely visible renderers count, and a miss leaves the
					// selection as it was.
					if (source.IsRightMouseButtonClicked)
					{
						// Selection changes are collected in the region and applied by SyncAsync
						// before it is disposed.
						using (var region = new SelectionManipulationRegion(this))
						{
							if (source.IsShiftPressed)
							{
								if (NotNullOrDisposed(hit?.Renderer) &&
									hit.Renderer.IsInteractive.Value &&
									hit.Renderer.IsVisibleCompletely)
								{
									if (_selectedObjects.Contains(hit.Renderer))
									{
										RemoveFromSelection(region, hit.Renderer);
									}
									else
									{
										AddToSelection(region, hit.Renderer);
									}
								}
							}
							else
							{
								if (NotNullOrDisposed(hit?.Renderer) &&
									hit.Renderer.IsInteractive.Value &&
									hit.Renderer.IsVisibleCompletely)
								{
									ClearSelection(region);
									AddToSelection(region, hit.Renderer);
								}
							}

							await region.SyncAsync();
						}
					}
				}
			}
			else // 'multiInteraction' mode (for magnet renderer)
			{
				// special handling for singular selections checks ID
				var deselectedHitRenderer = false;

				// special treatment for multi-axis-renderer
				_moved = false;
				// A press that misses everything releases the grabbed regions of the previously
				// clicked renderer, if that renderer is a CorelessMeshRenderer that can grab
				// regions. The hit renderer, null included, then becomes the last clicked one.
				if (_lastClickedRenderer is CorelessMeshRenderer mar &&
					mar.CanGrabRegions.Value)
				{
					if (hit?.Renderer == null)
					{
						mar.ReleaseSelection();
					}
				}
				_lastClickedRenderer = hit?.Renderer;

				using (var region = new SelectionManipulationRegion(this))
				{
					var selectionUpdated = false;

					// Shift, or an empty selection, toggles the hit renderer. That clears the drag
					// start and snapshot and keeps the next block from running.
					if (source.IsShiftPressed || !_selectedObjects.Any())
					{
						if (NotNullOrDisposed(hit?.Renderer) &&
							hit.Renderer.IsInteractive.Value &&
							hit.Renderer.IsVisibleCompletely)
						{
							if (_selectedObjects.Contains(hit.Renderer))
							{
								RemoveFromSelection(region, hit.Renderer);
								deselectedHitRenderer = true;
							}
							else
							{
								AddToSelection(region, hit.Renderer);
							}

							_interactionStart = null;
							_interactionState.Clear();
							selectionUpdated = true;
						}
					}

					// When the hit renderer is not selected, the selection is replaced, except
					// under ObjectSelection with Ctrl or Shift, where the hit is added. No
					// interactivity or visibility check is made here.
					if (!selectionUpdated && !_selectedObjects.Contains(hit?.Renderer))
					{
						if (Constraints.Value != EConstraints.ObjectSelection || 
							(!source.IsCtrlPressed && !source.IsShiftPressed))
						{
							ClearSelection(region);
						}

						if (NotNullOrDisposed(hit?.Renderer))
						{
							AddToSelection(region, hit.Renderer);
							_interactionStart = null;
							_interactionState.Clear();
						}
					}

					// Under the same modifier rule, a miss or a non-interactive hit clears the
					// selection, which can undo the AddToSelection just above.
					if (Constraints.Value != EConstraints.ObjectSelection || 
						(!source.IsCtrlPressed && !source.IsShiftPressed))
					{
						if (hit?.Renderer == null || !hit.Renderer.IsInteractive.Value)
						{
							ClearSelection(region);
						}
					}

					// When the selection expands, the hit renderer and each renderer attached to
					// it are added.
					if (ExpandSelection())
					{
						AddToSelection(region, hit?.Renderer);
						foreach (var additionalRenderer in await GetAttachedRenderersAsync(hit?.Renderer))
						{
							AddToSelection(region, additionalRenderer);
						}
					}

					// PrintItemClickAlign always ends with an empty selection, whatever the steps
					// above did.
					if (Constraints.Value == EConstraints.PrintItemClickAlign)
					{
						ClearSelection(region);
					}

					await region.SyncAsync();
				}

				// Both fields are reset first, so a miss leaves them at default and null.
				_lastClickedRendererPosition = default;
				_lastRenderer = null;
				if (NotNullOrDisposed(hit?.Renderer))
				{
					_lastClickedRendererPosition = hit.Renderer.Position;
					_lastRenderer = hit.Renderer;
					// In vertex selection mode, only the single vertex closest to the hit point is
					// reported.
					if (EditingModeKind.Value == EKind.VertexSelection)
					{
						await VertexSelectionDoneAsync.InvokeAsync(
							new Tuple<RendererBase, IEnumerable<int>, InteractionSource>(
								_lastRenderer, new[] { hit.GetVertexClosestToHit() }, source));
					}
				}

				// Grabbing starts on every selected object in turn. hit is reassigned each time,
				// so the result reflects the last object. Without a selection, the hit renderer is
				// grabbed only if it can be grabbed, the right button is allowed, and it was not
				// just deselected.
				if (_selectedObjects.Any())
				{
					foreach (var i in _selectedObjects)
					{
						var retHit = await i.MouseGrabStartAsync(source);
						hit = await ProceedWithAddedPointAsync(source, regionSize, retHit, hit);
					}
				}
				else if (NotNullOrDisposed(hit?.Renderer) &&
						 hit.Renderer.CanGrab &&
						 (!source.IsRightMouseButtonClicked || hit.Renderer.AllowGrabOnRightClick) &&
						 !deselectedHitRenderer)
				{
					var retHit = await hit.Renderer.MouseGrabStartAsync(source);
					hit = await ProceedWithAddedPointAsync(source, regionSize, retHit, hit);
				}
			}

			// Both modes end here. Axes are shown for the grabbed renderer, or else for the last
			// selected object, which can be null.
			await ShowAxesOfAsync(_grabbedRenderer ?? _selectedObjects.LastOrDefault());

			return hit;
		}

		/// <summary>
		/// Returns null when renderings are hidden or in simple mode. For a point or add-point hit
		/// it re-hit-tests so the result reflects the new state. It then makes the hit renderer the
		/// grabbed one unless that renderer is locked.
		/// </summary>
		private async Task<HitTestResult> ProceedWithAddedPointAsync(
			InteractionSource source,
			int regionSize,
			EHitMedium retHit,
			HitTestResult hit)
		{
			if (!_displayRenderings)
			{
				return null;
			}

			if (_simpleInteractionOnly ||
				Constraints.Value == EConstraints.DirectInteractionTranslation ||
				Constraints.Value == EConstraints.DirectInteractionRotation ||
				Constraints.Value == EConstraints.DirectInteractionScaling)
			{
				return null;
			}
			
			if (retHit == EHitMedium.Line3D_AddPoint || retHit == EHitMedium.Point)
			{
				hit = MouseHitTest(source, regionSize, false);
			}

			var nr = hit?.Renderer;
			if (NotNullOrDisposed(nr) && !nr.ObjectLocked)
			{
				await SetGrabbedRendererAsync(nr);
			}

			return hit;
		}

		/// <summary>
		/// Returns true when a tap handler handled the tap or a renderer was deleted. Hidden
		/// renderings, simple mode, Ctrl and Shift all return false before any hit test.
		/// </summary>
		public async Task<bool> RightTapAsync(InteractionSource source, int regionSize = 0)
		{
			if (!_displayRenderings)
			{
				return false;
			}

			if (_simpleInteractionOnly ||
				Constraints.Value == EConstraints.DirectInteractionTranslation ||
				Constraints.Value == EConstraints.DirectInteractionRotation ||
				Constraints.Value == EConstraints.DirectInteractionScaling)
			{
				return false;
			}

			if (source.IsCtrlPressed)
			{
				return false;
			}

			if (source.IsShiftPressed)
			{
				return false;
			}

			var hit = MouseHitTest(source, regionSize, false);

			// A right tap on empty space goes straight to the tap handler.
			if (!NotNullOrDisposed(hit.Renderer))
			{
				return await TapProcAsync(source);
			}

			if (!hit.CanDelete)
			{
				// A renderer with reactions blocks the tap handler, because of short-circuiting. A
				// non-deletable hit then returns false below.
				var tap = !hit.Renderer.HasReactions && await TapProcAsync(source);
				if (tap) return true;
			}

			if (!hit.CanDelete)
			{
				return false;
			}

			// Deletion can itself fail, and then the method reports false.
			var deletedObject = await RendererBase.DeleteAsync(hit.Renderer);
			if (!deletedObject)
			{
				return false;
			}

			// The hit's renderer is cleared after a successful delete.
			hit.Renderer = null;
	       
			return true;
		}

		/// <summary>
		/// Returns false when no handler is registered. The handler is read once into a local, so
		/// the null check and the call use the same delegate, and it runs on the UI thread.
		/// </summary>
		private async Task<bool> TapProcAsync(InteractionSource source)
		{
			var tap = EventDispatcher.TapHandler;
			if (tap == null) return false;
			return await AsyncTasks.RunInUIAsync(new AsyncTasks.SyncMethod<bool>(() => tap(source)));
		}

        #endregion
	}
}
