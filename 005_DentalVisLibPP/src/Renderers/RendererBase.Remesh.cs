/*
 * Remeshes this renderer's mesh and the meshes of its multipart parts to a given step. All the
 * work runs as one action queued through QueueActionAsync. Each mesh is read with GetMesh, passed
 * through the local remesh function along with a world matrix, and written back with SetMesh. The
 * remesh function fills the _marker, _releaser, _frame and _stepMesh fields from the mesher, logs
 * the resulting counts and rebuilds IntersectionTestMesh from this renderer's Vertices and
 * Triangles.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP.Core;

namespace Dental.VisLibPP.Renderers
{
    public abstract partial class RendererBase
    {
        public Task RemeshAsync(decimal stepInUMs)
        {
            // The single step is wrapped in a Decimal3 and handed to the per-axis overload.
            return RemeshAsync(new Decimal3(stepInUMs));
        }
        public async Task RemeshAsync(Decimal3 stepsInUMs)
        {
            void remesh(in Decimal3 step, Matrix4x4 untransformedWorld, ref Vector3[] allvertices, ref uint[] alltriangles)
            {
                // The branch depends on this renderer's Vertices, not the part's. For a multipart
                // renderer whose own Vertices is null, each part goes through the ref overload
                // with its own arrays; otherwise it goes through the 2D overload.
                if(Vertices == null)
                {
                    PrimitiveVisLibMesher.RemeshMeshToBoxes(step, out _marker, out _releaser, out _frame, out _stepMesh, out bool valid, ref allvertices, ref alltriangles);

                    if (!valid)
                    {
                        // An invalid result skips the log and the IntersectionTestMesh update, but
                        // the caller still calls SetMesh.
                        return;
                    }
                    string info = $"Remeshed: #tris: {alltriangles.Length / 3}\n#verts: {allvertices.Length}";
                    Logger.Log.OptionalMessageBox(info, System.Diagnostics.TraceLevel.Info, true, false);
                }
                else
                {
                    PrimitiveVisLibMesher.RemeshMeshToBoxes2D(step, out _marker,  out _releaser, out _frame, out _stepMesh, out bool valid);

                    if (!valid)
                    {
                        return;
                    }
                    // These counts come from this renderer's arrays, not from the arrays passed
                    // in.
                    int numVertices = Vertices.Length;
                    int numTriangles = Triangles.Length / 3;
                    string info = $"Remeshed: #tris: {numTriangles}\n#verts: {numVertices}";
                    Logger.Log.OptionalMessageBox(info, System.Diagnostics.TraceLevel.Info, true, false);
                }

                if (IntersectionTestMesh == null)
                {
                    IntersectionTestMesh = new IntersectionTestMesh();
                }
                // Uses the outer stepsInUMs together with this renderer's Vertices and Triangles;
                // the three outputs are discarded.
                IntersectionTestMesh.IntersectionRemesh(untransformedWorld, Vertices, Triangles, stepsInUMs, out _, out _, out _);
            }

            await QueueActionAsync(async () =>
            {
                if (Vertices is not null)
                {
                    GetMesh(out Vector3[] vertices, out uint[] triangles);
                    remesh(in stepsInUMs, PeekWorldM(), ref vertices, ref triangles);
                    SetMesh(vertices, triangles, false);
                }

                if (IsMultipart)
                {
                    foreach (RendererBase part in _multiparts.Where(r => r is not null))
                    {
                        if (part.Vertices is null) continue;
                        part.GetMesh(out Vector3[] vertices, out uint[] triangles);
                        // The part's matrix combines this renderer's static world and the part's
                        // static world, in that order for Matrix4x4.Multiply.
                        var patchedWorld = Matrix4x4.Multiply(GetStaticWorld(), part.GetStaticWorld());
                        remesh(in stepsInUMs, patchedWorld, ref vertices, ref triangles);
                        part.SetMesh(vertices, triangles, false);
                    }
                }
            });
        }
    }
}
