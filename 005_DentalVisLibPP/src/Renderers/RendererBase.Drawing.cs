/*
 * Draws a renderer's GPU buffers and builds what that drawing needs. DrawBuffers makes sure the
 * buffers exist while holding GPULock, then sets the object/screen matrices. It takes a material
 * from PrepareMaterial and binds the shader resources. It then issues filled, wireframe, point and
 * outline draws, each through ActualDrawCall or a Target draw method. Other members merge geometry
 * from other renderers through StartCopying, any number of CopyGeometry calls, then EndCopying.
 * The rest compute the per-object matrices sent to Target, decide visibility for the current
 * orientation for this renderer and its parts, and edit vertex attributes in place.
 */
using CommunityToolkit.WinUI;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vortice.Direct3D11;

using Vortice.Mathematics;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

using D2D = Vortice.Direct2D1;

namespace Dental.VisLibPP.Renderers
{
	public abstract partial class RendererBase : IRendererBase, IRenderer, Dental.Utils.Core.IAsyncDisposable
	{
		public void DrawBuffers(DX_Buffer_Index overriddenIndexBuffer = null, float? overriddenOpacity = null, DX_Buffer_Vertex<Vertex> overriddenVertexBuffer = null)
		{
			// Returns before touching any buffer when the device cannot render, so FillBuffers is
			// not reached either.
			if(!Target.Device.CanRender)
				return;

			var isb = overriddenIndexBuffer ?? IndexBuffer;
			bool lockTaken = false;
			try
			{
				// lockTaken makes the finally block release the lock only if it was acquired.
				// Buffers are rebuilt only when both the vertex buffer and the point cloud buffer
				// are missing or invalid; a valid point cloud buffer alone skips FillBuffers.
				Monitor.Enter(GPULock, ref lockTaken);
				if(VertexBuffer == null || VertexBuffer.Invalid)
					if(PointCloudBuffer == null || PointCloudBuffer.Invalid)
						FillBuffers();
			}
			finally
			{
				if(lockTaken) Monitor.Exit(GPULock);
			}
			UpdateHighlightBuffer();
			// With an object from Target, its GlobalV is transposed into the object-to-screen
			// matrix and inverted. Without one, all three matrices become identity, including
			// FromObjectToGlobal, which the other branch leaves untouched.
			var pos = Target.GetObject();
			if(pos != null)
			{
				FromObjectToScreen = Matrix4x4.Transpose(pos.Value.GlobalV);
				FromScreenToObject = FromObjectToScreen.InvertM();
			}
			else
			{
				FromScreenToObject = Matrix4x4.Identity;
				FromObjectToScreen = Matrix4x4.Identity;
				FromObjectToGlobal = Matrix4x4.Identity;
			}

			var lPM = PrepareMaterial();
			// The override scales the prepared opacity, so 0.8 with an override of 0.5 draws at
			// 0.4.
			if(overriddenOpacity.HasValue)
				lPM.Opacity *= overriddenOpacity.Value;
			if(!MaterialIsSet)
				Target.SetMaterial(lPM);
			else SetCustomMaterials();

			// The lookup sampler is created lazily and recreated when invalid, with linear
			// filtering and clamping on all three axes.
			if(_lookupSampler != null && _lookupSampler.Invalid) DX_Resource.Delete(ref _lookupSampler);
			if(_lookupSampler == null) _lookupSampler = new DX_Sampler(Target.Device, new SamplerDescription { Filter = Vortice.Direct3D11.Filter.MinMagMipLinear, AddressU = TextureAddressMode.Clamp, AddressV = TextureAddressMode.Clamp, AddressW = TextureAddressMode.Clamp });
			
			lock(GPULock)
			{
				bool hitTest = Target.ExtHitTestMode;

				#region Triangle Mesh
				// In hit-test mode the snapshot kept by KeepOldGeometry takes precedence and
				// overriddenVertexBuffer is ignored.
				var v = hitTest ? _oldVertexBuffer ?? VertexBuffer : overriddenVertexBuffer ?? VertexBuffer;
				uint lookupTexture = LookupTextureID;
				bool dynamicPointCloud = !_scalePointCloud;
				var sh = Target.BasicRenderingShader;

				// Geometry-shader renderers enter this branch even without a vertex buffer.
				if(v != null || this is IGeometryShaderRenderer)
				{
					// The fourth packed value after width and height is 1 when a lookup texture is
					// in use, else 0.
					Target.ShaderCall.Item = new(Target.Width, Target.Height, lookupTexture != 0 ? 1 : 0, 0);

					{
						// These using declarations belong to the inner block, so the bindings are
						// disposed before the outlines are drawn.
						using var cb_shc = CBVBinding.Generate(Target.ShaderCall, sh, "ShaderCall");
						using var srv_t0 = SRVBinding.Generate(Target.TextureManager.GetValue(lPM.TextureID), sh, "Texture0");
						using var srv_look = SRVBinding.Generate(Target.TextureManager.GetValue(lookupTexture), sh, "lookup");
						using var samp_look = SMPBinding.Generate(_lookupSampler, sh, "lookupSampler");
						using var srv_hp = SRVBinding.Generate(_highlightBuffer, sh, "HighlightPoints");
						// Bounding bodies are unbound in hit-test mode, which matches
						// GeneratePerObject reporting zero of them there.
						using var srv_bbb = SRVBinding.Generate(hitTest ? null : _bbb, sh, "BoundingBodies");

						if(ShowFilledMesh || hitTest)
						{
							// Depth test mode is toggled before and after the draw, so the two
							// calls must stay paired.
							if(overriddenOpacity.HasValue)
								Target.ToggleDepthTestMode();
							ActualDrawCall(v, isb);
							if(overriddenOpacity.HasValue)
								Target.ToggleDepthTestMode();
						}

						var wireframeMode = Target.WireframeMode;
						// The wireframe overlay is skipped when Target is already in wireframe
						// mode, because the filled draw then already shows the edges.
						if(ShowWireframe && !wireframeMode && !hitTest)
						{
							var wfm = lPM;
							wfm.Ambient = _wireframeColor ?? lPM.DiffuseFront;

							// The line color moves away from the surface color. Bright ambients
							// (gray G above 0.5) are scaled by 1 - fct, and dark ones get fct
							// added to each channel. fct shrinks as the gray level of ambient
							// minus diffuse grows.
							float fct = (1 - (wfm.Ambient.ToVector3() - wfm.DiffuseFront.ToVector3()).Gray().Y) * 0.5f;
							if(wfm.Ambient.Gray().G > 0.5f)
								wfm.Ambient = new(wfm.Ambient.ToVector3() * (1 - fct));
							else wfm.Ambient = new(wfm.Ambient.ToVector3() + new Vector3(fct));

							// All lighting terms except ambient are zeroed and the texture is
							// dropped, so the lines take a flat ambient color.
							Color3 black = Colors.Black.ToColor3();
							wfm.DiffuseFront = black;
							wfm.DiffuseBack = black;
							wfm.Emissive = black;
							wfm.Specular = black;
							wfm.SpecularPower = 0f;
							wfm.TextureID = 0;
							Target.SetMaterial(wfm);

							Target.ToggleWireframeMode();
							SetMatrixConversion(DefaultZBias);
							ActualDrawCall(v, isb);
							Target.ToggleWireframeMode();
							// The surface material is restored so later draws in this call do not
							// inherit the line material.
							Target.SetMaterial(lPM);
						}

						if(ShowPointCloud && !hitTest && this is not IGeometryShaderRenderer)
						{
							// Wireframe mode is switched off for the points and restored
							// afterwards.
							if(wireframeMode)
								Target.ToggleWireframeMode();

							SetMatrixConversion(-0.0002f);

							// PushFrameData and PopFrameData bracket the point draw only when
							// _scalePointCloud is false.
							if(dynamicPointCloud) Target.PushFrameData();
							Target.DrawPoints(v, true);
							if(dynamicPointCloud) Target.PopFrameData();

							if(wireframeMode)
								Target.ToggleWireframeMode();
						}
					}
					#endregion
					#region Outlines
					// Loop outlines reuse the mesh vertices with LoopsIndexBuffer. The boundary
					// color comes from the style manager, falling back to (255, 53, 0), and is
					// scaled to the 0–1 range. SpecularPower carries the line thickness of 3, and
					// the Z bias is three times the default.
					if(_highlightLoops != null)
					{
						var hM = lPM;
						var aCol = StyleManager.Instance.GetColor("System:Boundary:Open", new(255, 53, 0));
						hM.Ambient = new(aCol.R / 255f, aCol.G / 255f, aCol.B / 255f);
						float thickness = 3;
						SetMatrixConversion(DefaultZBias * thickness);

						bool wasThickLines = Target.ThickLines;
						Target.ThickLines = true;

						Color3 black = Colors.Black.ToColor3();
						hM.DiffuseFront = black;
						hM.DiffuseBack = black;
						hM.Emissive = black;
						hM.Specular = black;
						hM.SpecularPower = thickness;
						hM.TextureID = 0;
						Target.SetMaterial(hM);

						Target.DrawIndexedLines(v, LoopsIndexBuffer);

						Target.SetMaterial(lPM);
						Target.ThickLines = wasThickLines;
					}
					#endregion
				}
				// The separate point cloud buffer is drawn outside the mesh branch with its own
				// bindings, and is drawn in hit-test mode too.
				if(PointCloudBuffer != null)
				{
					Target.ShaderCall.Item = new(Target.Width, Target.Height, lookupTexture != 0 ? 1 : 0, 0);

					using var cb_shc = CBVBinding.Generate(Target.ShaderCall, sh, "ShaderCall");
					using var srv_t0 = SRVBinding.Generate(Target.TextureManager.GetValue(lPM.TextureID), sh, "Texture0");
					using var srv_look = SRVBinding.Generate(Target.TextureManager.GetValue(lookupTexture), sh, "lookup");
					using var samp_look = SMPBinding.Generate(_lookupSampler, sh, "lookupSampler");
					using var srv_hp = SRVBinding.Generate(_highlightBuffer, sh, "HighlightPoints");
					using var srv_bbb = SRVBinding.Generate(hitTest ? null : _bbb, sh, "BoundingBodies");
					#region Point Cloud
					if(dynamicPointCloud) Target.PushFrameData();
					Target.DrawPoints(PointCloudBuffer, false);
					if(dynamicPointCloud) Target.PopFrameData();
					#endregion
				}
			}
		}
		/// <summary>
		/// Starts from BaseMaterial and sets or clears each state flag, so stale flags stored in
		/// BaseMaterial do not survive; DualHighlight is only ever added. Without a base material
		/// an opaque red material is returned.
		/// </summary>
		protected PerMaterial PrepareMaterial()
		{
			PerMaterial pm = new PerMaterial();
			pm.Flags = 0;
			if(BaseMaterial.HasValue)
			{
				pm = BaseMaterial.Value;

				if(FlatOnly || FlatShading || ForcedFSViaHandle)
					pm.Flags |= PerMaterial.EFlags.FlatShadingOnly;
				else pm.Flags &= ~PerMaterial.EFlags.FlatShadingOnly;

				if(GlobalHatching)
					pm.Flags |= PerMaterial.EFlags.GlobalHatching;
				else pm.Flags &= ~PerMaterial.EFlags.GlobalHatching;

				if(GlobalSelected)
					pm.Flags |= PerMaterial.EFlags.GlobalSelection;
				else pm.Flags &= ~PerMaterial.EFlags.GlobalSelection;

				if(SubtrahendBody)
					pm.Flags |= PerMaterial.EFlags.SubtrahendBody;
				else pm.Flags &= ~PerMaterial.EFlags.SubtrahendBody;

				if(MinuendBody)
					pm.Flags |= PerMaterial.EFlags.MinuendBody;
				else pm.Flags &= ~PerMaterial.EFlags.MinuendBody;

				var op = _opacity.Value;
				// Owned objects are drawn at half opacity in hit-test mode, e.g. 0.8 becomes 0.4.
				if(OwnedObject && Target.ExtHitTestMode)
					op *= 0.5f;
				pm.Opacity = op;
				if(DualHighlight)
					pm.Flags |= PerMaterial.EFlags.DualHighlight;

				if(HasTransparency)
				{
					// Unless KeepHighlights is overridden to return true, transparent surfaces
					// lose specular and use the front diffuse on back faces.
					if(!KeepHighlights())
					{
						pm.DiffuseBack = pm.DiffuseFront;
						pm.Specular = Color3s.Black;
					}
					if(!ForbidFresnelTransparency)
						pm.Flags |= PerMaterial.EFlags.FresnelTransparency;
				}

				if(UseZShadow.Value)
					pm.Flags |= PerMaterial.EFlags.ZShadow;
				else pm.Flags &= ~PerMaterial.EFlags.ZShadow;

				// Binary transparency is forced only when Context is true and the renderer uses
				// block geometry or line mode.
				if(Context.Value && (_usesBlockGeometry || LineMode))
					pm.Flags |= PerMaterial.EFlags.ForceBinaryTransparency;
				else pm.Flags &= ~PerMaterial.EFlags.ForceBinaryTransparency;

				pm.RendererID = SequenceID ?? RendererID;

				// With a lookup texture and grayscale enabled, diffuse becomes white under
				// PreserveDetails, or is converted to gray otherwise. Ambient and specular become
				// black in both cases.
				if(LookupTextureID != 0 && _grayscaleOnTexture)
				{
					if(PreserveDetails)
					{
						pm.DiffuseFront = Colors.White.ToColor3();
						pm.DiffuseBack = Colors.White.ToColor3();
						pm.Specular = Colors.Black.ToColor3();
						pm.Ambient = Colors.Black.ToColor3();
					}
					else
					{
						pm.DiffuseFront = pm.DiffuseFront.Gray();
						pm.DiffuseBack = pm.DiffuseBack.Gray();
						pm.Specular = Colors.Black.ToColor3();
						pm.Ambient = Colors.Black.ToColor3();
					}
				}
				else if(PreserveDetails)
				{
					// Specular is half the front diffuse, e.g. diffuse (0.8, 0.6, 0.4) gives
					// specular (0.4, 0.3, 0.2) at power 15.
					Vector3 newSpec = pm.DiffuseFront.ToVector3() * 0.5f;
					pm.Specular = new(newSpec);
					pm.SpecularPower = 15;
					pm.Ambient = Colors.Black.ToColor3();
				}
				// Blends the forced diffuse with _lastBlendOver weighted by its alpha. With alpha
				// 0.25, blend white and forced gray 0.4, the front becomes 0.4 × 0.75 + 0.25 =
				// 0.55 per channel. The back face blends the inverted colors the same way.
				if(_forcedDiffuseColor != null)
				{
					var cBO = _lastBlendOver;
					var blendOver = cBO.ToColor3();
					var colBO = blendOver.ToVector3() * cBO.A;
					var diffBO = blendOver.Invert().ToVector3() * cBO.A;
					float invAlpha = 1 - cBO.A;
					var fdc = _forcedDiffuseColor.Value;
					var load = fdc.ToVector3() * invAlpha + colBO;
					pm.DiffuseFront = new(ref load);
					load = fdc.Invert().ToVector3() * invAlpha + diffBO;
					pm.DiffuseBack = new(ref load);
				}

			}
			else
			{
				// The missing material is logged only when custom materials are not set; either
				// way a red material is returned.
				if(!MaterialIsSet)
					RunningLog.Instance.WriteLine("{0} *** Renderer for {1}/{2} does not have defined material", GetType().Name, this.CurrentDentalObject, this.CurrentToolObject);
				pm = new()
				{
					DiffuseFront = Colors.Red.ToColor3(),
					DiffuseBack = Colors.Red.ToColor3(),
					Opacity = 1f,
					RendererID = SequenceID ?? RendererID
				};
			}
			return pm;
		}

		private void ActualDrawCall(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i)
		{
			// Lasso and brush vertex tests draw only vertices and return, skipping the
			// parameterless CustomRendering call.
			if(Target.ExtVertexLassoTest || Target.ExtVertexBrushTest)
			{
				Target.DrawVertices(v); return;
			}
			// CustomRendering(v, i) replaces the standard draw. CustomRendering() runs after
			// either path.
			if(DoesCustomRendering())
				CustomRendering(v, i);
			else
			{
				// A present index buffer selects indexed drawing, and LineMode picks lines over
				// triangles in both cases.
				if(i != null)
				{
					if(LineMode)
						Target.DrawIndexedLines(v, i);
					else Target.DrawIndexedTriangles(v, i);
				}
				else
				{
					if(LineMode)
						Target.DrawLines(v);
					else Target.DrawTriangles(v);
				}
			}
			CustomRendering();
		}

		public virtual async Task<string> LoadObjectAsync()
		{
			await SetPartsVisualsAsync();
			return string.Empty;
		}
		/// <summary>
		/// Refreshes the From* matrices and LastZBias without sending anything to the GPU;
		/// AppliedBias keeps its previous value.
		/// </summary>
		public void UpdateMatrixConversion() => SetMatrixConversion(0, false);

		public float AppliedBias { get; private set; }
		public void SetMatrixConversion(float zBias = 0, bool sendToGPU = true, Matrix4x4? subM = null)
		{
			// ComputeMatrices runs before the sendToGPU check, so the cached matrices change even
			// when nothing is uploaded.
			ComputeMatrices(zBias, out var bias, out var model, out var resultMatrix, out var worldViewProjection, subM);
			if(!sendToGPU)
				return;
			AppliedBias = bias;
			PerObject data = GeneratePerObject(resultMatrix, worldViewProjection, model);
			Target.SetObject(data);
		}
		/// <summary>
		/// Uses zero bias and no sub-matrix, and returns the data instead of setting it on Target.
		/// </summary>
		public PerObject GeneratePerObject()
		{
			ComputeMatrices(0, out var _, out var model, out var resultMatrix, out var worldViewProjection, null);
			return GeneratePerObject(resultMatrix, worldViewProjection, model);
		}
		private PerObject GeneratePerObject(Matrix4x4 world, Matrix4x4 worldViewProjection, Matrix4x4 model)
		{
			var verts = Vertices;
			return D3DApp.GeneratePerObject(world, worldViewProjection, model,
				Target.ExtHitTestMode ? 0 : _boundingBodies.Count, verts
				);
		}

		private void ComputeMatrices(float zBias, out float totalBias, out Matrix4x4 model, out Matrix4x4 resultMatrix, out Matrix4x4 worldViewProjection, Matrix4x4? subM = null)
		{
			UpdatePosition();
			// With System.Numerics row-vector order, subM is applied to points before
			// VisibleWorld.
			model = subM != null ? subM.Value * VisibleWorld : VisibleWorld;
			// LocalZBias is added to the requested bias, and Target returns the total bias it
			// applied.
			Target.ComputeMatrices(Position, zBias + LocalZBias, model, out totalBias, out resultMatrix, out worldViewProjection);
			LastZBias = totalBias;

			FromObjectToScreen = worldViewProjection;
			FromScreenToObject = worldViewProjection.InvertM();
			FromObjectToGlobal = resultMatrix * Target.GetViewOf(Position).ViewMatrix;
		}
		protected virtual void UpdatePosition() { }


		#region Geometry Copying
		/// <summary>
		/// Takes copies of the source's arrays and rebuilds the GPU buffers at once.
		/// </summary>
		public void ReplaceGeometry(RendererBase source)
		{
			Vertices = source.ExtVertices.ToArrayCopy();
			Indices = source.ExtIndices.ToArrayCopy();
			FillBuffers();
		}
		/// <summary>
		/// Clears the staging lists. keepOldGeometry seeds them with this renderer's current arrays
		/// so copied geometry is appended to it.
		/// </summary>
		public void StartCopying(bool keepOldGeometry = true)
		{
			_copyVertices.Clear();
			_copyIndices.Clear();

			if(keepOldGeometry)
			{
				_copyVertices.AddRange(Vertices);
				_copyIndices.AddRange(Indices);
			}
		}
		/// <summary>
		/// The source is merged according to the staging state. When staging is empty, both arrays
		/// are appended raw. When staging has vertices but no indices, indexed sources are expanded
		/// into an unindexed vertex list. Otherwise source indices are offset by the staged vertex
		/// count, e.g. 10 staged vertices turn source indices 0, 1, 2 into 10, 11, 12.
		/// </summary>
		public void CopyGeometry(RendererBase source, bool destroySource = false)
		{
			if(_copyVertices.Count + _copyIndices.Count == 0)
			{
				_copyVertices.AddRange(source.Vertices);
				_copyIndices.AddRange(source.Indices);
			}
			else if(_copyIndices.Count == 0)
			{
				if(source.NumIndices == 0)
				{
					_copyVertices.AddRange(source.Vertices);
				}
				else foreach(var i in source.Indices)
						_copyVertices.Add(source.Vertices[i]);
			}
			else
			{
				int adder = _copyVertices.Count;
				_copyVertices.AddRange(source.Vertices);
				if(source.NumIndices == 0)
				{
					for(int i = 0; i < source.Vertices.Length; i++)
						_copyIndices.Add(i + adder);
				}
				else foreach(var i in source.Indices)
						_copyIndices.Add(i + adder);
			}

			if(destroySource)
			{
				source.Vertices = Array.Empty<Vertex>();
				source.Indices = Array.Empty<int>();

			}
		}
		/// <summary>
		/// Publishes the staged geometry; GPU buffers are not refilled here.
		/// </summary>
		public void EndCopying()
		{
			Vertices = _copyVertices.ToArray();
			Indices = _copyIndices.ToArray();

			_copyVertices.Clear();
			_copyIndices.Clear();
		}

		/// <summary>
		/// Appends vertices and normals transformed by VisibleWorld, with indices offset by the
		/// list's prior size. With 100 vertices already in geoVs and 30 unindexed vertices, indices
		/// 100 to 129 are added.
		/// </summary>
		public void CopyGeometryTo(List<Vertex> geoVs, List<int> geoIs)
		{
			int baseIndex = geoVs.Count;

			var mV = VisibleWorld;
			var mN = Vertex.GetNormalTransformation(mV);

			geoVs.AddRange(Vertices.Select(v => v.Transform(ref mV, ref mN)));

			if(Indices == null || Indices.Length == 0)
			{
				int cnt = Vertices.Length;
				for(int i = 0; i < cnt; i++)
					geoIs.Add(baseIndex + i);
				return;
			}

			geoIs.AddRange(Indices.Select(i => baseIndex + i));
		}
		#endregion

		/// <summary>
		/// Snapshots the current vertices into a GPU buffer that DrawBuffers prefers in hit-test
		/// mode. Null or empty vertices leave no snapshot.
		/// </summary>
		protected void KeepOldGeometry()
		{
			lock(GPULock)
			{
				DeleteOldGeometry();
				if(Vertices != null)
				{
					if(Vertices.Length > 0)
					{
						_oldVertexBuffer = new DX_Buffer_Vertex<Vertex>(Target.ImmediateContext, Vertices);
					}

				}
			}
		}
		protected void DeleteOldGeometry()
		{
			lock(GPULock)
			{
				_oldVertexBuffer?.Dispose();
				_oldVertexBuffer = null;
			}
		}

		#region Renderer ID Management
		/// <summary>
		/// StaticLock makes IDs unique across threads, and _badRendererID is skipped once when it
		/// comes up.
		/// </summary>
		private static uint GetRendererID()
		{
			lock(StaticLock)
			{
				var id = _nextID++;
				if(id == _badRendererID)
					id = _nextID++;
				return id;
			}
		}
		#endregion

		public Matrix4x4 GetTransform()
		{
			var clone = Target.GetRenderer<RendererBase>(ReferenceDentalObject);
			// Gives this renderer's world relative to the renderer of ReferenceDentalObject.
			return VisibleWorld * clone.VisibleWorld.InvertM();
		}

		public float GetFileSizeInMB()
		{
			// Estimates 80 bytes plus 16 per index, or per vertex when there are no indices. For
			// example, 65,536 indices give about 1.00008 MB.
			return (80 + ((Indices?.Length ?? Vertices?.Length) ?? 0) * 4 * 4) / 1024f / 1024f;
		}

		#region Highlight Extensions
		protected virtual bool KeepHighlights() => false;
		#endregion
		public virtual bool PrefersZBufferPrefetching() => false;
		public virtual bool SupportSSAO(bool opaqueMode) => true;
		/// <summary>
		/// Keen ambient occlusion needs the approximate transparency buffers and a frame without
		/// multisampling.
		/// </summary>
		public virtual bool UsesKeenAO() => false;
		/// <summary>
		/// Set on a transparent renderer whose surfaces cross each other; its depth is laid down
		/// first so the transparent pass draws only the front-most layer of it.
		/// </summary>
		public bool IsSelfIntersectable { get; set; }
		#region Transparency parts
		/// <summary>
		/// The base material's texture has pixels that are not fully opaque.
		/// </summary>
		public bool HasTransparentTexture => BaseMaterial is { TextureID: not 0 } m && Target?.TextureManager.GetValue(m.TextureID)?.HasTransparency == ETernary.Yes;
		/// <summary>
		/// The whole renderer is see-through (its opacity is below 1), so it has no opaque part.
		/// </summary>
		public bool UseOnlyTransparentPart => IsVisible && _opacity.Value < 1;
		/// <summary>
		/// Also true for invisible renderers, since UseOnlyTransparentPart requires visibility.
		/// </summary>
		public bool UseOpaquePart => !UseOnlyTransparentPart;
		/// <summary>
		/// Nothing of the renderer is see-through: no opacity below 1, no transparent vertex or
		/// texture.
		/// </summary>
		public bool UseOnlyOpaquePart => !HasTransparency;
		/// <summary>
		/// Set on a renderer drawn as opaque that may show through (its transparent pixels are
		/// composed with the transparent pass).
		/// </summary>
		public bool C_Possibly_Transparent { get; set; }
		#endregion
		#region Load / Render Loop
		/// <summary>
		/// Visible without a direction test when colliding, selected, AlwaysVisible, when hiding by
		/// orientation is off, or when the jaw is Maybe. Otherwise the transformed up axis, flipped
		/// when _upsideDown, is compared with ObscuranceAngle. Lower jaws (No) need Z below it; the
		/// rest need Z above its negative. Each part is then prepared and evaluated the same way.
		/// </summary>
		public void PriorToVisibility()
		{
			bool localVis;
			if(Colliding.Value || UISelectionProperty.Value ||
				!Target.HideObjectsOnOrientationActual ||
				AlwaysVisible)
				localVis = true;
			else
			{
				// Adjust by overriden Jaw and the usual ones:
				ETernary? uc = OverrideIsUpper;
				var upper = uc ?? IsUpperJaw;
				if(upper == ETernary.Maybe)
					localVis = true;
				else
				{
					var outV = Vector3.TransformNormal((_upsideDown ? -1 : 1) * Vector3.UnitZ, VisibleWorld * Target.GetWorld(this.Position)).PatchedNormalize();
					localVis = upper == ETernary.No ? outV.Z < ObscuranceAngle : outV.Z > -ObscuranceAngle;
				}
			}
			VisibleAtOrientation.Set(localVis, false);
			_lastVisibleAtOrientation = localVis;

			foreach(var part in _multiparts)
				if(part != null)
				{
					PreparePartForRendering(part);
					part.PriorToVisibility();
				}
		}
		public virtual void PriorToRendering()
		{
			foreach(var part in _multiparts)
				if(part != null)
				{
					PreparePartForRendering(part);
					part.PriorToRendering();
				}
		}
		#endregion

		#region Thick Line Patching
		/// <summary>
		/// Stores the thickness in the base material's specular power with black specular, which
		/// permanently changes BaseMaterial. Hit-test mode substitutes HitTestThickness. Returns
		/// whether the thickness exceeds 1.
		/// </summary>
		protected bool PatchMaterialForThickLines(ref float desiredThickness)
		{
			if(!BaseMaterial.HasValue) return false;
			if(Target.ExtHitTestMode)
				desiredThickness = HitTestThickness;
			var p = BaseMaterial.Value;
			p.SpecularPower = desiredThickness;
			p.Specular = Color3s.Black;
			BaseMaterial = p;

			return desiredThickness > 1;
		}
		#endregion

		public void KillCustomMaterials()
		{
			unsafe
			{
				// Each vertex is read, changed and written back, then the whole vertex buffer is
				// updated.
				for(int v = 0; v < Vertices.Length; v++)
				{
					var p = Vertices[v];
					p.MaterialID = 0;
					Vertices[v] = p;
				}
				UpdateVertexBuffer();
			}
		}

		public void ResetVertexColors()
		{
			var wCol = Colors.White.ToColor();
			for(int v = 0; v < Vertices.Length; v++)
			{
				var p = Vertices[v];
				p.Color = wCol;
				Vertices[v] = p;
			}

			// With every color set to white, no vertex can be transparent, so the flag is cleared.
			HasTransparentVertex = false;
			UpdateVertexBuffer();
		}

		
		/// <summary>
		/// Returns the first vertex of a face. Face 4 reads index slot 12; without indices, 12
		/// itself is returned. Negative or out-of-range faces give -1.
		/// </summary>
		public int TranslateFaceToVertex(int faceID)
		{
			if(faceID < 0)
				return -1;
			int baseVertex = faceID * 3;
			unsafe
			{
				var ii = Indices;
				if(ii == null)
					return baseVertex;
				if(baseVertex >= ii.Length)
					return -1;
				return ii[baseVertex];
			}
		}

		public bool GrayscaleOnTexture
		{
			get => _grayscaleOnTexture;
			set
			{
				// Requests an update only when the value actually changes.
				if(_grayscaleOnTexture == value)
					return;
				_grayscaleOnTexture = value;
				RequestUpdate();
			}
		}

		public QuickBoundingBox OrientedBoundingBox { get; private set; }
	}
}
