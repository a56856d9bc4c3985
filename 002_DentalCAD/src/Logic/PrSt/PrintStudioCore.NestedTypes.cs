/*
 * Helper members of PrintStudioCore, grouped by job. Update callbacks collapse per-item flag lists
 * into single observable properties. Parameter getters resolve a value from a work-type override,
 * then the stored Parameters, then a default. Item lists are deduplicated and sorted here.
 * Renderer points and curves are captured and restored. Sparse support-structure arrays are
 * written into indexed vertex, id and edge arrays. Extended geometry is appended in world space,
 * and the print plate texture is built.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib.Renderer;
using Dental.VisLib.UndoRedoProvider;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore
    {
        /// <summary>
        /// Each of these setters reduces a list of flags to one property that is true when any
        /// element is true, so an empty list sets false.
        /// </summary>
        private void UpdateNotReady(IList<bool> list) => NotReady.Set(list.Any(b => b));
        private void UpdatePlungerCollisionsDetected(IList<bool> list) => PlungerCollisionsDetected.Set(list.Any(b => b));
        private void UpdateHasUncontrolledPrepLine(IList<bool> list) => HasUncontrolledPrepLine.Set(list.Any(b => b));
        private void UpdateCoreChanges(IList<bool> list) => CoreChanges.Set(list.Any(b => b));
        private void UpdateDoubleLoadOnPlatforms(IList<bool> state) => DoubleLoadOnPlatforms.Set(state.Any(b => b));
        private void UpdateTripleOrMoreLoadOnPlatforms(IList<bool> state) => TripleOrMoreLoadOnPlatforms.Set(state.Any(b => b));
        private void UpdateIsSeamLineCrossed(IList<bool> state) => IsSeamLineCrossed.Set(state.Any(b => b));
        /// <summary>
        /// Only the first two entries are read: index 0 drives platform 1 and index 1 drives
        /// platform 2, and a missing entry gives false, so [true] sets platform 1 true and platform
        /// 2 false.
        /// </summary>
        private void UpdatePlatformImbalance(IList<bool> state)
        {
            Platform1Imbalanced.Set(state.Any() && state.First());
            Platform2Imbalanced.Set(state.Count > 1 && state.ElementAtOrDefault(1));
        }
        private void UpdateFirstPlatform(IList<PrintStudioPlatform> state)
        {
            // An empty list sets FirstPlatform to null through FirstOrDefault.
            FirstPlatform.Set(state.FirstOrDefault());
        }

        /// <summary>
        /// True only when a platform index is set (not -1), no plunger index is set (-1), the index
        /// hits an existing entry of Platforms, and that platform reports multi-teeth items; every
        /// value is read with ChainValue on chain c.
        /// </summary>
        private bool IsMultiTeethPlatformSelected(ITypeSafeChain c)
            => PlatformIdx.ChainValue(c) is var platformIdx and not -1
                && PlungerIdx.ChainValue(c) is -1
                && Platforms.ElementAtOrDefault(platformIdx) is { } platform
                && platform.HasMultiTeethItems.ChainValue(c);

        /// <summary>
        /// Invokes ClickAsync with this instance as the argument and hands back its task.
        /// </summary>
        private Task RaiseClickAsync() => ClickAsync.InvokeAsync(this);

        /// <summary>
        /// Bundles the destinations and credentials of one export; all fields are fixed at
        /// construction except AdditionalFiles, which starts empty and can be filled later.
        /// </summary>
        public class ExportHelper
        {
            public readonly EExportTarget Target;
            public readonly LTSFile DestinationFile1;
            public readonly LTSFile DestinationFile2;
            public readonly LTSFolder DestinationFolder;
            public readonly string FTP;
            public readonly string Password;
            public readonly List<LTSFile> AdditionalFiles = new();

            public ExportHelper(EExportTarget target, LTSFile destinationFile1, LTSFile destinationFile2, LTSFolder destinationFolder, string ftp, string password = null)
            {
                Target = target;
                DestinationFile1 = destinationFile1;
                DestinationFile2 = destinationFile2;
                DestinationFolder = destinationFolder;
                FTP = ftp;
                Password = password;
            }
        }
        
        /// <summary>
        /// Rewrites the list in place: Distinct keeps the first item of each group that
        /// PathEqualityComparer treats as equal, then items whose FullSourcePath matches an
        /// assigned item's path, ignoring case, are dropped.
        /// </summary>
        private void RemoveDuplicateAndAssignedItems(List<PrintStudioItem> items)
        {
            var distinctItems = items
                .Distinct(new PrintStudioItem.PathEqualityComparer())
                .ToList();
            // Materialised once so the assigned items are not re-enumerated for every candidate in
            // the All check below.
            var notInTheArray = EnumAssignedItems().ToArray();
            var unassignedItems = distinctItems
                .Where(pa => notInTheArray.All(pb => !string.Equals(pa.FullSourcePath, pb.FullSourcePath, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // Clearing and refilling keeps the same list instance, so holders of this reference
            // see the filtered result.
            items.Clear();
            items.AddRange(unassignedItems);
        }
        private void SortItems(List<PrintStudioItem> list)
        {

            // Nothing is sorted, neither WatcherItems nor the list, while any item reports
            // Computed as false.
            if (list.Any(pi => pi.Computed.Value == false)) return;
           
            
            // WatcherItems is re-sorted on a worker thread by colour, then print state, then path;
            // the task is discarded, so this method returns before that sort finishes.
            _ = Task.Run(() => WatcherItems.SortAsync(l => 
                l.OrderBy(pi => pi.ColorHex.Value)
                    .ThenBy(pi => pi.AlreadyPrinted.Value is true ? 1 : 0)
                    .ThenBy(pi => pi.FullSourcePath)
                .ToList())
            );



            // The passed list is sorted synchronously by ColorHex, then items not yet printed (key
            // 0) ahead of already printed ones (key 1), then FullSourcePath.
            list.Sort(Extensions.Comparer<PrintStudioItem, string, int, string>
                        (pi => pi.ColorHex.Value, pi => pi.AlreadyPrinted.Value is true ? 1 : 0 ,pi => pi.FullSourcePath));
        }

        /// <summary>
        /// Holds nullable per-layer print settings; a null field carries no value.
        /// </summary>
        public class LayerObject
        {
            public string name;
            public int? min_range;
            public int? max_range;
            public float? temperature;
            public float? min_liquid;
            public float? max_liquid;
            public int? table_acc_right;
            public int? table_dec_right;
            public int? table_speed_right;
            public int? table_acc_left;
            public int? table_dec_left;
            public int? table_speed_left;
            public float? table_distance;
            public int? lift_acc_pre_tearup;
            public int? lift_dec_pre_tearup;
            public int? lift_speed_pre_tearup;
            public float? lift_distance_pre_tearup;
            public int? lift_acc_tearup;
            public int? lift_dec_tearup;
            public int? lift_speed_tearup;
            public float? lift_distance_tearup;
            public int? lift_acc_post_tearup;
            public int? lift_dec_post_tearup;
            public int? lift_speed_post_tearup;
            public float? lift_distance_post_tearup;
            public int? lift_acc_down;
            public int? lift_dec_down;
            public int? lift_speed_down;
            public int? exposure_time;
            public int? wait_time_before;
            public int? wait_time_after;
            public int? thickness;
            public int? light;
            public int? exec_time;
            public int? scale;

            /// <summary>
            /// MemberwiseClone copies every field, and since all are nullable value types or a
            /// string, the copy shares no mutable state with the source.
            /// </summary>
            public LayerObject Copy()
            {
                return (LayerObject)MemberwiseClone();
            }
        }

        /// <summary>
        /// Registers the point's group info with StyleManager before the point is added, then
        /// writes the saved Info onto the new point; when AddPointAsync returns null, no info is
        /// applied.
        /// </summary>
        internal static async Task RestorePointAsync(EditableMeshRenderer r, PointInfo pi)
        {
            StyleManager.Instance.AddGroupInfoMapping(pi.Info);
            var p = await r.AddPointAsync(pi.Position, PointsName, PointsName);
            if(p != null)
            {
                await p.Info.SetAsync(pi.Info);
            }
        }

        /// <summary>
        /// Snapshots the renderer's current points and curves into a new content object, which
        /// RestorePointAsync can later replay point by point.
        /// </summary>
        internal static EditableMeshRendererContent CaptureContent(EditableMeshRenderer r)
        {
            var res = new EditableMeshRendererContent();
            res.Points.AddRange(r.GetPointInfos());
            res.Curves.AddRange(r.GetCurveInfos());
            return res;
        }

        /// <summary>
        /// One support edge between two vertex indices; the type byte is cast straight to EType, so
        /// a value above 4 yields an unnamed enum value.
        /// </summary>
        public struct SupportEdge
        {
            public enum EType : byte
            {
                Ordinary,
                Mesh_Top,
                Mesh_Btm,
                Ground,
                Crossbar
            }
            public readonly int Index1;
            public readonly int Index2;
            public readonly EType Type;
            public SupportEdge(int index1, int index2, byte type)
            {
                Index1 = index1;
                Index2 = index2;
                Type = (EType)type;
            }
        }
        /// <summary>
        /// Sparse update data: VIdc[i] is the target slot for Vs[i] and presetIDs[i], and EIdc[i]
        /// is the slot for the edge with endpoints Es[2i] and Es[2i+1] and type ETypes[i]. Null
        /// arrays become empty, except presetIDs.
        /// </summary>
        public class SupportStructures
        {
            public readonly Vector3[] Vs;
            public readonly uint[] VIdc;
            public readonly uint[] Es;
            public readonly byte[] ETypes;
            public readonly uint[] EIdc;
            public readonly uint[] presetIDs;
            public SupportStructures(Vector3[] vs, uint[] vIdc, uint[] es, byte[] eTypes, uint[] eIdc, uint[] presetIDs)
            {
                this.presetIDs = presetIDs;
                Vs = vs ?? new Vector3[0];
                VIdc = vIdc ?? new uint[0];
                Es = es ?? new uint[0];
                ETypes = eTypes ?? new byte[0];
                EIdc = eIdc ?? new uint[0];
            }
            public void ApplyTo(ref Vector3[] vertices, ref SupportEdge[] edges, ref uint[] ids)
            {
                // Adding -1 to the union makes empty index arrays give -1, so the required count
                // is 0; for VIdc {3, 7}, maxV is 7 and the arrays must hold 8 entries.
                var maxV = VIdc.Select(i => (int)i).Union(new[] { -1 }).Max();
                var maxE = EIdc.Select(i => (int)i).Union(new[] { -1 }).Max();
                Extensions.EnsureArrayCount(ref vertices, maxV + 1);
                Extensions.EnsureArrayCount(ref ids, maxV + 1);
                Extensions.EnsureArrayCount(ref edges, maxE + 1);
                for (int i = 0; i < VIdc.Length; i++)
                {
                    // When Vs is shorter than VIdc, the remaining slots get a zero vector and id
                    // 0.
                    var hasVertex = i < Vs.Length;
                    vertices[(int)VIdc[i]] = hasVertex ? Vs[i] : Vector3.Zero;
                    ids[(int)VIdc[i]] = hasVertex ? presetIDs[i] : 0;
                }
                for (int i = 0; i < EIdc.Length; i++)
                {
                    // Edge slots beyond the length of ETypes receive a placeholder edge (-1, -1)
                    // of type Ordinary.
                    var hasType = i < ETypes.Length;
                    edges[(int)EIdc[i]] = hasType ? new SupportEdge((int)Es[i * 2], (int)Es[i * 2 + 1], ETypes[i]) : new SupportEdge(-1, -1, 0);
                }
            }
        }

        /// <summary>
        /// Adds the renderer's extended vertices transformed by VisibleWorld, with normals
        /// transformed by the matrix derived from it. It returns without change when src is null or
        /// either array is empty.
        /// </summary>
        internal static void AppendExtendedGeometry(RendererBase src, List<Vertex> additionalVs, List<int> additionalEs)
        {
            if (src == null) return;
            var exVs = src.ExtVertices;
            var exIs = src.ExtIndices;
            if (exVs.Length == 0) return;
            if (exIs == null || exIs.Length == 0) return;
            var mV = src.VisibleWorld;
            var mN = Vertex.GetNormalTransformation(mV);
            // Indices are shifted by the vertex count taken before appending, so they point at the
            // new vertices; with 100 existing vertices, index 2 becomes 102.
            var n = additionalVs.Count;
            additionalVs.AddRange(exVs.Select(vx => vx.Transform(ref mV, ref mN)));
            additionalEs.AddRange(exIs.Select(it => it + n));
        }

        /// <summary>
        /// Resolution order: an override numeric field on p, then a stored parameter whose
        /// ShortName matches ignoring case, parsed as a double, then defaultValue; a null p skips
        /// the first step.
        /// </summary>
        private double GetDoubleParameter(WorkType p, string shortName, double defaultValue)
            => p?.GetNumericFieldsAssociated(EOverrideFilter._OnlyOverride, shortName: shortName)?.ToArray()?.FirstOrDefault()?.GetValueOverride() is { } v1
                ? v1
                : Parameters.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase))?.TextValue.AsFileDouble() is { } v2
                    ? v2
                    : defaultValue;

        /// <summary>
        /// Same order as GetDoubleParameter, except that useStoredParams set to false skips the
        /// stored parameters.
        /// </summary>
        private double? GetOptionalDoubleParameter(WorkType p, string shortName, double? defaultValue, bool useStoredParams = true)
        {
            var val = p?.GetNumericFieldsAssociated(EOverrideFilter._OnlyOverride, shortName: shortName)?.ToArray()
                ?.FirstOrDefault();
            var par = useStoredParams ? Parameters.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase)) : null;
            var d = val?.GetValueOverride()
                   ?? par?.TextValue.AsFileDouble()
                   ?? defaultValue;

            // Magnitudes below 0.001 become null, the default included: 0.0005 and 0 return null
            // while 0.002 is kept.
            if (d.HasValue && Math.Abs(d.Value) < 0.001) d = null;
            return d;
        }

        /// <summary>
        /// Boolean counterpart of GetDoubleParameter with the same override, stored-parameter and
        /// default order.
        /// </summary>
        private bool GetBoolParameter(WorkType p, string shortName, bool defaultValue)
            => p?.GetBooleanFieldsAssociated(EOverrideFilter._OnlyOverride, shortName: shortName)?.ToArray()?.FirstOrDefault()?.GetValueOverride() is { } v1
                ? v1
                : Parameters.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase))?.TextValue.AsBool() is { } v2
                    ? v2
                    : defaultValue;

        /// <summary>
        /// Uploads the cached plate image into a B8G8R8A8 texture of the image's size, or returns
        /// null when no image is cached.
        /// </summary>
        private DX_Texture2D<int> CreatePrintPlateTexture()
        {
            var image = _printPlateTextureData;
            if (image is null) return null;
            var res = new DX_Texture2D<int>(_target.ImmediateContext, Vortice.DXGI.Format.B8G8R8A8_UNorm, image.Width, image.Height, false);
            res.Upload(image.Data);
            return res;
        }
    }
}
