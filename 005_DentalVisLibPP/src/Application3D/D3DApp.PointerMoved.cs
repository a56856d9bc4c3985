/*
 * Handles pointer movement in the 3D view and routes each move to one of several paths: rectangle
 * selection, the CC, lasso or brush tools, grab-moving of selected or grabbed renderers, scene
 * interaction, or direct gizmo manipulation. Direct manipulation casts a screen ray into a
 * handle's local frame, measures how far the hit lies from a captured base point, and writes
 * rounded values into the Translation, Rotation or Scaling properties. It also tracks the hovered
 * renderer, raises manipulation events, backs up view and clipping state when an interaction
 * starts, and derives screen-space start and pivot points. Fields such as _interactionStart,
 * _interactionEnd, _lastHoveredRenderer, _interactionStartSS and _interactionPivotSS are shared
 * between these methods, so SetStartPositionSS must run before GetEndPositionSS.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Interaction;
using Dental.Utils.Keyboard;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Dispatching;
using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Ray = Vortice.Mathematics.Ray;
using static Dental.Utils.Resources;
namespace Dental.VisLibPP.Application3D
{
	public partial class D3DApp
	{
		/// <summary>
		/// Returns true only when a grab-move reports that it handled the move; returns false when
		/// renderings are hidden, when a tool consumed the move, or when scene interaction or
		/// direct manipulation ran instead.
		/// </summary>
		public async Task<bool> PointerMovedAsync(InteractionSource source)
		{
			// The end point is kept only while the left button alone is held, so a right or
			// two-button drag clears it and disables rectangle selection.
			_interactionEnd = (source.IsLeftMouseButtonClicked && !source.IsRightMouseButtonClicked) ? source.ClickPointRendering : (Point?)null;

			Point? ss = _interactionStart;
			Point? se = _interactionEnd;

			// After a rectangle selection, grab and scene handling are skipped, but hover, events
			// and rotation cleanup still run; the selection happens even before the
			// _displayRenderings check.
			bool skipGrab = false;
			if (Constraints.Value == EConstraints.ObjectSelection)
			{
				RequestSlimUpdate();
				if (ss.HasValue && se.HasValue)
				{
					await SelectObjectsInRectAsync(ss.Value, se.Value, source);
					skipGrab = true;
				}
			}

			// Stays true unless scene interaction runs, and then the rotation display is cleared
			// at the end.
			bool hideRotations = true;

			// Any of the three direct modes forces the simple path, which disables the tools and
			// grab-moving below.
			bool simpleInteractionOnly = _simpleInteractionOnly || Constraints.Value == EConstraints.DirectInteractionTranslation || Constraints.Value == EConstraints.DirectInteractionRotation || Constraints.Value == EConstraints.DirectInteractionScaling;

			if (!_displayRenderings)
				return false;

			// Short-circuiting sets the order: lasso runs only if CC declined, and brush only if
			// both declined.
			bool processed = false;

			//Process CC
			if (!simpleInteractionOnly)
				processed = await ProcessCCInteractionAsync(source) ||
					//Process Lasso
					ProcessLassoInteraction(source) ||
					//Process Brush
					ProcessBrushInteraction(source);

			if (processed)
			{
				// A tool consumed the move, so the method returns before _moved is set and before
				// grabbing or direct manipulation.
				_cleanupVertexSelection = true;
				return false;
			}

			bool ret = false;

			_moved = true;

			source.GrabbedRenderer = _grabbedRenderer;
			// Axes follow the grabbed renderer, or else the most recently selected one; with
			// neither, null is passed.
			await ShowAxesOfAsync(_grabbedRenderer ?? _selectedObjects.LastOrDefault());

			if (!skipGrab)
			{
				// A non-empty selection takes precedence over the grabbed renderer, and scene
				// interaction runs when no selected renderer handles the grab.
				if (!simpleInteractionOnly && _selectedObjects.Any())
				{
					RendererBase[] rb = [.. _selectedObjects];
					processed = await MouseGrabMoveAsync(source, rb);
					ret = processed;

					if (!ret)
					{
						await SceneInteractionAsync(source);
						hideRotations = false;
					}
				}
				else if (!simpleInteractionOnly && NotNullOrDisposed(_grabbedRenderer))
				{
					// For a lone grabbed renderer, scene interaction is used as a fallback only in
					// Main app mode.
					processed = await MouseGrabMoveAsync(source, [_grabbedRenderer]);
					ret = processed;

					if (!ret)
					{
						if (AppModeProperty.Value == EAppMode.Main)
						{
							await SceneInteractionAsync(source);
							hideRotations = false;
						}
					}
				}
				else
				{
					// This branch is also taken in simple mode, so scene interaction runs there as
					// well and the rotation display is kept.
					await SceneInteractionAsync(source);
					hideRotations = false;
				}
			}

			if (simpleInteractionOnly)
			{
				// Hover highlighting is cleared in simple mode on every move.
				await UpdateHoverEffectAsync(null, null);

				if (Constraints.Value == EConstraints.DirectInteractionRotation || Constraints.Value == EConstraints.DirectInteractionScaling || Constraints.Value == EConstraints.DirectInteractionTranslation)
				{
					RendererBase[] rs = [.. _selectedObjects];

					// Direct manipulation runs only with a selection and the left button held.
					if (rs.Any() && source.IsLeftMouseButtonClicked)
					{
						// The W component is used as the base handle length, and each axis length
						// is that value times the captured scale, e.g. cr = 2, cs.X = 1.5 gives ix
						// = 3.
						float cr = InteractionPosition.Value.W;

						// Missing captured values fall back to unit scale, identity rotation and
						// model, a zero base point and a zero parameter; a missing case leaves
						// every property unchanged, but events are still cast.
						Decimal3 cs = _directInteractionScale ?? new Decimal3(Decimal.One, Decimal.One, Decimal.One);

						Matrix4x4 irb = _directInteractionRotation ?? Matrix4x4.Identity;

						float ix = cr * (float)cs.X;
						float iy = cr * (float)cs.Y;
						float iz = cr * (float)cs.Z;

						Matrix4x4 im = _directionInteractionModel ?? Matrix4x4.Identity;
						int? f = _directInteractionCase;
						Vector3 ii = _directInteractionBase ?? Vector3.Zero;
						decimal p = _directInteractionParameter ?? 0;

						// Translation and rotation round to 2 decimal places; scaling uses u + 2 =
						// 4.
						int u = 2;

						switch (Constraints.Value)
						{
							case EConstraints.DirectInteractionTranslation:
							{
								Matrix4x4 ib = Matrix4x4.CreateScale(0.8f, 2.4f, 0.8f);

								if (f.HasValue)
									switch (f.Value)
									{
										case (int)EInteractionType.TranslateX:
										case (int)EInteractionType.GuideTranslate:
										{
											// The Y-aligned handle is turned -90° about Z to lie
											// along X; TranslateX hits the head placed at ix, and
											// GuideTranslate hits the shaft stretched to 2·ix.
											Matrix4x4 h = ib * Matrix4x4.CreateTranslation(0, ix, 0) * Matrix4x4.CreateRotationZ((float)(-Math.PI * 0.5)) * im;
											Matrix4x4 s1 = Matrix4x4.CreateTranslation(0, -0.5f, 0) * Matrix4x4.CreateScale(0.8f, ix * 2, 0.8f) * Matrix4x4.CreateRotationZ((float)(-Math.PI * 0.5)) * im;
											// The ray is built in the chosen handle's local frame,
											// so the hit point d is local as well.
											if (GeometricPrimitives.IntersectCylinder(ComputeRayTo(source.PointScreenSpace, f == (int)EInteractionType.TranslateX ? h : s1, ERendererPosition.Global), 1000, 1, true, out Vector3? d).HasValue && d.HasValue)
											{
												Vector3 e = ii;

												// The local offset from the base point goes through
												// the handle matrix's linear part, and its X
												// component is added to the captured parameter, e.g.
												// p = 1.25 and dd = 0.4371 give Math.Round(1.6871,
												// 2) = 1.69.
												decimal dd = (decimal)Vector3.TransformNormal(d.Value - e, f == (int)EInteractionType.TranslateX ? h : s1).X;
												TranslationX.Set(Math.Round(p + dd, u), false, true, true);
											}
											break;
										}
										case (int)EInteractionType.TranslateY:
										case (int)EInteractionType.GuideTranslate2:
										{
											// Same as X, but the handle is already Y-aligned, so
											// no rotation is applied.
											Matrix4x4 h = ib * Matrix4x4.CreateTranslation(0, iy, 0) * im;
											Matrix4x4 l1 = Matrix4x4.CreateTranslation(0, -0.5f, 0) * Matrix4x4.CreateScale(0.8f, iy * 2, 0.8f) * im;
											if (GeometricPrimitives.IntersectCylinder(ComputeRayTo(source.PointScreenSpace, f == (int)EInteractionType.TranslateY ? h : l1, ERendererPosition.Global), 1000, 1, true, out Vector3? j).HasValue && j.HasValue)
											{
												Vector3 i = ii;

												decimal dd = (decimal)Vector3.TransformNormal(j.Value - i, f == (int)EInteractionType.TranslateY ? h : l1).Y;
												TranslationY.Set(Math.Round(p + dd, u), false, true, true);
											}
											break;
										}
										case (int)EInteractionType.TranslateZ:
										case (int)EInteractionType.GuideTranslate3:
										{
											// The handle is turned +90° about X to lie along Z,
											// and the Z component of the offset is used.
											Matrix4x4 h = ib * Matrix4x4.CreateTranslation(0, iz, 0) * Matrix4x4.CreateRotationX((float)(Math.PI * 0.5)) * im;
											Matrix4x4 n1 = Matrix4x4.CreateTranslation(0, -0.5f, 0) * Matrix4x4.CreateScale(0.8f, iz * 2, 0.8f) * Matrix4x4.CreateRotationX((float)(Math.PI * 0.5)) * im;
											if (GeometricPrimitives.IntersectCylinder(ComputeRayTo(source.PointScreenSpace, f == (int)EInteractionType.TranslateZ ? h : n1, ERendererPosition.Global), 1000, 1, true, out Vector3? l).HasValue && l.HasValue)
											{
												Vector3 k = ii;

												decimal dd = (decimal)Vector3.TransformNormal(l.Value - k, f == (int)EInteractionType.TranslateZ ? h : n1).Z;
												TranslationZ.Set(Math.Round(p + dd, u), false, true, true);
											}
											break;
										}
									}

								break;
							}
							case EConstraints.DirectInteractionRotation:
							{
								if (f.HasValue)
									switch (f.Value)
									{
										case (int)EInteractionType.RotateC:
										{
											// The ring is scaled by the two axis lengths that span
											// its plane and flattened to 0.3; turned about Y, it
											// drives rotation about X.
											Matrix4x4 n = Matrix4x4.CreateScale(iz, iy, 0.3f) * Matrix4x4.CreateRotationY((float)(Math.PI * 0.5)) * im;
											if (GeometricPrimitives.IntersectRing(ComputeRayTo(source.PointScreenSpace, n), 1, 0.01f, 1, true, out Vector3? d).HasValue && d.HasValue)
											{
												// The drag angle is the difference between the Atan2
												// angles of the base point and the hit, e.g. ww =
												// 0.5 and m1x = 0.2 give 0.3 rad, about 17.19°.
												float ww = MathF.Atan2(ii.X, ii.Y);
												float m1x = MathF.Atan2(d.Value.X, d.Value.Y);
												float m11 = ww - m1x;

												decimal dd = (decimal)(m11 / MathF.PI * 180);

												// The delta is applied on top of the captured
												// rotation and decomposed, so all three Euler angles
												// are written; if decomposition yields null, only
												// this axis is set to (p + dd) % 360, which keeps
												// the sign, e.g. -370 becomes -10.
												Vector3? rm = (irb * Matrix4x4.CreateRotationX(m11)).DecomposeToEulerAngles();
												if (rm.HasValue)
												{
													RotationX.Set(Math.Round((decimal)(rm.Value.X / MathF.PI * 180), u), false, true, true);
													RotationY.Set(Math.Round((decimal)(rm.Value.Y / MathF.PI * 180), u), false, true, true);
													RotationZ.Set(Math.Round((decimal)(rm.Value.Z / MathF.PI * 180), u), false, true, true);
												}
												else
												{
													RotationX.Set(Math.Round((p + dd) % 360, u), false, true, true);
												}
											}
											break;
										}
										case (int)EInteractionType.RotateB:
										{
											Matrix4x4 n = Matrix4x4.CreateScale(ix, iz, 0.3f) * Matrix4x4.CreateRotationX((float)(Math.PI * 0.5)) * im;
											if (GeometricPrimitives.IntersectRing(ComputeRayTo(source.PointScreenSpace, n), 1, 0.01f, 1, true, out Vector3? d).HasValue && d.HasValue)
											{
												float ww = MathF.Atan2(ii.X, ii.Y);
												float m1x = MathF.Atan2(d.Value.X, d.Value.Y);
												// The subtraction is reversed compared with RotateC
												// and RotateA, so the angle sign for this ring is
												// flipped.
												float m11 = m1x - ww;

												decimal dd = (decimal)(m11 / MathF.PI * 180);

												Vector3? rm = (irb * Matrix4x4.CreateRotationY(m11)).DecomposeToEulerAngles();
												if (rm.HasValue)
												{
													RotationX.Set(Math.Round((decimal)(rm.Value.X / MathF.PI * 180), u), false, true, true);
													RotationY.Set(Math.Round((decimal)(rm.Value.Y / MathF.PI * 180), u), false, true, true);
													RotationZ.Set(Math.Round((decimal)(rm.Value.Z / MathF.PI * 180), u), false, true, true);
												}
												else
												{
													RotationY.Set(Math.Round((p + dd) % 360, u), false, true, true);
												}
											}
											break;
										}
										case (int)EInteractionType.RotateA:
										{
											// This ring lies in the model's XY plane without extra
											// rotation and drives rotation about Z.
											Matrix4x4 n = Matrix4x4.CreateScale(ix, iy, 0.3f) * im;
											if (GeometricPrimitives.IntersectRing(ComputeRayTo(source.PointScreenSpace, n), 1, 0.01f, 1, true, out Vector3? d).HasValue && d.HasValue)
											{
												float ww = MathF.Atan2(ii.X, ii.Y);
												float m1x = MathF.Atan2(d.Value.X, d.Value.Y);
												float m11 = ww - m1x;

												decimal dd = (decimal)(m11 / MathF.PI * 180);

												Vector3? rm = (irb * Matrix4x4.CreateRotationZ(m11)).DecomposeToEulerAngles();
												if (rm.HasValue)
												{
													RotationX.Set(Math.Round((decimal)(rm.Value.X / MathF.PI * 180), u), false, true, true);
													RotationY.Set(Math.Round((decimal)(rm.Value.Y / MathF.PI * 180), u), false, true, true);
													RotationZ.Set(Math.Round((decimal)(rm.Value.Z / MathF.PI * 180), u), false, true, true);
												}
												else
												{
													RotationZ.Set(Math.Round((p + dd) % 360, u), false, true, true);
												}
											}
											break;
										}
									}
								break;
							}
							case EConstraints.DirectInteractionScaling:
							{
								// A scale of 1 is the identity, so the scale handles use the plain
								// translation and model.
								Matrix4x4 ib = Matrix4x4.CreateScale(1);

								if (f.HasValue)
									switch (f.Value)
									{
										case (int)EInteractionType.ScaleX:
										case (int)EInteractionType.GuideScale:
										{
											// ScaleX hits a box at ix along X, stretched to 1000
											// along that axis so the ray keeps hitting during the
											// drag; GuideScale hits a rotated cylinder instead.
											Matrix4x4 wm = ib * Matrix4x4.CreateTranslation(ix, 0, 0) * im;
											Matrix4x4 s1 = Matrix4x4.CreateScale(0.5f, ix - 0.5f, 0.5f) * Matrix4x4.CreateRotationZ((float)(-Math.PI * 0.5)) * im;
											Matrix4x4 rm = f == (int)EInteractionType.ScaleX ? wm : s1;
											Ray rn = ComputeRayTo(source.PointScreenSpace, rm);

											if ((f == (int)EInteractionType.ScaleX ? GeometricPrimitives.IntersectBox(rn, 1000, 1, 1, out Vector3? h) : GeometricPrimitives.IntersectCylinder(rn, 1000, 1, true, out h)).HasValue && h.HasValue)
											{
												Vector3 i = ii;

												// The offset is divided by cr to convert it to scale
												// units, then taken relative to the captured scale,
												// e.g. cs.X = 2, cr = 1, offset 0.5 gives kt = 1.25,
												// and with p = 0.8 gives rx = 1.0.
												decimal kt = ((decimal)(Vector3.TransformNormal(h.Value - i, rm).X / cr) + cs.X) / cs.X;
												decimal rx = p * kt;
												// The value is clamped to ScalingMin (default 0.01)
												// and ScalingMax (default unlimited), then rounded
												// to 4 places.
												decimal ro = Math.Max(rx, ScalingMin.Value ?? 0.01m);
												decimal jk = Math.Round(Math.Min(ro, ScalingMax.Value ?? decimal.MaxValue), u + 2);

												ScalingX.Set(jk, false, true, true);

												// Shift gives uniform scaling, but only when all
												// three axes may scale; otherwise the other two axes
												// are reset to their captured scales.
												if (KeyboardController.Instance.Shift.Value && CanScaleX.Value && CanScaleY.Value && CanScaleZ.Value)
												{
													ScalingY.Set(jk, false, true, true);
													ScalingZ.Set(jk, false, true, true);
												}
												else
												{
													ScalingY.Set(cs.Y, false, true, true);
													ScalingZ.Set(cs.Z, false, true, true);
												}
											}
											break;
										}
										case (int)EInteractionType.ScaleY:
										case (int)EInteractionType.GuideScale2:
										{
											Matrix4x4 wm = ib * Matrix4x4.CreateTranslation(0, iy, 0) * im;
											Matrix4x4 l1 = Matrix4x4.CreateScale(0.5f, iy - 0.5f, 0.5f) * im;
											Matrix4x4 rm = f == (int)EInteractionType.ScaleY ? wm : l1;
											Ray rn = ComputeRayTo(source.PointScreenSpace, rm);

											// The box is stretched along Y this time, matching the
											// axis being dragged.
											if ((f == (int)EInteractionType.ScaleY ? GeometricPrimitives.IntersectBox(rn, 1, 1000, 1, out Vector3? h) : GeometricPrimitives.IntersectCylinder(rn, 1000, 1, true, out h)).HasValue && h.HasValue)
											{
												Vector3 i = ii;

												decimal kt = ((decimal)(Vector3.TransformNormal(h.Value - i, rm).Y / cr) + cs.Y) / cs.Y;
												decimal rx = p * kt;
												decimal ro = Math.Max(rx, ScalingMin.Value ?? 0.01m);
												decimal jk = Math.Round(Math.Min(ro, ScalingMax.Value ?? decimal.MaxValue), u + 2);

												ScalingY.Set(jk, false, true, true);

												if (KeyboardController.Instance.Shift.Value && CanScaleX.Value && CanScaleY.Value && CanScaleZ.Value)
												{
													ScalingX.Set(jk, false, true, true);
													ScalingZ.Set(jk, false, true, true);
												}
												else
												{
													ScalingX.Set(cs.X, false, true, true);
													ScalingZ.Set(cs.Z, false, true, true);
												}
											}
											break;
										}
										case (int)EInteractionType.ScaleZ:
										case (int)EInteractionType.GuideScale3:
										{
											Matrix4x4 wm = ib * Matrix4x4.CreateTranslation(0, 0, iz) * im;
											Matrix4x4 n1 = Matrix4x4.CreateScale(0.5f, iz - 0.5f, 0.5f) * Matrix4x4.CreateRotationX((float)(Math.PI * 0.5)) * im;
											Matrix4x4 rm = f == (int)EInteractionType.ScaleZ ? wm : n1;
											Ray rn = ComputeRayTo(source.PointScreenSpace, rm);

											// The box is stretched along Z, and the Z offset
											// drives the ratio.
											if ((f == (int)EInteractionType.ScaleZ ? GeometricPrimitives.IntersectBox(rn, 1, 1, 1000, out Vector3? h) : GeometricPrimitives.IntersectCylinder(rn, 1000, 1, true, out h)).HasValue && h.HasValue)
											{
												Vector3 i = ii;

												decimal kt = ((decimal)(Vector3.TransformNormal(h.Value - i, rm).Z / cr) + cs.Z) / cs.Z;
												decimal rx = p * kt;
												decimal ro = Math.Max(rx, ScalingMin.Value ?? 0.01m);
												decimal jk = Math.Round(Math.Min(ro, ScalingMax.Value ?? decimal.MaxValue), u + 2);

												ScalingZ.Set(jk, false, true, true);

												if (KeyboardController.Instance.Shift.Value && CanScaleX.Value && CanScaleY.Value && CanScaleZ.Value)
												{
													ScalingX.Set(jk, false, true, true);
													ScalingY.Set(jk, false, true, true);
												}
												else
												{
													ScalingX.Set(cs.X, false, true, true);
													ScalingY.Set(cs.Y, false, true, true);
												}
											}
											break;
										}
									}

								break;
							}
						}

						// Raised after every direct-mode move with the button held, even when the
						// ray missed every handle.
						await CastManipulationEventsAsync(source, rs);
					}
				}
			}

			// Clears the rotation display whenever scene interaction did not run on this move.
			if (hideRotations)
				await ShowRotationFromToAsync(null, null, null, null);

			return ret;
		}

		/// <summary>
		/// Repeats the end-point update and the rectangle-selection check, returning true after a
		/// selection. Otherwise the active renderer is processed first, then each other renderer in
		/// rs, and the active one is skipped so it is not moved twice; the result is the OR of
		/// their grab results.
		/// </summary>
		private async Task<bool> MouseGrabMoveAsync(InteractionSource source, RendererBase[] rs)
		{
			_interactionEnd = (source.IsLeftMouseButtonClicked && !source.IsRightMouseButtonClicked) ? source.ClickPointRendering : (Point?)null;

			Point? ss = _interactionStart;
			Point? se = _interactionEnd;

			if (Constraints.Value == EConstraints.ObjectSelection)
			{
				RequestSlimUpdate();
				if (ss.HasValue && se.HasValue)
				{
					await SelectObjectsInRectAsync(ss.Value, se.Value, source);
					return true;
				}
			}

			bool ret = false;

			RendererBase r = source.ActiveRenderer;
			if (r != null)
			{
				if (r.NeedsHitTests)
					HitTestOnGPU(source, [r], NeedsAreaTests ? 5 : 0);

				if (r.HasInteractiveEditing)
				{
					await r.MouseMoveAsync(source);
				}

				ret |= await r.MouseGrabMoveAsync(source);
			}

			foreach (RendererBase rb in rs)
			{
				if (rb != r)
				{
					if (rb.NeedsHitTests)
						HitTestOnGPU(source, [rb], NeedsAreaTests ? 5 : 0);

					if (rb.HasInteractiveEditing)
					{
						await rb.MouseMoveAsync(source);
					}

					ret |= await rb.MouseGrabMoveAsync(source);
				}
			}

			await CastManipulationEventsAsync(source, rs);
			return ret;
		}

		private async Task CastManipulationEventsAsync(InteractionSource source,
			RendererBase[] selection)
		{
			// The flag marks the final move; a null source counts as final, and only then is
			// AfterManipulationStoppedAsync raised too.
			await AfterManipulationMadeAsync.InvokeAsync(new Tuple<RendererBase[], bool>(
				selection, source == null || source.LastOne));

			if ((source == null || source.LastOne))
				await AfterManipulationStoppedAsync.InvokeAsync(selection);
		}

		private async Task CastInteractionEventsAsync(InteractionSource source,
			RendererBase[] selection)
		{
			// The source is not used; only the selection is forwarded.
			await AfterInteractionMadeAsync.InvokeAsync(selection);
		}

		/// <summary>
		/// Returns null while renderings are hidden. The hit test runs even in simple mode, but
		/// hover is then cleared rather than given to the hit renderer.
		/// </summary>
		public async Task<HitTestResult> MouseCursorAsync(InteractionSource source, int regionSize = 0)
		{
			bool simpleInteractionOnly = _simpleInteractionOnly || Constraints.Value == EConstraints.DirectInteractionTranslation || Constraints.Value == EConstraints.DirectInteractionRotation || Constraints.Value == EConstraints.DirectInteractionScaling;

			if (!_displayRenderings)
				return null;

			HitTestResult retVal = MouseHitTest(source, regionSize);
			RendererBase n = retVal.Renderer;
			if (simpleInteractionOnly)
				n = null;

			await UpdateHoverEffectAsync(n, source);

			return retVal;
		}

		private async Task UpdateHoverEffectAsync(RendererBase n = null, InteractionSource source = null)
		{
			// The atomic swap means each caller gets a distinct previous renderer, so a hide is
			// not sent twice for the same change.
			RendererBase o = Interlocked.Exchange(ref _lastHoveredRenderer, n);

			// The previous renderer, and its parent if focusable, are hidden only when the hovered
			// renderer changed and the old one is still alive.
			if (o != n)
				if (NotNullOrDisposed(o))
				{
					await o.MouseHideAsync();
					RendererBase pr = o.Parent;
					if (pr != null && pr.CanBeFocused)
						await pr.MouseHideAsync();
				}

			// The current renderer gets a move on every call, not only on change, and source may
			// be null here.
			if (NotNullOrDisposed(n))
			{
				await n.MouseMoveAsync(source);
				RendererBase pr = n.Parent;
				if (pr != null && pr.CanBeFocused)
					await pr.MouseMoveAsync(source);
			}
		}

		public void MouseCursor(InteractionSource source)
		{
			// The grab cursor is applied only outside simple and direct modes, and only for a
			// grabbed renderer.
			if (_simpleInteractionOnly || Constraints.Value == EConstraints.DirectInteractionTranslation || Constraints.Value == EConstraints.DirectInteractionRotation || Constraints.Value == EConstraints.DirectInteractionScaling)
				return;

			_grabbedRenderer?.MouseGrabCursor(source);
		}

		public void StartInteraction()
		{
			// The slicing offset and view settings are saved before the disposal check, so they
			// are saved even while the app is disposing.
			_slicingOffsetBackup = _slicingOffset;

			foreach (ViewSettings view in ViewMapping.Values)
			{
				view.RememberRotateSettings();
				view.RememberMoveSettings();
			}

			if (IsDisposed || IsDisposing)
				return;

			// A read lock is enough because the list itself is only iterated; each plane saves its
			// own state.
			_clippingPlanesLock.EnterReadLock();
			try
			{
				foreach (ClippingPlane s in _clippingPlanes)
					s.Backup();
			}
			finally
			{
				_clippingPlanesLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Sets the screen-space pivot and start point, then maps the pivot into rotation space
		/// through the inverse of the world-view-projection times the rotation space. With no hit
		/// renderer or with a center override, the pivot is the explicit pivot or the projected
		/// -ToCenter, and the start takes the pointer at the pivot's depth.
		/// </summary>
		private void SetStartPositionSS(InteractionSource s)
		{
			RendererBase n = s.HitTestResult?.Renderer;

			ERendererPosition rp = ERendererPosition.Global;
			if (n != null)
				rp = n.Position;

			//Rotation space vs view space
			Matrix4x4 rs = GetRotationSpace(rp);

			Matrix4x4 wvp = GetWorldViewProjection(rp);

			if (n == null || _toCenterOverride.HasValue)
			{
				_interactionPivotSS = _pivotPointSS ?? Vector3.Transform(-ToCenter, wvp);
				_interactionStartSS = new Vector3(s.PointScreenSpace, _interactionPivotSS.Z);

			}
			else
			{
				//Use coordinates defined from hit-test results
				_interactionPivotSS = _pivotPointSS ?? Vector3.Transform(n.Centroid, n.VisibleWorld * wvp);
				// With a renderer hit, the pivot comes from its centroid through VisibleWorld
				// unless a pivot is set, and the start is the hit point itself.
				_interactionStartSS = s.HitTestResult.PointScreenSpace;
			}

			//Construct matrix that transforms screen space points into rotation space
			Matrix4x4 r = Matrix4x4.Multiply(Extensions2.InvertM(wvp), rs);

			_interactionPivotR = Vector3.Transform(_interactionPivotSS, r);
		}

		public Vector3 GetEndPositionSS(InteractionSource s)
		{
			RendererBase n = s.HitTestResult?.Renderer;

			// Without a hit renderer, the pointer is given the start depth, so the start and end
			// points share a depth plane.
			return n != null ? s.HitTestResult.PointScreenSpace : new Vector3(s.PointScreenSpace, _interactionStartSS.Z);
		}

		public void DisplayRadiusWidget(Vector3 pt, float? rad, string message = null, Matrix4x4? world = null)
		{
			// Nothing is shown when the widget does not exist.
			if (_radiusWidget == null)
				return;

			// The point translation is applied before the optional world matrix; a null radius is
			// stored as -100.
			_radiusWidget.World = Matrix4x4.CreateTranslation(pt) * (world ?? Matrix4x4.Identity);
			_radiusWidget.Radius = rad ?? -100.0f;
			_radiusWidget.Info = message;
		}
	}
}
