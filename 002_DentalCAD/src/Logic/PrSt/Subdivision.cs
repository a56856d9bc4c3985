/*
 * Implements the quad-edge structure and the incremental Delaunay insertion used by
 * DelaunayTriangulation. Each QuadEdge owns four DirectedEdges, linked through Onext rings, and
 * Splice is the one operation that rewires those rings. Subdivision builds a starting triangle.
 * InsertSite then finds the face holding a new point, links the point to that face's corners, and
 * flips edges that fail the in-circle test. The starting edge moves to the newest first spoke on
 * each insertion and serves as the end marker for both loops there.
 */
using System;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt
{
    public class QuadEdge
    {
        public DirectedEdge[] Edges { get; }

        private QuadEdge()
        {
            // Slots 0 and 2 are the edge and its reverse, and slots 1 and 3 are its duals. The
            // primal slots point to themselves, forming an isolated edge, while the two dual slots
            // point to each other.
            Edges = new DirectedEdge[4];

            for (var i = 0; i < 4; i++)
                Edges[i] = new DirectedEdge(this, i);

            Edges[0].Onext = Edges[0];
            Edges[1].Onext = Edges[3];
            Edges[2].Onext = Edges[2];
            Edges[3].Onext = Edges[1];
        }

        /// <summary>
        /// Callers take First(), the slot-0 directed edge, and reach the other slots through Rot
        /// and Sym.
        /// </summary>
        public static DirectedEdge[] MakeEdge()
        {
            var quadEdge = new QuadEdge();
            return quadEdge.Edges;
        }
    }

    public class DirectedEdge
    {
        private readonly int _num;
        private Vector2 _data;
        private readonly QuadEdge _qEdge;

        public DirectedEdge(QuadEdge quadEdge, int num)
        {
            _qEdge = quadEdge;
            _num = num;
        }

        /// <summary>
        /// Rot, Sym and InvRot step one, two and three slots around the same QuadEdge. Only Onext
        /// is stored; every other neighbor is derived from it.
        /// </summary>
        public DirectedEdge Rot => _qEdge.Edges[(_num + 1) % 4];
        public DirectedEdge InvRot => _qEdge.Edges[(_num + 3) % 4];
        public DirectedEdge Sym => _qEdge.Edges[(_num + 2) % 4];
        public DirectedEdge Onext { get; set; }
        public DirectedEdge Oprev => Rot.Onext.Rot;
        public DirectedEdge Dnext => Sym.Onext.Sym;
        public DirectedEdge Dprev => InvRot.Onext.InvRot;
        public DirectedEdge Lnext => InvRot.Onext.Rot;
        public DirectedEdge Lprev => Onext.Sym;
        public DirectedEdge Rnext => Rot.Onext.InvRot;
        public DirectedEdge Rprev => Sym.Onext;
        /// <summary>
        /// Each directed edge stores only its origin, and the destination is read from the reverse
        /// edge. EndPoints sets both at once.
        /// </summary>
        public Vector2 Org => _data;
        public Vector2 Dest => Sym._data;

        public void EndPoints(Vector2 origin, Vector2 dest)
        {
            _data = origin;

            Sym._data = dest;
        }
    }
    internal class Subdivision
    {
        private DirectedEdge _startingDirectedEdge;

        public DirectedEdge StartingDirectedEdge => _startingDirectedEdge;

        /// <summary>
        /// Links three edges a→b, b→c and c→a into one closed triangle by splicing the end of each
        /// edge onto the start of the next.
        /// </summary>
        public Subdivision(Vector2 a, Vector2 b, Vector2 c)
        {
            var ea = QuadEdge.MakeEdge().First();
            ea.EndPoints(a, b);

            var eb = QuadEdge.MakeEdge().First();
            Splice(ea.Sym, eb);
            eb.EndPoints(b, c);

            var ec = QuadEdge.MakeEdge().First();
            Splice(eb.Sym, ec);
            ec.EndPoints(c, a);

            Splice(ec.Sym, ea);
            _startingDirectedEdge = ea;
        }

        /// <summary>
        /// Walks from the starting edge toward x, crossing to the reverse edge when x lies on its
        /// right. It stops when x matches an endpoint or none of the three tests moves the walk on;
        /// the returned edge then bounds the face that holds x.
        /// </summary>
        private DirectedEdge Locate(Vector2 x)
        {
            var e = StartingDirectedEdge;

            while (true)
            {
                if (x == e.Org || x == e.Dest)
                    return e;

                if (RightOf(x, e))
                    e = e.Sym;
                else if (!RightOf(x, e.Onext))
                    e = e.Onext;
                else if (!RightOf(x, e.Dprev))
                    e = e.Dprev;
                else
                    return e;
            }
        }

        public void InsertSite(Vector2 x, float eps)
        {
            var e = Locate(x);

            // A point equal to an existing vertex is ignored.
            if (x == e.Org || x == e.Dest)
                return;

            // A point on an edge removes that edge, so x then lies inside the merged quadrilateral
            // and receives four spokes.
            if (OnEdge(x, e, eps))
            {
                e = e.Oprev;
                DeleteEdge(e.Onext);
            }

            var baseEdge = QuadEdge.MakeEdge().First();
            baseEdge.EndPoints(e.Org, x);

            // The first spoke links e.Org to x and becomes the starting edge, which the next loop
            // uses to tell when it has gone around the face.
            Splice(baseEdge, e);

            _startingDirectedEdge = baseEdge;
            // Adds one spoke from each further corner of the face to x until the ring closes back
            // at the first spoke.
            do
            {
                baseEdge = Connect(e, baseEdge.Sym);
                e = baseEdge.Oprev;
            } while (!ReferenceEquals(e.Lnext, StartingDirectedEdge));

            // Checks each edge opposite x. If the far corner of the neighboring triangle lies
            // inside the circle through e's ends and x, the edge is flipped and checked again. The
            // walk stops on returning to the starting spoke.
            while (true)
            {
                var t = e.Oprev;
                if (RightOf(t.Dest, e) && InCircle(e.Org, t.Dest, e.Dest, x))
                {
                    Swap(e);
                    e = e.Oprev;
                }
                else if (ReferenceEquals(e.Onext, StartingDirectedEdge))
                    return;
                else
                    e = e.Onext.Lprev;
            }
        }

        private static void DeleteEdge(DirectedEdge e)
        {
            // Detaches both ends of e from their Onext rings, since applying Splice again undoes
            // an earlier splice.
            Splice(e, e.Oprev);
            Splice(e.Sym, e.Sym.Oprev);
        }

        /// <summary>
        /// Adds an edge from a.Dest to b.Org so that a, the new edge and b share a left face.
        /// </summary>
        private static DirectedEdge Connect(DirectedEdge a, DirectedEdge b)
        {
            var e = QuadEdge.MakeEdge().First();
            Splice(e, a.Lnext);
            Splice(e.Sym, b);
            e.EndPoints(a.Dest, b.Org);
            return e;
        }

        /// <summary>
        /// Turns e inside the quadrilateral formed by its two triangles so that it joins the other
        /// two corners.
        /// </summary>
        private static void Swap(DirectedEdge e)
        {
            var a = e.Oprev;
            var b = e.Sym.Oprev;
            Splice(e, a);
            Splice(e.Sym, b);
            Splice(e, a.Lnext);
            Splice(e.Sym, b.Lnext);
            e.EndPoints(a.Dest, b.Dest);
        }

        /// <summary>
        /// Returns twice the signed area, positive when a, b, c turn counter-clockwise; for
        /// example, (0,0), (1,0), (0,1) gives 1·1 − 0·0 = 1.
        /// </summary>
        private static float TriArea(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// True when d lies inside the circle through a, b, c taken counter-clockwise.
        /// </summary>
        private static bool InCircle(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            return (a.X * a.X + a.Y * a.Y) * TriArea(b, c, d) -
                   (b.X * b.X + b.Y * b.Y) * TriArea(a, c, d) +
                   (c.X * c.X + c.Y * c.Y) * TriArea(a, b, d) -
                   (d.X * d.X + d.Y * d.Y) * TriArea(a, b, c) >
                   0;
        }

        private static bool Ccw(Vector2 a, Vector2 b, Vector2 c)
        {
            return TriArea(a, b, c) > 0;
        }

        /// <summary>
        /// x is right of e when x, Dest, Org turn counter-clockwise.
        /// </summary>
        private static bool RightOf(Vector2 x, DirectedEdge e)
        {
            return Ccw(x, e.Dest, e.Org);
        }

        private static bool OnEdge(Vector2 x, DirectedEdge e, float eps)
        {
            // True near either endpoint and false outside the edge's span. For example, with edge
            // (0,0)→(2,0) and x at (1,1e-7), t1 and t2 are about 1, distance is 2, TriArea is
            // 2e-7, and d is 1e-7, which is below eps 1e-6.
            var t1 = (x - e.Org).Length();
            var t2 = (x - e.Dest).Length();

            if (t1 < eps || t2 < eps)
                return true;

            var distance = (e.Org - e.Dest).Length();
            if (t1 > distance || t2 > distance)
                return false;

            // Perpendicular distance from x to the edge's line, valid for edges of any direction.
            var d = MathF.Abs(TriArea(e.Org, e.Dest, x)) / distance;
            return d < eps;
        }

        /// <summary>
        /// Swaps the Onext of a and b and, in the same way, of their duals alpha and beta. This
        /// either joins two separate rings or splits one.
        /// </summary>
        public static void Splice(DirectedEdge a, DirectedEdge b)
        {
            var alpha = a.Onext.Rot;
            var beta = b.Onext.Rot;

            var t2 = b.Onext;
            var t1 = a.Onext;
            var t4 = beta.Onext;
            var t3 = alpha.Onext;

            a.Onext = t2;
            b.Onext = t1;
            alpha.Onext = t4;
            beta.Onext = t3;
        }

        /// <summary>
        /// Holds the line through p and q as a·x + b·y + c = 0, where (a, b) is a unit normal; GetY
        /// solves this for y.
        /// </summary>
        public class Line
        {
            private readonly float _a;
            private readonly float _b;
            private readonly float _c;

            public Line(Vector2 p, Vector2 q)
            {
                var c = q - p;
                var d = c.Length();
                _a = c.Y / d;
                _b = -c.X / d;
                _c = -(_a * p.X + _b * p.Y);
            }

            public float GetY(float x)
            {
                return -(_a * x + _c) / _b;
            }
        }
    }
}
