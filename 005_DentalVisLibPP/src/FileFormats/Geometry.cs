/*
 * Holds a triangle mesh as a vertex list and an index list, along with its centering offset,
 * scale, data path and flags, and moves it to and from RendererBase objects. A geometry can be
 * filled from a renderer or from raw mesh data, or built up from appended meshes and primitives
 * such as small cubes, line tubes, cones, boxes and spheres. It is then applied to a renderer, or
 * merged into one, which fills that renderer's buffers; the async path also initializes the
 * renderer and registers it with the app. An empty index list means the vertices form consecutive
 * triangles, and RecreateIndices can weld such a list into an indexed one. Centering and scaling
 * interact: OriginalCenter times Scale is the offset, in current vertex units, that Center
 * removed.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;

namespace Dental.VisLibPP.FileFormats;

public class Geometry
{
	/// <summary>
	/// Relative scale change at or below which ScaleTo does nothing; for example, going from Scale
	/// 1 to 1.00005 leaves both the vertices and Scale unchanged.
	/// </summary>
	public const float ScaleZeroDiff = 0.0001f;
	/// <summary>
	/// Stored so that OriginalCenter * Scale is the shift Center removed from the vertices;
	/// Uncenter adds that shift back, and the renderer-based constructor treats a non-zero value as
	/// centered.
	/// </summary>
	public Vector3 OriginalCenter;
	public readonly string DataPath;
	public bool Centered { get; private set; }

	public bool Readonly { get; set; }
	public bool FlatOnly { get; set; }
	public float Scale { get; private set; } = 1;

	public readonly List<int> Indices = new();
	public readonly List<Vertex> Vertices = new();

	/// <summary>
	/// Used by CompareFloats; only coordinates whose difference is below this, in practice equal
	/// ones, compare as 0.
	/// </summary>
	public const float Tolerance = 1.1754944e-38f;

	public Geometry(string dataPath, bool @readonly = false)
	{
		this.DataPath = dataPath;
		this.Readonly = @readonly;
	}
	/// <summary>
	/// Copies the renderer's mesh first and then its center and scale, so Centered reflects whether
	/// the renderer carried a non-zero center.
	/// </summary>
	public Geometry(RendererBase r, bool useWorld = false) : this(r.DataPath, r.Readonly)
	{
		this.SetFromRenderer(r, useWorld);
		this.OriginalCenter = r.OriginalCenter;
		this.Centered = !this.OriginalCenter.IsZero();
		this.Scale = r.InteractiveScale.Value;
	}

	/// <summary>
	/// Replaces both lists but leaves center and scale alone. With useWorld, each vertex is baked
	/// with VisibleWorld and its matching normal matrix; a null ExtIndices leaves the index list
	/// empty, meaning non-indexed.
	/// </summary>
	public void SetFromRenderer(RendererBase r, bool useWorld = false)
	{
		this.Vertices.Clear();
		this.Indices.Clear();
		var mV = r.VisibleWorld;
		var mN = Vertex.GetNormalTransformation(mV);
		this.Vertices.AddRange(
			useWorld
			? r.ExtVertices.Select(v => v.Transform(ref mV, ref mN))
			: r.ExtVertices);
		this.Indices.AddRange(r.ExtIndices ?? Enumerable.Empty<int>());
		this.FlatOnly = r.FlatOnly;
	}

	/// <summary>
	/// Without es, the vertices are read as consecutive triangles numbered 0..n-1; RecreateIndices
	/// only rebuilds when the index list is still empty at that point.
	/// </summary>
	public void SetFromMeshData(IEnumerable<Vertex> vs, IEnumerable<int>? es = null)
	{
		this.Vertices.Clear();
		this.Indices.Clear();
		this.Vertices.AddRange(vs);
		this.Indices.AddRange(es ?? Enumerable.Range(0, this.Vertices.Count));
		this.FlatOnly = false;
		this.RecreateIndices();
	}

	private void SetMetadata(RendererBase renderer)
	{
		renderer.InteractiveScale.Set(this.Scale, false, true, true);
		renderer.OriginalCenter = this.OriginalCenter;
		renderer.DataPath = this.DataPath;
		renderer.Readonly = this.Readonly;
		renderer.FlatOnly = this.FlatOnly;
	}
	/// <summary>
	/// Order matters here: the vertices get their material patched, an empty index list becomes
	/// null (non-indexed), and the metadata is copied. Buffers are filled before the renderer is
	/// initialized, registered with the app and refreshed to the Invisible style.
	/// </summary>
	public async Task ApplyAsync(RendererBase renderer, D3DApp app, uint materialID)
	{
		var vs = this.PatchMaterial(renderer, app, materialID);
		renderer.ExtVertices = vs;
		renderer.ExtIndices = this.Indices.Count == 0 ? null : this.Indices.ToArray();
		this.SetMetadata(renderer);
		renderer.FillBuffers();
		await RegisterRendererAsync(renderer, app);
	}

	/// <summary>
	/// Replaces only the mesh and refills the buffers; no material patching, metadata or
	/// registration happens here.
	/// </summary>
	public void Apply(RendererBase renderer)
	{
		renderer.ExtVertices = this.Vertices.ToArray();
		renderer.ExtIndices = this.Indices.Count == 0 ? null : this.Indices.ToArray();
		renderer.FillBuffers();
	}

	/// <summary>
	/// Appends this mesh to an existing renderer and returns whether it did so. It returns false
	/// for a textured material, or when one side is indexed and the other is not. SetMetadata runs
	/// before these checks, so the renderer's metadata is overwritten even when false is returned.
	/// </summary>
	public bool Merge(RendererBase renderer, D3DApp app, uint materialID)
	{
		this.SetMetadata(renderer);
		var textureID = app.MaterialManager.GetValue(materialID).TextureID;
		if (textureID != 0) return false;

		if ((this.Indices.Count != 0) && renderer.ExtIndices != null)
		{
			// both are indexed
			this.MergeIndices(renderer);
			this.MergeVertices(renderer, app, materialID);
			return true;
		}

		if (this.Indices.Count != 0) return false; // this can not be merged into non-indexed

		if (renderer.ExtIndices != null) return false; // renderer can not be merged as indexed
		this.MergeVertices(renderer, app, materialID);
		return true;
	}

	/// <summary>
	/// Builds the new array with the renderer's vertices first and this geometry's after them,
	/// which is the layout the offsets from MergeIndices assume; a null ExtVertices counts as zero
	/// vertices.
	/// </summary>
	private void MergeVertices(RendererBase renderer, D3DApp app, uint materialID)
	{
		var vs = this.PatchMaterial(renderer, app, materialID);
		var v = new Vertex[vs.Length + (renderer.ExtVertices?.Length ?? 0)];
		renderer.ExtVertices?.CopyTo(v, 0);
		vs.CopyTo(v, renderer.ExtVertices?.Length ?? 0);
		renderer.ExtVertices = v;
		renderer.FillBuffers();
	}

	private void MergeIndices(RendererBase renderer)
	{
		var vsN = renderer.ExtVertices!.Length;
		var n = renderer.ExtIndices!.Length;
		var es = new int[this.Indices.Count + n];
		renderer.ExtIndices.CopyTo(es, 0);
		// Shifts each of this geometry's indices past the renderer's vertices; with 100 existing
		// vertices, index 5 becomes 105.
		foreach (var i in this.Indices) es[n++] = i + vsN;
		renderer.ExtIndices = es;
	}

	/// <summary>
	/// Gives the renderer a white base material carrying the material's texture. It returns a
	/// copied vertex array in which vertices whose MaterialID is uint.MaxValue get materialID,
	/// while the others keep their own ID.
	/// </summary>
	private Vertex[] PatchMaterial(RendererBase renderer, D3DApp app, uint materialID)
	{
		var textureID = app.MaterialManager.GetValue(materialID).TextureID;
		renderer.BaseMaterial = new PerMaterial
		{
			DiffuseFront = Color3s.White,
			TextureID = textureID
		}; 
		var vs = this.Vertices.ToArray();
		for (var i = 0; i < vs.Length; i++)
		{
			var v = vs[i];
			if (v.MaterialID == uint.MaxValue) v.MaterialID = materialID;
			vs[i] = v;
		}

		return vs;
	}
	/// <summary>
	/// Initializes the renderer, registers it with the app, and then sets it to the Invisible style
	/// without the second refresh option.
	/// </summary>
	private static async Task RegisterRendererAsync(RendererBase renderer, D3DApp app)
	{
		await RendererBase.InitRendererAsync(renderer);
		app.Register(renderer);
		await renderer.RefreshToStyle(Style.Invisible, false);
	}


	/// <summary>
	/// Serializes to OBJ text and writes it into the folder from GetLTSAsync, replacing any file of
	/// the same name; the name defaults to dump.obj. Nothing is written if the file cannot be
	/// created.
	/// </summary>
	public async Task DumpAsync(string filename = null!, bool? splitByOx = null)
	{
		if (string.IsNullOrEmpty(filename)) filename = "dump.obj";
		var code = OBJ.Serialize(this, splitByOx);
		var folder = await DataStorage.LocalFolder.GetLTSAsync();
		var file = await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);
		if (file != null) await DataStorage.WriteFileAsync(file, code);
	}

	/// <summary>
	/// Moves the centroid to the origin and folds it into OriginalCenter. Example: with Scale 2,
	/// OriginalCenter (1,0,0) and centroid (4,0,0), the new OriginalCenter is ((2,0,0)+(4,0,0))/2 =
	/// (3,0,0), and 3*2 = 6 is the total shift applied so far.
	/// </summary>
	public void Center()
	{
		var centroid = RendererBase.ComputeCentroidAndRadiusSphere(
			this.Vertices.Select(v => v.Position)
		).XYZ();
		this.OriginalCenter = (this.OriginalCenter * this.Scale + centroid) / this.Scale;
		var normalized = this.Vertices.Select(v => v.Move(-centroid)).ToArray();
		this.Vertices.Clear();
		this.Vertices.AddRange(normalized);
		this.Centered = true;
	}

	/// <summary>
	/// Adds back OriginalCenter * Scale; continuing the example in Center, the vertices move by
	/// (6,0,0) and the recorded offset becomes zero.
	/// </summary>
	public void Uncenter()
	{
		var centroid = this.OriginalCenter * this.Scale;
		this.OriginalCenter = Vector3.Zero;
		var normalized = this.Vertices.Select(v => v.Move(+centroid)).ToArray();
		this.Vertices.Clear();
		this.Vertices.AddRange(normalized);
		this.Centered = false;
	}

	/// <summary>
	/// Leaves the vertices where they are but drops the record, so a later Uncenter moves nothing.
	/// </summary>
	public void ForgetCentering()
	{
		this.OriginalCenter = Vector3.Zero;
		this.Centered = false;
	}

	public void RecreateIndices() => Geometry.RecreateIndices(this.Vertices, this.Indices);
	/// <summary>
	/// Only acts on a non-indexed mesh, turning it into the explicit list 0..n-1 with the same
	/// triangles.
	/// </summary>
	public void FakeIndices()
	{
		if(this.Indices.Any()) return;
		this.Indices.Clear();
		this.Indices.AddRange(Enumerable.Range(0, this.Vertices.Count));
	}

	/// <summary>
	/// Welds a triangle soup into unique vertices plus indices, and only runs when es is empty. The
	/// vertices are deduplicated by Vertex equality and sorted by position. Each original vertex is
	/// then located by binary search. Triangles whose corners collapse onto the same slot are
	/// dropped, and vs is finally replaced by the sorted unique vertices.
	/// </summary>
	public static unsafe void RecreateIndices(List<Vertex> vs, List<int> es)
	{
		// Orders vertices by X, then Y, then Z; this ordering is also what BinarySearch depends
		// on.
		int Comparison(Vertex d, Vertex i)
		{
			var v = Geometry.CompareFloats(d.Position.X, i.Position.X);
			if (v == 0) v = Geometry.CompareFloats(d.Position.Y, i.Position.Y);
			if (v == 0) v = Geometry.CompareFloats(d.Position.Z, i.Position.Z);
			return v;
		}

		{
			if (es.Count != 0) return;
			var comparer = Comparer<Vertex>.Create(Comparison);
			// The set uses Vertex equality while the comparer looks only at position, so if
			// several kept vertices share a position, the search maps all of them to one of those
			// vertices.
			var uniqueVertices = new HashSet<Vertex>(vs).ToArray();
			// Sorting with the same comparer is required for the Array.BinarySearch calls below.
			new MergeSortHelper<Vertex>(comparer).MergeSort(uniqueVertices);
			var n = vs.Count;
			var futureEs = new int[n];
			// Above 10000 vertices the lookups are split into 8 contiguous ranges; with n = 20000,
			// thread 0 covers 0..2499 and thread 7 covers 17500..19999. Each thread writes
			// distinct slots, so no locking is needed.
			if (n > 10000)
				Parallel.For(0, 8, thread =>
				{
					int startI = (n * thread) / 8,
						endI = (n * (thread + 1)) / 8;
					for (var i = startI; i < endI; i++)
						futureEs[i] = Array.BinarySearch(uniqueVertices, vs[i], comparer);
				});
			else
				for (var i = 0; i < n; i++) futureEs[i] = Array.BinarySearch(uniqueVertices, vs[i], comparer);
			fixed (int* _fixed = futureEs)
				for (var i = 0; i < n; i += 3)
				{
					var a = _fixed[i];
					var b = _fixed[i + 1];
					var c = _fixed[i + 2];
					// Skips triangles that became degenerate because two corners were welded to
					// the same vertex.
					if (a == b || a == c || b == c) continue;
					es.Add(a);
					es.Add(b);
					es.Add(c);
				}

			// The replacement happens last because the lookups above still read the original vs.
			vs.Clear();
			vs.AddRange(uniqueVertices);
		}
	}
	
	/// <summary>
	/// Same welding as the Vertex overload, applied to position/payload pairs. The comparison also
	/// uses W and breaks ties on the payload's hash code, so payloads with equal hash codes compare
	/// equal.
	/// </summary>
	public static unsafe void RecreateIndices(List<(Vector4, object)> vs, List<int> es)
	{
		static int Comparison((Vector4, object) d, (Vector4, object) i)
		{
			var v = Geometry.CompareFloats(d.Item1.X, i.Item1.X);
			if (v == 0) v = Geometry.CompareFloats(d.Item1.Y, i.Item1.Y);
			if (v == 0) v = Geometry.CompareFloats(d.Item1.Z, i.Item1.Z);
			if (v == 0) v = Geometry.CompareFloats(d.Item1.W, i.Item1.W);
			if (v == 0) v = Geometry.CompareInts(d.Item2.GetHashCode(), i.Item2.GetHashCode());
			return v;
		}

		if (es.Count != 0) return;
		var comparer = Comparer<(Vector4, object)>.Create(Comparison);
		var uniqueVertices = new HashSet<(Vector4, object)>(vs).ToArray();
		new MergeSortHelper<(Vector4, object)>(comparer).MergeSort(uniqueVertices);
		var n = vs.Count;
		var futureEs = new int[n];
		if (n > 10000)
			Parallel.For(0, 8, thread =>
			{
				int startI = (n * thread) / 8,
					endI = (n * (thread + 1)) / 8;
				for (var i = startI; i < endI; i++)
					futureEs[i] = Array.BinarySearch(uniqueVertices, vs[i], comparer);
			});
		else
			for (var i = 0; i < n; i++) futureEs[i] = Array.BinarySearch(uniqueVertices, vs[i], comparer);
		fixed (int* _fixed = futureEs)
			for (var i = 0; i < n; i += 3)
			{
				var a = _fixed[i];
				var b = _fixed[i + 1];
				var c = _fixed[i + 2];
				if (a == b || a == c || b == c) continue;
				es.Add(a);
				es.Add(b);
				es.Add(c);
			}

		vs.Clear();
		vs.AddRange(uniqueVertices);
	}

	/// <summary>
	/// Welds an indexed mesh: each index es[i] is looked up through vs, and the result replaces
	/// this geometry's own lists rather than the arguments. All lookups finish before the clears,
	/// so passing this geometry's index list as es still works.
	/// </summary>
	public unsafe void RepackIndices(Vertex[] vs, List<int> es)
	{
		static int Comparison(Vertex d, Vertex i)
		{
			var v = Geometry.CompareFloats(d.Position.X, i.Position.X);
			if (v == 0) v = Geometry.CompareFloats(d.Position.Y, i.Position.Y);
			if (v == 0) v = Geometry.CompareFloats(d.Position.Z, i.Position.Z);
			return v;
		}

		{
			var comparer = Comparer<Vertex>.Create(Comparison);
			var uniqueVertices = new HashSet<Vertex>(vs).ToArray();
			new MergeSortHelper<Vertex>(comparer).MergeSort(uniqueVertices);
			var n = es.Count;
			var futureEs = new int[n];
			if (n > 10000)
				Parallel.For(0, 8, thread =>
				{
					int startI = (n * thread) / 8,
						endI = (n * (thread + 1)) / 8;
					for (var i = startI; i < endI; i++)
						futureEs[i] = Array.BinarySearch(uniqueVertices, vs[es[i]], comparer);
				});
			else
				for (var i = 0; i < n; i++) futureEs[i] = Array.BinarySearch(uniqueVertices, vs[es[i]], comparer);
			this.Vertices.Clear();
			this.Vertices.AddRange(uniqueVertices);
			this.Indices.Clear();
			fixed (int* _fixed = futureEs)
				for (var i = 0; i < n; i += 3)
				{
					var a = _fixed[i];
					var b = _fixed[i + 1];
					var c = _fixed[i + 2];
					if (a == b || a == c || b == c) continue;
					this.Indices.Add(a);
					this.Indices.Add(b);
					this.Indices.Add(c);
				}
		}
	}

	/// <summary>
	/// Returns 0 within Tolerance; otherwise it returns 1 or -1 by the sign of the difference.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static int CompareFloats(float v1, float v2) =>
		Math.Abs(v1 - v2) < Geometry.Tolerance ? 0 : v1 - v2 > 0 ? 1 : -1;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static int CompareInts(int v1, int v2) => v1 == v2 ? 0 : v1 > v2 ? 1 : -1;

	/// <summary>
	/// Flattens positions to x,y,z triples; two vertices give six floats.
	/// </summary>
	public float[] ExportVerticesToCore()
	{
		var vs = new float[this.Vertices.Count * 3];
		var i = 0;
		foreach (var v0 in this.Vertices)
		{
			var v = v0;
			vs[i++] = v.Position.X;
			vs[i++] = v.Position.Y;
			vs[i++] = v.Position.Z;
		}

		return vs;
	}

	/// <summary>
	/// A non-indexed mesh is exported as 0..n-1, matching its implicit consecutive triangles.
	/// </summary>
	public int[] ExportIndicesToCore()
	{
		if (this.Indices.Count != 0) return this.Indices.ToArray();
		var n = this.Vertices.Count;
		var es = new int[n];
		for (var i = 0; i < n; i++) es[i] = i;
		return es;
	}
	
	/// <summary>
	/// Returns null for an empty geometry. Otherwise it builds a renderer through ctor and applies
	/// the mesh with material 0, which also registers the renderer with target.
	/// </summary>
	public async Task<T?> ReadAsync<T>(D3DApp target, GeometryManager.Constructor<T> ctor) where T : RendererBase
	{
		if (this.Empty) return default;
		var renderer = ctor();
		renderer.BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White };
		this.SetMetadata(renderer);
		await this.ApplyAsync(renderer, target, 0);
		return renderer;
	}

	/// <summary>
	/// Groups the flat coordinate lists three at a time into Vector3 values and forwards them to
	/// the Vector3 overload.
	/// </summary>
	public void AppendMesh(
		IEnumerable<float> vertices,
		IEnumerable<int> indices,
		IEnumerable<float>? normals = null,
		Matrix4x4? m = null,
		bool flip = false
	) =>
		this.AppendMesh(vertices.SplitByIntoArray(3, p => p.ToVector3()), indices,
			normals != null ? normals.SplitByIntoArray(3, p => p.ToVector3()) : null, m, flip);



	/// <summary>
	/// Incoming indices are offset by the current vertex count so they address the appended
	/// vertices. Every vertex is white; positions go through m and normals through its normal
	/// matrix, with the normal enumerator advanced in step with the vertices.
	/// </summary>
	public void AppendMesh(IEnumerable<Vector3> vertices, IEnumerable<int> indices,
		IEnumerable<Vector3>? normals = null, Matrix4x4? m = null, bool flip = false)
	{
		var index = this.Vertices.Count;

		// Flipping reverses winding: for the triple a,b,c, the list first gets a and b, then c is
		// inserted before b, giving a,c,b.
		if (flip)
		{
			var count = 0;
			foreach (var i in indices)
			{
				count++;
				if (count == 3)
				{
					count = 0;
					this.Indices.Insert(this.Indices.Count - 1, i + index);
				}
				else
				{
					this.Indices.Add(i + index);
				}
			}
		}
		else
		{
			this.Indices.AddRange(indices.Select(f => f + index));
		}

		var mN = Vertex.GetNormalTransformation(m ?? Matrix4x4.Identity);
		var normalEnumerator = normals?.GetEnumerator();
		var defaultColor = new Color(Colors.White);
		
		foreach (var p in vertices)
		{
			normalEnumerator?.MoveNext();
			if (m != null)
				this.Vertices.Add(normalEnumerator != null
					? new Vertex(Vector3.Transform(p, m.Value),
						Vector3.TransformNormal(normalEnumerator.Current, mN), defaultColor)
					: new Vertex(Vector3.Transform(p, m.Value), defaultColor));
			else
				this.Vertices.Add(normalEnumerator != null
					? new Vertex(p, normalEnumerator.Current, defaultColor)
					: new Vertex(p, defaultColor));
		}
	}
	/// <summary>
	/// Same offsetting and flipping as the Vector3 overload, but the vertices keep their own
	/// attributes and are only transformed when m is given.
	/// </summary>
	public void AppendMesh(IEnumerable<Vertex> vertices, IEnumerable<int> indices, Matrix4x4? m = null, bool flip = false)
	{
		var index = this.Vertices.Count;
		if (flip)
		{
			var count = 0;
			foreach(var i in indices)
			{
				count++;
				if (count == 3)
				{
					count = 0;
					this.Indices.Insert(this.Indices.Count-1, i + index);
				}
				else
				{
					this.Indices.Add(i + index);
				}
			}
		}
		else
		{
			this.Indices.AddRange(indices.Select(f => f + index));
		}

		var mV = m ?? Matrix4x4.Identity;
		var mN = Vertex.GetNormalTransformation(mV);
		foreach (var v in vertices)
			this.Vertices.Add(m != null ? v.Transform(ref mV, ref mN) : v);
	}
	/// <summary>
	/// Appends positions baked with VisibleWorld; normals and colors are dropped, and a non-indexed
	/// renderer is read as 0..n-1.
	/// </summary>
	public void AppendRenderer(RendererBase r, bool flip = false) =>
		this.AppendMesh(r.ExtVertices.Select(v => v.Position), r.ExtIndices ?? Enumerable.Range(0, r.ExtVertices.Length), null, r.VisibleWorld, flip);

	/// <summary>
	/// Takes only positions from g; its indices are used as they are, offset by this geometry's
	/// vertex count.
	/// </summary>
	public void AppendGeometry(Geometry g, Matrix4x4? m = null, bool flip = false) =>
		this.AppendMesh(g.Vertices.Select(v=>v.Position), g.Indices, null, m, flip);
	
	/// <summary>
	/// Represents a point as a cube with half-size 0.1 around v, made of 8 corners and 12 triangles
	/// (36 indices).
	/// </summary>
	public void AppendPoint(Vector3 v)
	{
		var n = this.Vertices.Count;
		const float d = 0.1f;
		Color defaultColor = new(Colors.White);
		this.Vertices.Add(new Vertex(v + d * new Vector3(+1, +1, +1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(+1, +1, -1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(+1, -1, -1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(+1, -1, +1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(-1, +1, +1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(-1, +1, -1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(-1, -1, -1), defaultColor));
		this.Vertices.Add(new Vertex(v + d * new Vector3(-1, -1, +1), defaultColor));
		this.Indices.Add(n + 1);
		this.Indices.Add(n + 2);
		this.Indices.Add(n + 0);
		this.Indices.Add(n + 0);
		this.Indices.Add(n + 2);
		this.Indices.Add(n + 3);
		this.Indices.Add(n + 5);
		this.Indices.Add(n + 4);
		this.Indices.Add(n + 6);
		this.Indices.Add(n + 6);
		this.Indices.Add(n + 4);
		this.Indices.Add(n + 7);
		this.Indices.Add(n + 4);
		this.Indices.Add(n + 7);
		this.Indices.Add(n + 0);
		this.Indices.Add(n + 0);
		this.Indices.Add(n + 7);
		this.Indices.Add(n + 3);
		this.Indices.Add(n + 7);
		this.Indices.Add(n + 6);
		this.Indices.Add(n + 3);
		this.Indices.Add(n + 3);
		this.Indices.Add(n + 6);
		this.Indices.Add(n + 2);
		this.Indices.Add(n + 6);
		this.Indices.Add(n + 5);
		this.Indices.Add(n + 2);
		this.Indices.Add(n + 2);
		this.Indices.Add(n + 5);
		this.Indices.Add(n + 1);
		this.Indices.Add(n + 5);
		this.Indices.Add(n + 4);
		this.Indices.Add(n + 1);
		this.Indices.Add(n + 1);
		this.Indices.Add(n + 4);
		this.Indices.Add(n + 0);
	}
	/// <summary>
	/// Builds an open tube from a to b. A unit circle ring on Z from 0 to 1 is scaled to radius
	/// 0.05 and length |b-a|, rotated onto the direction, and moved to a. Each of the 10 segments
	/// adds 4 unshared vertices and 2 triangles, so 40 vertices and 20 triangles in total, with no
	/// end caps.
	/// </summary>
	public void AppendLine(Vector3 a, Vector3 b)
	{
		var dir = b - a;
		var m = Matrix4x4.CreateScale(.05f, .05f, dir.Length()) *
		        RendererBase.RotateFromTo(Vector3.UnitZ, dir.NormalizeVector()) *
		        Matrix4x4.CreateTranslation(a);
		var defaultColor = new Color(Colors.White);
		for (var i = 0; i < 10; i++)
		{
			var a1 = 2.0 * Math.PI / 10.0 * i;
			var a2 = 2.0 * Math.PI / 10.0 * (i + 1);
			var index = this.Vertices.Count;
			this.Vertices.AddRange(new[]
			{
				new Vertex(Vector3.Transform(new Vector3((float) Math.Cos(a1), (float) Math.Sin(a1), 0), m), defaultColor),
				new Vertex(Vector3.Transform(new Vector3((float) Math.Cos(a2), (float) Math.Sin(a2), 0), m), defaultColor),
				new Vertex(Vector3.Transform(new Vector3((float) Math.Cos(a2), (float) Math.Sin(a2), 1), m), defaultColor),
				new Vertex(Vector3.Transform(new Vector3((float) Math.Cos(a1), (float) Math.Sin(a1), 1), m), defaultColor),
			});
			this.Indices.AddRange(new[] {index + 1, index + 2, index, index, index + 2, index + 3});
		}
	}

	/// <summary>
	/// Builds a cone of radius 0.25 whose base circle is centered at a and whose apex is at b. The
	/// first two vertices are the base center and the apex. Each of the 10 segments adds two ring
	/// vertices, one base triangle from the center, and one side triangle to the apex: 22 vertices
	/// and 20 triangles.
	/// </summary>
	public void AppendCone(Vector3 a, Vector3 b)
	{
		var dir = b - a;
		var m = Matrix4x4.CreateScale(.25f, .25f, dir.Length()) *
		        RendererBase.RotateFromTo(Vector3.UnitZ, dir.NormalizeVector()) *
		        Matrix4x4.CreateTranslation(a);
		var defaultColor = new Color(Colors.White);
		const int segs = 10;
		var index = this.Vertices.Count;
		this.Vertices.AddRange(new[]
		{
			new Vertex(Vector3.Transform(new Vector3(0, 0, 0), m), defaultColor),
			new Vertex(Vector3.Transform(new Vector3(0, 0, 1), m), defaultColor)
		});
		for (var i = 0; i < segs; i++)
		{
			var a1 = 2.0 * Math.PI / 10.0 * i;
			var a2 = 2.0 * Math.PI / 10.0 * (i + 1);
			var index2 = this.Vertices.Count;
			this.Vertices.AddRange(new[]
			{
				new Vertex(Vector3.Transform(new Vector3((float) Math.Cos(a1), (float) Math.Sin(a1), 0), m), defaultColor),
				new Vertex(Vector3.Transform(new Vector3((float) Math.Cos(a2), (float) Math.Sin(a2), 0), m), defaultColor)
			});
			this.Indices.AddRange(new[] {index, index2 + 1, index2, index2, index2 + 1, index + 1});
		}
	}

	/// <summary>
	/// Draws a tube from a to b, then a cone that starts at b and extends 3 units further along the
	/// same direction.
	/// </summary>
	public void AppendArrow(Vector3 a, Vector3 b)
	{
		var dir = (b - a).NormalizeVector();
		this.AppendLine(a, b);
		this.AppendCone(b, b + dir * 3);
	}

	/// <summary>
	/// Adds one tube per consecutive pair of points, plus one from the last point back to the first
	/// when closed; an empty sequence adds nothing.
	/// </summary>
	public void AppendPolyline(IEnumerable<Vector3> ps, bool closed)
	{
		Vector3? first = null, prev = null;
		foreach (var v in ps)
		{
			first ??= v;
			if (prev != null) this.AppendLine(prev.Value, v);
			prev = v;
		}

		if (closed && first != null) this.AppendLine(prev!.Value, first.Value);
	}

	/// <summary>
	/// b is read as sizes rather than a corner: X is passed as width, Z as height and Y as depth;
	/// the generated cuboid is then translated by a.
	/// </summary>
	public void AppendBox(Vector3 a, Vector3 b)
	{
		GeometricPrimitives.GenerateCuboid(out var vs, out var es, width: b.X, height: b.Z, depth: b.Y);
		var m = Matrix4x4.CreateTranslation(a);
		var mN = Vertex.GetNormalTransformation(m);
		var n = this.Vertices.Count;
		this.Vertices.AddRange(vs.Select(v => v.Transform(ref m, ref mN)));
		this.Indices.AddRange(es.Select(e => e + n));
	}

	public void AppendSphere(Vector3 a, float radius)
	{
		GeometricPrimitives.GenerateSphere(out var vs, out var es, Colors.White, radius: radius);
		var m = Matrix4x4.CreateTranslation(a);
		var mN = Vertex.GetNormalTransformation(m);
		var n = this.Vertices.Count;
		this.Vertices.AddRange(vs.Select(v => v.Transform(ref m, ref mN)));
		this.Indices.AddRange(es.Select(e => e + n));
	}

	/// <summary>
	/// Resets the mesh, center and scale; DataPath, Readonly and FlatOnly keep their values.
	/// </summary>
	public void Clear()
	{
		this.Vertices.Clear();
		this.Indices.Clear();
		this.OriginalCenter = Vector3.Zero;
		this.Scale = 1;
		this.Centered = false;
	}

	/// <summary>
	/// Scales the vertices relative to the current Scale; going from Scale 2 to 3 multiplies
	/// positions by 1.5. Changes within ScaleZeroDiff update neither the vertices nor Scale.
	/// </summary>
	public void ScaleTo(float scale)
	{
		var diff = scale / this.Scale;
		if (Math.Abs(diff - 1) <= ScaleZeroDiff) return;
		this.Scale = scale;
		var m = Matrix4x4.CreateScale(diff);
		var mN = Vertex.GetNormalTransformation(m);
		var n = this.Vertices.Count;
		for (var i = 0; i < n; i++)
		{
			var v = this.Vertices[i];
			v = v.Transform(ref m, ref mN);
			this.Vertices[i] = v;
		}
	}

	public void Unscale() => this.ScaleTo(1);

	public bool Empty => this.Vertices.Count == 0;

	/// <summary>
	/// Center of the axis-aligned box around all positions, or zero for an empty mesh.
	/// </summary>
	public Vector3 BBCenter
	{
		get
		{
			if (this.Vertices.Count == 0) return Vector3.Zero;
			var bb = new QuickBoundingBox(this.Vertices.Select(v => v.Position));
			return bb.Center;
		}
	}

	public Vector3 BBSize
	{
		get
		{
			if (this.Vertices.Count == 0) return Vector3.Zero;
			var bb = new QuickBoundingBox(this.Vertices.Select(v => v.Position));
			return bb.Size;
		}
	}

	/// <summary>
	/// Bakes m into the vertices and their normals; Scale and OriginalCenter are not adjusted.
	/// </summary>
	public void Transform(Matrix4x4 m)
	{
		var mN = Vertex.GetNormalTransformation(m);
		for (var i = 0; i < this.Vertices.Count; i++)
			this.Vertices[i] = this.Vertices[i].Transform(ref m, ref mN);
	}

	/// <summary>
	/// Splits the mesh into pieces connected through shared vertex indices, so vertices at the same
	/// position join pieces only if they share an index. Each piece gets the full vertex list plus
	/// its own indices, and independent drops the unused vertices.
	/// </summary>
	public List<Geometry> SplitIntoComponents(bool independent = true)
	{
		var result = new List<Geometry>();
		this.RecreateIndices();
		var nIndices = this.Indices.Count;
		var meshes = new List<HashSet<int>>();
		var subIndices = new List<List<int>>();
		for (var i = 0; i < nIndices; i += 3)
		{
			var x = this.Indices[i];
			var y = this.Indices[i + 1];
			var z = this.Indices[i + 2];
			// j is the first component touching this triangle. Any later touching component is
			// merged into j and removed, with k-- revisiting the shifted slot. Example: triangles
			// (0,1,2), (3,4,5), (2,3,6) end up as one component.
			var j = -1;
			for (var k = 0; k < meshes.Count; k++)
				if (meshes[k].Contains(x) || meshes[k].Contains(y) || meshes[k].Contains(z))
					if (j == -1)
					{
						j = k;
						meshes[k].Add(x);
						meshes[k].Add(y);
						meshes[k].Add(z);
						subIndices[k].Add(x);
						subIndices[k].Add(y);
						subIndices[k].Add(z);
					}
					else
					{
						meshes[j].UnionWith(meshes[k]);
						subIndices[j].AddRange(subIndices[k]);
						meshes[k].Clear();
						subIndices[k].Clear();
						meshes.RemoveAt(k);
						subIndices.RemoveAt(k);
						k--;
					}

			if (-1 != j) continue;
			meshes.Add(new HashSet<int>() { x, y, z });
			subIndices.Add(new List<int> { x, y, z });
		}

		foreach (var vs in subIndices)
		{
			var g = new Geometry(string.Empty);
			g.Vertices.AddRange(this.Vertices);
			g.Indices.AddRange(vs);
			if (independent) g.PackVertices();
			result.Add(g);
		}

		return result;
	}

	/// <summary>
	/// Keeps only referenced vertices, in their original order, and renumbers the indices; with 6
	/// vertices of which only 2 and 5 are used, 2 becomes 0 and 5 becomes 1.
	/// </summary>
	private void PackVertices()
	{
		var originalVerticesCount = this.Vertices.Count;
		bool[] usedSlots = new bool[originalVerticesCount];
		foreach(var i in this.Indices) usedSlots[i] = true;
		var mapping = new int[originalVerticesCount];
		var newIndex = 0;
		var updatedVertices = new List<Vertex>();
		for (var i = 0; i < originalVerticesCount; i++)
		{
			if (usedSlots[i])
			{
				mapping[i] = newIndex++;
				updatedVertices.Add(this.Vertices[i]);
				continue;
			}

			mapping[i] = -1;
		}
		var updatedIndices = this.Indices.Select(i => mapping[i]).ToList();
		this.Vertices.Clear();
		this.Vertices.AddRange(updatedVertices);
		this.Indices.Clear();
		this.Indices.AddRange(updatedIndices);
	}

	/// <summary>
	/// Negates Y, then reverses the winding, because a reflection reverses the orientation of every
	/// triangle.
	/// </summary>
	public void MirrorOY()
	{
		var m = Matrix4x4.CreateScale(1, -1, 1);
		var mN = Vertex.GetNormalTransformation(m);
		for (var i = 0; i < this.Vertices.Count; i++) this.Vertices[i] = this.Vertices[i].Transform(ref m, ref mN);

		this.FlipNormals();
	}

	/// <summary>
	/// Swaps the second and third index of each triangle; vertex normals are left unchanged.
	/// </summary>
	public void FlipNormals()
	{
		var indices = new int[this.Indices.Count];
		for (var i = 0; i < this.Indices.Count; i += 3)
		{
			indices[i] = this.Indices[i];
			indices[i + 2] = this.Indices[i + 1];
			indices[i + 1] = this.Indices[i + 2];
		}

		this.Indices.Clear();
		this.Indices.AddRange(indices);
	}

	/// <summary>
	/// Diameter and height of the cylinder produced by FakeBlankMesh.
	/// </summary>
	public const float FakeD = 98f;
	public const float FakeH = 30f;

	/// <summary>
	/// Adds a 96-segment cylinder rotated by plus or minus a quarter turn about X, depending on
	/// isLower. The generator's indices are added without an offset, so they address the new
	/// vertices only when the geometry starts empty.
	/// </summary>
	public void FakeBlankMesh(bool isLower)
	{
		GeometricPrimitives.GenerateCylinder(out var vs, out var es, height: Geometry.FakeH,
			radius: Geometry.FakeD / 2, color: Colors.White, tessellation: 96, clockWiseWinding: false, m: Matrix4x4.CreateRotationX((float)Math.PI / 2f * (isLower ? -1 : 1)));
		this.Vertices.AddRange(vs);
		this.Indices.AddRange(es);
	}

	/// <summary>
	/// Height of the mesh along Z; an empty mesh yields negative infinity.
	/// </summary>
	public float GetZRange()
	{
		var min = float.PositiveInfinity;
		var max = float.NegativeInfinity;
		foreach (var v0 in this.Vertices)
		{
			var v = v0;
			min = Math.Min(min, v.Position.Z);
			max = Math.Max(max, v.Position.Z);
		}

		return max - min;
	}

	/// <summary>
	/// Translates the mesh so its lowest Z becomes 0.
	/// </summary>
	public void SnapToZero()
	{
		var min = float.PositiveInfinity;
		foreach (var v0 in this.Vertices)
		{
			var v = v0;
			min = Math.Min(min, v.Position.Z);
		}

		this.Transform(Matrix4x4.CreateTranslation(0, 0, -min));
	}

	/// <summary>
	/// Keeps the triangles that have at least one corner in the given set; the vertex list itself
	/// is unchanged. An empty set clears both the vertices and the indices.
	/// </summary>
	public void Constrain(IEnumerable<int> indices)
	{
		var count = 0;
		var mask = new bool[this.Vertices.Count];
		foreach (var i in indices)
		{
			mask[i] = true;
			count++;
		}

		if (count == 0)
		{
			this.Vertices.Clear();
			this.Indices.Clear();
			return;
		}

		var newIndices = new List<int>();
		for (var i = 0; i + 2 < this.Indices.Count; i += 3)
		{
			var index1 = this.Indices[i];
			var index2 = this.Indices[i + 1];
			var index3 = this.Indices[i + 2];
			if (!mask[index1] && !mask[index2] && !mask[index3]) continue;
			newIndices.Add(index1);
			newIndices.Add(index2);
			newIndices.Add(index3);
		}

		this.Indices.Clear();
		this.Indices.AddRange(newIndices);
	}
}
