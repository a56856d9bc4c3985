/*
 * Defines small holder types for mesh splitting, cutting, export, orientation and fitting, plus
 * static helpers that run native Core3D_WinRT mesh operations inside dispatched parallel tasks.
 * Each helper builds a task body that calls one native function, returns early when FailTaskIf
 * reports a failure, and otherwise sets a result or records outputs; callers await or chain the
 * returned task. ExportContext holds one ExportJawContext per jaw (U and L), and its GetToothData
 * reads their IsNotAntagonist flags to decide which jaw's data may be returned. OrientationInfo
 * combines scene transforms with its stored result matrices.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Linq;
using Core3D_WinRT;
using Dental.CAD.Logic;
using Dental.CAD.Logic.Encode;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Export;
using Dental.Utils.WorkTypes;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Newtonsoft.Json;

namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        public class MeshSplitInfo
        {
            public readonly int[] Indices;
            public readonly eDentalObject Handle;

            public MeshSplitInfo(int[] indices, eDentalObject handle)
            {
                Indices = indices;
                Handle = handle;
            }
        }

        public class MeshCutInfo
        {
            public readonly eDentalObject Source;
            public readonly eDentalObject Destination1;
            public readonly eDentalObject Destination2;

            public MeshCutInfo(eDentalObject source, eDentalObject destination1, eDentalObject destination2)
            {
                Source = source;
                Destination1 = destination1;
                Destination2 = destination2;
            }
        }

        public class CutMeshResult
        {
            public eDentalObject CutObject;
        }

        public class AbutmentRotation
        {
            public Matrix4x4 M;
            public float[] MeshValues;
        }

        public class ExportContext
        {
            public LTSFolder DstFolder;

            public bool ExportVestibular;
            public bool ExportJaws;
            public bool OverwriteJaws;
            public bool IsViewSplit;
            public bool ExportMonoblock;

            public Configuration WTD;
            public XElement DP;

            /// <summary>
            /// Returns the first non-empty value for tag from the allowed jaws, or null. For
            /// "Material" and "Color", the DataManager per-jaw values are tried first, upper before
            /// lower. Any other tag, or no DataManager value, falls through to the Tooth elements
            /// under DP's Teeth element.
            /// </summary>
            public string GetToothData(string tag, bool useUpper, bool useLower, bool artegralMode = false)
            {
                // A jaw whose IsNotAntagonist is false is excluded whatever the caller asks. U and
                // L start with IsNotAntagonist false, so unless a caller sets it, both jaws are
                // excluded and the method returns null.
                if (!U.IsNotAntagonist) useUpper = false;
                if (!L.IsNotAntagonist) useLower = false;

                switch (tag)
                {
                    case "Material":
                        if (useUpper)
                        {
                            string material = DataManager.Instance.GetData(EDataManagerDataType.Material_UpperJaw);
                            if (!string.IsNullOrEmpty(material)) return material;
                        }

                        if (useLower)
                        {
                            string material = DataManager.Instance.GetData(EDataManagerDataType.Material_LowerJaw);
                            if (!string.IsNullOrEmpty(material)) return material;
                        }

                        break;
                    case "Color":
                        if (useUpper)
                        {
                            var color = DataManager.Instance.GetData(EDataManagerDataType.Color_UpperJaw);
                            if (!string.IsNullOrEmpty(color)) return color;
                        }

                        if (useLower)
                        {
                            var color = DataManager.Instance.GetData(EDataManagerDataType.Color_LowerJaw);
                            if (!string.IsNullOrEmpty(color)) return color;
                        }

                        break;
                }

                // A null DP or a DP with no Teeth element gives null rather than an empty search.
                var tooths = DP?.Element("Teeth")?.Elements("Tooth");
                if (tooths == null) return null;
                string ret = null;
                foreach (XElement tooth in tooths)
                {
                    string number = tooth.Element("Number")?.Value;
                    // The first digit of the tooth number picks the jaw. For example, "14" and
                    // "21" count as upper, and "36" and "47" count as lower.
                    bool isUpper = number?.StartsWith("1") == true || number?.StartsWith("2") == true;
                    bool isLower = number?.StartsWith("3") == true || number?.StartsWith("4") == true;
                    // Both flags can't be true at once, so this only skips teeth with a missing
                    // number or one starting with another digit, where both flags are false.
                    if (isUpper == isLower) continue;
                    if (isUpper && !useUpper) continue;
                    if (isLower && !useLower) continue;
                    string data = tooth.Element(tag)?.Value;
                    if (string.IsNullOrEmpty(data)) continue;
                    // Teeth are searched in document order and the first matching tooth wins, even
                    // if a later tooth of the other jaw also has data.
                    ret = data;
                    break;
                }

                return ret;
            }

            /// <summary>
            /// U and L are created with the context and can't be replaced, so export code
            /// configures them by setting their fields in place.
            /// </summary>
            public readonly ExportJawContext U = new ExportJawContext();
            public readonly ExportJawContext L = new ExportJawContext();

            public readonly List<string> ExportedFiles = new List<string>();
        }

        public class ExportJawContext
        {
            public bool IsNotAntagonist;

            public NamingFunction NF;

            public Guid ExportCfg1;
            public Guid ExportCfg2;
            public Guid ExportCfg3;

            public bool ExportGums;
            public bool ExportTeeth;
            public bool ExportTeethGums;
            public bool ExportBlanks;

            public string Material;

            public bool UsesBaseMilling;
            public bool UsesTeethMilling;
            public bool UsesLoads;

            public Teethmaster TM;
        }

        /// <summary>
        /// A null array maps to the identity matrix. Any other array is converted by ToMatrix4x4,
        /// so a null stored matrix means "no transform".
        /// </summary>
        internal static Matrix4x4 ToMatrixOrIdentity(float[] a) => a == null ? Matrix4x4.Identity : a.ToMatrix4x4();

        public class OrientationInfo
        {
            public readonly Matrix4x4 ResultU;
            public readonly Matrix4x4 ResultL;
            public readonly Matrix4x4 LibraryU;
            public readonly Matrix4x4 LibraryL;

            public OrientationInfo(Matrix4x4 resultU, Matrix4x4 resultL, Matrix4x4 libraryU, Matrix4x4 libraryL)
            {
                ResultU = resultU;
                ResultL = resultL;
                LibraryU = libraryU;
                LibraryL = libraryL;
            }

            /// <summary>
            /// Both matrices start as identity. If Lower_Jaw_UMesh exists, its total transform
            /// seeds both. CC_Gum's transform then overrides the upper one, and
            /// DirectWantLibSupport's overrides the lower one. An object that is missing, or whose
            /// transform comes back null, leaves the earlier value in place. Under System.Numerics'
            /// row-vector convention, each scene transform is applied before the stored ResultU or
            /// ResultL.
            /// </summary>
            public async Task<Tuple<Matrix4x4, Matrix4x4>> GetMatricesAsync()
            {
                eDentalObject source = eDentalObject.Lower_Jaw_UMesh;
                eDentalObject source2 = eDentalObject.CC_Gum;
                eDentalObject source3 = eDentalObject.DirectWantLibSupport;

                var vmU = Matrix4x4.Identity;
                var vmL = Matrix4x4.Identity;

                if (source.ExistsInSm())
                {
                    var vm = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(source);
                    if (vm != null)
                        vmL = vmU = vm.Value;
                }

                if (source2.ExistsInSm())
                {
                    var vm = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(source2);
                    if (vm != null)
                        vmU = vm.Value;
                }

                if (source3.ExistsInSm())
                {
                    var vm = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(source3);
                    if (vm != null)
                        vmL = vm.Value;
                }

                return new Tuple<Matrix4x4, Matrix4x4>(vmU * ResultU, vmL * ResultL);
            }
        }

        public class ExportHelper
        {
            public LTSFile file;
            public string fileName;
            public LTSFolder folder;
            public eDentalObject src;

            public float decimatePct = 100.0f;

            public uint ResultVertices = 0;

            public async Task ExportAsync(Geometry g)
            {
                string dst;
                // The destination is chosen in order of precedence: an explicit file, then
                // fileName inside folder, then fileName inside the project folder. fileName is
                // needed for the last two choices.
                if (file != null) dst = file.Path;
                else if (folder != null) dst = Legacy.CombinePaths(folder, fileName);
                else dst = Legacy.CombinePaths(DataStorage.ProjectFolder.Value, fileName);

                await App.Current.D3DMain.GeometryManager.Write(dst, g);

                // The written file is read back so both hashes describe the bytes actually on
                // disk. HashSha1 and HashSha256 stay null until this method completes.
                var readFile = await LTSFile.GetFileFromPathAsync(dst);

                var content = await DataStorage.ReadAsBinaryRawAsync(readFile);

                HashSha1 = ExportFileDataBase.HashFileSha1(content);
                HashSha256 = ExportFileDataBase.HashFileSha256(content);
            }

            public string HashSha1;
            public string HashSha256;
        }

        public class ExportFileListElementWithFolder
        {
            public readonly ExportFileListElement File;
            public readonly LTSFolder Folder;

            public ExportFileListElementWithFolder(ExportFileListElement file, LTSFolder folder)
            {
                File = file;
                Folder = folder;
            }
        }

        public struct MeshCounts
        {
            public readonly uint Vertices;
            public readonly uint Faces;

            public MeshCounts(uint vertices, uint faces)
            {
                Vertices = vertices;
                Faces = faces;
            }
        }

        public class MergeDesc
        {
            public eDentalObject Jaw;
            public eDentalObject Gum;
            public eDentalObject Base;
            public eDentalObject DentureBorderPoly;
            public eDentalObject AlveolarPoly;
            public eDentalObject GumAndBase;
            public bool Ex;
        }

        public class SegmentsByTeethline
        {
            public readonly uint[] Indices1;
            public readonly uint[] Indices2;

            public SegmentsByTeethline(uint[] indices1, uint[] indices2)
            {
                Indices1 = indices1;
                Indices2 = indices2;
            }
        }

        /// <summary>
        /// Loads a mesh file into the geometry manager and copies its positions and indices into a
        /// native handle. Returns null when the geometry can't be obtained. Otherwise it returns
        /// the awaited task result, which is the handle set by SetTaskResult.
        /// </summary>
        public static async Task<eDentalObject?> LoadTeethmasterMeshAsync(D3DApp target, LTSFolder folder, string filename, eDentalObject flag = default, bool fix = false)
        {
            var file = await folder.GetFileAsync(filename);

            uint gid = (await target.GeometryManager.LoadOnceAndGetAsync(file.Path)).ToSingleId();

            var g = await target.GeometryManager.GetValueAsync(gid);
            // Returning here leaves no native handle created.
            if (g == null) return null;

            // Vertex positions are flattened into one float array, x, y, z per vertex, as setMesh
            // expects.
            float[] vs = g.Vertices.CombineUniformIntoArray(v => v.Position.ToArray());
            // Meshes with no index buffer get the identity sequence 0..n-1, one index per vertex;
            // vs holds three floats per vertex.
            int[] inds = g.Indices?.ToArray() ?? Enumerable.Range(0, vs.Length / 3).ToArray();

            var task = new DispatchedParallelTaskS<eDentalObject>(t =>
            {
                t.PreventFetching = true;

                if (fix)
                    flag |= eDentalObject.Fix;

                // The flag value itself is the target handle when it already carries the Mesh bit.
                // Otherwise u is replaced by a newly created custom handle.
                ulong u = (ulong)flag;

                // Short-circuit evaluation means createCustomHandle runs only when the Mesh bit is
                // absent. The new handle is requested with the Custom bit added to flag, which
                // includes Fix when fix is set.
                if (!flag.HasFlag(eDentalObject.Mesh) &&
                    t.FailTaskIf(Core3D_WinRT.API.createCustomHandle((ulong)(eDentalObject.Custom | flag), out u), "createCustomHandle"))
                    return;

                if (t.FailTaskIf(Core3D_WinRT.API.setMesh(u, vs, inds), "setMesh", u))
                    return;

                eDentalObject r = u.Cast();

                // With fix set, the resulting handle is also recorded in the task's Fixes
                // collection, besides being the result and an output.
                if (fix)
                    t.Fixes.Add(r);

                t.SetTaskResult(r);
                t.AddOutput(r);
            });

            return await task.WaitUntilFinishedAndGetResult();
        }

        /// <summary>
        /// Moves a Teethmaster mesh by its jaw's occlusion position matrix. A null teethmaster or a
        /// null handle does nothing. A handle that is neither upper nor lower is transformed by
        /// identity. If a handle tests as both, the upper matrix wins because it is assigned
        /// second.
        /// </summary>
        public static async Task TransformTeethmasterMeshToCADSystemAsync(Teethmaster teethmaster, eDentalObject teethmasterHandle)
        {
            if (teethmaster != null && !teethmasterHandle.IsNull())
            {
                var m = Matrix4x4.Identity;

                if (teethmasterHandle.IsLower()) m = teethmaster.InformationLowerJaw.OcclusionPositionMatrix.Matrix;
                if (teethmasterHandle.IsUpper()) m = teethmaster.InformationUpperJaw.OcclusionPositionMatrix.Matrix;

                await Dental.VisLib.Core.Tools.Transform(m, new[] { teethmasterHandle }, true).WaitUntilFinished();
            }
        }

        /// <summary>
        /// Asks the native layer whether the two meshes intersect. GetValueOrDefault turns a task
        /// that ends without a result into false, so a failure reads as "no intersection".
        /// </summary>
        public static async Task<bool> DoMeshesIntersect(eDentalObject src1, eDentalObject src2)
        {
            var task = new DispatchedParallelTaskS<bool>(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.doMeshesIntersect((ulong)src1, (ulong)src2, out var b), "doMeshesIntersect"))
                    return;
                t.SetTaskResult(b);
            }, new[] { src1, src2 }, null, null, false, null, true);

            return (await task.WaitUntilFinishedAndGetResult()).GetValueOrDefault();
        }

        /// <summary>
        /// The target vertex count is 10000 unless ratio.DefaultValue is a number. The cast to uint
        /// truncates, so a default of 2500.7 asks for 2500 vertices. Each destination is thinned as
        /// one item of a batch task.
        /// </summary>
        public static DispatchedParallelTask Thinout(NumericParameter ratio, IEnumerable<eDentalObject> dsts)
        {
            var targetVertexCount = 10000f;

            if (!float.IsNaN(ratio.DefaultValue))
            {
                targetVertexCount = ratio.DefaultValue;
            }

            return AllDispatchedParallelTasks.Batch(dsts,
                (t, dst, i) => t.FailTaskIf(Core3D_WinRT.API.thinoutMesh((ulong)dst, (uint)targetVertexCount), "thinoutMesh", dst), false, false, false, false);
        }

        /// <summary>
        /// Copies src's total transform onto every destination. An identity transform ends the body
        /// before any destination is touched. A failed transform on one destination is reported,
        /// but the loop still continues with the rest.
        /// </summary>
        public static DispatchedParallelTask TransformAsSource(eDentalObject src, IEnumerable<eDentalObject> dsts, bool preventFetching = false)
        {
            return new DispatchedParallelTask(t =>
            {
                t.PreventFetching = preventFetching;

                if (t.FailTaskIf(Core3D_WinRT.API.getTotalTransform((ulong)src, out var M), "getTotalTransform", src))
                    return;

                if (M.ToMatrix4x4() == Matrix4x4.Identity)
                    return;

                foreach (var e in dsts)
                {
                    t.FailTaskIf(Core3D_WinRT.API.transform((ulong)e, M), "transform", e);
                }
            }, new[] { src }, dsts);
        }

        public partial class DistanceInfo
        {
            public readonly float[] Distances;

            public DistanceInfo(float[] distances)
            {
                Distances = distances;
            }
        }

        /// <summary>
        /// Note the argument order: compareMeshesFast receives dst first and src second, with r as
        /// its radius parameter (default 0.05). Each returned distance is cast to float before
        /// being wrapped in DistanceInfo.
        /// </summary>
        public static DispatchedParallelTaskC<DistanceInfo> CalculateDistanceEx(eDentalObject src, eDentalObject dst, float r = 0.05f)
        {
            return new DispatchedParallelTaskC<DistanceInfo>(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.compareMeshesFast((ulong)dst, (ulong)src, r, out var distances), "compareMeshesFast", dst))
                    return;

                t.SetTaskResult(new DistanceInfo(distances.Select(d => (float)d).ToArray()));
            }, new[] { src, dst });
        }

        /// <summary>
        /// Finds undercuts on o along insertionDirection and returns whether none reach the
        /// retention. As a side effect it colours o's renderer using textureID. The task is named
        /// after this method.
        /// </summary>
        public static DispatchedParallelTaskS<bool> CalculateUndercuts(eDentalObject o, Vector3 insertionDirection, float angle, float retention, uint textureID)
        {
            return new DispatchedParallelTaskS<bool>(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.identifyUndercuts((ulong)o, insertionDirection.ToArray(), angle, retention, out var ds), "identifyUndercuts", o))
                    return;

                // The result is true only when every vertex stays under the retention; an empty
                // array also gives true.
                t.SetTaskResult(ds.All(d => d < retention));

                // The colouring is the one a kept UndercutInfo shows again later.
                new UndercutInfo(ds, retention).ApplyToRenderer(o, textureID);
            }, new[] { o }, null, null, false, nameof(CalculateUndercuts));
        }

        /// <summary>
        /// Runs the same native undercut query as CalculateUndercuts but leaves the renderer
        /// untouched. It returns the UndercutInfo so the caller can apply or inspect it later.
        /// </summary>
        public static DispatchedParallelTaskC<UndercutInfo> CalculateUndercutsEx(eDentalObject o, Vector3 insertionDirection, float angle, float retention)
        {
            return new DispatchedParallelTaskC<UndercutInfo>(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.identifyUndercuts((ulong)o, insertionDirection.ToArray(), angle, retention, out var ds), "identifyUndercuts", o))
                    return;

                t.SetTaskResult(new UndercutInfo(ds, retention));
            }, new[] { o });
        }

        /// <summary>
        /// Removes undercuts on o in place and marks o as the task's output. After native success
        /// only, the DentalMeshRenderer for o, if one exists, gets its lookup texture cleared and
        /// grayscale turned off.
        /// </summary>
        public static DispatchedParallelTask RemoveUndercuts(eDentalObject o, Vector3 insertionDirection, float angle, float retention)
        {
            return new DispatchedParallelTask(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.removeUndercuts((ulong)o, insertionDirection.ToArray(), angle, retention), "removeUndercuts", o))
                    return;

                t.AddOutput(o);

                var m = App.Current.D3DMain;
                var r = m.GetRenderer<DentalMeshRenderer>(o);

                if (r != null)
                {
                    r.LookupTextureID = 0;
                    r.GrayscaleOnTexture = false;
                }
            }, null, new[] { o });
        }

        /// <summary>
        /// Only destinations that exist in the scene are processed; others are dropped silently.
        /// The milling direction is -Z for upper handles and +Z for all others, so an upper jaw
        /// gets (0, 0, -1) and a lower one (0, 0, 1).
        /// </summary>
        public static DispatchedParallelTask MillUndercuts(eDentalObject[] dsts, float angle, bool preventFetching = false)
        {
            var dsts2 = dsts.Where(src => src.ExistsInSm()).ToArray();

            return AllDispatchedParallelTasks.Batch(dsts2,
                (t, dst, i) =>
                {
                    return t.FailTaskIf(Core3D_WinRT.API.removeMillingUndercutsFromBaseBottom((ulong)dst, ((dst.IsUpper() ? -1.0f : 1.0f) * Vector3.UnitZ).ToArray(), angle), "removeMillingUndercutsFromBaseBottom", dst);
                }, false, preventFetching: preventFetching);
        }

        public class BestFitInfo
        {
            public readonly bool Success;
            public readonly float Score;
            public readonly Matrix4x4 M;

            public BestFitInfo(bool success, float score, Matrix4x4 m)
            {
                Success = success;
                Score = score;
                M = m;
            }
        }
        public class TeethmasterFitInfo
        {
            public readonly eTeethmasterFitInfo Info;
            public readonly float Score;
            /// <summary>
            /// Colliders is a set owned by this instance. Duplicates in the passed collection
            /// collapse, and a null collection leaves it empty.
            /// </summary>
            public readonly HashSet<eDentalObject> Colliders = new HashSet<eDentalObject>();
            public readonly bool Cancelled;

            public TeethmasterFitInfo(eTeethmasterFitInfo info, float score, IReadOnlyCollection<eDentalObject> colliders = null, bool cancelled = false)
            {
                Info = info;
                Score = score;
                // UnionWith copies the elements, so later changes to the caller's collection don't
                // affect this instance.
                if (colliders != null) Colliders.UnionWith(colliders);
                Cancelled = cancelled;
            }
        }
    }
}
