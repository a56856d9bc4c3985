/*
 * Builds and tears down the GPU resources that depend on the device and on the window size,
 * creates the decoration renderers (three axes, a rotation curve, a pivot point and a radius
 * widget), and turns text into extruded 3D geometry. Device-dependent creation first releases
 * every buffer and state through CleanUp, then recreates them and starts renderer creation without
 * awaiting it. Size-dependent creation rebuilds per-view resources, OIT buffers and render targets
 * under RenderLock, then recomputes the screen-space pivot. VectorizeText gets a single-channel
 * image from RasterizeText, which briefly resizes the swap chain to the measured text and reads
 * the back buffer back; the traced outlines and triangles are then extruded into front and back
 * faces.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using Nito.AsyncEx;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;
using static Dental.VisLibPP.Extensions;
using static Vortice.Direct3D11.D3D11;
using AnyTexture2D = (Vortice.Direct3D11.ID3D11Texture2D texture, string name);

namespace Dental.VisLibPP.Application3D
{
	public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
	{
		#region Public Properties

		public event EventHandler GraphicsSettingsChanged;

		#endregion Public Properties

		/// <summary>
		/// The interaction suspend state is refreshed on every change, but screenshots are queued
		/// only once the busy message has been hidden.
		/// </summary>
		private void BusyMessage_IsShownChanged(object sender, EventArgs e)
		{
			LimitInteractionRegion.UpdateSuspendState();

			if (BusyMessage.IsShown) return;

			QueueScreenshotSaving();
		}

		/// <summary>
		/// Queue saving screenshots if not currently rendering
		/// </summary>
		private void QueueScreenshotSaving()
		{
			// No screenshot work is done while either rendering suspension flag or the heavy-GPU
			// flag from the last frame is set.
			if (_suspendRenderingUser || _suspendRenderingCode || _lastRequireHeavyGPUComputations) return;
			// CopyRenderingResults returns true when it could not copy, so no save task is started
			// without a fresh frame.
			if (CopyRenderingResults()) return;

			// Saving runs on the thread pool and is not awaited, so the caller returns at once.
			Task.Run(SaveScreenshotsAsync);
		}

		/// <summary>
		/// Copies the last complete visible frame into the BGRA state under SwapchainLock. The
		/// result is inverted: true means nothing was copied because either side is null or
		/// invalid, and false means the copy happened.
		/// </summary>
		public bool CopyRenderingResults()
		{
			lock (SwapchainLock)
			{
				if (LastCompleteVisibleState.IsNull() || LastCompleteVisibleState.Value.Invalid) return true;
				if (LastRenderedState_BGRA.IsNull() || LastRenderedState_BGRA.Value.Invalid) return true;

				LastCompleteVisibleState.Value.CopyTo(LastRenderedState_BGRA.Value);
			}

			return false;
		}

		public bool SuspendRenderingUser { set => _suspendRenderingUser = value; }

		public bool ForbidLeftMouseRotation { get; set; }

		public bool RequiresHeavyGPUComputations => _lastRequireHeavyGPUComputations;

		public EVisualizationMethod VisualizationMethod
		{
			get => _visualizationMethod;
			set
			{
				if (_visualizationMethod == value) return;

				_visualizationMethod = value;
				RequestUpdate();
			}
		}

		public Vector3 ToCenter
		{
			// A non-null override wins, so setting ToCenter while an override is active stores the
			// value but the getter keeps returning the override.
			get => _toCenterOverride ?? _toCenter;
			set
			{
				if (_toCenter == value) return;

				_toCenter = value;
				RequestUpdate();
			}
		}
		/// <summary>
		/// Unlike ToCenter this has no equality check, so every assignment, including null to clear
		/// the override, requests an update.
		/// </summary>
		public Vector3? ToCenterOverride
		{
			get => _toCenterOverride;
			set
			{
				_toCenterOverride = value;
				RequestUpdate();
			}
		}

		#region Abstract Methods

		protected override void CleanupOnSuspension()
		{
			base.CleanupOnSuspension();

			Clean();
		}

		protected override void CreateDeviceDependentResources()
		{
			base.CreateDeviceDependentResources();

			// Releasing everything first lets this run again after a device change without leaking
			// the previous buffers and states.
			CleanUp();

			// On an invalid device the fields stay null after the cleanup above.
			if (Device.Invalid) return;

			var ic = ImmediateContext;
			// Constant buffers hold one element each, except the material buffer, which holds
			// MaxNumberOfMaterials entries.
			_perObjectBuffer = new(ic, 1);
			_perFrameBuffer = new(ic, 1);
			_perRun = new(ic, 1);
			_perMaterialBuffer = new(ic, MaxNumberOfMaterials);
			_shaderCall = new(ic, 1);
			_volumeRenderingCall = new(ic, 1);

			// Six vertices form the two triangles of a screen-space quad.
			_sliceSSQuad = new(ic, new SliceVertex[6]);
			_blitSSQuad = new(ic, new ScreenVertex[6]);

			CreateDrawingResources();

			// Depth testing is disabled for the OIT pass, so fragments are not rejected by depth.
			OIT_DSS = Device.Device.CreateDepthStencilState(new()
			{
				DepthEnable = false,
				DepthFunc = ComparisonFunction.Always,
				DepthWriteMask = DepthWriteMask.All,
				StencilEnable = false,
				StencilReadMask = byte.MaxValue,
				StencilWriteMask = byte.MaxValue
			});
			// Culling is off so both faces reach the OIT lists, and scissoring is on, which relies
			// on the scissor region set in CreateSizeDependentResources.
			OIT_RS = Device.Device.CreateRasterizerState(new()
			{
				CullMode = CullMode.None,
				FrontCounterClockwise = true,
				FillMode = FillMode.Solid,
				DepthClipEnable = false,
				MultisampleEnable = true,
				ScissorEnable = true
			});

			// Not awaited: this method returns before the decoration renderers exist, so code
			// using them must allow for null fields.
			CreateRenderersAsync().FireAndForget();
		}

		private async Task CreateRenderersAsync()
		{
			// Existing decorations and boundaries are disposed first, so repeated device creation
			// does not stack duplicates.
			await CleanRenderersAsync();

			_axisX = new(this, true)
			{
				CurrentToolObject = Utils.eToolObject.AxisX,
				IsDecoration = true,
				Readonly = true,
			};

			// Each renderer is initialized, its object loaded, and only then registered with the
			// app.
			_axisX.Initialize();
			await _axisX.LoadObjectAsync();
			Register(_axisX);

			_axisY = new(this, true)
			{
				CurrentToolObject = Utils.eToolObject.AxisY,
				IsDecoration = true,
				Readonly = true,
			};
			_axisY.Initialize();
			await _axisY.LoadObjectAsync();
			Register(_axisY);

			_axisZ = new(this, true)
			{
				CurrentToolObject = Utils.eToolObject.AxisZ,
				IsDecoration = true,
				Readonly = true,
			};
			_axisZ.Initialize();
			await _axisZ.LoadObjectAsync();
			Register(_axisZ);

			_rotationFromTo = new CorelessCurveRenderer(this)
			{
				CurrentToolObject = Utils.eToolObject.RotationFromTo,
				IsDecoration = true,
				Readonly = true,
			};
			_rotationFromTo.Initialize();
			await _rotationFromTo.LoadObjectAsync();
			Register(_rotationFromTo);

			_rotationFromTo.Thickness = 2f;

			// The Y axis gets no rotation, so the rotations map the model's Y direction onto X
			// (−90° about Z) and Z (+90° about X), and each axis is then stretched by 3 along its
			// own direction.
			var s = 3f;
			_axisX.World = Matrix4x4.CreateRotationZ(-MathF.PI / 2) * Matrix4x4.CreateScale(s, 1, 1);
			_axisY.World = Matrix4x4.Identity * Matrix4x4.CreateScale(1, s, 1);
			_axisZ.World = Matrix4x4.CreateRotationX(MathF.PI / 2) * Matrix4x4.CreateScale(1, 1, s);

			_pivotPointRenderer = new(null, Vector3.Zero, this)
			{
				CurrentToolObject = Utils.eToolObject.PivotPoint,
				TooltipVisible = false,
				IsDecoration = true,
				Readonly = true,
			};
			_pivotPointRenderer.Initialize();
			await _pivotPointRenderer.LoadObjectAsync();
			Register(_pivotPointRenderer);

			// The radius widget is only constructed and registered, without the Initialize and
			// LoadObjectAsync steps used above.
			_radiusWidget = new(this);
			Register(_radiusWidget);
		}

		public void LoadThemeResources()
		{
			// Null-conditional because renderer creation runs asynchronously and may not have
			// reached the widget yet.
			_radiusWidget?.LoadThemeResources();
		}

		private async Task CleanRenderersAsync()
		{
			// The disposals run concurrently; renderers that were never created contribute null
			// through the null-conditional calls.
			await Utils.Extensions.WhenAllNonNull([
				_axisX?.DisposeAsync(),
				_axisY?.DisposeAsync(),
				_axisZ?.DisposeAsync(),
				_pivotPointRenderer?.DisposeAsync(),
				_radiusWidget?.DisposeAsync(),
				_rotationFromTo?.DisposeAsync(),
				]);

			_axisX = null;
			_axisY = null;
			_axisZ = null;
			_pivotPointRenderer = null;
			_radiusWidget = null;
			_rotationFromTo = null;

			await CleanBoundariesAsync();
		}

		private void CleanUp()
		{
			// States are unbound from the context before the OIT states they may reference are
			// disposed.
			ImmediateContext?.SetStates(null, null);

			_slicesVolume?.Dispose(); _slicesVolume = null;
			_sliceSSQuad?.Dispose(); _sliceSSQuad = null;
			_blitSSQuad?.Dispose(); _blitSSQuad = null;

			_perObjectBuffer?.Dispose(); _perObjectBuffer = null;
			_perFrameBuffer?.Dispose(); _perFrameBuffer = null;
			_perRun?.Dispose(); _perRun = null;
			_perMaterialBuffer?.Dispose(); _perMaterialBuffer = null;
			_shaderCall?.Dispose(); _shaderCall = null;
			_volumeRenderingCall?.Dispose(); _volumeRenderingCall = null;

			OIT_DSS?.Dispose(); OIT_DSS = null;
			OIT_RS?.Dispose(); OIT_RS = null;

			DX_Resource.Delete(ref _oitHeads);
			DX_Resource.Delete(ref _oitLists);

			DX_Resource.Delete(ref _oitHeadsHitTest);
			DX_Resource.Delete(ref _oitListsHitTest);

			DX_Resource.Delete(ref _oitHeadsHitTestMassive);
			DX_Resource.Delete(ref _oitListsHitTestMassive);

			DX_Resource.Delete(ref _idxQuadRendererTest);
			DX_Resource.Delete(ref _vertexTestBuffer);

			DX_Resource.Delete(ref _scrObjsBuffer);

			_hitTestDS?.Dispose(); _hitTestDS = null;
			_hitTestRT?.Dispose(); _hitTestRT = null;
		}

		protected override void CreateSizeDependentResources()
		{
			base.CreateSizeDependentResources();

			// Holding RenderLock keeps a frame from using per-view resources, OIT buffers or
			// render targets while they are rebuilt.
			lock (RenderLock)
			{
				if (Device.Invalid) return;

				foreach (var vs in ViewMapping.Values)
					vs.CreateSizeDependentResources();

				// The scissor rectangle must cover the whole new size, because OIT_RS enables
				// scissoring.
				Device.IC.SetScissorsRegion(new(0, 0, Width, Height));

				UpdateOITBuffers();
				CreateRenderTargets();
			}

			RequestUpdate();

			// The pivot's screen-space position is recomputed because the view-projection can
			// change with the size.
			if (_pivotPointR is not null)
			{
				var v = GetViewOf(Utils.Interaction.ERendererPosition.Global).View;
				var vp = GetViewProjection(Utils.Interaction.ERendererPosition.Global);
				_pivotPointSS = Vector3.Transform(_pivotPointR.Value, v * vp);
			}

			RaiseSizeChanged();
		}

		#endregion Abstract Methods

		public void UpdateSnapshotID(ulong newID)
		{
			// Item yields a struct value, so the changed copy must be assigned back for the buffer
			// to see it.
			PerRun prb = _perRun.Item;
			prb.CurrentSnapshot = newID;
			_perRun.Item = prb;
		}

		public FileFormats.Geometry VectorizeText(string text,
			string font,
			float size,
			Matrix4x4 m,
			float extrusionDepth,
			bool mirrored = false,
			bool generateShevron = false,
			bool shevronDown = false,
			float padH = 0,
			float padV = 0)
		{
			// Halving puts the front face at −d/2 and the back at +d/2, so the total thickness
			// equals the argument.
			extrusionDepth = extrusionDepth / 2f;

			// Small sizes are rasterized at 36 and scaled down in the geometry instead: size 18
			// gives scale 0.5, text drawn at 36, and X/Y shrunk by 0.5 before m is applied.
			if (size < 36f)
			{
				var scale = size / 36f;
				size = 36f;

				m = Matrix4x4.CreateScale(scale, scale, 1) * m;
			}

			// generateShevron is passed as the invert flag, so chevron text is traced from the
			// inverted image.
			var textImage = RasterizeText(text, font, size, generateShevron, padH, padV);
			if (textImage is null) return null;

			var (outline, edgeTraces) = textImage.Trace3D(generateShevron);

			// Each outline point yields a front and back vertex, each traced triangle six
			// vertices, and the chevron seven (four quad corners plus a triangle). One 4-point
			// path and 2 triangles give 4·2 + 2·6 = 20 vertices.
			var vertices = new Vertex[outline.Sum(o => o.Count) * 2 + edgeTraces.Count * 6 + (generateShevron ? 7 : 0)];
			var indices = new List<int>(outline.Sum(o => o.Count) * 6 + edgeTraces.Count * 6 + (generateShevron ? 9 : 0));

			var white = new Vortice.Mathematics.Color(Colors.White);

			// Each path occupies a block of 2c vertices: front copies at i, back copies at i + c.
			int startIndex = 0;
			foreach (var path in outline)
			{
				var c = path.Count;
				for (var idx = 0; idx < path.Count; ++idx)
				{
					var i = startIndex + idx;
					var p = path[idx];
					var v3f = new Vector3(p.X, p.Y, -extrusionDepth);
					var v3b = new Vector3(p.X, p.Y, extrusionDepth);

					vertices[i] = new(Vector3.Transform(v3f, m), white, 0, -1);
					vertices[i + c] = new(Vector3.Transform(v3b, m), white, 0, -1);

					// Consecutive points are joined by a side quad of two triangles, (i, i−1, i+c)
					// and (i+c, i−1, i−1+c); mirroring swaps the middle pair of each to reverse
					// the winding.
					if (idx > 0)
					{
						indices.Add(i);
						if (mirrored)
						{
							indices.Add(i + c);
							indices.Add(i - 1);

							indices.Add(i - 1);
							indices.Add(i + c);
						}
						else
						{
							indices.Add(i - 1);
							indices.Add(i + c);

							indices.Add(i + c);
							indices.Add(i - 1);
						}
						indices.Add(i - 1 + c);
					}
				}
				startIndex += c * 2;
			}

			// Each traced triangle gets a front copy and a back copy with opposite winding (a, c,
			// b in front, a, b, c behind when not mirrored), so both caps face outward.
			foreach (var (a, b, c) in edgeTraces)
			{
				var v3af = new Vector3(a.X, a.Y, -extrusionDepth);
				var v3bf = new Vector3(b.X, b.Y, -extrusionDepth);
				var v3cf = new Vector3(c.X, c.Y, -extrusionDepth);

				var v3ab = new Vector3(a.X, a.Y, extrusionDepth);
				var v3bb = new Vector3(b.X, b.Y, extrusionDepth);
				var v3cb = new Vector3(c.X, c.Y, extrusionDepth);

				// Indices are added before the vertices, using startIndex before the six
				// increments below.
				indices.Add(startIndex);
				if (mirrored)
				{
					indices.Add(startIndex + 1);
					indices.Add(startIndex + 2);

					indices.Add(startIndex + 4);
					indices.Add(startIndex + 3);
				}
				else
				{
					indices.Add(startIndex + 2);
					indices.Add(startIndex + 1);

					indices.Add(startIndex + 3);
					indices.Add(startIndex + 4);
				}
				indices.Add(startIndex + 5);

				vertices[startIndex++] = new(Vector3.Transform(v3af, m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(v3bf, m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(v3cf, m), white, 0, -1);

				vertices[startIndex++] = new(Vector3.Transform(v3ab, m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(v3bb, m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(v3cb, m), white, 0, -1);
			}

			// The chevron is a bounding-box quad of all outline points placed just inside the back
			// face, plus a triangle pointing off the bottom edge, or the top when shevronDown.
			// With gmin 0 and gmax 10, the tip lies at y = −3, or 13 if down.
			if (generateShevron)
			{
				var rmin = float.MaxValue;
				var gmin = float.MaxValue;

				var rmax = float.MinValue;
				var gmax = float.MinValue;

				foreach(var path in outline)
					foreach (var p in path)
					{
						rmin = Math.Min(rmin, p.X);
						gmin = Math.Min(gmin, p.Y);

						rmax = Math.Max(rmax, p.X);
						gmax = Math.Max(gmax, p.Y);
					}

				var dr = rmax - rmin;
				var dg = gmax - gmin;

				indices.Add(startIndex);
				if (mirrored)
				{
					indices.Add(startIndex + 2);
					indices.Add(startIndex + 1);

					indices.Add(startIndex + 2);
					indices.Add(startIndex);
				}
				else
				{
					indices.Add(startIndex + 1);
					indices.Add(startIndex + 2);

					indices.Add(startIndex);
					indices.Add(startIndex + 2);
				}
				indices.Add(startIndex + 3);
				indices.Add(startIndex + 4);

				// Mirroring and pointing down each flip the triangle's orientation, so the order
				// is kept when both or neither apply.
				if(mirrored == shevronDown)
                {
					indices.Add(startIndex + 5);
					indices.Add(startIndex + 6);
				}
                else
                {
					indices.Add(startIndex + 6);
					indices.Add(startIndex + 5);
                }

				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(rmin, gmin, extrusionDepth - .01f),
					m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(rmax, gmin, extrusionDepth - .01f),
					m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(rmax, gmax, extrusionDepth - .01f),
					m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(rmin, gmax, extrusionDepth - .01f),
					m), white, 0, -1);

				var xc = (rmin + rmax) * 0.5f;
				var yc = gmin;
				var yp = gmin - dg * 0.3f;

				if(shevronDown)
                {
					yc = gmax;
					yp = gmax + dg * 0.3f;
                }

				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(xc - dr * GlyphScaling, yc, extrusionDepth - .01f),
					m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(xc + dr * GlyphScaling, yc, extrusionDepth - .01f),
					m), white, 0, -1);
				vertices[startIndex++] = new(Vector3.Transform(
					new Vector3(xc, yp, extrusionDepth - .01f),
					m), white, 0, -1);
			}

			// The geometry is named "font: text" and built from the vertex array and index list.
			var textMesh = new FileFormats.Geometry($"{font}: {text}", true);
			textMesh.RepackIndices(vertices, indices);
			textMesh.FlatOnly = true;

			return textMesh;
		}

		public SoftwareImage1 RasterizeText(string text,
			string font,
			float size,
			bool invert,
			float padH = 0,
			float padV = 0)
		{
			// Draws white-on-black text through the swap chain and reads back the BGRA pixels,
			// returning null on any failure.
			SoftwareImage4 RasterizeTextImpl()
			{
				const float scale = 1f;

				// Frame rendering is suspended so the back buffer is not overwritten between
				// drawing and readback.
				using var _ = new SuspendRenderingRegion(this, true);

				// The current resolution and size are saved here for the finally block to restore.
				var wasScreenShotRes = ScreenshotResolution;

				var w = Width;
				var h = Height;

				lock (RenderLock)
				{
					try
					{
						RectangleF r;
						try
						{
							Device.Begin2D();
							r = Device.MeasureText(text, font, size, scale);
						}
						finally
						{
							Device.End2D();
						}

						// Padding is added on both sides, and the text is centered in that
						// direction when padding is set.
						if (padH > 0) r.Width += padH * 2;
						if (padV > 0) r.Height += padV * 2;

						// Bounds are rounded to whole pixels, so a 120.4-wide measure gives a
						// 120-pixel image.
						var rect = new Rectangle(0, 0, (int)Math.Round(r.Width), (int)Math.Round(r.Height));

						var rw = rect.Width;
						var rh = rect.Height;

						var rv = new SoftwareImage4(null, rw, rh, false);

						// The swap chain is resized to exactly the text rectangle so the back
						// buffer holds just the text.
						ScreenshotResolution = new(rw, rh, 0);
						QuickSize(rw, rh);

						try
						{
							Device.Begin2D();
							Device.FillRectangle(new Rectangle(0, 0, rw, rh), new(0, 0, 0, 255));
							Device.DrawText(
								text,
								font,
								size,
								scale,
								r,
								new(255, 255, 255, 255),
								padH > 0 ? TextAlignment.Center : TextAlignment.Leading,
								padV > 0 ? ParagraphAlignment.Center : ParagraphAlignment.Near);
						}
						finally
						{
							Device.End2D();
						}

						// The back buffer is copied into a separate texture, and its pixels are
						// read into the 4-channel image.
						using var tex = new DX_Texture2D<int>(Device.IC, Format.B8G8R8A8_UNorm, rw, rh, false);

						BackBuffer.Value.CopyTo(tex);

						tex.ReadTexture(rw, rh, rv.Data);

						return rv;
					}
					catch (Exception e)
					{
						// Errors are logged and reported as null, which RasterizeText and
						// VectorizeText pass on.
						RunningLog.Instance.LogException(e);
						return null;
					}
					finally
					{
						// Restores the resolution and size and requests a redraw, also after a
						// failure.
						ScreenshotResolution = wasScreenShotRes;
						QuickSize(w, h);
						RequestUpdate();
					}
				}
			}

			var rasterSource = RasterizeTextImpl();
			if (rasterSource is null) return null;

			var r1 = new SoftwareImage1(null, rasterSource.Width, rasterSource.Height, false);
			// Reduces the 4-channel readback to a single channel.
			r1.ConvertFrom4B(rasterSource);

			if (invert)
			{
				r1 = r1.Invert();
			}

			return r1;
		}
	}
}
