/*
 * Builds file names for exported dental objects and writes exported meshes and their companion
 * files into a destination folder. Naming depends on the object's index type, its jaw and the app
 * mode, and an original jaw mesh can instead take the name of the scan file copied into the
 * project folder. ExportAllMeshesAsync first resolves a target file for each item and then exports
 * each one through ExportStl. ExportStl works on a scratch copy of the mesh whenever it has to
 * transform or thin it out. The other writers produce milling info, a zipped per-jaw folder,
 * construction info and patient data. When the context has no destination folder they fall back to
 * the project folder, and most record SHA-1 and SHA-256 hashes in the caller's list.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.CAD.Export;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using static Dental.Utils.Resources;

namespace Dental.CAD.Tools;

public static partial class Tools
{
    /// <summary>
    /// Starts from the object's string form plus ".stl" and only renames objects for which
    /// ExistsInSm is true. The checks are separate ifs, so a later match overrides an earlier one.
    /// For example, in Incremental mode a Base_Mesh first gets "ExportMillingFile" and then
    /// "ExportMillingFile_Base". With overwrite set, an original jaw mesh or the vestibular mesh
    /// returns the recorded scan file's name instead.
    /// </summary>
    public static string DefaultNamingFunction(eDentalObject o, ExportContext ctx, bool overwrite)
    {
        const string UPPER = "upperjaw";
        const string LOWER = "lowerjaw";
        var fileName = o + ".stl";

        if (o.ExistsInSm())
        {
            // Only in Incremental mode is this a dash-joined tooth list: 12 numbers when the jaw's
            // Teeth value is 6, otherwise 14. In any other mode, or for an object that is neither
            // upper nor lower, it is empty, so the bridge and monoblock names then get an empty
            // segment.
            var trido = AppModeProperty.Value == Utils.Core.EAppMode.Incremental ? (o.IsUpper() ? (ctx.U.TM.InformationUpperJaw.Teeth == 6 ? "16-15-14-13-12-11-21-22-23-24-25-26" : "17-16-15-14-13-12-11-21-22-23-24-25-26-27") : (o.IsLower() ? (ctx.L.TM.InformationLowerJaw.Teeth == 6 ? "36-35-34-33-32-31-41-42-43-44-45-46" : "37-36-35-34-33-32-31-41-42-43-44-45-46-47") : string.Empty)) : string.Empty;
            var jaw = o.IsUpper() ? UPPER : (o.IsLower() ? LOWER : string.Empty);
            var projectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);

            // Base, instant base and teeth meshes share one name keyed by the jaw label rather
            // than by the tooth list.
            if (o.HasIndexType(eDentalObject.Base_Mesh) || o.HasIndexType(eDentalObject.InstantBase) || o.HasIndexType(eDentalObject.Teeth_Mesh))
            {
                fileName = Resources.GetString("ExportMillingFile", projectName, jaw);
            }

            if (o.HasIndexType(eDentalObject.BridgedTeeth_Mesh))
            {
                fileName = Resources.GetString("ExportMillingFile_Bridge", projectName, trido);
            }

            if (o.HasIndexType(eDentalObject.Monoblock_Mesh))
            {
                fileName = Resources.GetString("ExportMillingFile_Monoblock", projectName, trido);
            }

            // Incremental mode replaces the jaw-keyed base and teeth names with names keyed by the
            // tooth list.
            if (AppModeProperty.Value == Utils.Core.EAppMode.Incremental)
            {
                if (o.HasIndexType(eDentalObject.Base_Mesh) || o.HasIndexType(eDentalObject.InstantBase))
                {
                    fileName = Resources.GetString("ExportMillingFile_Base", projectName, trido);
                }

                if (o.HasIndexType(eDentalObject.Teeth_Mesh))
                {
                    fileName = Resources.GetString("ExportMillingFile_Teeth", projectName, trido);
                }
            }

            if (o.IsOriginalJawMesh())
            {
                if (overwrite)
                {
                    // The remapped value only steers ExportFileName to the upper or lower scan
                    // file entry.
                    o = o.IsUpper() ? eDentalObject.OriginalJawMeshTransformedUpperJaw : eDentalObject.OriginalJawMeshTransformedLowerJaw;
                    var savePath = ExportFileName(o, ref ctx);
                    // The stored path must contain the destination folder's path as a substring.
                    // Otherwise the result is an empty name, not a fallback name.
                    return string.IsNullOrEmpty(savePath) || savePath.Contains(ctx.DstFolder.Path) == false
                        ? string.Empty
                        : savePath.GetFileName();
                }
                else
                {
                    fileName = Resources.GetString("ExportTransformedFile", projectName, jaw);
                }
            }

            // Vestibular is matched by equality, not by index type, and has no jaw segment in its
            // name.
            if (o == eDentalObject.OriginalJawMeshVestibular)
            {
                if (overwrite)
                {
                    var savePath = ExportFileName(o, ref ctx);
                    return string.IsNullOrEmpty(savePath) || savePath.Contains(ctx.DstFolder.Path) == false
                        ? string.Empty
                        : savePath.GetFileName();
                }
                else
                {
                    fileName = Resources.GetString("ExportVestibularFile", projectName);
                }
            }
        }

        return fileName;
    }

    /// <summary>
    /// Full path of the scan file the jaw was loaded from, as copied into the project folder; an
    /// empty string when none is recorded.
    /// </summary>
    private static string ExportFileName(eDentalObject o, ref ExportContext ctx)
    {
        // The vestibular object is tested first. Every other object that is not upper resolves to
        // the lower-jaw scan entry.
        var name = DataManager.Instance.GetData(o == eDentalObject.OriginalJawMeshVestibular ? EDataManagerDataType.ScanFile_Vestibular
            : o.IsUpper() ? EDataManagerDataType.ScanFile_UpperJaw : EDataManagerDataType.ScanFile_LowerJaw);
        return string.IsNullOrEmpty(name) || DataStorage.ProjectFolder.Value is null
            ? string.Empty
            : Legacy.CombinePaths(DataStorage.ProjectFolder.Value, name);
    }

    /// <summary>
    /// Returns true at the first source matching the flag whose generated name already exists under
    /// path. Names are built with overwrite false, so they match what a non-overwriting export
    /// would produce.
    /// </summary>
    private static async Task<bool> CheckIfFilesExistAsync(IEnumerable<eDentalObject> srcs, eDentalObject filter, ExportContext ctx, ExportJawContext jawCtx, string path)
    {
        bool fileExists = false;

        foreach (var src in srcs.Where(s => s.HasFlag(filter)))
        {
            var fullName = Legacy.CombinePaths(path, jawCtx.NF(src, ctx, false));
            var f = await LTSFile.TryGetFileFromPathAsync(fullName);
            if (f is not null)
            {
                fileExists = true;
                break;
            }
        }

        return fileExists;
    }

    public static async Task<bool> CheckIfFilesExistAsync(IEnumerable<eDentalObject> srcs, ExportContext ctx, LTSFolder? folder = null)
    {
        string path = folder is null ? DataStorage.ProjectFolder.Value.Path : folder.Path;
        // Materialises the sequence once, because it is enumerated again for each jaw.
        var localSrcs = srcs as eDentalObject[] ?? srcs.ToArray();

        // && binds tighter than ||, so antagonist jaws are skipped, and the lower jaw is only
        // checked when no upper file was found.
        var exists = ctx.U.IsNotAntagonist && await CheckIfFilesExistAsync(localSrcs, eDentalObject.Upper, ctx, ctx.U, path)
                     || ctx.L.IsNotAntagonist && await CheckIfFilesExistAsync(localSrcs, eDentalObject.Lower, ctx, ctx.L, path);

        return exists;
    }

    /// <summary>
    /// Deletes previously exported files, matched by their name suffixes, from the
    /// destination folder (the project folder if none is given).
    /// </summary>
    public static async Task<bool> CleanUpExportFolderAsync(LTSFolder? destinationFolder)
    {
        var ret = true;
        // These are substrings, not true extensions. They match anywhere in the name, ignoring
        // case, so "Case_CAD.STL" is removed through "_cad.stl".
        List<string> exportedFileExtension =
        [
            "-load.stl",
            "-cover.stl",
            "_cad.stl",
            "_cad.hdpp",
        ];

        destinationFolder ??= DataStorage.ProjectFolder.Value;
        try
        {
            var files = await destinationFolder.GetFilesAsync();
            // A null listing deletes nothing and the method still returns true.
            var remove = files?.Where(f => exportedFileExtension.Any(e => f.Name.Contains(e, StringComparison.InvariantCultureIgnoreCase)));
            if (remove is not null)
            {
                foreach (var item in remove)
                {
                    await item.DeleteAsync();
                }
            }
        }
        catch (Exception ex)
        {
            // A failure while listing or deleting stops the loop there. Files already deleted stay
            // deleted, and false is returned.
            ret = false;
            RunningLog.Instance.LogException(ex);
        }

        return ret;
    }

    /// <summary>
    /// Exports only sources for which ExistsInSm is true. If none remain, the task completes at
    /// once with a null result. Each batch entry uses i to reach its own helper in filter, and on
    /// success its result pairs the object with the exported geometry's Z range.
    /// </summary>
    public static DispatchedParallelTaskC<Tuple<eDentalObject, float>?> ExportStl(ExportHelper[] srcs, Matrix4x4 transformantion)
    {
        var filter = srcs.Where(src => src.src.ExistsInSm()).ToArray();

        if (filter.Length == 0)
        {
            return DispatchedParallelTaskC<Tuple<eDentalObject, float>?>.GetCompletedTask(null);
        }

        return AllDispatchedParallelTasks.BatchAsync(filter.Select(src => src.src), async (DispatchedParallelTaskC<Tuple<eDentalObject, float>?> t, eDentalObject src, int i) =>
        {
            var transform = transformantion != Matrix4x4.Identity;
            var compress = filter[i].decimatePct < 100f;
            // A copy is needed when the matrix is not the identity or decimatePct is below 100.
            // This keeps the source mesh itself unchanged.
            var copyRequired = transform || compress;

            MeshData? packed = null;

            // The || chain stops at the first step whose FailTaskIf call returns true. The
            // thin-out ratio is decimatePct / 100, so 40 becomes 0.4. The copy is destroyed as the
            // chain's last step, after its mesh has been read.
            if (copyRequired &&
                (t.FailTaskIf(API.createCustomHandle((ulong)eDentalObject.False, out ulong copy), nameof(API.createCustomHandle)) ||
                 t.FailTaskIf(API.copy((ulong)src, copy), nameof(API.copy), src) ||
                 (transform && t.FailTaskIf(API.transform(copy, transformantion.ToArray()), nameof(API.transform), copy)) ||
                 (compress && t.FailTaskIf(API.thinoutMesh(copy, filter[i].decimatePct / 100f), nameof(API.thinoutMesh), copy)) ||
                 t.FailTaskIf(API.getMesh(copy, out packed), nameof(API.getMesh), copy) ||
                 t.FailTaskIf(API.getMeshCounts(copy, out uint vertices, out uint faces), nameof(API.getMeshCounts), copy) ||
                 t.SafeDestroyObject(copy.Cast())))
            {
                return false;
            }

            // Without a copy, the mesh is read straight from the source handle.
            if (!copyRequired && t.FailTaskIf(API.getMesh((ulong)src, out packed), nameof(API.getMesh), src))
            {
                return false;
            }

            // Counts come from the source, so ResultVertices holds the pre-thinning vertex count
            // even when a thinned copy was exported.
            if (t.FailTaskIf(API.getMeshCounts((ulong)src, out uint vertices1, out _), nameof(API.getMeshCounts), src))
            {
                return false;
            }

            if (null == packed)
            {
                t.FailTask(new NullReferenceException(nameof(packed)));
                return false;
            }

            Geometry geo = packed.AsGeometry();
            await filter[i].ExportAsync(geo);
            filter[i].ResultVertices = vertices1;
            t.SetTaskResult(new Tuple<eDentalObject, float>(src, geo.GetZRange()));
            return true;
        });
    }

    /// <summary>
    /// Runs two passes. The first gives every item a target file: with no destination folder it
    /// opens the existing file at FilePath, otherwise it creates or replaces SaveFileNameLogic in
    /// the folder. Any exception leaves the target null. Items left without a file are removed and
    /// get no itemCompleted call.
    /// </summary>
    public static async Task ExportAllMeshesAsync(IEnumerable<ExportFileListElement> items, LTSFolder? destinationFolder, Action<bool, ExportHelper> itemCompleted)
    {
        var savingLocations = await GetSavingLocationsAsync(items, destinationFolder);

        foreach (var savingLocation in savingLocations)
        {
            var item = savingLocation.File;

            LTSFile? file = null;

            if (destinationFolder is null)
            {
                try
                {
                    file = await LTSFile.GetFileFromPathAsync(savingLocation.File.FilePath);
                }
                catch
                {
                    file = null;
                }
            }
            else
            {
                try
                {
                    file = await destinationFolder.CreateFileAsync(savingLocation.File.SaveFileNameLogic, CreationCollisionOption.ReplaceExisting);
                }
                catch
                {
                    file = null;
                }
            }

            item.FileDestination = file;
        }

        savingLocations.RemoveAll(savingLocation => savingLocation.File.FileDestination is null);

        foreach (var savingLocation in savingLocations)
        {
            var item = savingLocation.File;
            var helper = new ExportHelper
            {
                decimatePct = item.DecimationValue.Value,
                file = item.FileDestination!,
                fileName = savingLocation.File.SaveFileNameLogic,
                folder = savingLocation.Folder,
                src = item.ObjectHandle,
            };

            // Items are exported one at a time with the identity matrix, so only decimation can
            // trigger a copy. Success is reported as a non-null result.
            var result = await ExportStl([helper], Matrix4x4.Identity).WaitUntilFinishedAndGetResult();
            itemCompleted(result is not null, helper);
        }
    }

    public static async Task WriteHdppFile(ExportContext ctx, OrientationInfo o, List<ExportFileData> exportFileData)
    {
        var HYPERDENT_UPPER_INFO = Guid.Parse(@"DFC68149-444F-4731-B57B-BC2C7BD47AF2");
        var HYPERDENT_LOWER_INFO = Guid.Parse(@"EE31D40F-DC44-4CB1-BA6F-F5F420B12977");
        var HYPERDENT_BOTHJAW_INFO = Guid.Parse(@"45146E13-5690-4711-A863-0196A5DF5D90");
        // Keeps entries with an empty target ID or one of the three named IDs. This list only
        // decides which jaws qualify, while the writer below receives the full list.
        var filtered = exportFileData.Where(f => (f.ExportTargetID == Guid.Empty || f.ExportTargetID == HYPERDENT_UPPER_INFO || f.ExportTargetID == HYPERDENT_LOWER_INFO) || f.ExportTargetID == HYPERDENT_BOTHJAW_INFO).ToList();
        var exportU = filtered.Any(f => f.Handle.IsUpper());
        var exportL = filtered.Any(f => f.Handle.IsLower());

        // A jaw qualifies only if it is not an antagonist, ExportCfg2 and ExportCfg3 are empty and
        // ExportCfg1 is not ToSkip.
        if (ctx.U.IsNotAntagonist)
        {
            exportU &= ctx.U.ExportCfg2 == Guid.Empty;
            exportU &= ctx.U.ExportCfg3 == Guid.Empty;
            exportU &= ctx.U.ExportCfg1 != BalticExportViewModel.ToSkip;
        }
        else
        {
            exportU = false;
        }

        if (ctx.L.IsNotAntagonist)
        {
            exportL &= ctx.L.ExportCfg2 == Guid.Empty;
            exportL &= ctx.L.ExportCfg3 == Guid.Empty;
            exportL &= ctx.L.ExportCfg1 != BalticExportViewModel.ToSkip;
        }
        else
        {
            exportL = false;
        }

        if (exportU)
        {
            // An empty denture system skips the jaw silently.
            string upperSystem = GetDentureSystem(ctx, true);
            if (!string.IsNullOrEmpty(upperSystem))
            {
                await WriteHyperDentMillingInfo(ctx, true, upperSystem, o.ResultU, exportFileData);
            }
        }

        if (exportL)
        {
            string lowerSystem = GetDentureSystem(ctx, false);
            if (!string.IsNullOrEmpty(lowerSystem))
            {
                await WriteHyperDentMillingInfo(ctx, false, lowerSystem, o.ResultL, exportFileData);
            }
        }
    }

    /// <summary>
    /// Returns empty for an antagonist or when no jaw file name is set. Otherwise it returns the
    /// jaw vendor ID from the Teethmaster, falling back to the jaw file name without extension, so
    /// "ABC.xml" gives "ABC".
    /// </summary>
    public static string GetDentureSystem(ExportContext ctx, bool upper)
    {
        bool isAntagonist = upper ? !ctx.U.IsNotAntagonist : !ctx.L.IsNotAntagonist;
        string jawFileName = upper ? ctx.U.TM.UpperJawFilename : ctx.L.TM.LowerJawFilename;
        if (!isAntagonist && !string.IsNullOrEmpty(jawFileName))
        {
            Teethmaster? tm = upper ? ctx.U.TM : ctx.L.TM;
            string? jawVendorID = upper ? tm?.GetUpperJawVendorID() : tm?.GetLowerJawVendorID();
            if (string.IsNullOrEmpty(jawVendorID))
            {
                jawVendorID = jawFileName.GetFileNameWithoutExtension();
            }
            return jawVendorID;
        }
        return string.Empty;
    }

    /// <summary>
    /// Copies this jaw's exported files from exportFolder into a subfolder named after the project
    /// and jaw label. Vestibular plane entries and files not found are skipped. Only copied entries
    /// with a target ID are passed to the XML writer.
    /// </summary>
    private static async Task CreateWorkNCDentalFolderContent(bool isUpperJaw, ExportContext ctx, LTSFolder zipFolder, LTSFolder exportFolder, List<ExportFileData> exportFileData)
    {
        string system = GetDentureSystem(ctx, isUpperJaw);
        if (string.IsNullOrEmpty(system))
            return;

        string projName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
        LTSFolder outputFolder = await zipFolder.CreateFolderAsync($"{projName}-{(isUpperJaw ? Resources.GetString("UpperJawFileNaming") : Resources.GetString("LowerJawFileNaming"))}");

        List<ExportFileData> filtered = new();
        foreach (var export in exportFileData)
        {
            if (export.Handle.HasIndexType(eDentalObject.VestibularPlane))
            {
                continue;
            }

            if ((export.Handle.IsUpper() && isUpperJaw) || (export.Handle.IsLower() && !isUpperJaw))
            {
                LTSFile? data = await exportFolder.TryGetFileAsync(export.FileName);
                if (data is null)
                {
                    continue;
                }
                await data.CopyAsync(outputFolder);

                if (export.ExportTargetID != Guid.Empty)
                {
                    filtered.Add(export);
                }
            }
        }

        await SaveCAMExportXMLFile(ctx, outputFolder, isUpperJaw, system, filtered);
    }

    public static async Task WriteWorkNCDentalFile(ExportContext ctx, List<ExportFileData> exportFileData)
    {
        var POLYDENTIA_INFO = Guid.Parse(@"882FE785-C253-436C-BE95-1405669AC23A");

        // A jaw is included only when at least one entry for it carries POLYDENTIA_INFO.
        bool exportU = exportFileData.Any(f => f.ExportTargetID == POLYDENTIA_INFO && f.Handle.IsUpper());
        bool exportL = exportFileData.Any(f => f.ExportTargetID == POLYDENTIA_INFO && f.Handle.IsLower());

        if (!exportU && !exportL)
            return;

        LTSFolder exportFolder = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
        LTSFolder tempFolder = await DataStorage.TemporaryFolder.GetLTSAsync();
        // A dashless GUID gives the staging folder a unique name inside the temporary folder, so
        // parallel runs do not collide.
        var uniqueFolderName = Guid.NewGuid().ToString().Replace("-", "");
        LTSFolder zipFolder = await tempFolder.CreateFolderAsync(uniqueFolderName);

        // Keeps entries with an empty target ID too, so plain exported files are also copied into
        // each jaw folder.
        List<ExportFileData> filtered = exportFileData.Where(f => f.ExportTargetID == Guid.Empty || f.ExportTargetID == POLYDENTIA_INFO).ToList();

        try
        {
            if (exportU)
            {
                await CreateWorkNCDentalFolderContent(true, ctx, zipFolder, exportFolder, filtered);
            }

            if (exportL)
            {
                await CreateWorkNCDentalFolderContent(false, ctx, zipFolder, exportFolder, filtered);
            }            

            // The archive is written into the export folder, named after the project, with a
            // backslash-joined path.
            await zipFolder.ZipAsync($"{exportFolder.Path}\\{DataManager.Instance.GetData(EDataManagerDataType.ProjectName)}-workncdental.zip");
        }
        catch (Exception e)
        {
            // Failures are only logged, so callers see a completed task either way.
            RunningLog.Instance.WriteLine($"The workncdental export failed! {nameof(WriteWorkNCDentalFile)} {e}");
        }
        finally
        {
            if (zipFolder != null)
            {
                // The staging folder is deleted whether or not zipping succeeded.
                await tempFolder.DeleteFolderAsync(uniqueFolderName);
            }
        }
    }

    public static async Task WriteCAMInfoFile(ExportContext ctx, OrientationInfo o, List<ExportFileData> exportedFiles, List<ExportFileData> additionalSecuredFiles)
    {
        // Project name and exported files are set before the info is generated. The file is then
        // written to the destination folder, or to the project folder when none is set.
        var ci = new ConstructionInfoManager();
        ci.ProjectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
        ci.ExportedFiles = exportedFiles;

        await ci.GenerateConstructionInfoFile(ctx, o, additionalSecuredFiles);
        LTSFolder dst = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
        await ci.WriteConstructionInfoFileAsync(dst);
    }

    public static async Task WriteConstructionInfoFileScanner(LTSFolder destinationFolder, List<ExportFileListElement> files)
    {
        // The scanner writes the file for a plain list of exported scans (see Tools.ExportOrientation).
        await WriteConstructionInfoFile(destinationFolder, files);
    }

    /// <summary>
    /// Fills one XML object with restorations and teeth, both using transform, plus part data and a
    /// colour property. It serialises that object into the destination or project folder. The hash
    /// entry is added only when a file came back, and it is skipped when exportFileData is null.
    /// </summary>
    public static async Task WriteHyperDentMillingInfo(ExportContext ctx, bool upper, string dentureSystem, Matrix4x4 transform, List<ExportFileData> exportFileData)
    {
        HyperDentXmlInfo hdppInfo = new HyperDentXmlInfo();

        string projectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
        // A missing project name is logged, and no file is written.
        if(string.IsNullOrWhiteSpace(projectName))
        {
            RunningLog.Instance.WriteLine("Project name is not defined, the hdpp export can not be performed!");
            return;
        }
        hdppInfo.AddRestauration(await GetRestaurationForHDPP(ctx, upper, transform));
        // fill teeth
        List<XMLHDTooth> teeth = await GetTeethAsync(upper, transform);
        hdppInfo.Teeth.AddRange(teeth);

        // partdata: material & system
        hdppInfo.Partdata = getPartDataInfo(dentureSystem, ctx, upper);

        // user properties
        XMLProptery colorProperty = getPropertyColor(ctx, upper);
        hdppInfo.Userproperties.Add(colorProperty);

        // The name is built from the jaw, the project name and the "HDPP" tag.
        string filename = GetFileNameForExportXML(upper, projectName, "HDPP", ctx);

        var folder = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
        var file = await folder.SerializeXMLData(filename, hdppInfo);

        if (file is not null)
        {
            var (h1, h256) = await DataStorage.HashFileSha1Sha256Async(file);
            exportFileData?.Add(new ExportFileData { FileName = filename, HashSha1 = h1, HashSha256 = h256 });
        }
    }

    /// <summary>
    /// Writes the patient text into the destination folder, then reads the file back so its SHA-1
    /// and SHA-256 hashes can be appended to exportFiles.
    /// </summary>
    public static async Task WritePatientDataInfo(ExportContext ctx, List<ExportFileData> exportFiles)
    {        
        string projectname = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
        string filename = GetFileNamePatienData(projectname);

        LTSFolder dst = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
        string fileInformation = await GetInformationOfPatientData(ctx);
        await DataStorage.WriteFileAsync(dst, filename, fileInformation);

        LTSFile sampleFile = await dst.GetFileAsync(filename);

        if (dst is not null)
        {
            var (h1, h256) = await DataStorage.HashFileSha1Sha256Async(sampleFile);
            exportFiles?.Add(new ExportFileData { FileName = filename, HashSha1 = h1, HashSha256 = h256 });
        }
    }
}
