/*
 * Builds the 3D object for a print studio item and binds it to the item's mesh handle. The
 * geometry is either a sphere sized from the balancing mass or a mesh loaded from the item's
 * source path. After scaling, boundary loops longer than 10 are stored as edge pairs, and a core
 * object is created and given the mesh. When the vertex or face counts read back differ, core
 * changes are flagged. Single-tooth, non-rectangular file items are also prepared by the core,
 * backed up, written back to the source file, reloaded and uploaded again.
 */
using Core3D_WinRT;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
    {
        public async Task<bool> AssignAsync()
        {
            D3DApp D3D = App.Current.D3DMain;
            GeometryManager GeomMng = PrintStudioCore.Instance.GeometryManager;
            float? balancingMass = BalancingMass.Value;
            VisLibPP.FileFormats.Geometry? geo = null;
            string FullMeshPath = string.Empty;
            if (balancingMass != null) //sphere balancing mass
            {
                // The result is used as the sphere volume in the radius formula below.
                var targetMass = balancingMass.Value / 0.00097f - 56.548668f;
                // This inverts V = 4/3·π·r³ with a cube root. For example, a volume of 4.18879
                // gives a radius of about 1.
                var targetRadius = MathF.Pow(targetMass * 3 / 4 / MathF.PI, 1 / 3f);

                //This is not really a scanned teeth, FullMeshPath isnt real
                geo = new VisLibPP.FileFormats.Geometry(FullMeshPath);
                // The sphere is built at the origin, then its indices are rebuilt and it is
                // centered.
                geo.AppendSphere(Vector3.Zero, targetRadius);
                geo.RecreateIndices();
                geo.Center();
            }
            // A missing source path returns false before any object is created.
            if (balancingMass == null)
            {
                FullMeshPath = FullSourcePath;
                if (string.IsNullOrEmpty(FullMeshPath))
                {
                    return false;
                }
                geo = await GeomMng.GetGeometryAsync(FullMeshPath, D3D, true, false, false);
            }

            if (geo == null)
            {
                return false;
            }
            // Center and scaling are recorded before ScaleGeometry changes the geometry.
            OriginalCenter.Set(geo.OriginalCenter);
            OriginalScaling.Set(ActualScaling);
            ScaleGeometry(geo);

            var mesh = new UniversalMesh(geo);
            var loops = mesh.GetBoundaryLoops();
            // Each kept loop is stored flat as consecutive start and end vertex pairs, one pair
            // per edge.
            List<int> flatLargeLoops = new List<int>();
            foreach (var l in loops)
            {
                float circ = 0;
                List<int> asLine = new List<int>();
                for (int i = 0; i < l.Count; i++)
                {
                    var v = l[i];
                    // The modulo closes the loop. For example, loop [4, 7, 9] yields pairs 4-7,
                    // 7-9 and 9-4, which is six entries.
                    var v2 = l[(i + 1) % l.Count];
                    asLine.Add(v);
                    asLine.Add(v2);
                    Vector3 p1 = geo.Vertices[v].Position;
                    Vector3 p2 = geo.Vertices[v2].Position;
                    circ += (p2 - p1).Length();
                }

                // Loops with a total edge length of 10 or less are dropped. Lengths are measured
                // on the already scaled positions.
                if (circ > 10)
                {
                    flatLargeLoops.AddRange(asLine);
                }
            }
            OpenBoundariesEx.Set(flatLargeLoops.ToArray());

            MeshData? md = null;
            // Zero means no object. It stays that way unless creation succeeds, and the final
            // return tests it.
            eDentalObject created = 0;
            {
                // The sphere becomes a plain STL object and a loaded file becomes a teeth scan.
                eDentalObject newObj = await VisLib.Core.Tools.CreateObjectAsync(balancingMass != null ? eDentalObject.scanSTL : eDentalObject.scanTeeth);
                if (!newObj.IsNull())
                {
                    created = newObj;
                    StateMachine.Instance.SetSourceOfHandleNoBlock(created, FullMeshPath);
                    if (!await VisLib.Core.Tools.SetMesh(created, geo.Vertices.CombineUniformIntoArray((v) => v.Position.ToArray()), geo.Indices.ToArray(), true, false).WaitUntilFinishedAndReportStatus())
                    {
                        await VisLib.Core.Tools.Destroy(new[] { created }).WaitUntilFinished();
                    }
                    md = await VisLib.Core.Tools.GetMesh(created).WaitUntilFinishedAndGetResultEx();
                    // The core returns coordinates as a flat array, so three floats make one
                    // vertex. For example, 300 floats means 100 vertices. A missing array counts
                    // as 0.
                    var MeshVertexCount = md?.Vertices?.Count() / 3 ?? 0;
                    var MeshFaceCount = md?.Faces?.Count() ?? 0;

                    // Face count is compared with the geometry's index count. Any mismatch sets
                    // CoreChanges to true.
                    bool referenceModelUpToDate = MeshVertexCount == geo.Vertices.Count && MeshFaceCount == geo.Indices.Count;
                    CoreChanges.Set(!referenceModelUpToDate);
                    // Preparation runs only for file-based items when the layout is not
                    // rectangular and the item is not multi-tooth.
                    if (!PrintStudioCore.Instance.Rectangular.Value && !MultiTeeth.Value && balancingMass == null)
                    {
                        using (new Dental.Utils.BusyMessage.RegionByResource("PrintStudio_Message_PreparingItems"))
                        {
                            var res = await PrintStudioTasks.PreparePrintItemAsync(created);
                            if (res == true)
                            {
                                var md1 = await VisLib.Core.Tools.GetMesh(created).WaitUntilFinishedAndGetResultEx();
                                var (pos, ind) = md1.ConvertFromCore();

                                // The backup name is built from the lowercased source file name
                                // and extension. The current geometry is saved under it before the
                                // source file is overwritten.
                                var file = FullMeshPath.ToLowerInvariant();
                                string baseName = Legacy.GetFileNameWithoutExtension(file);
                                string ext = Legacy.GetExtension(file);
                                string bakName = Resources.GetString("BackupFilenameFormat", baseName, ext);
                                await GeomMng.Write(bakName, geo);
                                await MainViewModel.InformationDialog(Resources.GetString("PrintStudio_Message_Title_Processed"),
                                    Resources.GetString("PrintStudio_Message_Content_Processed", FullMeshPath, bakName), new Dental.Utils.MVVM.DialogID(1));

                                // The prepared core mesh replaces the geometry and overwrites the
                                // original source file.
                                geo.SetFromMeshData(pos.ToArray(), ind.ToArray());
                                await GeomMng.Write(FullMeshPath, geo);
                                // The manager's entry for this path is disposed, then the file is
                                // loaded again.
                                var id = GeomMng.GetIdsFromFile(FullMeshPath).ToSingleId();
                                GeomMng.DeleteAndDispose(ref id, true);
                                geo = await GeomMng.GetGeometryAsync(FullMeshPath, D3D, true, false, false);
                                // The reloaded geometry gets the same center, scaling and upload
                                // steps as the first load, on the same object.
                                OriginalCenter.Set(geo.OriginalCenter);
                                OriginalScaling.Set(ActualScaling);
                                ScaleGeometry(geo);
                                await VisLib.Core.Tools.SetMesh(created, geo.Vertices.CombineUniformIntoArray((v) => v.Position.ToArray()), geo.Indices.ToArray(), true, false).WaitUntilFinishedAndReportStatus();
                                pos = null;
                                ind = null;
                                file = null;
                                baseName = null;
                                ext = null;
                                bakName = null;
                            }
                        }
                    }
                    md = null;
                }
            }
            // The handle is assigned even when creation failed and the object is still zero.
            await MeshHandle.SetAsync(created, false, true, true);

            geo = null;

            return !created.IsNull();
        }
    }
}
