/*
 * Keeps a lock-guarded list of point renderers that act as a polyline's control points, along with
 * a second list of refined vertex positions. Style changes, rendering, hit tests and screen-space
 * adjustments are passed on to each point. Async work gathers points or tasks under `_lock` and
 * awaits only after the lock is released. `GenerateConnectors` builds the line renderer's vertices
 * and fills the refined positions that `ScreenSpaceTest` walks, so that test is false until it has
 * run with at least two points. The mean and median helpers work from the control points,
 * resampled by arc length.
 */
using System.Numerics;
using Dental.Utils;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer
{
	public class Polyline
    {
        public Polyline(bool closed, bool filled)
        {
            Closed = closed;
            Filled = filled;
        }

        public bool Closed { get; set; }

        public bool Filled { get; }

        /// <summary>
        /// Sets `_inDisposing` so `AddPoint` and `RemovePoint` are ignored, empties both lists
        /// under the lock, then disposes the copied points outside it. Points flagged
        /// `POINT_HANDLE` leave the list but are not disposed here.
        /// </summary>
        public async Task DisposeAsync()
        {
            DentalPointRenderer[] copy;
            lock (_lock)
            {
                _inDisposing = true;
                _refinedPoints.Clear();
                copy = _points.ToArray();
                _points.Clear();
            }
            foreach (var c in copy)
            {
                if (c.CurrentDentalObject.HasFlag(eDentalObject.POINT_HANDLE))
                    continue;
                c.OnDisposingAsync.Reset();
                await c.DisposeAsync();
            }
            // Cleared only after every awaited disposal has finished, so points added or removed
            // during that time are dropped.
            _inDisposing = false;
        }
        
        public void PushWorld()
        {
            lock (_lock)
            {
                foreach (var p in _points)
                    p.PushWorldM();
            }
        }
        
        private bool _inDisposing;

        /// <summary>
        /// Tasks are collected under the lock and awaited after it is released, because a lock
        /// cannot span an await.
        /// </summary>
        public async Task SetVisibilityAsync(bool visibility)
        {
            var newStyle = new Style(visibility);
            var tasks = new List<Task>();
            lock (_lock)
            {
                tasks.AddRange(_points.Select(p => p.RefreshToStyle(newStyle)));
            }
            await tasks.WhenAllNonNull();
        }
        public async Task SetCanGrabAsync(bool value)
        {
            var newStyle = new Style
            {
                Opacity = null,
                CanGrab = value
            };
            var tasks = new List<Task>();
            lock (_lock)
            {
                tasks.AddRange(_points.Select(p => p.RefreshToStyle(newStyle)));
            }
            await tasks.WhenAllNonNull();
        }
        /// <summary>
        /// A reference that `IsNull` reports as null leaves each point's existing
        /// `ReferenceDentalObject` unchanged.
        /// </summary>
        public void Render(eDentalObject reference)
        {
            lock (_lock)
            {
                foreach (var p in _points)
                {
                    if (!reference.IsNull())
                        p.ReferenceDentalObject = reference;
                    p.RenderComplete();
                }
            }
        }
        /// <summary>
        /// Handles and positions are fetched outside the lock. Position i is then applied to the
        /// point whose current object is handle i, replacing only the translation of its World
        /// matrix. Indices past the handle count, and handles with no matching point, are skipped.
        /// </summary>
        public async Task UpdateControlPointsAsync(eDentalObject o)
        {
            lock (_lock)
            {
                if (!_points.Any())
                    return;
            }
            var pointHandles = await Tools.GetPolylinePointHandles(o).WaitUntilFinishedAndGetResult();
            if (pointHandles == null)
                return;
            var polyline = await Tools.GetPolyline(o);
            if(polyline == null)
                return;
            lock (_lock)
            {
                for (var i = 0; i < polyline.Length; i++)
                {
                    var p = polyline[i];
                    if (pointHandles.Length <= i)
                        continue;
                    var point = _points.FirstOrDefault(point => point.CurrentDentalObject == pointHandles[i]);
                    if (point is null)
                        continue;
                    var w = point.World;
                    w.Translation = p;
                    point.World = w;
                }
            }
        }
        /// <summary>
        /// Returns the hit with the smallest `Distance`, or null when no point is hit. On a tie the
        /// earlier point is kept.
        /// </summary>
        public HitTestResult? HitTest()
        {
            HitTestResult? result = null;
            lock (_lock)
            {
                foreach (var p in _points)
                {
                    var l = p.HitTest();
                    if (l is null)
                        continue;
                    if (result is null || l.Distance < result.Distance)
                        result = l;
                }
            }

            return result;
        }
        public void AdjustInScreenSpace(Ray r)
        {
            lock (_lock)
            {
                foreach (var p in _points)
                {
                    p.AdjustInScreenSpace(r);
                }
            }
        }
        
        /// <summary>
        /// Returns a snapshot of the translations, so callers can read it without holding the lock.
        /// </summary>
        public List<Vector3> GetControlPoints()
        {
            var res = new List<Vector3>();
            lock (_lock)
            {
                res.AddRange(_points.Select(p => p.World.Translation));
            }
            return res;
        }
        
        #region ControlPoints

        private readonly List<Vector3> _refinedPoints = [];
        private readonly object _lock = new();
        private readonly List<DentalPointRenderer> _points = [];

        public void AddPoint(DentalPointRenderer p)
        {
            lock (_lock)
            {
                if (_inDisposing)
                    return;
                _points.Add(p);
            }
        }

        public void RemovePoint(DentalPointRenderer p)
        {
            lock (_lock)
            {
                if (_inDisposing)
                    return;
                _points.Remove(p);
            }
        }

        /// <summary>
        /// Each refined point becomes a white vertex with a zero normal. When `Closed` is set, the
        /// first vertex is repeated at the end, so 4 refined points give 5 vertices. The stored
        /// positions include that duplicate, which lets `ScreenSpaceTest` see the closing edge.
        /// </summary>
        public void GenerateConnectors(Vector3[] refinedPoints, DentalLineRenderer r)
        {
            lock (_lock)
            {
                _refinedPoints.Clear();
                var count = refinedPoints.Length;
                var len = Closed ? count + 1 : count;
                var vertices = new Vertex[len];
                var c = new Color(Colors.White);
                Array.Copy(refinedPoints.Select(pt => new Vertex(pt, Vector3.Zero, c)).ToArray(), vertices, count);
                if (Closed)
                    vertices[count] = vertices[0];

                _refinedPoints.AddRange(vertices.Select(v => v.Position));
                
                r.ExtVertices = vertices;
                r.ExtIndices = null;
            }
        }
        /// <summary>
        /// Even-odd ray casting in transformed X and Y, with Z ignored. Each segment that crosses a
        /// ray running from `point` toward +X flips the result. An open polyline has no closing
        /// edge to test. For a closed unit square and point (0.5,0.5), only the edge x=1 counts, so
        /// the result is true.
        /// </summary>
        public bool ScreenSpaceTest(Vector3 point, Matrix4x4 transform)
        {
            var result = false;
            lock (_lock)
            {
                for (var i = 0; i < _refinedPoints.Count - 1; i++)
                {
                    var v1 = _refinedPoints[i];
                    var v2 = _refinedPoints[i + 1];

                    v1 = Vector4.Transform(new Vector4(v1, 1), transform).XYZ(); 
                    v2 = Vector4.Transform(new Vector4(v2, 1), transform).XYZ();

                    // A horizontal edge fails the first test, so the division below never has v2.Y
                    // equal to v1.Y.
                    if ((v1.Y > point.Y != v2.Y > point.Y) &&
                        (point.X < (v2.X - v1.X) * (point.Y - v1.Y) / (v2.Y - v1.Y) + v1.X))
                    {
                        result = !result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resampling weights the mean by arc length rather than by how densely points were placed.
        /// The result is the transform applied with w=1, and no divide by w follows.
        /// </summary>
        public Vector3 GetScreenSpaceMean(Matrix4x4 transform)
        {
            Vector3[] points;
            lock (_lock)
            {
                points = _points
                    .Select(p => p.World.Translation)
                    .ToArray();
            }
            points = Resample(points);
            return Vector4.Transform(new Vector4(
                points
                    .Aggregate(Vector3.Zero, (c, p) => c + p) / points.Length, 1), transform).XYZ();
        }
        /// <summary>
        /// Weiszfeld iteration toward the geometric median of the resampled outline. It starts at
        /// their mean and runs at most 10 steps.
        /// </summary>
        public Vector3 GetScreenSpaceMedian(Matrix4x4 transform)
        {
            Vector3[] points;
            lock (_lock)
            {
                points = _points
                    .Select(p => p.World.Translation)
                    .ToArray();
            }
            points = Resample(points);
            var point = points
                .Aggregate(Vector3.Zero, (c, p) => c + p) / points.Length;

            const int Iterations = 10;
            for (var j = 0; j < Iterations; j++)
            {
                float nom = 0f;
                Vector3 cum = Vector3.Zero;
                foreach (var p in points)
                {
                    // A sample lying exactly on the current estimate is skipped, which avoids the
                    // 1/0 weight.
                    if (p.Equals(point))
                        continue;
                    var f = 1f / (p - point).Length();
                    nom += f;
                    cum += p * f;
                }

                // Dividing by the weight total gives the average of the samples weighted by
                // inverse distance.
                cum /= nom;

                var d = (point - cum).Length();
                point = cum;
                // Stops early once the estimate moves less than 0.00001.
                if (!(d < 0.00001f))
                    continue;
                break;
            }

            return Vector4.Transform(new Vector4(point, 1), transform).XYZ();
        }

        /// <summary>
        /// Resamples a non-empty outline, always taken as closed, into exactly 100 points evenly spaced by
        /// arc length. With 4 points on a unit square the total length is 4, so the samples fall
        /// 0.04 apart.
        /// </summary>
        private static Vector3[] Resample(Vector3[] ps)
        {
            var D = ps.Length;
            if (D == 0)
                return ps;
            var points = new Vector3[100];
            var totalLength = 0f;
            // Holds cumulative lengths: entry k is the distance from ps[0] to ps[k], and the last
            // entry includes the edge back to ps[0]. A unit square gives [0,1,2,3,4].
            var sharedLenghts = new float[D + 1];
            for (var i = 0; i < D; i++)
            {
                Vector3 p0 = ps[i];
                Vector3 p1 = ps[(i + 1) % D];
                float d = (p0 - p1).Length();
                totalLength += d;
                sharedLenghts[i + 1] = totalLength;
            }

            // j only moves forward because len grows with i. It stops at the first cumulative
            // length above len, or at D, where ps[D % D] wraps to ps[0]. On the square, len 3.96
            // ends with j=4, interpolating from ps[3] to ps[0].
            var j = 1;
            for (var i = 0; i < 100; i++)
            {
                // interpolate on curve by length
                var len = i * totalLength / 100;
                for (; j < D && len >= sharedLenghts[j]; j++)
                {
                }

                Vector3 p0 = ps[(j - 1)];
                Vector3 p1 = ps[j % D];

                // Fraction along the segment: len 1.5 gives j=2, da 0.5 and db 1, so the sample is
                // halfway from ps[1] to ps[2]. A zero-length segment makes f NaN or infinite, so
                // it is forced to 0 and the sample sits on p0. A single input point therefore
                // yields 100 copies of itself.
                float da = (len - sharedLenghts[(j - 1)]);
                float db = (sharedLenghts[j] - sharedLenghts[(j - 1)]);
                float f = da / db;
                if (float.IsNaN(f))
                    f = 0;
                if (float.IsInfinity(f))
                    f = 0;

                points[i] = p0 + (p1 - p0) * f;
            }

            ps = points;
            return ps;
        }
        
        #endregion
    }
}
