/*
 * Handles the per-position camera math, wireframe ring drawing, constant-buffer updates, teardown
 * and batch screenshot capture for the 3D view. Each screen position has its own ViewSettings in
 * ViewMapping, with GlobalView as the fallback. GetViewProjection builds a position's matrix from
 * that view, a position scale, a fixed screen offset, the projection and a Z normalisation.
 * GetWorld, GetWorldViewProjection and FromWorldToScreen build on that result. Camera moves,
 * centring and preset projections write into the ViewSettings and clear the pivot point.
 * CaptureScreenshotsAsync saves the global camera, hides or isolates renderers and widgets for
 * each setting, renders and saves each shot, then restores the saved state in a finally block.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.HID;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Widget;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml.Media;
using Nito.AsyncEx;
using SharpGen.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Direct2D1;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Rect = Vortice.Mathematics.Rect;
using Size = Windows.Foundation.Size;

namespace Dental.VisLibPP.Application3D
{
	public partial class D3DApp
		: D3DAppSwapChainPanelTarget
		, ID3DApp
		, IUndoRedoProvider
	{
		/// <summary>
		/// Draws a thick wireframe band around the local unit circle, spanning z from -1 to +1, by
		/// transforming points through m and using their XY as screen positions. It draws four
		/// circles: radius 1-r and radius 1+r, each at z = +1 and z = -1. For example, r = 0.1
		/// gives radii 0.9 and 1.1. sin and cos must hold samples of the same angles.
		/// </summary>
		private void DrawRing(float[] sin, float[] cos,
		                      float r,
		                      Matrix4x4 m,
		                      Color4 c)
		{
			float iR = 1.0f - r;
			float oR = 1.0f + r;
			DrawCircle(sin, cos, iR, +1.0f, m, c);
			DrawCircle(sin, cos, iR, -1.0f, m, c);
			DrawCircle(sin, cos, oR, +1.0f, m, c);
			DrawCircle(sin, cos, oR, -1.0f, m, c);
			// Projects the local Z axis onto the screen; its perpendicular is the screen direction
			// along which the band's left and right silhouette edges lie.
			Vector2 perpendicularInZ = Vector3.TransformNormal(
				new Vector3(0, 0, 1),
				m).XY();
			// Swapping (x, y) to (-y, x) turns the vector by 90 degrees.
			Vector2 perpendicular = new Vector2(-perpendicularInZ.Y, perpendicularInZ.X);
			perpendicular = perpendicular.NormalizeVector();

			Vector2 origin = Vector3.Transform(
				new Vector3(0, 0, 0),
				m).XY();

			// The starting values are the float extremes, so the first sample replaces both min
			// and max.
			float min = float.MaxValue, max = float.MinValue;
			Vector2 minP = Vector2.Zero, maxP = Vector2.Zero;

			int n = sin.Length;
			for (int i = 0; i < n; i++)
			{
				Vector3 ssP = Vector3.Transform(
					new Vector3(cos[i], sin[i], 0),
					m);
				// Signed screen distance of this unit-circle sample from the projected origin,
				// measured along the perpendicular; the smallest and largest values mark the
				// silhouette angles.
				float che = Vector2.Dot(ssP.XY() - origin, perpendicular);

				if (min > che)
				{
					min = che;
					minP = new Vector2(cos[i], sin[i]);
				}

				if (max < che)
				{
					max = che;
					maxP = new Vector2(cos[i], sin[i]);
				}
			}
			{
				// Joins the z = -1 and z = +1 circles at both silhouette angles and both radii,
				// giving four side edges. With empty arrays minP and maxP stay zero, so all four
				// lines run along the local Z axis.
				Device.DrawLine(
					Vector3.Transform(new Vector3(minP.X * iR, minP.Y * iR, -1),
					                  m).XY(),
					Vector3.Transform(new Vector3(minP.X * iR, minP.Y * iR, 1),
					                  m).XY(),
					c, 1.0f);
				Device.DrawLine(
					Vector3.Transform(new Vector3(minP.X * oR, minP.Y * oR, -1),
					                  m).XY(),
					Vector3.Transform(new Vector3(minP.X * oR, minP.Y * oR, 1),
					                  m).XY(),
					c, 1.0f);
				Device.DrawLine(
					Vector3.Transform(new Vector3(maxP.X * iR, maxP.Y * iR, -1),
					                  m).XY(),
					Vector3.Transform(new Vector3(maxP.X * iR, maxP.Y * iR, 1),
					                  m).XY(),
					c, 1.0f);
				Device.DrawLine(
					Vector3.Transform(new Vector3(maxP.X * oR, maxP.Y * oR, -1),
					                  m).XY(),
					Vector3.Transform(new Vector3(maxP.X * oR, maxP.Y * oR, 1),
					                  m).XY(),
					c, 1.0f);
			}
		}

		/// <summary>
		/// Draws a closed polygon of sin.Length segments at radius r and height h. The modulo wraps
		/// j, so the last sample joins back to the first; for example, n = 4 draws 0-1, 1-2, 2-3
		/// and 3-0. With n = 0 the loop never runs, so no modulo by zero occurs.
		/// </summary>
		private void DrawCircle(float[] sin, float[] cos,
		                        float r,
		                        float h,
		                        Matrix4x4 m,
		                        Color4 c)
		{
			int n = sin.Length;
			for (int i = 0; i < n; i++)
			{
				int j = (i + 1) % n;
				Device.DrawLine(
					Vector3.Transform(new Vector3(cos[i] * r, sin[i] * r, h),
					                  m).XY(),
					Vector3.Transform(new Vector3(cos[j] * r, sin[j] * r, h),
					                  m).XY(),
					c, 1.0f);
			}
		}

		private void SetPerRunParameters(ref PerRun perRun,
		                                 RendererBase item,
		                                 bool opaqueMode)
		{
			// SSAO is on only when the global switch, the renderer's own flag and its support for
			// the current opaque or transparent pass are all true.
			int useSSAO = (_SSAO && item.ExtUseSSAO && item.SupportSSAO(opaqueMode)) ? 1 : 0;

			// If the flag has not changed, the upload is skipped, so consecutive items with the
			// same setting cost no buffer write.
			if (perRun.SSAOEnabled == useSSAO)
				return;

			perRun.SSAOEnabled = useSSAO;
			// perRun is passed by ref, so the caller's copy matches what was written to the shared
			// buffer.
			_perRun.Item = perRun;
		}


		/// <summary>
		/// Looks up the renderer registered for the tool object, optionally binds a reference
		/// dental object, loads it and applies a default style. Returns null when no renderer is
		/// registered. A null-like r leaves the renderer's existing reference unchanged.
		/// </summary>
		public async Task<RendererBase> QueryToolObjectRendererAsync(eToolObject o,
		                                                             eDentalObject r)
		{
			var renderer = TList.GetRenderer<RendererBase>(o);
			if (renderer is null)
				return null;

			if (!r.IsNull())
				renderer.ReferenceDentalObject = r;
			await renderer.LoadObjectAsync();

			await renderer.RefreshToStyle(new XMLUtils.Style(), false);
			return renderer;
		}

		protected override void Dispose(bool disposeManagedResources)
		{
			// Setting the flag under RenderLock means it cannot change while another holder of the
			// lock is mid-frame.
			lock (RenderLock)
			{
				_isDisposed = true;
			}

			if (disposeManagedResources)
			{
				_clippingPlanesLock.Dispose();
			}

			// Events

			BusyMessage.IsShownChanged -= BusyMessage_IsShownChanged;
			// Both events use the same handler, so each one is detached separately. The detach
			// happens whether or not managed resources are being disposed.
			BusyMessage.SoftLockScreenChanged -= BusyMessage_IsShownChanged;

			// Renderer cleanup is started but not awaited, so it is not guaranteed to finish
			// before the managers below are disposed.
			AsyncTasks.FireAndForget(CleanRenderersAsync());

			// Destroy Managers
			MaterialManager.Dispose();
			GeometryManager.Dispose();
			TextureManager.Dispose();
			EventDispatcher.Dispose();
			Clean();
			DisposeShaders();
			DisposeGeometries();

			base.Dispose(disposeManagedResources);
		}

		protected override async Task RestoreVisibilityAsync()
		{
			// Restores renderers one at a time, in AllRenderers order.
			foreach (RendererBase obj in AllRenderers())
				await obj.RestoreVisibilityAsync();
		}

		public void SetMaterial(PerMaterial material)
		{
			// The write is skipped when the buffer does not exist or is marked invalid.
			if (_perMaterialBuffer is null || _perMaterialBuffer.Invalid)
				return;
			
			// Prevent bind of currently updated buffer.
			MaterialManager?.GetResources(_perMaterialBuffer.Content);

			_perMaterialBuffer.Item = material;
		}

		/// <summary>
		/// Uses the same guard and resource fetch as SetMaterial, but uploads a whole list through
		/// SetItems.
		/// </summary>
		public void SetMaterials(IList<PerMaterial> materials)
		{
			if (_perMaterialBuffer is null || _perMaterialBuffer.Invalid)
				return;

			// Prevent bind of currently updated buffer.
			MaterialManager?.GetResources(_perMaterialBuffer.Content);

			_perMaterialBuffer.SetItems(materials);
		}

		public void SetObject(PerObject objectValue)
		{
			// A missing or invalid buffer makes this a silent no-op. GetObject returns null when
			// the buffer is missing.
			if (_perObjectBuffer is null)
				return;

			if (!_perObjectBuffer.Invalid)
				_perObjectBuffer.Item = objectValue;
		}

		public PerObject? GetObject()
		{
			return _perObjectBuffer?.Item;
		}

		public void SetViewProjection(EViewProjection projection)
		{
			Matrix4x4 transform = Matrix4x4.Identity;

			// Picks a preset rotation. System.Numerics multiplies row vectors, so in A * B the
			// rotation A is applied first. For example, BottomView flips by π about X and then
			// turns by π/2 about Z. An unlisted value keeps the identity. Each preset calls
			// CenterCamera before the matrix overload resets the views.
			switch (projection)
			{
				case EViewProjection.TopView:
				{
					transform = Matrix4x4.CreateRotationZ(-MathF.PI / 2);
					CenterCamera();
				}
				break;
				case EViewProjection.TopAlternativeView:
				{
					transform = Matrix4x4.CreateRotationZ(MathF.PI / 2);
					CenterCamera();
				}
				break;
				case EViewProjection.BottomView:
				{
					transform = Matrix4x4.CreateRotationX(MathF.PI) *
					            Matrix4x4.CreateRotationZ(MathF.PI / 2);
					CenterCamera();
				}
				break;
				case EViewProjection.BottomAlternativeView:
				{
					transform = Matrix4x4.CreateRotationX(MathF.PI) *
					            Matrix4x4.CreateRotationZ(-MathF.PI / 2);
					CenterCamera();
				}
				break;
				case EViewProjection.LeftView:
				{
					transform = Matrix4x4.CreateRotationX(-MathF.PI / 2) *
					            Matrix4x4.CreateRotationY(MathF.PI);
					CenterCamera();
				}
				break;
				case EViewProjection.RightView:
				{
					transform = Matrix4x4.CreateRotationX(-MathF.PI / 2);
					CenterCamera();
				}
				break;
				case EViewProjection.FrontView:
				{
					transform = Matrix4x4.CreateRotationX(-MathF.PI / 2) *
					            Matrix4x4.CreateRotationY(-MathF.PI / 2);
					CenterCamera();
				}
				break;
				case EViewProjection.BackView:
				{
					transform = Matrix4x4.CreateRotationX(-MathF.PI / 2) *
					            Matrix4x4.CreateRotationY(MathF.PI / 2);
					CenterCamera();
				}
				break;
			}

			SetViewProjection(transform);
		}

		public void SetViewProjection(Matrix4x4 m)
		{
			// Applies one view matrix to every non-snapshot position, resetting zoom to 1 and
			// recentring each. The pivot is cleared first so no earlier pivot remains in effect.
			ResetPivotPoint();
			foreach ((ERendererPosition position, ViewSettings vs) in ViewMapping.Where((KeyValuePair<ERendererPosition, ViewSettings> v) => !IsSnapshot(v.Key)))
			{
				vs.Scale = 1.0f;
				vs.View = m;
				vs.CenterCamera();
			}
		}

		private void MoveSlices(Vector3 fromSS,
		                        Vector3 toSS)
		{
			// Only the XY part of the screen-space drag is used.
			Vector2 diff = (toSS - fromSS).XY();
			Vector3 diffPixelSpace = FromScreenSpaceToPixelSpaceV(diff);
			// The delta is added to the backup value rather than the current offset, so each call
			// replaces the previous result instead of adding to it.
			_slicingOffset = _slicingOffsetBackup + diffPixelSpace.XY();
			RequestUpdate();
		}


		private void MoveCamera(Vector3 fromSS,
		                        Vector3 toSS)
		{
			// The delta here is from minus to, the reverse order of MoveSlices.
			var diff = (fromSS - toSS).XY();
			// With synchronous rotation, or after a click on the global position, every view
			// except snapshots and independent minis moves by the same delta.
			if (SynchronousRotation || IsGlobal(_lastClickedRendererPosition))
			{
				foreach ((ERendererPosition position, ViewSettings vs) in ViewMapping.Where((KeyValuePair<ERendererPosition, ViewSettings> v) => !IsSnapshot(v.Key) && !IsIndependentMini(v.Key)))
				{
					vs.MoveCamera(diff);
				}
			}
			else
			{
				var view = GetViewOf(_lastClickedRendererPosition);
				// Only the clicked view moves. Dividing by its scaling factor keeps it in step
				// with the pointer even though it is drawn smaller; for example, a quadrant has
				// factor 0.5, so a 0.1 drag moves it by 0.2.
				view?.MoveCamera(diff / GetPositionScalingFactor(_lastClickedRendererPosition));
			}
		}

		/// <summary>
		/// Clears the pivot and both slicing offsets, then recentres every view. Snapshot and
		/// independent mini views also lose their rotation; other views keep theirs.
		/// </summary>
		public void CenterCamera()
		{
			ResetPivotPoint();
			_slicingOffset = Vector2.Zero;
			_slicingOffsetBackup = Vector2.Zero;
			foreach ((ERendererPosition position, ViewSettings vs) in ViewMapping)
			{
				if (IsSnapshot(position) || IsIndependentMini(position))
				{
					vs.View = Matrix4x4.Identity;
				}

				vs.CenterCamera();
			}
		}

		private void ResetPivotPoint()
		{
			// All four pivot forms are cleared together. The pivot renderer is then restyled with
			// Style(false), and that restyle is not awaited.
			_pivotPointW = null;
			_pivotPointR = null;
			_pivotPointSS = null;
			_pivotPointO = null;
			AsyncTasks.FireAndForget(_pivotPointRenderer.RefreshToStyle(new XMLUtils.Style(false), false));
		}

		public ViewSettings GetViewOf(ERendererPosition position)
		{
			// An unknown position falls back to GlobalView instead of throwing.
			if (!ViewMapping.ContainsKey(position))
				return GlobalView;
			return ViewMapping[position];
		}

		/// <summary>
		/// Applied in order to row vectors: view matrix, uniform scale, screen offset for the
		/// position's region, projection, then a Z rescale. X offsets are multiplied by aspect so
		/// they follow the width-to-height ratio. A Height of 0 makes aspect infinite.
		/// </summary>
		public Matrix4x4 GetViewProjection(ERendererPosition position)
		{
			// Fix Normalization
			float aspect = (float)Width / Height;
			// Create fixed aspect ratio camera...
			Matrix4x4 viewProjection = Matrix4x4.Identity;

			// Check each position...
			ViewSettings vs = GetViewOf(position);

			// New camera transform to the view settings to support independent positions..
			viewProjection = viewProjection * vs.ViewMatrix;
			
			// Scale for position.
			var scale = GetPositionScalingFactor(position);
			// Scale the view...
			scale *= vs.Scale;

			// Scale is the position factor times the view's zoom; for example, a quadrant at zoom
			// 2 gets 0.5 * 2 = 1.
			viewProjection = viewProjection * Matrix4x4.CreateScale(scale);

			// Place position in Screen.
			// To find center of this position, do world to screen transform after mapping.
			switch (position)
			{
				case ERendererPosition.UpperHalf:
				{
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(0, -0.3f, 0);
					break;
				}
				case ERendererPosition.LowerHalf:
				{
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(0, 0.3f, 0);
					break;
				}
				case ERendererPosition.RightLowerSedecimant:
				{
					// With g = 0.28 this small view's centre moves to (0.72 * aspect, 0.28), close
					// to the right edge.
					float g = 0.28f;
					Matrix4x4 screenTransformation = Matrix4x4.CreateTranslation(
						(1.0f - g) * aspect,
						g,
						0.0f);

					viewProjection = viewProjection * screenTransformation;
					break;
				}
				case ERendererPosition.RightUpperQuadrant:
				{
					// 1/4 Area
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(0.5f * aspect, 0.5f, 0);
					break;
				}
				case ERendererPosition.RightLowerQuadrant:
				{
					// 1/4 Area
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(0.5f * aspect, -0.5f, 0);
					break;
				}
				case ERendererPosition.LeftUpperQuadrant:
				{
					// 1/4 Area
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(-0.5f * aspect, 0.5f, 0);
					break;
				}
				case ERendererPosition.LeftLowerQuadrant:
				{
					// 1/4 Area
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(-0.5f * aspect, -0.5f, 0);
					break;
				}
				case ERendererPosition.LeftHalf:
				{
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(0.4f * aspect, 0, 0);
					break;
				}
				case ERendererPosition.RightHalf:
				{
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(-0.4f * aspect, 0, 0);
					break;
				}
				// Uses the same offset as RightLowerQuadrant.
				case ERendererPosition.ScannerSnapshot:
				{
					viewProjection = viewProjection * Matrix4x4.CreateTranslation(0.5f * aspect, -0.5f, 0);
					break;
				}
			}

			viewProjection = viewProjection * vs.ProjectionMatrix;
			// Normalize Z Size...
			var camSpace = Vector4.Transform(new Vector4(0, 0, 0, 1), viewProjection);
			var camSpaceZPlus = Vector4.Transform(new Vector4(0, 0, 1, 1), viewProjection);
			// Rescales Z so one unit covers DefaultZSize in depth for every position. For example,
			// a span of 0.5 with DefaultZSize 2 gives a Z scale of 4. A span of 0 makes the scale
			// infinite.
			viewProjection = viewProjection * Matrix4x4.CreateScale(1.0f, 1.0f,
			                                                        (float)DefaultZSize / Math.Abs(camSpaceZPlus.Z - camSpace.Z));

			return viewProjection;
		}
		
		public Matrix4x4 GetViewNormalization(ERendererPosition position)
		{
			// Returns the same matrix as GetViewProjection.
			return GetViewProjection(position);
		}

		public static float GetPositionScalingFactor(ERendererPosition position)
		{
			// Global gets 1, other positions 0.5, sedecimants 0.25 and upper/lower cuts 0.4. Later
			// checks override earlier ones, so the upper/lower cut value wins if both tests hold.
			float scale = 1.0f;
			if (position != ERendererPosition.Global)
			{
				scale = 0.5f;
			}

			if (IsSedecimant(position))
			{
				scale = 0.25f;
			}

			if (IsUpperLowerCut(position))
				scale = 0.4f;

			return scale;
		}

		public Matrix4x4 GetRotationSpace(ERendererPosition position)
		{
			// Global transform... 
			if (IsSedecimant(position))
				return Matrix4x4.CreateScale(GlobalScalingFactor);
			return Matrix4x4.CreateTranslation(ToCenter) * Matrix4x4.CreateScale(GlobalScalingFactor);
		}

		public Matrix4x4 GetWorld(ERendererPosition position)
		{
			// World is the rotation space followed by the position's own view matrix.
			return GetRotationSpace(position) * GetViewOf(position).View;
		}

		public Matrix4x4 GetWorldViewProjection(ERendererPosition position = ERendererPosition.Global)
		{
			return GetWorld(position) * GetViewProjection(position);
		}

		public Matrix4x4 GetWorldViewProjectionMinusRotation(ERendererPosition position)
		{
			// Same as GetWorldViewProjection but without GetRotationSpace, so there is no centring
			// or global scaling.
			return GetViewOf(position).View * GetViewProjection(position);
		}

		/// <summary>
		/// World to Screen transform considering camera projections and directions.
		/// </summary>
		public Matrix4x4 FromWorldToScreen(ERendererPosition position = ERendererPosition.Global)
		{
			// Adding (1, -1) and scaling by (W/2, -H/2) maps clip X,Y in [-1, 1] to pixels with
			// the origin at the top left. For example, at 800×600, clip (0, 0) maps to (400, 300)
			// and (-1, 1) maps to (0, 0). A Z scale of 0 flattens depth.
			return GetWorldViewProjection(position) *
			       // ... and translate/scale to Screen Coordinates
			       Matrix4x4.CreateTranslation(1.0f, -1.0f, 0.0f) *
			       Matrix4x4.CreateScale(0.5f * Width, -0.5f * Height, 0.0f);
		}
		
		/// <summary>
		/// World to Screen transform considering camera projections and directions.
		/// </summary>
		public Matrix4x4 FromWorldToScreenZ(ERendererPosition position = ERendererPosition.Global)
		{
			// Same mapping as FromWorldToScreen, but the Z scale of 1 keeps the depth produced by
			// GetViewProjection.
			return GetWorldViewProjection(position) *
			       // ... and translate/scale to Screen Coordinates
			       Matrix4x4.CreateTranslation(1.0f, -1.0f, 0.0f) *
			       // Normal Depth..
			       Matrix4x4.CreateScale(0.5f * Width, -0.5f * Height, 1.0f);
		}

		public void MessengerRegistration()
		{
			// The handlers are anonymous lambdas, so each call adds another pair of subscriptions.
			HIDManager.HIDEvent += (s, e) => { ReceiveHIDMessage(e); };
			HIDManager.HIDSpeedChanged += (s, e) => { ReceiveHIDMessageSpeed(e); };
		}
		/// <summary>
		/// Snapshot only texture is developed.
		/// </summary>
		public async Task<bool> CaptureScreenshotsAsync(params IEnumerable<ScreenshotSettings> set)
		{
			// Waits for shaders first. ScreenshotLock then lets only one capture run at a time.
			await WaitUntilShadersReadyAsync();
			using (await ScreenshotLock.LockAsync())
			{
				// Restore back for message scheme.
				OIT = SettingsStoreBase.OIT;
				MSAA = SettingsStoreBase.MSAA;
				SSAO = SettingsStoreBase.SSAO;

				// Materialising once avoids enumerating the input twice.
				var settingArr = set as ScreenshotSettings[] ?? set.ToArray();
				int popupID = AddPopup(Dental.Utils.Resources.GetString("Message_Screenshot_Generation"));

				// Backup...
				Matrix4x4 globalViewMatrix = Matrix4x4.Identity;
				float globalScale = 1.0f;
				Vector3 globalPos = Vector3.Zero;

				Render(true);
				// The current resolution is captured so the finally block can tell whether any
				// setting changed it.
				Int3? ssr = ScreenshotResolution;
				// Remove center of object transformation...
				Vector3? toCenterBackup = default;

				bool success = true;

				using (new SuspendRenderingRegion(this, true))
				{
					using var progress = new ProgressRegion(settingArr.Length);
					// These maps record each touched renderer and widget's visibility from before
					// its first change. The ContainsKey checks keep that first state when several
					// settings touch the same item.
					var restoreR = new Dictionary<RendererBase, bool>();
					var restoreW = new Dictionary<WidgetBase, bool>();

					// Constant Frame size...
					try
					{
						// Store current states...
						{
							// The global camera and centre override are saved here and written
							// back in finally on every exit path, including break and exceptions.
							globalViewMatrix = GlobalView.View;
							globalScale = GlobalView.Scale;
							globalPos = GlobalView.Position;
							toCenterBackup = _toCenterOverride;

							// Snapshot Alter..
							GlobalView.Scale = 0.5f;
							GlobalView.CenterCamera();
							_toCenterOverride = null;
							_forceHiddenArrows = true;
						}

						foreach (ScreenshotSettings s in settingArr)
						{
							// Null entries are removed in place, which changes the caller's
							// settings object.
							s.OnlyRenderers.RemoveAll(badR => badR is null);

							// Reset Global Buffers...
							_captureRs.Clear();
							// The capture set is replaced with this shot's isolated renderers.
							_captureRs.UnionWith(s.OnlyRenderers);

							// Collect all renderers to be hidden.
							foreach (RendererBase r in s.HideRenderers)
							{
								if (r is not null && !restoreR.ContainsKey(r))
								{
									restoreR.Add(r, r.IsVisible);
									await r.RefreshToStyle(XMLUtils.Style.Invisible, true);
								}
							}

							// Every part and descendant not already recorded is recorded and
							// restyled concurrently: visible if listed, otherwise invisible.
							// Renderers already hidden through HideRenderers keep that style.
							if (s.OnlyRenderers.Any())
							{
								// Hide all other renderers...
								await Task.WhenAll(GetAllRenderers()
								                  .SelectMany(r => r.PartsAndSelf)
								                  .SelectMany(r => r.DescendantsAndSelf)
								                  .Where(r => r is not null && !restoreR.ContainsKey(r))
								                  .Select(async r =>
								                  {
									                  restoreR[r] = r.IsVisible;
									                  XMLUtils.Style style = s.OnlyRenderers.Contains(r) ? XMLUtils.Style.Visible : XMLUtils.Style.Invisible;
									                  await r.RefreshToStyle(style, false);
								                  }));
							}

							// Collect all widgets to be hidden.
							foreach (WidgetBase d in s.HideWidgets)
							{
								if (!restoreW.ContainsKey(d))
									restoreW.Add(d, d.IsVisible);
								d.IsVisible = false;
							}

							// Change viewport settings...
							// Frame Size. Width/Height of the render target has a limit.
							// Frame Padding
							// -> 1.5 times.

							if (s.AdjustView.GetValueOrDefault())
							{
								if (s.Height != null || s.Width != null)
								{
									// The larger requested side is padded by 1.5 into a square
									// target. For example, 800×600 gives 1200×1200. Integer math
									// truncates, so 801 gives 2403 / 2 = 1201.
									int newSize = Math.Max(s.Height ?? 0, s.Width ?? 0);
									ScreenshotResolution = new Int3((newSize * 3 / 2), newSize * 3 / 2, 0);

									// The size change runs on the UI thread so the render target
									// is rebuilt at the new resolution before rendering.
									await AsyncTasks.RunInUIAsync(() => { SizeChanged(false); });
								}
							}

							// Each setting's view replaces the global rotation, while the scale
							// stays at 0.5.
							GlobalView.View = s.View;

							// Re-Render to the back buffer.
							Render(true);
							
							// Copies frame to current window buffer...
							if (CopyRenderingResults())
							{
								// When CopyRenderingResults reports true, only progress advances;
								// saving and the per-shot restore happen in the else branch.
								progress.Increment();
							}
							else
							{
								// A failed save stops the loop and makes the result false, but the
								// finally block still restores camera, scale, centre override,
								// resolution and visibility.
								if (!await SaveScreenshotRGBAAsync(new[] { s }))
								{
									success = false;
									break;
								}

								_captureRs.Clear();
								
								progress.Increment();
								// Auto restore styles..
								if (s.AutoStyleRenderers)
								{
									// The shot's own renderers are hidden before the recorded
									// visibilities below are reapplied, so a renderer in both ends
									// with its recorded state.
									foreach (RendererBase r in s.OnlyRenderers)
									{
										await r.RefreshToStyle(XMLUtils.Style.Invisible, true);
									}
								}

								// Restore renderer visibility
								foreach (KeyValuePair<RendererBase, bool> v in restoreR)
									await v.Key.RefreshToStyle(new XMLUtils.Style(v.Value), true);

								// Clearing the maps lets the next setting record fresh original
								// states.
								restoreR.Clear();

								// Restore widget visibility
								foreach (KeyValuePair<WidgetBase, bool> v in restoreW)
									v.Key.IsVisible = v.Value;

								restoreW.Clear();
							}
						}

						// The finally block runs before this result reaches the caller.
						return success;
					}
					finally
					{
						_captureRs.Clear();

						// Change viewport settings...
						_forceHiddenArrows = false;
						_toCenterOverride = toCenterBackup;

						GlobalView.Scale = globalScale;
						GlobalView.View = globalViewMatrix;
						// The position is restored after the view matrix so it is applied to the
						// restored camera.
						GlobalView.SetCameraPosition(globalPos);
						RemovePopup(ref popupID);
						// Restore render target window size
						if (ssr != ScreenshotResolution)
						{
							ScreenshotResolution = ssr;
							await AsyncTasks.RunInUIAsync(() => { SizeChanged(false); });
						}

						// Restore renderer visibility
						foreach (KeyValuePair<RendererBase, bool> v in restoreR)
							await v.Key.RefreshToStyle(new XMLUtils.Style(v.Value), true);

						// Reapplies any visibility still recorded, such as after a break or an
						// exception.
						restoreR.Clear();

						// Restore widget visibility
						foreach (KeyValuePair<WidgetBase, bool> v in restoreW)
							v.Key.IsVisible = v.Value;

						restoreW.Clear();
					}
				}
			}
		}

		public void StopAndTerminate()
		{
			// Logs why the device was removed, switches to the stop screen and writes the
			// HighPerformance profile values into the stored settings. It then shows a message and
			// terminates on a worker task without waiting for that task.
			Result reason = Device.Device.DeviceRemovedReason;
			RunningLog.Instance.WriteLine("Device failure because of {0}", reason);

			StopScreenActivated = true;
			RunningLog.Instance.WriteLine("GPU::StopScreen enacted!");
			Dental.Utils.ViewModels.SettingsViewModelBase.GraphicsProfile p = Dental.Utils.ViewModels.SettingsViewModelBase.HighPerformance;

			SettingsStoreBase.GPUMemoryMB = p.GPUMemoryMB;
			SettingsStoreBase.OIT = p.OIT;
			SettingsStoreBase.SSAO = p.SSAO;
			SettingsStoreBase.MSAA = 1 << p.MSAAIndex; // Map 0,1,2 to 1, 2, 4, respectively.
			Task.Run(async () =>
			{
				await MessageBox.ShowOkAsync(Dental.Utils.Resources.GetString("GPU_StopScreen_Title"),
				                             Dental.Utils.Resources.GetString("GPU_StopScreen_Message"),
				                             new DialogID());
				await AppLifetime.GracefulTerminationAsync();
			});
		}
		
		// Helper functions
		public void ExecuteInLockStep(Action a, bool justLock = false)
		{
			// Unless justLock is set, the default viewport and scissor region are reset even if
			// the action throws, so viewport changes made inside the action do not carry over to
			// later drawing.
			lock (RenderLock)
			{
				try
				{
					a();
				}
				finally
				{
					if (!justLock)
						SetDefaultViewportAndScissorsRegion();
				}
			}
		}

		/// <summary>
		/// Same as the void overload; the finally block runs after the action's value has been
		/// computed.
		/// </summary>
		public T ExecuteInLockStep<T>(Func<T> a, bool justLock = false)
		{
			lock (RenderLock)
			{
				try
				{
					return a();
				}
				finally
				{
					if (!justLock)
						SetDefaultViewportAndScissorsRegion();
				}
			}
		}
		
		/// <summary>
		/// Returns false here; derived classes can override it.
		/// </summary>
		protected virtual bool HideVersionNote
		{
			get { return false; }
		}
		public async void OnD3DAppFailureNoWait(object sender,
		                                        EventArgs e)
		{
			// In AgentCAD mode only the log entry is written. Otherwise the error dialog is shown,
			// and emergency termination runs once the dialog task completes.
			Result reason = Device.Device.DeviceRemovedReason;
			RunningLog.Instance.WriteLine("Device failure because of {0}", reason);
			// Do not show this message for agent mode...
			if (Dental.Utils.Resources.AppModeProperty.Value == EAppMode.AgentCAD)
				return;
			
			string title = Dental.Utils.Resources.GetString("ErrorGraphicDeviceFailedTitle");
			string message = Dental.Utils.Resources.GetString("ErrorGraphicDeviceFailed");

			await MessageBox.ShowOkAsync(title, message, new DialogID());
			
			AppLifetime.EmergencyTermination();
		}
		
		/// <summary>
		/// True for AOIT
		/// </summary>
      public bool UseAOIT
		{
			get => _useAOIT;
			private set
			{
				// Repeated assignments are ignored. On a change, the OIT buffers are rebuilt, a
				// redraw is requested and GraphicsSettingsChanged is raised.
				if (_useAOIT == value)
					return;
				_useAOIT = value;
				UpdateOITBuffers();
				RequestUpdate();
				GraphicsSettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
      
		/// <summary>
		/// Inverse of UseAOIT: setting OIT to true selects the non-AOIT path and goes through the
		/// same change handling.
		/// </summary>
		public bool OIT
      {
         get => !UseAOIT;
         set => UseAOIT = !value;
      }
	}
}
