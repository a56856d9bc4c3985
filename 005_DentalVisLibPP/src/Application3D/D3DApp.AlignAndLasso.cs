/*
 * Implements the alignment, even spreading and screen-space lasso vertex selection of the 3D app,
 * plus renderer and widget registration. Align and spread measure each selected renderer's
 * world-space bounding box through GetQBBs, then rewrite its world matrix inside ModifyWorldM,
 * recording the old matrix for undo. Every such change runs between EndDirectInteractionAsync and
 * StartDirectInteraction and then raises the manipulation and interaction events. Lasso input
 * builds a node list through ProcessLassoInteraction. LassoSelection then renders the selection
 * renderer with vertex-test flags set, reads back per-vertex hits and merges them with the
 * selection saved when the stroke began.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Widget;
using Nito.AsyncEx;
using Vortice.Mathematics;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Dental.VisLibPP.Application3D;

public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
{
	public void ComputeMatrices(ERendererPosition position, float zBias, Matrix4x4 model, out float totalBias, out Matrix4x4 resultMatrix, out Matrix4x4 worldViewProjection)
	{
		// Snapshot and independent mini views get an extra -0.05 depth offset, added to the
		// caller's bias and the app-wide GlobalZBias. LassoSelection sets GlobalZBias while it
		// runs.
		float faceBiasOffset = IsSnapshot(position) || IsIndependentMini(position) ? -0.05f : 0;
		totalBias = zBias + GlobalZBias + faceBiasOffset;

		resultMatrix = model * GetWorld(position);
		// The bias is a translation applied after the projection, so it shifts clip-space z only
		// and leaves x and y unchanged.
		worldViewProjection = resultMatrix * GetViewProjection(position) * Matrix4x4.CreateTranslation(0, 0, totalBias);
	}

	public static PerObject GeneratePerObject(Matrix4x4 world, Matrix4x4 worldViewProjection, Matrix4x4 model, int boundingBodies, Vertex[] vertices)
	{
		// Each matrix is stored with the normal transformation that Vertex.GetNormalTransformation
		// derives from it. A null vertex array gives a vertex count of 0.
		PerObject po = new()
		{
			GlobalV = worldViewProjection,
			GlobalN = Vertex.GetNormalTransformation(worldViewProjection),
			WorldV = world,
			WorldN = Vertex.GetNormalTransformation(world),
			ModelV = model,
			ModelN = Vertex.GetNormalTransformation(model),
			BoundingBodies = boundingBodies,
			Vertices = vertices?.Length ?? 0
		};

		// Every matrix in the block is transposed by Transpose before the block is returned.
		po.Transpose();
		return po;
	}

	private static QuickBoundingBox[] GetQBBs(RendererBase[] rs)
	{
		var boxes1 = new QuickBoundingBox[rs.Length];
		for (int j = 0; j < rs.Length; j++)
		{
			var r = rs[j];
			var mX_ = r.VisibleWorld;
			// Boxes are built from vertex positions transformed by VisibleWorld, so they are in
			// world space, not model space.
			boxes1[j] = new QuickBoundingBox(r.ExtVertices.Select(v => Vector3.Transform(v.Position, mX_)));
		}

		return boxes1;
	}


	public async Task AlignAsync(ETernary? modeX, ETernary? modeY, QuickBoundingBox? scene = null)
	{
		var rs = _selectedObjects.ToArray();
		if (rs.Length == 0)
			return;

		var qbbs = GetQBBs(rs);
		// The union of all the selected boxes is the reference box. With exactly one selected
		// object, a scene box passed by the caller replaces it, since a lone object's own box
		// would leave nothing to move.
		var qbb = new QuickBoundingBox(qbbs);
		const bool HACK_FIX = true;
		if (scene is { } sceneValue && rs.Length == 1)
			qbb = sceneValue;

		await EndDirectInteractionAsync();
		for (int j = 0; j < rs.Length; j++)
		{
			var r = rs[j];
			var box = qbbs[j];
			// The current matrix is recorded as a local transformation before it changes, so undo
			// can restore each renderer individually. AddGlobalTransformation below then groups
			// them.
			r.ModifyWorldM((m) =>
			{
				LocalTransformation lt = new()
				{
					RendererID = r.UniqueKey,
					World = m
				};
				D3DAppUndoRedoProvider.Instance.AddLocalTransformation(r, lt);

				// With HACK_FIX set, the translation is applied between CurrentMoveWorld and its
				// inverse, so the offset is measured in the same space as the boxes, which include
				// that move.
				var o = m;
				if (HACK_FIX)
					o *= r.CurrentMoveWorld;
				// Yes aligns left edges, Maybe aligns centres and No aligns right edges. Example:
				// a box with Min.X 3 and a reference with Min.X 1, under Yes, moves by -3+1 = -2.
				// A null mode leaves that axis untouched.
				if (modeX != null)
					switch (modeX.Value)
					{
						case ETernary.Yes:
							o *= Matrix4x4.CreateTranslation(-box.Min.X + qbb.Min.X, 0, 0);
							break;
						case ETernary.Maybe:
							o *= Matrix4x4.CreateTranslation(-box.Center.X + qbb.Center.X, 0, 0);
							break;
						case ETernary.No:
							o *= Matrix4x4.CreateTranslation(-box.Max.X + qbb.Max.X, 0, 0);
							break;
					}

				// The Y axis follows the same Yes, Maybe and No mapping as X, to the bottom,
				// centre and top of the reference box.
				if (modeY != null)
					switch (modeY.Value)
					{
						case ETernary.Yes:
							o *= Matrix4x4.CreateTranslation(0, -box.Min.Y + qbb.Min.Y, 0);
							break;
						case ETernary.Maybe:
							o *= Matrix4x4.CreateTranslation(0, -box.Center.Y + qbb.Center.Y, 0);
							break;
						case ETernary.No:
							o *= Matrix4x4.CreateTranslation(0, -box.Max.Y + qbb.Max.Y, 0);
							break;
					}

				if (HACK_FIX)
					o *= r.CurrentMoveWorld.InvertM();
				return o;
			});
		}

		D3DAppUndoRedoProvider.Instance.AddGlobalTransformation(rs);
		await CastManipulationEventsAsync(null, rs);
		await CastInteractionEventsAsync(null, rs);
		await OnAfterManipulatedAsync();
		StartDirectInteraction();
	}

	public async Task SpreadXAsync()
	{
		RendererBase[] rs = _selectedObjects.ToArray();
		// At least two objects are needed, because the gap divides by the count minus one.
		if (rs.Length <= 1)
			return;

		await EndDirectInteractionAsync();
		QuickBoundingBox[] boxes = GetQBBs(rs);

		// The outer objects keep their positions and the span between them is shared out. The
		// selection-order sort below swaps rs and boxes together so the indices stay paired.
		var qbb = new QuickBoundingBox(boxes);
		// sort my center
		for (int j = 0; j < rs.Length; j++)
		for (int k = j + 1; k < rs.Length; k++)
			if (boxes[j].Center.X > boxes[k].Center.X)
			{
				(rs[j], rs[k]) = (rs[k], rs[j]);
				(boxes[j], boxes[k]) = (boxes[k], boxes[j]);
			}

		// gaps the global space has minus the lengths of the objects
		float gap = qbb.Max.X - qbb.Min.X;
		foreach (QuickBoundingBox box in boxes)
			gap -= box.Max.X - box.Min.X;
		// Example: a span of 0..10 holding three boxes 2 wide gives gap = (10 - 6) / 2 = 2. The
		// boxes then start at 0, 4 and 8.
		gap /= boxes.Length - 1;

		float currentBoxLengths = 0;
		for (int j = 0; j < rs.Length; j++)
		{
			RendererBase r = rs[j];
			QuickBoundingBox box = boxes[j];
			// The running offset is copied into a local so that the lambda captures this
			// iteration's value, not the variable that changes later.
			var lPos = currentBoxLengths;
			r.ModifyWorldM((m) =>
			{
				LocalTransformation lt = new()
				{
					RendererID = r.UniqueKey,
					World = m
				};
				D3DAppUndoRedoProvider.Instance.AddLocalTransformation(r, lt);

				var o = m;
				// Each box's left edge is moved to the span's Min.X plus the summed widths and
				// gaps of the boxes placed before it.
				o *= Matrix4x4.CreateTranslation(-box.Min.X + qbb.Min.X + lPos, 0, 0);

				return o;
			});
			currentBoxLengths += box.Max.X - box.Min.X;

			currentBoxLengths += gap;
		}

		D3DAppUndoRedoProvider.Instance.AddGlobalTransformation(rs);
		await CastManipulationEventsAsync(null, rs);
		await CastInteractionEventsAsync(null, rs);
		await OnAfterManipulatedAsync();
		StartDirectInteraction();
	}

	/// <summary>
	/// The same as SpreadXAsync, except that it sorts, measures and translates along Y.
	/// </summary>
	public async Task SpreadYAsync()
	{
		RendererBase[] rs = _selectedObjects.ToArray();
		if (rs.Length <= 1)
			return;

		await EndDirectInteractionAsync();
		QuickBoundingBox[] boxes = GetQBBs(rs);

		var qbb = new QuickBoundingBox(boxes);
		// sort my center
		for (int j = 0; j < rs.Length; j++)
		for (int k = j + 1; k < rs.Length; k++)
			if (boxes[j].Center.Y > boxes[k].Center.Y)
			{
				(rs[j], rs[k]) = (rs[k], rs[j]);
				(boxes[j], boxes[k]) = (boxes[k], boxes[j]);
			}

		// gaps the global space has minus the lengths of the objects
		float gap = qbb.Max.Y - qbb.Min.Y;
		foreach (QuickBoundingBox box in boxes)
			gap -= box.Max.Y - box.Min.Y;
		// Overlapping boxes can make the gap negative, and then neighbouring objects end up
		// overlapping.
		gap /= boxes.Length - 1;

		float currentBoxLengths = 0;
		for (int j = 0; j < rs.Length; j++)
		{
			RendererBase r = rs[j];
			QuickBoundingBox box = boxes[j];
			var lPos = currentBoxLengths;
			r.ModifyWorldM((m) =>
			{
				LocalTransformation lt = new()
				{
					RendererID = r.UniqueKey,
					World = m
				};
				D3DAppUndoRedoProvider.Instance.AddLocalTransformation(r, lt);

				var o = m;
				o *= Matrix4x4.CreateTranslation(0, -box.Min.Y + qbb.Min.Y + lPos, 0);

				return o;
			});
			currentBoxLengths += box.Max.Y - box.Min.Y;

			currentBoxLengths += gap;
		}

		D3DAppUndoRedoProvider.Instance.AddGlobalTransformation(rs);
		await CastManipulationEventsAsync(null, rs);
		await CastInteractionEventsAsync(null, rs);
		await OnAfterManipulatedAsync();
		StartDirectInteraction();
	}

	public bool ExtVertexLassoTest => VertexLassoTest;
	public bool ExtVertexSkip => VertexSkip;

	/// <summary>
	/// Any of the six lasso methods turns the lasso on. Visible versus straight-through decides
	/// whether hidden vertices can be hit, and the suffix picks the fill rule.
	/// </summary>
	public bool LassoSelectionEnabled => VertexSelectionMethod.Value
		is EVertexSelectionMethod.LassoVisibleEvenOdd
		or EVertexSelectionMethod.LassoStraightThroughEvenOdd
		or EVertexSelectionMethod.LassoVisibleNonZero
		or EVertexSelectionMethod.LassoStraightThroughNonZero
		or EVertexSelectionMethod.LassoVisibleScanLine
		or EVertexSelectionMethod.LassoStraightThroughScanLine;

	public bool LassoClosed => EditingMode.Value.PolylineClosure;

	public bool NonZeroMode => VertexSelectionMethod.Value
		is EVertexSelectionMethod.LassoVisibleNonZero
		or EVertexSelectionMethod.LassoStraightThroughNonZero;

	public bool ScanLineMode => VertexSelectionMethod.Value
		is EVertexSelectionMethod.LassoVisibleScanLine
		or EVertexSelectionMethod.LassoStraightThroughScanLine;

	protected bool ProcessLassoInteraction(InteractionSource s, bool start = false)
	{
		// Only a left-button drag without the right button builds the lasso. Returning true tells
		// the caller the event was used.
		if (LassoSelectionEnabled && s is { IsLeftMouseButtonClicked: true, IsRightMouseButtonClicked: false })
		{
			if (start)
			{
				// A new stroke drops the old nodes and keeps a snapshot of the current selection,
				// which LassoSelection merges with the new hits.
				_lassoNodes.Clear();
				_previousState = _selectedVertices.ToArray();
			}

			_lassoNodes.Add(new((float)s.ClickPointRendering.X, (float)s.ClickPointRendering.Y));
			// The selection is computed only once, on the last event of the stroke. Earlier events
			// just add nodes.
			if (s.LastOne)
				LassoSelection(s);
			return true;
		}
		else if (LassoSelectionEnabled)
		{
			// Any other input while the lasso is on throws away the unfinished stroke.
			_lassoNodes.Clear();
		}

		return false;
	}

	private void LassoSelection(InteractionSource s)
	{
		RendererBase selectionRenderer = GetVertexSelectionSource();
		if (selectionRenderer == null || _lassoNodes.Count == 0)
			return;

		if (UseAOIT)
			MakeSlimUpdate();

		var _osb = selectionRenderer.ExtVertices;
		int vertexCount = _osb.Length;
		var closed = LassoClosed;
		uint[] readData;
		lock (RenderLock)
		{
			var straightThrough = StraightThroughMode;
			var nonZero = NonZeroMode;
			var scanLine = ScanLineMode;
			var allNodes = _lassoNodes.ToArray();
			var intersections = new List<Vector2[]>(1);
			// Scan-line mode splits a self-crossing polyline into loops. When segment j crosses a
			// later, non-adjacent segment k at an inner point X, the loop [X, nodes j+1..k, X] is
			// stored. Those nodes are replaced by X, and the scan for j restarts at k = j+2. The
			// nodes that remain become the last loop.
			if (scanLine)
			{
				var nodes = new List<Vector2>(allNodes);
				for (int j = 0; j < nodes.Count - 1; j++)
				{
					Vector2 a1 = nodes[j];
					Vector2 a2 = nodes[j + 1];
					for (int k = j + 2; k < nodes.Count - 1; k++)
					{
						Vector2 b1 = nodes[k];
						Vector2 b2 = nodes[k + 1];
						if (a1 == b1 || a1 == b2 || a2 == b1 || a2 == b2)
							continue;
						var inters = LineIntersect(a1, a2, b1, b2);
						if (inters is not { } inters1)
							continue;

						// The intersection is truncated to whole pixels, so a crossing that rounds
						// onto an endpoint is skipped, as is a shared vertex.
						if (inters1 == a1 || inters1 == a2 || inters1 == b1 || inters1 == b2)
							continue;
						List<Vector2> newList = new(k - j + 2)
						{
							inters1
						};
						// chunk
						for (int l = j + 1; l <= k; l++)
							newList.Add(nodes[l]);
						// close inter
						newList.Add(inters1);
						intersections.Add(newList.ToArray());

						// reduce the scan list:
						newList.Clear();
						nodes.RemoveRange(j + 1, k - j);
						nodes.Insert(j + 1, inters1);
						k = j + 2;
					}
				}

				intersections.Add(nodes.ToArray());
				nodes.Clear();
			}
			else
				intersections.Add(allNodes);

			selectionRenderer.PriorToVisibility();
			selectionRenderer.PriorToRendering();
			DepthBufferOIT.Value?.Clear(1);
			BackBufferPrecise.Value?.ClearUAV_RTV(new(0));
			// The vertex test buffer gets one entry per vertex of the selection source and is
			// zeroed. Rendering marks hits in it and the readback below uses them.
			DX_Resource.Resize(ref _vertexTestBuffer, ImmediateContext, vertexCount, false);
			_vertexTestBuffer.ClearUAV(new Int4(0, 0, 0, 0));

			_shaderCall.Item = new(Width, Height, 0, 0);

			var _bs = BasicRenderingShader;
			{
				using var kShaderCall1 = CBVBinding.Generate(_shaderCall, _bs, "ShaderCall");
				using var kColorBackBuffer = RTVBinding.Generate(BackBufferPrecise, _bs, "0");
				using var kDepthBufferOIT = DSVBinding.Generate(DepthBufferOIT, _bs, "0");
				using var kPerObject = CBVBinding.Generate(_perObjectBuffer, _bs, "PerObject");
				using var kPerFrame = CBVBinding.Generate(_perFrameBuffer, _bs, "PerFrame");
				using var kPerMaterial = CBVBinding.Generate(_perMaterialBuffer, _bs, "PerMaterial");
				using var kPerRun = CBVBinding.Generate(_perRun, _bs, "PerRun");
				using var kVertexTestBuffer = UAVBinding.Generate(_vertexTestBuffer, _bs, "vertexTestBuffer");
				using var kClippingPlanes = SRVBinding.Generate(ClippingPlanesBuffer, _bs, "ClippingPlanes");

				// The scissor rectangle is the integer bounding box of all the nodes. The +1 on
				// the maximum keeps the last pixel column and row inside it.
				int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;
				foreach (Vector2 v in allNodes)
				{
					int x = (int)v.X, y = (int)v.Y;
					minX = Math.Min(minX, x);
					minY = Math.Min(minY, y);
					maxX = Math.Max(maxX, x + 1);
					maxY = Math.Max(maxY, y + 1);
				}

				Device.IC.SetScissorsRegion(new((int)minX, (int)minY, (int)(maxX - minX), (int)(maxY - minY)));

				ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
				VertexLassoNZ = nonZero | scanLine;
				// Without straight-through, a pass with VertexSkip set fills the depth buffer
				// first. The LessEqual test in the next pass then lets only vertices on the
				// visible surface count.
				if (!straightThrough)
				{
					// only waves, that do see the triangles
					ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Opaque);
					VertexSkip = true;
					selectionRenderer.RenderComplete();
					VertexSkip = false;
				}

				ImmediateContext.SetStates(Device.RS_Fill, straightThrough ? Device.DSS4Transparent : Device.DSS4LessEqual);
				// The small negative bias, added through ComputeMatrices, moves vertices toward
				// the viewer, so they pass the depth test against their own surface.
				GlobalZBias = -0.0001f;
				VertexLassoTest = true;
				VertexLassoPolyTest = !closed;
				foreach (var nodes in intersections)
				{
					var sObjsB = nodes;
					// A closed lasso gets its first node appended, so the shader sees the closing
					// edge. An open lasso is flagged through VertexLassoPolyTest.
					if (closed)
					{
						sObjsB = new Vector2[nodes.Length + 1];
						nodes.CopyTo(sObjsB, 0);
						sObjsB[nodes.Length] = nodes[0];
					}

					DX_Resource.Resize(ref _scrObjsBuffer, ImmediateContext, sObjsB.Length);
					_scrObjsBuffer.Upload(sObjsB);

					using var kScrnObjs = SRVBinding.Generate(_scrObjsBuffer, _bs, "scrObjs");
					selectionRenderer.RenderComplete();
				}

				VertexLassoTest = false;
				Device.IC.SetScissorsRegion(new(0, 0, Width, Height));
				GlobalZBias = 0;
			}

			readData = new uint[vertexCount];
			_vertexTestBuffer.Download(readData);
		}

		// Ctrl flips the selection mode given by InvertedSelectionMode. When actual is true, hits
		// are taken away from the saved selection. When it is false, hits are added to it.
		var actual = !(s.IsCtrlPressed == InvertedSelectionMode.Value);
		// unselect all
		foreach (var i in _selectedVertices)
		{
			var v = _osb[i];
			v.Selected = false;
			_osb[i] = v;
		}

		_selectedVertices.Clear();

		unsafe
		{
			fixed (uint* pr = readData)
			{
				if (_previousState is not null)
				{
					int prevLen = _previousState.Length;
					fixed (int* pp = _previousState)
					{
						for (int j = 0; j < prevLen; j++)
						{
							int i = pp[j];
							// A saved vertex stays selected unless it was hit while subtracting.
							// Zeroing its hit entry stops the add loop from adding it a second
							// time.
							if (!(pr[i] != 0 & actual))
							{
								pr[i] = 0;
								_selectedVertices.Add(i);
								var v = _osb[i];
								v.Selected = true;
								_osb[i] = v;
							}
						}
					}
				}

				if (!actual)
					for (int i = 0; i < vertexCount; i++)
					{
						if (pr[i] == 0) continue;
						_selectedVertices.Add(i);
						var v = _osb[i];
						v.Selected = true;
						_osb[i] = v;
					}
			}
		}

		// UpdateVertexBuffer sends the changed Selected flags back to the renderer, and listeners
		// are told about it afterward.
		selectionRenderer.UpdateVertexBuffer(false);
		OnVertexSelectionChanged();

		static Vector2? LineIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			float dxA = a2.X - a1.X;
			float dyA = a2.Y - a1.Y;
			float dxB = b2.X - b1.X;
			float dyB = b2.Y - b1.Y;
			// The denominator is the cross product of the two directions. Below 1e-5 the segments
			// count as parallel and have no single crossing.
			float denominator = dxB * dyA - dyB * dxA;
			if (Math.Abs(denominator) < 1e-5f)
				return null;

			float tB = (dxA * (b1.Y - a1.Y) + dyA * (a1.X - b1.X)) / denominator;
			float tA = (dxB * (a1.Y - b1.Y) + dyB * (b1.X - a1.X)) / -denominator;
			// A crossing counts only when both parameters lie in 0..1, so it falls on both
			// segments and not on their extensions.
			if (tB >= 0 && tB <= 1 && tA >= 0 && tA <= 1)
				return new Vector2((int)(a1.X + tA * dxA), (int)(a1.Y + tA * dyA));

			return null;
		}
	}

	public void Register(eDentalObject dentalObject, RendererBase renderer)
	{
		DList.Add(dentalObject, renderer);
	}

	public void Register(RendererBase r)
	{
		VList.Add(r);
	}

	public void Register(WidgetBase widget)
	{
		WList.Add(widget);
	}

	public async Task DeregisterAsync(WidgetBase widget)
	{
		await WList.RemoveAsync(widget);
	}

	public T GetRenderer<T>(eDentalObject o) where T : class, IRendererBase
	{
		return DList.GetRenderer<T>(o);
	}

	public T GetRenderer<T>(eToolObject o) where T : class, IRendererBase
	{
		return TList.GetRenderer<T>(o);
	}

	public RendererBase[] GetAllRenderers()
	{
		var dentalRenderers = DList.GetValues();
		var toolRenderers = TList.GetValues();
		RendererBase[] otherRenderers = VList.ToArray();
		// Union removes duplicates, so a renderer registered in more than one list appears only
		// once.
		return dentalRenderers.Union(toolRenderers).Union(otherRenderers).ToArray();
	}
}
