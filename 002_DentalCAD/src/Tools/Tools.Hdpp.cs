/*
 * Collects the geometry and metadata for a per-jaw denture export. Pocket lines and occlusal
 * correction areas become tooth margins, and the alveolar ridge and denture border polylines
 * become restoration margins. All of them are moved into the export frame by a caller-supplied
 * matrix and get a direction from stored or per-pocket insertion data. Polylines are read
 * directly, or first aligned to the jaw mesh when that mesh exists. The file also resolves export
 * names and part-data strings from resources, finds name clashes in destination folders, and
 * builds dispatched tasks that copy, add or union meshes, reading shared state from the
 * DataManager and BalticCore singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dental.CAD.Manager;
using System.Numerics;
using Dental.VisLib.Core;
using static System.Char;
using Dental.Utils.Core;
using Dental.Utils;
using Dental.VisLibPP.Core;
using Dental.VisLib;
using System.Threading.Tasks;
using System.IO;
using Dental.CAD.Tools;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Models;
using System.Text;
using Dental.Utils.MVVM.ManagedProperties;
using static Dental.Utils.Core.IO.Legacy;
using static Core3D_WinRT.API;
using static Dental.CAD.Manager.EDataManagerDataType;
using static Dental.CAD.Logic.Baltic.BalticCore;
using Dental.CAD.ViewModels.LibEd;

#nullable disable
namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// Returns the first root-level Load element whose Name child equals the given name, or
        /// null when the document has no root, the name is blank or nothing matches.
        /// </summary>
        static XElement GetLoad(XDocument doc, string name)
        {
            if (doc?.Root == null)
                return null;

            if (string.IsNullOrWhiteSpace(name))
                return null;
            return doc.Root.Elements("Load")
                      .FirstOrDefault(e => (string)e.Element("Name") == name);
        }

        /// <summary>
        /// The match key is the tooth color alone, or tooth color and base color joined by an
        /// underscore when a base color is given. For example, "X" with "Y" searches for "X_Y". The
        /// result is the text of the first ref element whose color attribute equals that key.
        /// </summary>
        static string GetRefNrFromLoad(XElement load, string toothColor, string baseColor)
        {
            if (load == null) return null;
            string search = toothColor;
            if (!string.IsNullOrEmpty(baseColor)) search = toothColor + "_" + baseColor;
            return (string)load.Elements("ref")
                       .FirstOrDefault(e => (string)e.Attribute("color") == search);
        }
        /// <summary>
        /// Builds one tooth entry per pocket that belongs to the requested jaw, then one entry per
        /// occlusal correction area of that jaw's mesh.
        /// </summary>
        private async static Task<List<XMLHDTooth>> GetTeethAsync(bool isUpper, Matrix4x4 transform)
        {
            var ret = new List<XMLHDTooth>();

            var pI = BalticCore.Instance.GetPocketsInfo();
            foreach (var pD in pI.Pockets)
            {
                var t = new XMLHDTooth();

                // Skips pockets whose line object is missing from the store. A tooth number of 30
                // or more is excluded from the upper jaw, and 30 or less from the lower jaw. For
                // example, tooth 14 is kept only for the upper jaw and tooth 36 only for the lower
                // jaw.
                if (!pD.PocketLineHandle.ExistsInSm() || (((pD.ToothNumber >= 30) && isUpper) || ((pD.ToothNumber <= 30) && !isUpper)))
                    continue;

                // The points arrive already transformed. SetPointData is called with a null jaw
                // flag, so it only copies them and does not overwrite the direction set from the
                // pocket below.
                var pts = await GetPolylineAsync(pD.PocketLineHandle, transform);
                t.Margin = new XMLMargin(XMLMargin.POCKETLINE);

                await SetPointData(null, transform, pts, t.Margin, XMLMargin.POCKETLINE, true);

                // TransformNormal applies rotation and scale but not translation, which suits a
                // direction vector.
                var iD = Vector3.TransformNormal(pD.InsertionDirection, transform);
                t.Margin.Direction = new XMLPoint(iD.X, iD.Y, iD.Z);

                ret.Add(t);
            }

            eDentalObject occlusalCorrectionAreasH = isUpper ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh;
            // The areas are fetched with the identity matrix because SetMarginAsync applies the
            // transform to each point. Passing the export transform here as well would apply it
            // twice.
            var res = BalticCore.Instance.GetOcclusalCorrectionAreas(occlusalCorrectionAreasH, Matrix4x4.Identity);
            foreach ((List<Vector3> ps, Vector3 d) in res)
            {
                var t = new XMLHDTooth();
                t.Margin = new XMLMargin(XMLMargin.OCCLUSALCORRECTION);
                await t.Margin.SetMarginAsync(ps, d, transform, isUpper, "OcclusalCorrection", true);
                ret.Add(t);
            }

            return ret;
        }

        /// <summary>
        /// Produces a closed baseplate margin from the denture border polyline. The jaw's stored
        /// insertion direction is used when one exists.
        /// </summary>
        private async static Task<XMLMargin> GetDentureBorderPointsForHDPP(bool isUpper, Matrix4x4 m)
        {
            var pts = new List<Vector3>();
            await GetDentureBordersAsync(isUpper, m, pts);
            var mrg = new XMLMargin(XMLMargin.BASEPLATE);
            await SetPointData(isUpper, m, pts, mrg, "DentureBorder", true);
            return mrg;
        }
        /// <summary>
        /// Same as the denture border margin, but built from the alveolar ridge polyline and tagged
        /// as an alveolar ridge margin.
        /// </summary>
        private async static Task<XMLMargin> GetAlveolarForHDPP(bool isUpper, Matrix4x4 m)
        {
            var pts = new List<Vector3>();
            await GetAlveolarRidgeAsync(isUpper, m, pts);
            var mrg = new XMLMargin(XMLMargin.ALVEOLARRIDGE);
            await SetPointData(isUpper, m, pts, mrg, "Alveolar", false);
            return mrg;
        }
        /// <summary>
        /// Copies the points unchanged, so callers must pass points already in the target frame.
        /// With an empty or null list it returns before setting a direction. With a null jaw flag
        /// no direction is set at all.
        /// </summary>
        async static Task SetPointData(bool? isUpper, Matrix4x4 m, List<Vector3> pts, XMLMargin dst, string debugSuffix, bool closed)
        {
            if (pts == null || !pts.Any())
                return;

            foreach (var p in pts)
            {
                dst.Points.Add(new XMLPoint(p.X, p.Y, p.Z));
            }

            if (isUpper != null)
            {
                if (isUpper == true)
                {
                    SetMarginDirection(m, EDataManagerDataType.InsertionDirection_UpperJaw, dst);
                }
                if (isUpper == false)
                {
                    SetMarginDirection(m, EDataManagerDataType.InsertionDirection_LowerJaw, dst);
                }
            }
        }
        /// <summary>
        /// Each point gets the full transform, including translation, while the direction goes
        /// through SetMarginDirection, which uses the normal transform only.
        /// </summary>
        private async static Task SetMarginAsync(this XMLMargin @this, List<Vector3> ps, Vector3 d, Matrix4x4 m, bool? isUpper, string debugSuffix, bool closed)
        {
            foreach (var p in ps)
            {
                var pm = Vector3.Transform(p, m);
                @this.Points.Add(new XMLPoint(pm.X, pm.Y, pm.Z));
            }

            SetMarginDirection(@this, d, m);
        }

        /// <summary>
        /// Leaves the margin's direction untouched when no value is stored under the key. The
        /// stored text is parsed through XMLPoint's text property into X, Y and Z.
        /// </summary>
        private static void SetMarginDirection(Matrix4x4 m, EDataManagerDataType key, XMLMargin baseplateMargin)
        {
            if (!DataManager.Instance.ContainsKey(key))
                return;

            var e = new XMLPoint { XMLPointText = DataManager.Instance.GetData(key) };
            var pt = new Vector3(e.X, e.Y, e.Z);
            SetMarginDirection(baseplateMargin, pt, m);
        }

        /// <summary>
        /// Transforms the direction without translation and rescales it to unit length only when it
        /// is not already normalized, then stores it on the margin.
        /// </summary>
        public static void SetMarginDirection(this XMLMargin @this, Vector3 d, Matrix4x4 m)
        {
            d = Vector3.TransformNormal(d, m);
            if (!d.IsNormalized())
                d = d.PatchedNormalize();
            @this.Direction = new XMLPoint(d.X, d.Y, d.Z);
        }

        /// <summary>
        /// Takes the jaw mesh's name from the context and strips everything from the last dot
        /// onward. For example, "jaw.part.stl" becomes "jaw.part" and a name without a dot is kept
        /// whole. The result is passed with the project name to Resources.GetString, keyed by the
        /// export system name.
        /// </summary>
        private static string GetFileNameForExportXML(bool isUpper, string projectName, string exportSystemName, ExportContext ctx)
        {
            var lowerUpperString = isUpper
                ? ctx.U.NF(eDentalObject.Upper_Jaw_UMesh, ctx, false)
                : ctx.L.NF(eDentalObject.Lower_Jaw_UMesh, ctx, false);

            if (!String.IsNullOrEmpty(lowerUpperString))
            {
                var idx = lowerUpperString.LastIndexOf('.');
                if (idx != -1)
                    lowerUpperString = lowerUpperString.Substring(0, idx);
            }
#pragma warning disable CA1416
            var fileName = Resources.GetString(exportSystemName, projectName, lowerUpperString);
#pragma warning restore CA1416
            return fileName;
        }
        /// <summary>
        /// Upper-jaw settings apply only when the view is not split. In every other case, including
        /// an upper jaw in split view, the lower-jaw insertion direction and a +Z secondary
        /// direction are used.
        /// </summary>
        async static Task<XMLRestauration> GetRestaurationForHDPP(ExportContext ctx, bool isUpper, Matrix4x4 transform)
        {
            var type = isUpper ? XMLRestauration.UPPERJAW : XMLRestauration.LOWERJAW;
            var rest = new XMLRestauration(type);

            if (isUpper && !ctx.IsViewSplit)
            {
                // A missing stored direction becomes the zero vector rather than leaving the
                // direction unset.
                var pt = GetInsertionDirection(EDataManagerDataType.InsertionDirection_UpperJaw, transform) ?? Vector3.Zero;
                rest.Direction = new XMLPoint(pt.X, pt.Y, pt.Z);
                rest.SecundaryDirection = new XMLPoint(0.0f, 0.0f, -1.0f);
            }
            else
            {
                var pt = GetInsertionDirection(EDataManagerDataType.InsertionDirection_LowerJaw, transform) ?? Vector3.Zero;
                rest.Direction = new XMLPoint(pt.X, pt.Y, pt.Z);
                rest.SecundaryDirection = new XMLPoint(0.0f, 0.0f, 1.0f);
            }

            // The alveolar margin is added before the denture border margin, so consumers reading
            // by position see them in that order.
            rest.Margin.Add(await GetAlveolarForHDPP(isUpper, transform));
            rest.Margin.Add(await GetDentureBorderPointsForHDPP(isUpper, transform));
            rest.Plane = GetPlaneForHDPP();
            return rest;
        }
        private static XMLPlane GetPlaneForHDPP()
        {
            //plane must has three points to fullfill Baltics needs
            var p = new XMLPlane("center");
            // All three points are the origin, so the plane carries the required point count but
            // no geometric extent.
            p.Points.Add(new XMLPoint(0.0f, 0.0f, 0.0f));
            p.Points.Add(new XMLPoint(0.0f, 0.0f, 0.0f));
            p.Points.Add(new XMLPoint(0.0f, 0.0f, 0.0f));
            return p;
        }
        /// <summary>
        /// Writes the text as UTF-8 bytes into the project folder under the name
        /// Points_&lt;fileName&gt;.obj.
        /// </summary>
        private async static Task DebugPoints(string data, string fileName)
        {
            // For debugging local files can be written
            var buffer = UTF8Encoding.UTF8;
            var bytes = buffer.GetBytes(data);
            var objFile = $"{"Points"}_{fileName}.obj";
            await DataStorage.SaveBinary(DataStorage.ProjectFolder.Value, objFile, bytes);
        }
        /// <summary>
        /// Only items flagged for export are returned. A non-null destination overrides every
        /// item's own folder; otherwise each item's folder is looked up in the future access list
        /// from the directory of its file path.
        /// </summary>
        public async static Task<List<ExportFileListElementWithFolder>> GetSavingLocationsAsync(IEnumerable<ExportFileListElement> items, LTSFolder destination)
        {
            var ret = new List<ExportFileListElementWithFolder>();

            foreach (var item in items)
            {
                if (!item.Export.Value)
                    continue;

                var folder = destination ?? await DataStorage.GetFolderFromFutureAccessList(Legacy.GetDirectoryName(item.FilePath));
                ret.Add(new ExportFileListElementWithFolder(item, folder));
            }

            return ret;
        }
        /// <summary>
        /// A save name counts as a conflict when its full target path was already produced by an
        /// earlier selected item, or when the file already exists in the target folder. A duplicate
        /// is reported without the existence check, so each item adds at most one entry.
        /// </summary>
        public async static Task<List<string>> GetConflicts(IEnumerable<ExportFileListElement> items, LTSFolder destination)
        {
            var conflicts = new List<string>();
            try
            {
                var savingLocations = await GetSavingLocationsAsync(items, destination);

                var nameSet = new HashSet<string>();

                foreach (var savingLocation in savingLocations)
                {
                    // A missing folder stops the scan, so later items are not checked at all.
                    if (savingLocation.Folder == null)
                        break;
                    var saveAs = DataStorage.MakeFolderPath(savingLocation.Folder.Path) + savingLocation.File.SaveFileNameLogic;
                    if (!nameSet.Add(saveAs))
                    {
                        conflicts.Add(savingLocation.File.SaveFileNameLogic);
                        continue;
                    }

                    if (await DataStorage.IsFilePresent(savingLocation.Folder, savingLocation.File.SaveFileNameLogic))
                        conflicts.Add(savingLocation.File.SaveFileNameLogic);
                }
            }
            catch { }

            return conflicts;
        }
        /// <summary>
        /// Uses the upper or lower jaw file name from the matching context side and returns it
        /// without extension. When none is set it logs the problem and returns an empty string.
        /// </summary>
        static string ExtractBDLoadName(ExportContext ctx, bool isUpperJaw)
        {
            var m = isUpperJaw ? ctx.U.TM?.UpperJawFilename : ctx.L.TM?.LowerJawFilename;
            if (!String.IsNullOrEmpty(m))
                return Legacy.GetFileNameWithoutExtension(m);
            else
            {
                RunningLog.Instance.WriteLine("Problem at {0} : no teethmaster selection", nameof(ExtractBDLoadName));
                return String.Empty;
            }
        }
        public static string GetBlankType(string dentureSystem)
        {
#pragma warning disable CA1416
            // The blank type is a resource string formatted with the denture system name; the
            // cover type below is looked up the same way under a different key.
            return Resources.GetString("ConstructionInfoPartDataLoad", dentureSystem);
#pragma warning restore CA1416
        }
        public static string GetCoverType(string dentureSystem)
        {
#pragma warning disable CA1416
            return Resources.GetString("ConstructionInfoPartDataCover", dentureSystem);
#pragma warning restore CA1416
        }

        /// <summary>
        /// Both helpers ask the context for one tooth attribute, passing the jaw flag and its
        /// negation, and turn a missing value into an empty string.
        /// </summary>
        private static string GetToothMaterialFromDentalProject(ExportContext ctx, bool upper) => ctx.GetToothData("Material", upper, !upper)
                        ?? string.Empty;
        private static string GetToothColorFromDentalProject(ExportContext ctx, bool upper) => ctx.GetToothData("Color", upper, !upper)
                        ?? string.Empty;

        private static string GetFileNamePatienData(string projectName)
        {
#pragma warning disable CA1416
            // The patient data file name is a resource string formatted with the project name.
            return Resources.GetString("PatienDataFileNameBrivaza", projectName);
#pragma warning restore CA1416

        }
        /// <summary>
        /// Combines the blank type, cover type and tooth material into one part-data record. The
        /// material is already non-null because its helper maps null to an empty string.
        /// </summary>
        public static XMLPartData getPartDataInfo(string dentureSystem, ExportContext ctx, bool upper)
        {
            var blankType = GetBlankType(dentureSystem);
            var partDataInfo = new XMLPartData() { BlankType = new XMLBlankType() { blanktypeText = blankType } };

            var coverType = GetCoverType(dentureSystem);
            partDataInfo.CoverType = coverType;

            var material = GetToothMaterialFromDentalProject(ctx, upper);
            partDataInfo.BlankMaterial = material ?? String.Empty;

            return partDataInfo;
        }
        /// <summary>
        /// Wraps the project's tooth color, or an empty string, as a property named Color.
        /// </summary>
        static XMLProptery getPropertyColor(ExportContext ctx, bool upper) => new() { Name = "Color", Value = GetToothColorFromDentalProject(ctx, upper) };




        /// <summary>
        /// Runs on a dispatched task that reads the mesh and the polyline. It works on a temporary
        /// copy of the polyline, which the using statement disposes, so the stored polyline is not
        /// altered.
        /// </summary>
        public async static Task<List<Vector3>> AlignAndGetPolylineAsync(eDentalObject plH, eDentalObject mH, Matrix4x4 m)
        {
            var r = await new DispatchedParallelTaskC<List<Vector3>>(
                t =>
                {
                    // The copy flags combine scan data, the jaw side taken from the polyline's
                    // upper flag, the color flag only when the polyline has it, and the reference
                    // flag.
                    var flags = eDentalObject.ECSM_SCANDATA | (plH.HasFlag(eDentalObject.Upper_Jaw_UMesh) ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh) | (plH.HasFlag(eDentalObject.ECSM_MODEL_WITH_COLOR) ? eDentalObject.ECSM_MODEL_WITH_COLOR : 0) | eDentalObject.ECSM_REFERENCE;
                    using var temp = new TemporaryDentalCopy(t, flags, plH);
                    // The short-circuit chain stops at the first failing native call. The task
                    // then ends without a result, and later steps are not attempted.
                    if (
                        t.FailTaskIf(alignPolylineToMesh(temp.Cast, (ulong)mH, 0.5f), nameof(alignPolylineToMesh), mH) ||
                        t.FailTaskIf(refinePolyline(temp.Cast, 0.5f), nameof(refinePolyline), temp.Handle) ||
                        t.FailTaskIf(getRefinedPolyline(temp.Cast, out float[] pls), nameof(getRefinedPolyline), temp.Handle))
                        return;

                    // The refined polyline arrives as a flat float array that is split into
                    // triples, each turned into a transformed point. For example, 9 floats give 3
                    // points.
                    t.SetTaskResult(pls.SplitByIntoArray(3, p => Vector3.Transform(p.ToVector3(), m)).ToList());
                },
                new[] { mH, plH }).WaitUntilFinishedAndGetResult();
            return r;
        }
        public async static Task<List<Vector3>> GetPolylineAsync(eDentalObject plH, Matrix4x4 m)
        {
            // A null polyline stays null; otherwise every point is transformed by the full matrix,
            // including translation.
            var pts = (await Dental.VisLib.Core.Tools.GetPolyline(plH));
            return pts?.Select(pt => Vector3.Transform(pt, m)).ToList();
        }
        public async static Task GetPolylineDataAsync(eDentalObject plH, eDentalObject mH, Matrix4x4 m, List<Vector3> dst)
        {
            List<Vector3> margin;
            // Alignment to the jaw mesh is used only when that mesh exists in the store; otherwise
            // the raw polyline is taken.
            if (mH.ExistsInSm())
            {
                margin = await AlignAndGetPolylineAsync(plH, mH, m);
            }
            else
            {
                margin = await GetPolylineAsync(plH, m);
            }

            dst.AddRange(margin);
        }
        /// <summary>
        /// Picks the upper or lower denture border polyline and jaw mesh, and appends the resulting
        /// points to the caller's list.
        /// </summary>
        public static Task GetDentureBordersAsync(bool isUpper, Matrix4x4 m, List<Vector3> dst) => GetPolylineDataAsync(
            isUpper ? eDentalObject.Upper_DentureBorders_UPolyline : eDentalObject.Lower_DentureBorders_UPolyline,
            isUpper ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh, m, dst);
        /// <summary>
        /// Same as the denture border helper, but for the alveolar ridge polyline.
        /// </summary>
        public static Task GetAlveolarRidgeAsync(bool isUpper, Matrix4x4 m, List<Vector3> dst) => GetPolylineDataAsync(
                            isUpper ? eDentalObject.Upper_AlveolarRidge_UPolyline : eDentalObject.Lower_AlveolarRidge_UPolyline,
            isUpper ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh, m, dst);
        /// <summary>
        /// Clears the output first. Outside general CAD mode it reports success with an empty
        /// margin. Otherwise it returns false when no polylines are computed, and true only when at
        /// least one point was produced.
        /// </summary>
        public async static Task<bool> ComputeMarginAsync(eDentalObject mask, Matrix4x4 transformation, List<Vector3> margin)
        {
            margin.Clear();
            if (Resources.AppModeProperty.Value != Core.AppModes.MODEGENERALCAD)
                return true;

            // A temporary jaw mesh is created to hold the original jaw, merged with the original
            // baseplate when one exists. The finally block destroys it on every path, including
            // early returns and exceptions.
            var temp = await Dental.VisLib.Core.Tools.CreateObjectAsync((mask.IsUpper() ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh) | eDentalObject.SM);
            try
            {
                var m1 = mask.IsUpper() ? eDentalObject.Upper_OriginalJaw_UMesh : eDentalObject.Lower_OriginalJaw_UMesh;
                var m2 = mask.IsUpper() ? eDentalObject.SM_UPPERJAW_ORIGINAL_BASEPLATE : eDentalObject.SM_LOWERJAW_ORIGINAL_BASEPLATE;
                if (m2.ExistsInSm())
                {
                    var subT = new DispatchedParallelTask
                        (
                            t =>
                            {
                                t.FailTaskIf(meshUnion([(ulong)m1, (ulong)m2], false, (ulong)temp), nameof(meshUnion), temp);
                            },
                            new[] { m1, m2 },
                            null,
                            new[] { temp }
                        );
                    await subT.WaitUntilFinished();
                }
                else
                {
                    await Dental.VisLib.Core.Tools.Copy(new[] { m1 }, new[] { temp }).WaitUntilFinished();
                }

                // The margin is computed on the temporary mesh with a 0.25 parameter, and the
                // result is then mapped through the transformation.
                var pts = await TeethmasterExportVM.ComputeMarginPolylinesAsync(0.25f, temp);
                if (pts == null)
                    return false;

                margin.AddRange(pts.Select(pt => Vector3.Transform(pt, transformation)));
                return margin.Any();
            }
            finally
            {
                await Dental.VisLib.Core.Tools.Destroy(new[] { temp }).WaitUntilFinished();
            }
        }
        /// <summary>
        /// Returns null when nothing is stored under the key. Unlike SetMarginDirection, the
        /// transformed vector is not normalized here.
        /// </summary>
        public static Vector3? GetInsertionDirection(EDataManagerDataType p, Matrix4x4 m)
        {
            if (!DataManager.Instance.ContainsKey(p)) return null;
            var e = new XMLPoint { XMLPointText = DataManager.Instance.GetData(p) };
            var pt = new Vector3(e.X, e.Y, e.Z);
            return Vector3.TransformNormal(pt, m);
        }
        /// <summary>
        /// Builds, without starting, a task that unions the source meshes into the destination and
        /// declares the destination as its output. By default it sets PreventFetching to true.
        /// </summary>
        public static DispatchedParallelTask SecureDentureUnion(eDentalObject[] srcs, eDentalObject dst, bool preventFetching = true)
        {
            return
                new DispatchedParallelTask
                (
                    t =>
                    {
                        t.PreventFetching = preventFetching;
                        t.FailTaskIf(secureDentureUnion([.. srcs.Select(src => (ulong)src)], (ulong)dst), nameof(secureDentureUnion), dst);
                    },
                    srcs,
                    null,
                    new[]
                    {
                        dst
                    }
                );
        }
        /// <summary>
        /// Zero sources throw. A single source that is already the destination gives a completed
        /// task, and any other single source is copied.
        /// </summary>
        public static DispatchedParallelTask AddMeshes(eDentalObject[] srcs, eDentalObject dst, bool createNew = true, bool preventFetching = false)
        {
            if (srcs.Length == 0) throw new ArgumentOutOfRangeException(nameof(srcs.Length));

            if (srcs.Length == 1)
            {
                if (dst == srcs[0])
                    return DispatchedParallelTask.GetCompletedTask();
                return new DispatchedParallelTask
                (
                    t =>
                    {
                        t.PreventFetching = preventFetching;
                        t.FailTaskIf(copy((ulong)srcs[0], (ulong)dst), nameof(copy), srcs[0]);
                    },
                    srcs,
                    null,
                    new[] { dst }
                );
            }

            // When the destination is itself a source, it is dropped from the declared inputs and
            // treated as an existing output rather than a newly created one.
            var inputs = srcs.Except(new[] { dst }).ToArray();
            if (inputs.Length != srcs.Length)
                createNew = false;
            return new DispatchedParallelTask
            (
                t =>
                {
                    t.PreventFetching = preventFetching;

                    var src = srcs[0];

                    // Folds the sources pairwise into the destination over Length minus 1 steps.
                    // For sources A, B and C, the first step writes A plus B into the destination,
                    // and the second adds C to that result. The first failure aborts the remaining
                    // steps.
                    for (int i = 1, j = srcs.Length - 1; j > 0; i++, j--)
                    {
                        if (t.FailTaskIf(addMeshes((ulong)src, (ulong)srcs[i], (ulong)dst), nameof(addMeshes), dst))
                            return;
                        src = dst;
                    }

                    // Only a destination that was not among the sources is registered as a new
                    // output after all additions succeed.
                    if (createNew)
                    {
                        t.AddOutput(dst);
                    }
                },
                inputs,
                createNew ? null : new[] { dst }
            );
        }
    }
}
