/*
 * Finds and closes holes in a triangle mesh, draws mesh and line geometry into byte bitmaps, and
 * traces raft plate outlines; the mesh is held by either a renderer or a geometry object, read
 * through two properties that prefer the renderer. Hole handling runs under one lock because it
 * reuses two edge collections: edges used by one triangle per chunk are counted, edges counted
 * once are chained into vertex loops, pairs of loops lying within 0.01 of each other are dropped,
 * and each remaining loop can be closed by a fan of new triangles written back to the owner. The
 * other methods plot triangle edges or point pairs into byte bitmaps with a line plotter that
 * keeps the larger value, compute a transformed bounding box, and cast rays against 2D loops. They
 * also trace raft plate loops from distance images under the same lock and build a polyline
 * outline of the mesh projected onto XY.
 */
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using System.Collections.Concurrent;
using System.Numerics;
using System.Linq;
using Vortice.Mathematics;
using static Dental.Utils.Graphics.SoftwareImageByteBase;
using static Dental.VisLibPP.Renderers.UniversalMesh;

namespace Dental.VisLibPP.Renderers;

public partial class UniversalMesh
{
    /// <summary>
    /// Number of index chunks CreateContourEdges splits the triangles into, with one pair of hash
    /// sets and one parallel task per chunk.
    /// </summary>
    const int threadsCount = 8;

    /// <summary>
    /// Only the field matching the constructor used is set; the other stays null, and Vertices and
    /// Indices read from whichever is set.
    /// </summary>
    readonly RendererBase _r;
    readonly Geometry _g;

    /// <summary>
    /// Serializes hole computation and raft tracing, because _contourEdges and _boundaryEdges are
    /// instance state that every call refills and drains.
    /// </summary>
    readonly object _operationLock = new();

    /// <summary>
    /// Edge (smaller index, larger index) mapped to the number of chunks in which exactly one
    /// triangle of that chunk used it; filled by CreateContourEdges and emptied by
    /// SelectBoundaryEdges.
    /// </summary>
    readonly Dictionary<Int2, int> _contourEdges = [];
    /// <summary>
    /// Edges whose count was one, removed edge by edge by EnumerateBoundaryLoop until the list is
    /// empty.
    /// </summary>
    readonly List<Int2> _boundaryEdges = [];

    /// <summary>
    /// Value equality for index pairs, used by the per-chunk hash sets.
    /// </summary>
    private class Int2Comparer : IEqualityComparer<Int2>
    {
        public bool Equals(Int2 x, Int2 y)
            => x.X == y.X && x.Y == y.Y;

        /// <summary>
        /// Y goes to the upper bits and is XORed with X, e.g. (3, 5) hashes to (5 &lt;&lt; 16) ^ 3
        /// = 327683; indices above 65535 overlap in bits, but Equals still compares both fields.
        /// </summary>
        public int GetHashCode(Int2 obj)
            => (obj.Y << 16) ^ obj.X;
    }

    public UniversalMesh(RendererBase r)
    {
        _r = r;
    }

    public UniversalMesh(Geometry g)
    {
        _g = g;
    }

    /// <summary>
    /// If _r is null, or its ExtVertices is null, the geometry's list is used; with neither present
    /// the result is null.
    /// </summary>
    private IList<Vertex> Vertices => (IList<Vertex>)_r?.ExtVertices ?? _g?.Vertices;
    private IList<int> Indices => (IList<int>)_r?.ExtIndices ?? _g?.Indices;

    /// <summary>
    /// Populate _contourEdges with edges used by a single triangle within a chunk of triangles, counting the chunks that use each edge this way.
    /// </summary>
    private void CreateContourEdges()
    {
        unsafe
        {
            // Copies the indices into an array so it can be pinned below and read by all tasks at
            // once.
            var indices = Indices.ToArray();
            // One or two trailing indices that do not form a whole triangle are ignored.
            var triangles = indices.Length / 3;

            // Per task, the first set gathers every edge seen and the second every edge seen at
            // least twice, so their difference is the set of edges used by exactly one triangle of
            // the chunk.
            var contourSets1 = new HashSet<Int2>[threadsCount];
            var contourSets2 = new HashSet<Int2>[threadsCount];

            for (var t = 0; t < threadsCount; ++t) 
            { 
                // Capacity is only a size hint of three edges per triangle of a chunk.
                contourSets1[t] = new HashSet<Int2>(triangles / threadsCount * 3, new Int2Comparer()); 
                contourSets2[t] = new HashSet<Int2>(triangles / threadsCount * 3, new Int2Comparer()); 
            }

            Parallel.For(0, threadsCount, thread =>
            {
                var contourSet1 = contourSets1[thread];
                var contourSet2 = contourSets2[thread];

                // Bounds are computed in whole triangles before multiplying by 3, so no chunk
                // splits a triangle; with 10 triangles, thread 0 covers triangle 0 only and thread
                // 7 covers triangles 8 and 9, ending at index 30.
                var j0 = triangles * thread / threadsCount * 3;
                var j1 = triangles * (thread + 1) / threadsCount * 3;

                // Each task pins the same shared array and only reads it.
                fixed (int* i = indices)
                {
                    for (var j = j0; j < j1; j += 3)
                    {
                        var a = *(i + j);
                        var b = *(i + j + 1);
                        var c = *(i + j + 2);

                        // The smaller index is stored first so a-b and b-a from neighbouring
                        // triangles compare equal.
                        var p = Math.Min(a, b);
                        var q = Math.Max(a, b);
                        var ab = new Int2(p, q);

                        // Edges already known as repeats are skipped; otherwise a failed Add into
                        // the first set marks a repeat, which is then recorded in the second set.
                        if (!contourSet2.Contains(ab))
                            if (!contourSet1.Add(ab))
                                contourSet2.Add(ab);

                        var r = Math.Min(b, c);
                        var s = Math.Max(b, c);
                        var bc = new Int2(r, s);

                        if (!contourSet2.Contains(bc))
                            if (!contourSet1.Add(bc))
                                contourSet2.Add(bc);

                        var t = Math.Min(c, a);
                        var u = Math.Max(c, a);
                        var ca = new Int2(t, u);

                        if (!contourSet2.Contains(ca))
                            if (!contourSet1.Add(ca))
                                contourSet2.Add(ca);
                    }
                }

                // Each task writes only its own two sets, so no locking is needed inside the
                // parallel loop.
                contourSet1.ExceptWith(contourSet2);
            });

            // The merge runs after Parallel.For returns: an edge gets count 1 if exactly one chunk
            // used it once, and more if several did, e.g. an interior edge whose two triangles
            // fall in different chunks reaches 2.
            _contourEdges.Clear();
            foreach (var contourSet1 in contourSets1)
                foreach (var ee in contourSet1)
                {
                    if (!_contourEdges.TryAdd(ee, 1))
                        _contourEdges[ee]++;
                }
        }
    }

    /// <summary>
    /// Expecting that _contourEdges contains edges with their counts, select only edges counted exactly once. Put these edges to _boundaryEdges and clear _contourEdges.
    /// </summary>
    void SelectBoundaryEdges()
    {
        _boundaryEdges.Clear();
        // The kept edges follow the dictionary's enumeration order, which decides where
        // EnumerateBoundaryLoop starts each loop.
        _boundaryEdges.AddRange(_contourEdges.ToArray().Where(p => p.Value == 1).Select(p => p.Key));

        _contourEdges.Clear();
    }

    /// <summary>
    /// Check if int2 contains int as one of its elements.
    /// </summary>
    bool MatchEdge(Int2 e, int v) => e.X == v || e.Y == v;

    /// <summary>
    /// Unpack int2 edge making it (Y, X).
    /// </summary>
    (int, int) UnpackEdge(Int2 e) => (e.Y, e.X);

    /// <summary>
    /// Remove from _boundaryEdges a single edge loop starting at the first edge and enumerate the indices of its vertices.
    /// </summary>
    IEnumerable<int> EnumerateBoundaryLoop()
    {
        // Null until the loop has started; afterwards it holds the vertex whose next edge is
        // searched for.
        int? current = null;

        while (_boundaryEdges.Count > 0)
        {
            // Trace for edges (1,2), (2,3), (1,3): the first edge yields 2 and continues at 1,
            // then (1,3) yields 1 and continues at 3, then (2,3) yields 3; the list is empty and
            // the loop is 2, 1, 3.
            if (current != null)
            {
                var from = current.Value;
                current = null;

                // Linear scan taking the first remaining edge that touches the current vertex;
                // where more than two boundary edges meet at a vertex, the branch followed depends
                // on list order.
                for (var i = 0; i < _boundaryEdges.Count; ++i)
                {
                    var e = _boundaryEdges[i];

                    if (MatchEdge(e, from))
                    {
                        _boundaryEdges.RemoveAt(i);
                        yield return from;
                        var (to, other) = UnpackEdge(e);
                        current = to == from ? other : to;
                        break;
                    }

                }

                // No edge touches the current vertex, either because the loop has come back to its
                // start or because the chain is open; the remaining edges stay for the next loop.
                if (current == null)
                    yield break;
            }
            else
            {
                // The first edge starts a loop: its Y is yielded first and its X becomes the
                // vertex to continue from, e.g. edge (4, 9) yields 9 and continues at 4.
                var (from, to) = UnpackEdge(_boundaryEdges[0]);

                _boundaryEdges.RemoveAt(0);

                yield return from;

                current = to;
            }
        }
    }

    /// <summary>
    /// Removes both loops of a pair in place when the largest, over the earlier loop's vertices, of
    /// the smallest distance to the line through an edge of the later loop is below 0.01; the test
    /// is one-sided and uses whole lines, not clamped segments.
    /// </summary>
    private void RemoveOverlappingLoops(List<List<int>> loops)
    {
        var vertices = Vertices;

        for(var i = 0; i < loops.Count; ++i)
        {
            var loop1 = loops[i];

            for (var j = i+1; j < loops.Count; ++j)
            {
                var loop2 = loops[j];

                var d = 0f;

                foreach (var vi in loop1)
                {
                    var v = vertices[vi].Position;
                    var x = float.MaxValue;

                    // Walks the edges (e, b) of loop2, including the closing edge: e starts at the
                    // last vertex and trails b by one.
                    for (int b = 0, ib = loop2.Count, e = ib - 1; b < ib; e = b++)
                    {
                        var e0 = vertices[loop2[e]].Position;
                        var e1 = vertices[loop2[b]].Position;

                        var es = Extensions2.PatchedNormalize(e1 - e0);
                        var p = v - e0;
                        // Removing the component along the unit edge direction leaves the
                        // perpendicular offset; for edge (0,0,0)-(2,0,0) and v = (1,1,0), the
                        // offset is (0,1,0) with squared length 1.
                        p -= es * Vector3.Dot(es, p);

                        x = Math.Min(x, p.LengthSquared());
                    }

                    // d keeps the worst vertex, so a single distant vertex of loop1 prevents
                    // removal.
                    d = Math.Max(d, x);
                }

                // Squared distances are compared throughout, and the root is taken once before the
                // threshold test.
                d = (float)Math.Sqrt(d);

                // Logs the measure for every pair compared.
                RunningLog.Instance.WriteLine("The distance is {0}", d);

                if (d < 1e-2f)
                {
                    // j is removed before i because j > i, so i still names loop1; --i together
                    // with the outer ++i re-examines the loop that moved into slot i, and break
                    // leaves the old inner scan.
                    loops.RemoveAt(j);
                    loops.RemoveAt(i);

                    --i;

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Place in vertex storage & index storage fake collections of verticies and polygons to close holes.
    /// </summary>
    void PatchHoles(List<List<int>> loops)
    {
        // Works on copies of both lists and writes them back at the end, while triangle winding is
        // still looked up in the original indices.
        var extVertices = Vertices;

        var vertices = new List<Vertex>(extVertices);
        var indices = Indices;
        var faces = new List<int>(indices);

        var c = Colors.White;

        var color = new Color(c);

        foreach (var loop in loops)
        {
            var cnt = loop.Count;

            var loopPositions = loop.Select(idx => extVertices[idx].Position).ToArray();
            // Centroid of the loop vertices, e.g. a square loop (0,0), (2,0), (2,2), (0,2) gives
            // (1,1).
            var centerPosition = (loopPositions.Aggregate(Vector3.Zero, (a, b) => a + b)) / cnt;

            // cvi is the new centre vertex; loop vertex i is duplicated at cvi + 1 + i, so patch
            // triangles share no vertices with the existing mesh.
            var cvi = vertices.Count;
            vertices.Add(new Vertex(centerPosition, color, 0u, -1));
            vertices.AddRange(loopPositions.Select(v => new Vertex(v, color, 0u, -1)));

            // Winding comes from the first original triangle that contains both loop[0] and
            // loop[1]; if none is found, or the loop has fewer than two vertices, it stays false.
            var isCW = false;

            if (cnt >= 2)
            {
                var i0 = loop[0];
                var i1 = loop[1];

                int j0 = 0, j1 = 0, j2 = 0;

                for (var j = 0; j < indices.Count; j += 3)
                {
                    j0 = indices[j];
                    j1 = indices[j + 1];
                    j2 = indices[j + 2];

                    var k0 = i0 == j0 ? 0 : i0 == j1 ? 1 : i0 == j2 ? 2 : -1;
                    var k1 = i1 == j0 ? 0 : i1 == j1 ? 1 : i1 == j2 ? 2 : -1;

                    if (k0 != -1 && k1 != -1)
                    {
                        // If loop[1] directly follows loop[0] in that triangle's cyclic order
                        // (e.g. positions 2 then 0), the patch must run along the shared edge the
                        // other way, so the fan below is reversed.
                        isCW = k1 == (k0 + 1) % 3;

                        break;
                    }
                }
            }

            // Builds cnt fan triangles around the centre; for cvi = 100 and four loop vertices
            // these are (100,101,102), (100,102,103), (100,103,104), (100,104,101), with the last
            // two indices swapped when isCW.
            for (var i = 0; i < cnt; ++i)
            {
                var i2 = (i + 1) % cnt;

                faces.Add(cvi + 0);

                if (!isCW)
                {
                    faces.Add(cvi + 1 + i);
                    faces.Add(cvi + 1 + i2);
                }
                else
                {
                    faces.Add(cvi + 1 + i2);
                    faces.Add(cvi + 1 + i);
                }
            }
        }

        // The renderer receives new arrays and refills its buffers; FlatOnly is set on the owner
        // whenever a patch is written.
        if (_r != null)
        {
            _r.FlatOnly = true;
            _r.ExtVertices = vertices.ToArray();
            _r.ExtIndices = faces.ToArray();
            _r.FillBuffers();
        }

        // The geometry's own lists are cleared and refilled in place, so existing references to
        // them see the patched mesh.
        if (_g != null)
        {
            _g.FlatOnly = true;
            _g.Vertices.Clear();
            _g.Vertices.AddRange(vertices);
            _g.Indices.Clear();
            _g.Indices.AddRange(faces);
        }
    }

    /// <summary>
    /// Diagnose boundary loops and print about them to log. If patch is true, fake vertices and polygons will be added to vertex and polygon storages.
    /// </summary>
    public bool DiagnoseAndCloseHoles(bool patch)
    {
        lock (_operationLock)
        {
            // Edge state is rebuilt from the current mesh on every call.
            var loops = ComputeBoundaryLoops();

            // False means no loops remain, including when every loop was dropped as overlapping;
            // true is returned whether or not patching was requested.
            if (loops == null || loops.Count == 0)
                return false;

            if (!patch)
                return true;

            // Timed as a third stage after the two inside ComputeBoundaryLoops.
            using (new RegionTimeMeasurer("Universal Mesh Holes Closing - stage III", true))
                PatchHoles(loops);
        }

        return true;
    }

    /// <summary>
    /// Return boundary loops of the universal mesh.
    /// </summary>
    public List<List<int>> GetBoundaryLoops()
    {
        lock (_operationLock)
        {
            var loops = ComputeBoundaryLoops();

            // Callers get an empty list instead of null when there are no boundary edges.
            return loops ?? new List<List<int>>();
        }
    }

    /// <summary>
    /// Compute boundary loops of the universal mesh. May return null if there are no boundaries.
    /// </summary>
    List<List<int>> ComputeBoundaryLoops()
    {
        // Stage order matters: SelectBoundaryEdges reads the counts that CreateContourEdges leaves
        // in _contourEdges, and the walk below consumes _boundaryEdges.
        using (new RegionTimeMeasurer("Universal Mesh Holes Closing - stage I", true))
            CreateContourEdges();

        using (new RegionTimeMeasurer("Universal Mesh Holes Closing - stage II", true))
            SelectBoundaryEdges();

        if (_boundaryEdges.Count == 0)
            return null;

        var loops = new List<List<int>>();

        // Each EnumerateBoundaryLoop pass removes at least one edge, so this ends once every
        // boundary edge has been placed in some loop.
        while (_boundaryEdges.Any())
        {
            var loop = new List<int>(EnumerateBoundaryLoop());

            if (loop.Any())
                loops.Add(loop);
        }

        RemoveOverlappingLoops(loops);

        return loops;
    }

    /// <summary>
    /// Split a packed value into its X (low 16 bits) and Y (high 16 bits) coordinates.
    /// </summary>
    private static (int x, int y) Unpack(int v)
    {
        // Reverses Pack for values 0..65535, e.g. 327683 unpacks to (3, 5); a negative input to
        // Pack comes back as its low 16 bits, so -1 returns as 65535.
        int x = v & 0xffff;
        int y = (v >> 16) & 0xffff;

        return (x, y);
    }

    /// <summary>
    /// Pack X and Y coordinates into a single value, X in the low 16 bits and Y in the high 16 bits.
    /// </summary>
    private static int Pack(int x, int y)
    {
        // Both inputs are masked to 16 bits, so values outside 0..65535 wrap, and a y above 32767
        // sets the sign bit of the result; Pack(3, 5) = 3 + (5 << 16) = 327683.
        return (x & 0xffff) + ((y & 0xffff) << 16);
    }

    /// <summary>
    /// Rasterize triangle edges of the mesh transformed by the matrix into the bitmap.
    /// </summary>
    public void RasterizeIntoBitmap(SoftwareImage1 bmp, Matrix4x4 m, byte ccID)
    {
        var vertices = Vertices;
        var indices = Indices;

        // Shared vertices are transformed again and shared edges drawn twice; because PlotLine
        // keeps the larger value, the repeat sets the same pixels.
        for (var idx = 0; idx < indices.Count; idx += 3)
        {
            var i0 = indices[idx];
            var i1 = indices[idx + 1];
            var i2 = indices[idx + 2];

            var v0 = vertices[i0].Position;
            var v1 = vertices[i1].Position;
            var v2 = vertices[i2].Position;

            // Only X and Y of the transformed position are used, rounded to integer pixel
            // coordinates.
            var p0 = Vector3.Transform(v0, m).XY().Round();
            var p1 = Vector3.Transform(v1, m).XY().Round();
            var p2 = Vector3.Transform(v2, m).XY().Round();

            PlotLine(p0.X, p0.Y, p1.X, p1.Y, bmp, ccID);
            PlotLine(p0.X, p0.Y, p2.X, p2.Y, bmp, ccID);
            PlotLine(p1.X, p1.Y, p2.X, p2.Y, bmp, ccID);
        }
    }

    /// <summary>
    /// Draw a line into the bitmap, keeping existing pixels that are brighter than the given value.
    /// </summary>
    private static unsafe void PlotLine(int x0, int y0, int x1, int y1, SoftwareImage1 bmp, byte ccID)
    {
        // Bresenham's line algorithm over all octants: dy is kept negative so that a single error
        // term err = dx + dy decides steps in x, in y or in both.
        var w = bmp.Width;
        var h = bmp.Height;

        var dx = Math.Abs(x1 - x0);
        var sx = x0 < x1 ? 1 : -1;
        var dy = -Math.Abs(y1 - y0);
        var sy = y0 < y1 ? 1 : -1;
        var err = dx + dy;

        // Pins the byte data and indexes it row by row with stride Width, one byte per pixel.
        fixed (byte* data = bmp.Data)
        {
            while (true)
            {
                // Pixels outside the image are skipped but the walk continues, so a line partly
                // off the image still draws its visible part.
                if (x0 >= 0 && y0 >= 0 && x0 < w && y0 < h)
                {
                    var offset = y0 * w + x0;

                    // Writes only when raising the value, so overlapping lines keep the largest
                    // value drawn at each pixel.
                    if (data[offset] < ccID)
                        data[offset] = ccID;
                }

                // Both endpoints are plotted; from (0,0) to (3,1): dx = 3, dy = -1, err = 2,
                // giving pixels (0,0), (1,0), (2,1), (3,1).
                if (x0 == x1 && y0 == y1)
                    break;

                var e2 = 2 * err;

                // e2 >= dy steps x and e2 <= dx steps y; when both hold the step is diagonal.
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }

                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }
    }

    /// <summary>
    /// Return a bounding box for isolated part of the universal mesh defined by selected indices, appended by a list of lines, and enlarged by r.
    /// </summary>
    public Int4 Isolate(Matrix4x4 m, IList<int> indices, List<Vector3> lines, float r)
    {
        var vertices = Vertices;
        var triangles = Indices;

        // Marks the vertices listed in indices; a triangle counts only when all three of its
        // vertices are marked, and duplicates in indices mark the same slot again.
        var vertexActive = new int[vertices.Count];

        foreach (var i in indices)
            vertexActive[i] = 1;

        var minx = int.MaxValue;
        var miny = int.MaxValue;
        var maxx = int.MinValue;
        var maxy = int.MinValue;

        for (var i = 0; i < triangles.Count; i += 3)
        {
            var a = triangles[i];
            var b = triangles[i + 1];
            var c = triangles[i + 2];

            if (vertexActive[a] == 0 || vertexActive[b] == 0 || vertexActive[c] == 0)
                continue;

            var v0 = vertices[a].Position;
            var v1 = vertices[b].Position;
            var v2 = vertices[c].Position;
            var p0 = Vector3.Transform(v0, m);
            var p1 = Vector3.Transform(v1, m);
            var p2 = Vector3.Transform(v2, m);
            // Box corners use rounded transformed XY, the same rounding the rasterizers apply.
            var tr0 = p0.XY().Round();
            var tr1 = p1.XY().Round();
            var tr2 = p2.XY().Round();

            minx = Math.Min(minx, Math.Min(tr0.X, Math.Min(tr1.X, tr2.X)));
            miny = Math.Min(miny, Math.Min(tr0.Y, Math.Min(tr1.Y, tr2.Y)));
            maxx = Math.Max(maxx, Math.Max(tr0.X, Math.Max(tr1.X, tr2.X)));
            maxy = Math.Max(maxy, Math.Max(tr0.Y, Math.Max(tr1.Y, tr2.Y)));
        }

        foreach (var e in lines)
        {
            var tr = Vector3.Transform(e, m).XY().Round();

            minx = Math.Min(minx, tr.X);
            miny = Math.Min(miny, tr.Y);
            maxx = Math.Max(maxx, tr.X);
            maxy = Math.Max(maxy, tr.Y);
        }

        // TransformNormal applies only the linear part of m, so r is scaled but not translated;
        // with m scaling by 20 and r = 1.5, rr = 30. Only the X axis is measured, and the cast
        // truncates.
        var rr = (int)Vector3.TransformNormal(new Vector3(r, 0, 0), m).Length();

        // Returned as (minX, minY, maxX, maxY) with inclusive maxima; RaftType6Trace takes the
        // size as max - min + 1.
        return new Int4(minx - rr, miny - rr, maxx + rr, maxy + rr);
    }

    /// <summary>
    /// Rasterize edges of the selected triangles into the bitmap, drawing triangles that reach below the level brighter than the others.
    /// </summary>
    public void RasterizeIntoHeightMap(SoftwareImage1 bmp, Matrix4x4 m, float level, IList<int> indices)
    {
        var vertices = Vertices;
        var triangles = Indices;

        var vertexActive = new int[vertices.Count];
        foreach (var i in indices)
            vertexActive[i] = 1;

        for (var idx = 0; idx < triangles.Count; idx += 3)
        {
            var ia = triangles[idx];
            var ib = triangles[idx + 1];
            var ic = triangles[idx + 2];

            if (vertexActive[ia] == 0 || vertexActive[ib] == 0 || vertexActive[ic] == 0)
                continue;

            var v0 = vertices[ia].Position;
            var v1 = vertices[ib].Position;
            var v2 = vertices[ic].Position;
            
            var p0 = Vector3.Transform(v0, m);
            var p1 = Vector3.Transform(v1, m);
            var p2 = Vector3.Transform(v2, m);

            var q0 = p0.XY().Round();
            var q1 = p1.XY().Round();
            var q2 = p2.XY().Round();

            // The transformed Z is tested, so level must be given in transformed units; a triangle
            // with any vertex below it draws as 255 and others as 127, and PlotLine lets 255 win
            // where they overlap.
            var cc = p0.Z < level || p1.Z < level || p2.Z < level ? (byte)255 : (byte)127;

            PlotLine(q0.X, q0.Y, q1.X, q1.Y, bmp, cc);
            PlotLine(q0.X, q0.Y, q2.X, q2.Y, bmp, cc);
            PlotLine(q1.X, q1.Y, q2.X, q2.Y, bmp, cc);
        }
    }

    /// <summary>
    /// Rasterize lines transformed by the matrix into the bitmap.
    /// </summary>
    public void RasterizeIntoBitmap(List<Vector3> edges, SoftwareImage1 bmp, Matrix4x4 m, byte ccID)
    {
        // With an odd count the last point has no partner, so it is logged and removed from the
        // caller's own list.
        if (1 == edges.Count % 2)
        {
            RunningLog.Instance.WriteLine("{0} *** Odd number of edge lines detected...", nameof(RasterizeIntoBitmap));
            edges.RemoveAt(edges.Count - 1);
        }

        // Points are taken in pairs (0,1), (2,3), ..., each pair forming one segment.
        for (var i = 0; i < edges.Count; i += 2)
        {
            var v0 = edges[i];
            var v1 = edges[i + 1];
            var p0 = Vector3.Transform(v0, m).XY().Round();
            var p1 = Vector3.Transform(v1, m).XY().Round();

            PlotLine(p0.X, p0.Y, p1.X, p1.Y, bmp, ccID);
        }
    }

    /// <summary>
    /// Casts a ray from p along n against every closed loop, including the segment from the last
    /// point back to the first, and returns the smallest hit distance, or null when no segment is
    /// hit.
    /// </summary>
    public static float? CrossLoop(List<List<Vector2>> loopToAnalyze, Vector2 p, Vector2 n)
    {
        n = n.PatchedNormalize();

        // In the row-vector order of System.Numerics this moves p to the origin and then rotates n
        // onto +X, so Intersects needs only the sign of Y and the value of X.
        var m =
            Matrix4x4.CreateTranslation(-p.X, -p.Y, 0) *
            Matrix4x4.CreateRotationZ(-MathF.Atan2(n.Y, n.X));

        // For a nonzero n this is 1, so t is a distance in loop units.
        var l = n.Length();

        float? best = null;

        foreach (var loop in loopToAnalyze)
        {
            var li = loop.Count;
            for (var i0 = 0; i0 < li; ++i0)
            {
                var v0 = loop[i0];
                var v1 = loop[(i0+1)%li];

                if (Intersects(v0, v1, m, l, out var t))
                {
                    if (best != null)
                    {
                        if (best > t)
                            best = t;
                    }
                    else
                        best = t;
                }
            }
        }

        return best;
    }

    /// <summary>
    /// Same test as the matrix overload, but l is the length of n as given, so t counts multiples
    /// of n: with n = (2, 0) and a crossing 4 units ahead, t = 2.
    /// </summary>
    [Obsolete("This method is not efficient due to computation of matrix. Use an overload instead.")]
    public static bool Intersects(Vector2 a, Vector2 b, Vector2 p, Vector2 n, out float t, bool ignoreParallelCase = false)
    {
        var m =
            Matrix4x4.CreateTranslation(-p.X, -p.Y, 0) *
            Matrix4x4.CreateRotationZ(-MathF.Atan2(n.Y, n.X));

        var l = n.Length();

        return Intersects(a, b, m, l, out t, ignoreParallelCase);
    }

    /// <summary>
    /// Tests the segment a-b against the ray that m maps to the origin along +X; t is the hit
    /// distance along +X divided by l, and stays -1 on a miss.
    /// </summary>
    public static bool Intersects(Vector2 a, Vector2 b, Matrix4x4 m, float l, out float t, bool ignoreParallelCase = false)
    {
        var v0 = Vector2.Transform(a, m);
        var v1 = Vector2.Transform(b, m);

        t = -1;

        // Zero-length direction: a hit only when the origin lies on the segment. config2 is the
        // cross product of the endpoints divided by segment length, i.e. the origin's distance
        // from the segment's line, and the sign tests require the endpoints to straddle the origin
        // in both X and Y.
        if (l < 1e-20f)
        {
            var config = v0.X * v1.Y - v0.Y * v1.X;
            var config2 = config / ((v1 - v0).Length() + 1e-10f);

            if (MathF.Abs(config2) < 1e-10f && v0.X * v1.X <= 0 && v0.Y * v1.Y <= 0)
            {
                t = 0;
                return true;
            }
            else
                return false;
        }

        // Both endpoints strictly on the same side of the ray's line mean no crossing; an endpoint
        // exactly on the line passes through.
        if (v0.Y < 0 && v1.Y < 0)
            return false;

        if (v0.Y > 0 && v1.Y > 0)
            return false;

        var div = v1.Y - v0.Y;

        // The segment lies along the ray's line. If any part is ahead of the origin, t is its
        // nearest point not behind the origin: X values -2 and 3 give t = 0, and 5 and 2 give t =
        // 2 / l. ignoreParallelCase turns this case into a miss.
        if (MathF.Abs(div) < 1e-10f)
        {
            if (MathF.Max(v0.X, v1.X) >= 0 && !ignoreParallelCase)
            {
                var alt = MathF.Max(0, MathF.Min(v0.X, v1.X));

                t = alt / l;

                return true;
            }
            else
                return false;
        }
        else
        {
            // X where the segment crosses Y = 0; endpoints (3,-1) and (5,1) give div = 2 and alt =
            // 3 + 2 * 1 / 2 = 4. A crossing behind the origin is a miss.
            var alt = v0.X + (v1.X - v0.X) * (0 - v0.Y) / div;

            if (alt < 0)
                return false;

            t = alt / l;

            return true;
        }
    }

    /// <summary>
    /// Holds the traced plate loops, normals and bottom triangles; its fields are assigned only in
    /// the constructor, which maps them from the frame m produces back to the frame m starts from.
    /// </summary>
    public class RaftType6Plate
    {
        public readonly List<List<Vector2>> TopOuter;
        public readonly List<List<Vector2>> TopInner;
        public readonly List<List<Vector2>> BottomOuter;
        public readonly List<List<Vector2>> BottomInner;
        public readonly List<List<Vector2>> Normals;
        public readonly List<(Vector2 t0, Vector2 t1, Vector2 t2)> BottomTriangles;

        public RaftType6Plate(List<List<Vector2>> topOuter, List<List<Vector2>> topInner, List<List<Vector2>> bottomOuter, List<List<Vector2>> bottomInner, List<List<Vector2>> normals, List<(Vector2 t0, Vector2 t1, Vector2 t2)> bottomTriangles, Matrix4x4 m)
        {
            // Each point is lifted to Z = 0, mapped by the inverse of m, and cut back to XY.
            var inverseM = m.InvertM();

            TopOuter = topOuter.Select(l => l.Select(p => Vector3.Transform(new Vector3(p.X, p.Y, 0), inverseM).XY()).ToList()).ToList();
            TopInner = topInner.Select(l => l.Select(p => Vector3.Transform(new Vector3(p.X, p.Y, 0), inverseM).XY()).ToList()).ToList();
            BottomOuter = bottomOuter.Select(l => l.Select(p => Vector3.Transform(new Vector3(p.X, p.Y, 0), inverseM).XY()).ToList()).ToList();
            BottomInner = bottomInner.Select(l => l.Select(p => Vector3.Transform(new Vector3(p.X, p.Y, 0), inverseM).XY()).ToList()).ToList();
            BottomTriangles = bottomTriangles.Select(l => (Vector3.Transform(new Vector3(l.t0.X, l.t0.Y, 0), inverseM).XY(), Vector3.Transform(new Vector3(l.t1.X, l.t1.Y, 0), inverseM).XY(), Vector3.Transform(new Vector3(l.t2.X, l.t2.Y, 0), inverseM).XY())).ToList();

            // Normals go through the transform Vertex provides for inverseM and TransformNormal,
            // which ignores translation; they are not renormalized here.
            var normalTransform = Vertex.GetNormalTransformation(inverseM);

            Normals = normals.Select(l => l.Select(p => Vector3.TransformNormal(new Vector3(p.X, p.Y, 0), normalTransform).XY()).ToList()).ToList();
        }
    }

    /// <summary>
    /// Works in a pixel grid: the selected triangles and the lines are drawn as edges and turned
    /// into regions, distance images of those regions thresholded at the given radii are traced
    /// into loops, normals and a bottom outline are derived from them, and everything is returned
    /// in mesh coordinates.
    /// </summary>
    public RaftType6Plate RaftType6Trace(
        Int2 plateInPixels,
        Vector2 pixelInUMs,
        bool flipY,
        List<Vector3> lines,
        float bottomInnerRadius,
        float bottomOuterRadius,
        float topInnerRadius,
        float outerHeight,
        float innerHeight,
        Vector3 scaling3,
        IList<int> indices)
    {
        // Pixels per 1000 units of pixelInUMs, e.g. 50 gives sx = 20; the radii below are
        // converted to pixels with it and with scaling3.X.
        var sx = 1000 / pixelInUMs.X;
        var sy = 1000 / pixelInUMs.Y;

        var bottomInnerRadius_ = bottomInnerRadius * sx * scaling3.X;
        var bottomOuterRadius_ = bottomOuterRadius * sx * scaling3.X;
        var topInnerRadius_ = topInnerRadius * sx * scaling3.X;

        // Kept in unscaled units because Isolate scales the radius through m itself; the added 1
        // gives extra margin.
        var isolateRadius = MathF.Max(bottomInnerRadius, MathF.Max(bottomOuterRadius, topInnerRadius)) + 1;

        // Held for the whole trace, which also calls Isolate and the rasterizers.
        lock (_operationLock)
        {
            Matrix4x4 m = Matrix4x4.Identity;

            using (new RegionTimeMeasurer("Universal Mesh Raft Type 6 - stage I", true))
            {
                // Applied left to right: scale by scaling3, rotate -90 degrees about Z, scale to
                // pixels, optionally flip Y, then move the origin to the centre of the requested
                // plate.
                m =
                    Matrix4x4.CreateScale(scaling3) *
                    Matrix4x4.CreateRotationZ(-float.Pi / 2) *
                    Matrix4x4.CreateScale(sx, sy, 1) *
                    (flipY ? Matrix4x4.CreateScale(1, -1, 1) : Matrix4x4.Identity) *
                    Matrix4x4.CreateTranslation(plateInPixels.X / 2f, plateInPixels.Y / 2f, 0);

                var isolateRect = Isolate(m, indices, lines, isolateRadius);

                // Puts the box's minimum corner at pixel (0, 0); the plate size is then replaced
                // by the box size, so the incoming size only serves to centre the mesh.
                m *= Matrix4x4.CreateTranslation(-(float)isolateRect.X, -(float)isolateRect.Y, 0);

                plateInPixels = new Int2(
                    isolateRect.Z - isolateRect.X + 1,
                    isolateRect.W - isolateRect.Y + 1);

                var b1 = new SoftwareImage1(data: null, width: plateInPixels.X, height: plateInPixels.Y);

                // outerHeight is multiplied by scaling3.Z to match the Z scaling already inside m.
                RasterizeIntoHeightMap(b1, m, outerHeight * scaling3.Z, indices);
                var b2 = new SoftwareImage1(data: null, width: plateInPixels.X, height: plateInPixels.Y);

                if (lines != null && lines.Any())
                    RasterizeIntoBitmap(lines, b2, m, 127);

                // Combines the line image into b1; b3 and b4 below each start from their own copy
                // of the result.
                b1.Max(b2);

                var b3 = new SoftwareImage1(data: null, width: plateInPixels.X, height: plateInPixels.Y);
                b1.Data.CopyTo(b3.Data, 0);

                // b3 and b4 go through the same steps and differ only in the Remap call: (127,
                // 255) here and (127, 0) for b4.
                b3.Remap(127, 255);
                b3.Lock(255);
                b3.Binarize();
                FillInterior(b3, 255);

                var b4 = new SoftwareImage1(data: null, width: plateInPixels.X, height: plateInPixels.Y);
                b1.Data.CopyTo(b4.Data, 0);

                b4.Remap(127, 0);
                b4.Lock(255);
                b4.Binarize();
                FillInterior(b4, 255);

                // The distance image of b4, thresholded beyond bottomInnerRadius_ + 1 pixels, is
                // merged into b3 with Min.
                var sedt4 = b4.SEDT();

                var b31 = sedt4.Threshold(f => f > bottomInnerRadius_ + 1);
                b3.Min(b31);

                var sedt3 = b3.SEDT();
                // b3 is replaced by its own distance image thresholded at bottomInnerRadius_, then
                // filled and traced to give the top outer loops.
                b3 = sedt3.Threshold(f => f <= bottomInnerRadius_);
                FillInterior(b3, 255);

                var topOuter = b3.Trace2D().Item1;

                b3 = b3.Negate();

                // The distance image of the negated b3 feeds three thresholds, at topInnerRadius_,
                // bottomOuterRadius_ and bottomInnerRadius_, each negated, filled and traced into
                // the top inner, bottom outer and bottom inner loops.
                var sedt3i = b3.SEDT();

                var b5 = sedt3i.Threshold(f => f <= topInnerRadius_);
                b5 = b5.Negate();
                FillInterior(b5, 255);

                var topInner = b5.Trace2D().Item1;

                var b6 = sedt3i.Threshold(f => f <= bottomOuterRadius_);
                b6 = b6.Negate();
                FillInterior(b6, 255);

                var bottomOuter = b6.Trace2D().Item1;

                var b7 = sedt3i.Threshold(f => f <= bottomInnerRadius_);
                b7 = b7.Negate();
                FillInterior(b7, 255);

                // mInner maps pixel coordinates into the coordinates of the traced points; its
                // inverse takes points of every loop back to pixels below.
                var (bottomInner, mInner) = b7.Trace2D();

                // LocalMaxima and MapDown of the same distance image build the mapping that Map
                // reads for each outline pixel.
                var maxima = sedt3i.LocalMaxima(255);
                var mapp = sedt3i.MapDown(maxima, 255);

                var normals = new List<List<Vector2>>();

                var inverseMInner = mInner.InvertM();

                foreach (var loop in topOuter)
                {
                    var normalsForLoop = new List<Vector2>();

                    normals.Add(normalsForLoop);

                    foreach (var p in loop)
                    {
                        // Converts the traced point to pixels, truncated to ints for the lookup;
                        // the returned pixel's centre (+0.5) goes back to trace coordinates, and
                        // the normal is the unnormalized vector from the point to it.
                        var p2 = Vector3.Transform(new Vector3(p.X, p.Y, 0), inverseMInner).XY();

                        var p3 = sedt3i.Map(mapp, (int)p2.X, (int)p2.Y);

                        var p4 = Vector3.Transform(new Vector3(p3.Item1 + 0.5f, p3.Item2 + 0.5f, 0), mInner).XY();

                        normalsForLoop.Add(p4 - p);
                    }
                }

                var newBottomOuter = new SoftwareImage1(data: null, width: plateInPixels.X, height: plateInPixels.Y);

                // Half the diagonal of a unit pixel, about 0.707.
                var o22 = MathF.Sqrt(2) / 2;

                for (var li = 0; li < topOuter.Count; ++li)
                {
                    var loop = topOuter[li];
                    var normalsForLoop = normals[li];

                    Int2? prev = null;

                    for (var pi = 0; pi < loop.Count; ++pi)
                    {
                        var p = loop[pi];
                        var n = normalsForLoop[pi];

                        // Distance along the normal to the nearest bottom inner loop, or
                        // bottomInnerRadius_ when the ray misses; the point moves that far less
                        // half a pixel diagonal.
                        var level = CrossLoop(bottomInner, p, n) ?? bottomInnerRadius_;

                        var p1 = p + n.PatchedNormalize() * (level - o22);

                        var p2 = Vector3.Transform(new Vector3(p1.X, p1.Y, 0), inverseMInner).XY();

                        var q = new Int2((int)p2.X, (int)p2.Y);

                        // Consecutive points of a loop are joined with value 255; prev is reset
                        // for each loop.
                        if (prev != null)
                            PlotLine(prev.Value.X, prev.Value.Y, q.X, q.Y, newBottomOuter, 255);

                        prev = q;
                    }
                }

                // Filled, merged with the bottom outer and bottom inner images, then traced into
                // triangles.
                FillInterior(newBottomOuter, 255);
                newBottomOuter.Max(b6);
                newBottomOuter.Max(b7);

                var bottomTriangles = newBottomOuter.Trace2DAndTriangles().Item2;

                // m * mInner maps mesh coordinates to trace coordinates, so the plate's inverse
                // brings every result back to mesh coordinates.
                return new RaftType6Plate(topOuter, topInner, bottomOuter, bottomInner, normals, bottomTriangles, m * mInner);
            }
        }
    }

    /// <summary>
    /// Builds a polyline from projected triangle edges whose line has every vertex on one side,
    /// which are edges lying on the convex hull of the projection, starting from the lowest-left of
    /// their endpoints.
    /// </summary>
    public List<Vector2> CreateProjectedOutline()
    {
        var indices = Indices;

        // Each edge is packed as (x1, y1, x2, y2); edges whose ends project to the same point are
        // skipped, and an edge shared by two triangles is added once per triangle.
        var edges = new List<Vector4>(indices.Count);

        var vertices = Vertices;

        for (var i = 0; i < indices.Count; i += 3)
        {
            var i1 = indices[i];
            var i2 = indices[i + 1];
            var i3 = indices[i + 2];
            var v1 = vertices[i1].Position;
            var v2 = vertices[i2].Position;
            var v3 = vertices[i3].Position;

            if (v1.XY() != v2.XY())
                edges.Add(new Vector4(v1.X, v1.Y, v2.X, v2.Y));

            if (v1.XY() != v3.XY())
                edges.Add(new Vector4(v1.X, v1.Y, v3.X, v3.Y));

            if (v2.XY() != v3.XY())
                edges.Add(new Vector4(v2.X, v2.Y, v3.X, v3.Y));
        }

        // Tolerance for the side test and for the collinearity test below.
        var eps = 1e-6f;

        //some edges are inside, some are on the border
        var filteredEdges = new List<Vector4>();

        foreach (var edge in edges)
        {
            var d = edge.XY() - edge.ZW();

            //normalized normal
            var normal = new Vector2(d.Y, -d.X).PatchedNormalize();

            //if there are two vertices on opposite sides - an edge is inside
            var anyGreater = false;
            var anyLesser = false;

            // Every vertex is tested against every edge, so the cost grows with edges times
            // vertices; the scan stops once both sides have been seen.
            foreach (var v in vertices)
            {
                // An edge is kept when vertices lie on exactly one side; an edge with all vertices
                // within eps of its line sets neither flag and is dropped too.
                var prod = Vector2.Dot(v.Position.XY() - edge.XY(), normal);

                if (prod > eps)
                    anyGreater = true;

                if (prod < -eps)
                    anyLesser = true;

                if (anyGreater && anyLesser)
                    break;
            }

            //we dismiss all edges placed inside
            if (anyGreater != anyLesser)
                filteredEdges.Add(edge);
        }

        //find the lower left vertex of the future polygon 
        var lowerLeft = new Vector2(float.MaxValue, float.MaxValue);

        // Minimum X, ties broken by minimum Y; with no kept edges it stays at (MaxValue,
        // MaxValue), and the outline is that single point.
        foreach (var edge in filteredEdges)
        {
            lowerLeft = FindLowerLeftCorner(edge.XY(), lowerLeft);
            lowerLeft = FindLowerLeftCorner(edge.ZW(), lowerLeft);
        }

        var outline = new List<Vector2> { lowerLeft };

        //using greedy approach build the polygon
        while (true)
        {
            // Follows the first unused edge with an endpoint exactly equal to the current point,
            // consumes it and appends its other end; exact equality matches because endpoints are
            // copied from the same vertex positions.
            var nextV = outline.Last();
            var highPick = -1;

            for (var i = 0; i < filteredEdges.Count; ++i)
            {
                var edge = filteredEdges[i];

                if (edge.XY() == nextV)
                {
                    nextV = edge.ZW();
                    highPick = i;
                    break;
                }

                if (edge.ZW() == nextV)
                {
                    nextV = edge.XY();
                    highPick = i;
                    break;
                }
            }

            // No unused edge touches the current point, so the walk ends.
            if (highPick == -1)
                break;

            filteredEdges.RemoveAt(highPick);
            outline.Add(nextV);
        }

        //remove collinear vertices
        for (var i = 0; i + 2 < outline.Count; ++i)
        {
            var v1 = outline[i];
            var v2 = outline[i + 1];
            var v3 = outline[i + 2];
            var n1 = (v2 - v1).PatchedNormalize();
            var n2 = (v3 - v2).PatchedNormalize();

            // The absolute dot also removes a point where the path reverses; (0,0), (1,0), (2,0)
            // drops (1,0), and --i re-tests the same position against the next point.
            if (MathF.Abs(Vector2.Dot(n1, n2)) >= 1 - eps)
            {
                outline.RemoveAt(i + 1);
                --i;
            }
        }

        return outline;
    }

    /// <summary>
    /// Returns pt when its X is smaller, or its X is equal and its Y smaller, e.g. pt (1,0)
    /// replaces ds (1,2); otherwise returns ds.
    /// </summary>
    Vector2 FindLowerLeftCorner(Vector2 pt, Vector2 ds)
    {
        if (pt.X < ds.X)
            ds = pt;
        else if (pt.X <= ds.X && pt.Y < ds.Y)
            ds = pt;
        return ds;
    }
}
