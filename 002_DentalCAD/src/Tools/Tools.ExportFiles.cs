/*
 * Static helpers that turn scene meshes into exported STL files and collect the metadata that goes
 * with them: file names, SHA-1 and SHA-256 hashes, heights and part information. Geometry work on
 * native mesh handles runs inside dispatched tasks that call the API and stop at the first failed
 * call. ExportStlAsync is the common exit point: the load-mesh, cover-mesh and gingiva-copy paths
 * all end in it and append an ExportFileData record to a shared list.
 * WriteAdditionLibraryFilesAsync exports the load meshes and then the cover meshes, with each
 * jaw's files chosen from the upper and lower base configurations held by BalticCore. Other
 * helpers stamp text into a mesh, find the placement direction for a code letter, evaluate
 * abutment fit at a rotation, load the selected teethmaster pair, and hash extra project files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.CAD.Export;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Export;
using Dental.Utils.MVVM;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Newtonsoft.Json;
using Matrix4 = System.Numerics.Matrix4x4;
using MessageBox = Dental.Utils.Popups.MessageBox;

namespace Dental.CAD.Tools {
    
    
    public static partial class Tools {
        
        /// <summary>
        /// Stamps the same text twice into the mesh, once at pose m1 and once at pose m2, and
        /// writes the merged geometry back to the same handle. If either text cannot be vectorized,
        /// the mesh is left untouched and an already completed task is returned.
        /// </summary>
        public static Task AnnotateMeshAsync(eDentalObject mesh, Matrix4 m1, Matrix4 m2, string text, float size, float height, bool mirrored=false) {
            var d3d = App.Current.D3DMain;
            var geo1 = d3d.VectorizeText(text, "Calibri", size, m1, height, mirrored, true, mesh.IsUpper(), 6, 6);
            var geo2 = d3d.VectorizeText(text, "Calibri", size, m2, height, mirrored, true, mesh.IsUpper(), 6, 6);
            if (geo1 is null || geo2 is null) return Task.CompletedTask;
            var task = new DispatchedParallelTask(t => {
                if (t.FailTaskIf(API.getMesh((ulong)mesh, out var mData), "getMesh", mesh)) return;
                if (t.FailTaskIf(API.getTotalTransform((ulong)mesh, out var totalTransform), "getTotalTransform", mesh)) return;
                // Vertices come as a flat float list with three floats per vertex, while faces
                // hold vertex indices, so both lists are copied before the text geometry is
                // appended.
                var vs = mData.Vertices.ToList();
                var fs = mData.Faces.ToList();
                // annotation 1
                var baseVs = vs.Count / 3;
                vs.AddRange(geo1.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()));
                fs.AddRange(geo1.Indices.Select(i => i + baseVs));
                // annotation 2
                baseVs = vs.Count / 3;
                vs.AddRange(geo2.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()));
                fs.AddRange(geo2.Indices.Select(i => i + baseVs));
                // Every vertex, original or appended, is multiplied by the inverse of the mesh's
                // total transform before setMesh. Because the total transform is applied again
                // afterwards, each position ends up where it was in the merged list.
                var mInv = totalTransform.ToMatrix4x4().InvertM();
                // The flat list is split into triples, transformed as Vector3 values, and
                // flattened back to three floats per vertex.
                var vsT = vs.SplitByIntoArray(3, a => a.ToVector3()).Select(v => Vector3.Transform(v, mInv)).ToArray().CombineUniformIntoArray(v => v.ToArray());
                if (t.FailTaskIf(API.setMesh((ulong)mesh, vsT, fs.ToArray()), "setMesh", mesh)) return;
                // This runs only after setMesh has succeeded, so a failed write never leaves the
                // transform applied to the old data.
                if (t.FailTaskIf(API.transform((ulong)mesh, totalTransform), "transform", mesh)) return;
            }, null, new[] {mesh}, null);
            return task.WaitUntilFinished();
        }
        /// <summary>
        /// directional Vektor um den Standpunkt der Nummer ermitteln.
        /// Index 1: der normierte Vektor von BSA.PositionCodeLetter zum Auftreffpunkt der Nummer.
        /// Index 2: Punkt der Projektion für die Anfangsposition der Codenummer.
        /// </summary>
        public static Task<Tuple<Vector3, Vector3>> GetDirectionVectorAroundPoint(eDentalObject mesh, Vector3 pt, float maxDistance, Vector3 normal) {
            var task = new DispatchedParallelTaskC<Tuple<Vector3, Vector3>>(t => {
                // A zero normal ends the task without setting a result, and so does every early
                // return below.
                if (normal.IsZero()) return;
                // The native call projects pt along the normal, limited to maxDistance, and
                // returns two three-float points.
                if (t.FailTaskIf(API.abutmentCodeLetterPlacement(pt.ToArray(), normal.ToArray(), maxDistance, out float[] ptC, out float[] ptN), "abutmentCodeLetterPlacement", mesh)) return;
                // Results that are missing or are not exactly three floats are treated as no
                // result.
                if (ptC == null || ptC.Length != 3) return;
                if (ptN == null || ptN.Length != 3) return;
                var v1 = ptC.ToVector3();
                var v2 = ptN.ToVector3();
                // Equal points give no usable direction, and normalizing a zero difference would
                // be meaningless.
                if (v1.Equals(v2)) return;
                // Example: ptC = (0,0,0) and ptN = (0,0,2) give the direction (0,0,1). The second
                // returned value is ptN itself.
                var v0 = (v2 - v1).PatchedNormalize();
                t.SetTaskResult(new Tuple<Vector3, Vector3>(v0, v2));
            }, new[] {mesh}, null, null);
            return task.WaitUntilFinishedAndGetResultEx();
        }
        
        public static async Task<AbutmentRotation> RotateAbutmentAsync(float currentRotation, Matrix4 pose, eDentalObject handle) {
            // The angle is in degrees, so 90 becomes π/2. The Z rotation is multiplied before
            // pose, so with System.Numerics row vectors it acts in the pose's own frame.
            var m = Matrix4x4.CreateRotationZ(currentRotation * (float)Math.PI / 180) * pose;
            var task = new DispatchedParallelTaskC<float[]>(t => {
                // The native fit evaluation returns a float array for the rotated pose. It is
                // passed back unchanged together with the matrix used, so the caller can relate
                // the values to that rotation.
                if (t.FailTaskIf(API.evaluateAbutmentFit((ulong)handle, m.ToArray(), out var mValues), "evaluateAbutmentFit")) return;
                t.SetTaskResult(mValues);
            }, new[] {handle}, null, null, true);
            var result = await task.WaitUntilFinishedAndGetResult();
            return new() {M = m, MeshValues = result};
        }

        public static async Task<eDentalObject?> ExportStlAsync(Guid id, eDentalObject meshHandle, float pct, string fileName, Matrix4 m, LTSFile file, LTSFolder folder, List<ExportFileData> exportFileData = null, string postfix = null, string partType = null, string partName = null, bool prostheticBaseIsUnderBridge = false, bool isOnAdaptedProstheticBase = false, EBaseConfiguration baseConfiguration = EBaseConfiguration.Undefined, List<string> exportedFiles = null) {
            // A pct of 100 is passed by every caller in this file. The helper receives the
            // destination and the source handle, and the export fills in its hashes.
            var exportHelper = new ExportHelper() {
                decimatePct = pct,
                file = file,
                fileName = fileName,
                folder = folder,
                src = meshHandle,
            };
            // For internal printing, the target path is recorded before the export runs, whatever
            // the export's outcome.
            if(BalticExportViewModel.InternalPrinting(id)){
                exportedFiles?.Add(Legacy.CombinePaths(folder, fileName));
            }
            // The result pairs a handle (Item1) with a height (Item2). A null result gives height
            // 0 below and a null return value.
            var ret = await ExportStl(new[] { exportHelper }, m).WaitUntilFinishedAndGetResult();
           
            // This record is built after the export, so it reads the hash values the export left
            // in the helper.
            exportFileData?.Add(new ExportFileData() {
                    FileName = exportHelper.fileName,
                    HashSha1 = exportHelper.HashSha1,
                    HashSha256 = exportHelper.HashSha256,
                    Handle = exportHelper.src,
                    Height = ret?.Item2 ?? 0,
                    MaterialPostfix = postfix ?? string.Empty,
                    ExportTargetID = id,
                    PartType = partType,
                    PartName = partName,
                    ProstheticBaseIsUnderBridge = prostheticBaseIsUnderBridge,
                    IsOnAdaptedProstheticBase = isOnAdaptedProstheticBase,
                    BaseConfiguration = baseConfiguration
                });
            return ret?.Item1;
        }

        public static async Task WriteAdditionLibraryFilesAsync(ExportContext ctx,OrientationInfo o, List<ExportFileData> exportFileData) {
            // The load meshes are awaited before the cover meshes start, so each group's records
            // are appended to the list as a block.
            await ExportLoadMeshesAsync(ctx, o,exportFileData);
            await WriteCoverStlsAsync(ctx, o, exportFileData);
        }

        public static async Task ExportLoadMeshesAsync(ExportContext ctx, OrientationInfo o, List<ExportFileData> exportFileData) {
            var upperTM = ctx.U.TM;
            var lowerTM = ctx.L.TM;
            // The vendor ID from the teethmaster is preferred. When it is null or empty, the name
            // comes from ExtractBDLoadName and is formatted into the output file name.
            var vendorIdUpper = upperTM?.GetUpperJawVendorID();
            var vendorIdLower = lowerTM?.GetLowerJawVendorID();
            var bdLoadUpper = string.IsNullOrEmpty(vendorIdUpper) ? ExtractBDLoadName(ctx, true) : vendorIdUpper;
            var bdLoadLower = string.IsNullOrEmpty(vendorIdLower) ? ExtractBDLoadName(ctx, false) : vendorIdLower;
            var core = BalticCore.Instance;
            var upperJawFilename = upperTM?.UpperGingivaLoadFilename;
            var lowerJawFilename = lowerTM?.LowerGingivaLoadFilename;
            // The gingiva load file names only decide whether a jaw is exported. A configurable
            // load switches to its own name, and MilledGeneric or Printed clear it so that nothing
            // is exported.
            if (core.UpperBaseConfiguration.Value is EBaseConfiguration.MilledConfigurableLoad) upperJawFilename = upperTM?.UpperConfigurableGingivaLoadFilename;
            if (core.UpperBaseConfiguration.Value is EBaseConfiguration.MilledGeneric or EBaseConfiguration.Printed) {
                upperJawFilename = null;
            }
            if (core.LowerBaseConfiguration.Value is EBaseConfiguration.MilledConfigurableLoad) lowerJawFilename = lowerTM?.LowerConfigurableGingivaLoadFilename;
            if (core.LowerBaseConfiguration.Value is EBaseConfiguration.MilledGeneric or EBaseConfiguration.Printed) {
                lowerJawFilename = null;
            }
            var tasks = new List<Task>();
            // Antagonist jaws and jaws without a load file name are skipped.
            if (ctx.U.IsNotAntagonist && !string.IsNullOrEmpty(upperJawFilename)) {
                tasks.Add(ExportLoadMeshAsync(ctx, eDentalObject.Upper_MillingBlank_UMesh, Resources.GetString("BDLoadUpperJawFileName", bdLoadUpper), o.LibraryU, exportFileData));
            }

            if (ctx.L.IsNotAntagonist && !string.IsNullOrEmpty(lowerJawFilename)) {
                tasks.Add(ExportLoadMeshAsync(ctx, eDentalObject.Lower_MillingBlank_UMesh, Resources.GetString("BDLoadLowerJawFileName", bdLoadLower), o.LibraryL, exportFileData));
            }

            // Both jaws are exported at the same time and appended to the same exportFileData
            // list.
            await tasks.WhenAllNonNull();

        }

        private static async Task<eDentalObject?> ExportLoadMeshAsync(ExportContext ctx, eDentalObject mesh, string dstFilename, Matrix4x4 m, List<ExportFileData> exportFileData) {
            // Export defaultgingiva for IPS21
            var createCustomHandle = await new DispatchedParallelTaskS<eDentalObject>(t => {
                    // A new custom handle receives a copy of the milling-blank mesh, so the source
                    // mesh is not changed.
                    if (t.FailTaskIf(API.createCustomHandle(288230376151711744ul, out var gingiva), "createCustomHandle")) return;
                    if (t.FailTaskIf(API.copy((ulong)mesh, gingiva), "copy", mesh)) return;
                    if (t.FailTaskIf(API.getTotalTransform((ulong)mesh, out var totalTransform), "getTotalTransform", mesh)) return;

                    // The inverse of the source's total transform is applied to the copy before it
                    // is exported with the library orientation matrix.
                    var mInv = totalTransform.ToMatrix4x4().InvertM();
                    if (t.FailTaskIf(API.transform(gingiva, mInv.ToArray()), "transform", gingiva)) return;

                    t.SetTaskResult(gingiva.Cast());
                }, new[] { mesh }, null, null).WaitUntilFinishedAndGetResult();
            // If the dispatched task produced no handle, nothing is exported and null is returned.
            if(createCustomHandle.HasValue){
                await ExportStlAsync(Guid.Empty, createCustomHandle.Value, 100, dstFilename, m, null, ctx.DstFolder, exportFileData);
            }
            return createCustomHandle;
        }
        public static async Task WriteCoverStlsAsync(ExportContext ctx, OrientationInfo o, List<ExportFileData> exportFileData) {
            var upperTM = ctx.U.TM;
            var lowerTM = ctx.L.TM;
            var vendorIdUpper = upperTM?.GetUpperJawVendorID();
            var vendorIdLower = lowerTM?.GetLowerJawVendorID();
            var bdLoadUpper = string.IsNullOrEmpty(vendorIdUpper) ? ExtractBDLoadName(ctx, true) : vendorIdUpper;
            var bdLoadLower = string.IsNullOrEmpty(vendorIdLower) ? ExtractBDLoadName(ctx, false) : vendorIdLower;
            var tasks = new List<Task>();
            var core = BalticCore.Instance;
            // Covers are exported only for MilledLoad and MilledConfigurableLoad. The "is A or B"
            // pattern binds tighter than &&, so the antagonist check applies to both values.
            if (ctx.U.IsNotAntagonist && core.UpperBaseConfiguration.Value is EBaseConfiguration.MilledLoad or EBaseConfiguration.MilledConfigurableLoad) {
                tasks.Add(ExportCoverMeshAsync(ctx, ctx.U, o.ResultU, Resources.GetString("BDShellUpperJawFileName", bdLoadUpper), exportFileData, eDentalObject.Upper_Cover_UMesh));
            }
            if (ctx.L.IsNotAntagonist && core.LowerBaseConfiguration.Value is EBaseConfiguration.MilledLoad or EBaseConfiguration.MilledConfigurableLoad) {
                tasks.Add(ExportCoverMeshAsync(ctx, ctx.L, o.ResultL, Resources.GetString("BDShellLowerJawFileName", bdLoadLower), exportFileData, eDentalObject.Lower_Cover_UMesh));
            }
            await tasks.WhenAllNonNull();
        }
        private static async Task ExportCoverMeshAsync(ExportContext ctx, ExportJawContext jawCtx, Matrix4x4 m, string dstFilename, List<ExportFileData> exportFileData, eDentalObject mask) {
            var cam = BalticExportViewModel.GetCAM(jawCtx);
            // Without a CAM entry this defaults to not cut.
            var cutCover = cam?.CutCover ?? false;
            // Any of the three export configurations set to ToBlanks forces the cut cover.
            if (jawCtx.ExportCfg1 == BalticExportViewModel.ToBlanks) cutCover = true;
            if (jawCtx.ExportCfg2 == BalticExportViewModel.ToBlanks) cutCover = true;
            if (jawCtx.ExportCfg3 == BalticExportViewModel.ToBlanks) cutCover = true;
            // IsCoverCut has the last word: if it is false, the uncut original cover is exported
            // even when the settings above asked for the cut one.
            if (!IsCoverCut(mask)) cutCover = false;
            var handle = mask.IsUpper()
                ? (cutCover ? eDentalObject.Upper_Cover_UMesh : eDentalObject.Upper_OriginalCover_UMesh)
                : (cutCover ? eDentalObject.Lower_Cover_UMesh : eDentalObject.Lower_OriginalCover_UMesh);
            // The jaw's result orientation is used as the export matrix, and the cover is exported
            // at full resolution.
            await ExportStlAsync(Guid.Empty, handle, 100, dstFilename, m, null, ctx.DstFolder, exportFileData);
        }

        public static async Task<(Teethmaster, Teethmaster)> GetTeethmasterAsync() {
            var dataJson = DataManager.Instance.GetData(EDataManagerDataType.SelectedTeethMaster);
            // A missing or null selection leaves tmKey null, and that null is still passed to the
            // lookup.
            var selectedTeethMaster = JsonConvert.DeserializeObject<VisLib.Models.TeethMasterModel>(dataJson);
            var tmKey = selectedTeethMaster?.Key;
            var (u, l) = await Solbenor.GetTeethmasterAsync(tmKey);
            // If either jaw's teethmaster is missing, one message is shown. The legacy text is
            // used when both base configurations are unset (upper Undefined or 0, lower Undefined
            // or NoSelection), and the not-found text otherwise.
            if (u == null || l == null) {
                var core = BalticCore.Instance;
                var legacy = (core.UpperBaseConfiguration.Value == EBaseConfiguration.Undefined || core.UpperBaseConfiguration.Value == 0) &&
                             (core.LowerBaseConfiguration.Value == EBaseConfiguration.Undefined || core.LowerBaseConfiguration.Value == EBaseConfiguration.NoSelection);
                if (legacy) {
                    await MessageBox.ShowOkAsync(Resources.GetString("TeethmasterLPLLegacy_Title"), Resources.GetString("TeethmasterLPLLegacy2", tmKey), new DialogID());
                }
                else {
                    await MessageBox.ShowOkAsync(Resources.GetString("TeethmasterLPLNotFound_Title"), Resources.GetString("TeethmasterLPLNotFound2", tmKey), new DialogID());
                }
            }
            // The pair is returned even after a message, so either element can be null.
            return (u, l);
        }

        /// <summary>
        /// Returns all the project specific hash info that cannot be determined by a mesh handle, e.g. .wtd file and workflow stl files
        /// </summary>
        public static async Task<List<ExportFileData>> CollectAdditionalHashCodeInfo(ExportContext ctx) {
            var result = new List<ExportFileData>();

            // Scan for specific file extentions in the project folder
            var projectFolder = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
            if (projectFolder == null) return result;
            var selectedFiles = new List<LTSFile>();

            // Filetype, or better file extention wtd
            var wtdFiles = await GetFileListAsync(Resources.GetString("WorkTypeConfigExtension").ToLower(), projectFolder);
            if (wtdFiles != null) {
                selectedFiles.AddRange(wtdFiles);
            }

            // Filename, or better file extention stl
            var stlFiles = await GetFileListAsync(".stl", projectFolder);
            foreach (var name in Models.ExportFileListElement.DefaultNames) {
                var filename = $"{name.ToLower()}.stl";
                // The match is a lowercase substring match. For example, a default name "Model"
                // matches both "model.stl" and "UpperModel.stl", and a file that matches several
                // default names is added once for each match.
                var selectedSTLs = stlFiles.Where(o => o.Name.ToLower().Contains(filename)).ToList();
                selectedFiles.AddRange(selectedSTLs);
            }

            // Iterate trough extra files now
            foreach (var selectedFile in selectedFiles) {
                // Each file is read completely into memory, and both hashes come from the same
                // content. Only the name and the hashes are filled in, with no handle or height.
                var content = await DataStorage.ReadBinaryFileAsync(selectedFile);
                result.Add(new ExportFileData() {
                    FileName = selectedFile.Name,
                    HashSha1 = ExportFileDataBase.HashFileSha1(content),
                    HashSha256 = ExportFileDataBase.HashFileSha256(content)
                });
            }
            return result;
        }

        /// <summary>
        /// Shallow depth lists only the files directly inside the folder, not those in subfolders.
        /// </summary>
        private static Task<List<LTSFile>> GetFileListAsync(string fileExt, LTSFolder srcFolder) => srcFolder.GetFilesAsync(FolderDepth.Shallow, fileExt);
    }
}
