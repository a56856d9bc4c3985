/*
 * Gathers the side data of one printable part from a set of sibling files and returns it as a
 * single tuple. When a balancing mass is given, the file set is skipped and fixed placeholder data
 * built around a derived volume is returned. Otherwise each file is sorted by its name suffix.
 * Info files that refer to the part are parsed through the shared info cache into a CacheData that
 * is merged into the result. A newer preview image, a newer precomputed file and a printed marker
 * each fill their own result value. A final fallback makes sure the construction info carries an
 * indication other than Default.
 */
using FenneMex;
using Dental.CAD;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.XMLUtils.ConstructionInfo;
using OxyPlot;
using OxyPlot.Legends;
using OxyPlot.Series;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WinRT.Interop;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using Dental.VisLib;
using Dental.VisLibPP;
using Windows.Storage;
using Microsoft.UI.Dispatching;


namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioItem : TileItem,
    Dental.Utils.MVVM.SearchHost.IDirectSearchable,
    IPrintStudioChecked
{
    /// <summary>
    /// Reads the side files of a source part among the given files: its construction, model or
    /// surgical-guide info, its preview image, precomputed data and printed marker. Image and
    /// precomputed files older than sourceTime (by default the source's own time) are ignored.
    /// </summary>
    public static async Task<(
        List<int> toothNumbers,
        bool hasScanConstructionData,
        bool preclinical,
        string imageFile,
        CacheData cacheConstructionInfo,
        CacheData cachePrecomputedInfo
    )> LoadSideInfoAsync(LTSFile source, IReadOnlyList<LTSFile> files, string fileName, DateTimeOffset? sourceTime = null, float? balancingMass = null)
    {
        // Image and precomputed files count only if their time is at or after this value, so
        // leaving the argument out compares them against the source file's own time.
        sourceTime ??= source.UtcDateTime;
        // Stays null unless a matching info file or a precomputed file supplies tooth numbers, and
        // the tuple returns it as is.
        List<int> toothNumbers = null;

        bool hasScanFile = false;
        bool preclinical = false;
        string imageFile = null;

        var PRINTED_EXTENSION = Constants.PRINTED_EXTENSION;
        var PRECOMPUTED_EXTENSION = Constants.PRECOMPUTED_EXTENSION;
        var CONSTRUCTION_INFO_FILEEXTENSION = Constants.CONSTRUCTION_INFO_FILEEXTENSION;
        var MODEL_INFO_FILEEXTENSION = Constants.MODEL_INFO_FILEEXTENSION;
        var SURGICAL_GUIDE_INFO_FILEEXTENSION = Constants.SURGICAL_GUIDE_INFO_FILEEXTENSION;

        // Created up front so every matching info file can be merged into it, while the
        // precomputed result stays null until such a file is read.
        var cacheConstructionInfo = new CacheData();
        CacheData cachePrecomputedInfo = null;

        // With a balancing mass no file is read, and both caches are separate instances holding
        // the same values.
        if (balancingMass.HasValue)
        {
            // Volume is linear in the mass; for example a mass of 0.097 gives 0.097 / 0.00097 =
            // 100, minus 56.548668 = 43.451332.
            float volume = balancingMass.Value / 0.00097f - 56.548668f;
            return (
                new List<int>() { 11 },
                true,
                false, //preclinical
                null, //imageFile
                new CacheData()
                {
                    Indication = nameof(EIndication.Default),
                    CI_M = Matrix4x4.Identity,
                    M = Matrix4x4.Identity,
                    MultiTeeth = false,
                    V = Vector3.UnitZ,
                    Material = null,
                    ToothColor = null,
                    Volume = volume
                },
                new CacheData()
                {
                    Indication = nameof(EIndication.Default),
                    CI_M = Matrix4x4.Identity,
                    M = Matrix4x4.Identity,
                    MultiTeeth = false,
                    V = Vector3.UnitZ,
                    Material = null,
                    ToothColor = null,
                    Volume = volume
                }
            );
        }

        // Each file goes to the first suffix branch it fits, with info extensions tested first.
        // Matching uses EndsWith, so any name ending in fileName plus the extension qualifies.
        // When several image or precomputed files qualify, the last one in list order wins.
        foreach (var file in files)
        {
            string name = file.Name;

            if (
                name.EndsWith(CONSTRUCTION_INFO_FILEEXTENSION, StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(MODEL_INFO_FILEEXTENSION, StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(SURGICAL_GUIDE_INFO_FILEEXTENSION, StringComparison.OrdinalIgnoreCase)
            )
            {
                var psc = PrintStudioCore.Instance;
                // Info files the cache can't provide are skipped, not treated as an error.
                var ci = await psc.CICache.GetAsync(file);
                if (ci == null) continue;

                bool scanFileMatch = false;

                // This first pass only decides whether the info file concerns fileName at all. A
                // construction file counts if it matches the name, if the name is one of the info
                // file's scan files, or if one of its teeth is a "scan" reconstruction that points
                // at that name.
                foreach (var ciFile in ci.ConstructionFile)
                {
                    //is ci file a scan file
                    bool isScanItem = ci.ScanFiles.Any(scan => scan.FileName == fileName);
                    bool isScanTooth = ci.Teeth
                        .Where(x => ciFile.ToothNumbers.Contains(x.ToothNumber))
                        .ToArray()
                        .Any(x => x.ReconstructionType == "scan" && x.ToothScanFileName == fileName);

                    if (!ciFile.MatchFile(fileName) && !isScanItem && !isScanTooth) continue;
                    scanFileMatch = true;
                    break;
                }
                if (!scanFileMatch) continue;

                // A fresh item per info file keeps values from one info file out of the next until
                // Merge combines them.
                var item = new CacheData();

                foreach (var ciFile in ci.ConstructionFile)
                {
                    //is ci file a scan file
                    bool isScanFile = ci.ScanFiles.Any(scan => scan.FileName == fileName);
                    var fileTeeth = ci.Teeth
                        .Where(x => ciFile.ToothNumbers.Contains(x.ToothNumber))
                        .ToArray();
                    isScanFile |= fileTeeth
                        .Any(x => x.ReconstructionType == "scan" && x.ToothScanFileName == fileName);
                    hasScanFile |= isScanFile;

                    // hasScanFile carries over between construction files and between info files
                    // for the result; the match, as in the loop above, takes only this info file
                    // and construction file.
                    bool currentScanFileMatch = ciFile.MatchFile(fileName) | isScanFile;
                    if (!currentScanFileMatch) continue;

                    // Set without checking for an earlier value, so a later matching info file
                    // replaces tooth numbers from an earlier one or from a precomputed file.
                    toothNumbers = ciFile.ToothNumbers;

                    // Material and colour are set only when validation returns a non-empty name.
                    // ToothColor takes the first colour found among the file's teeth and falls
                    // back to the material when there is none.
                    var mat = psc.ValidateMaterial(ciFile.Material);
                    if (!string.IsNullOrEmpty(mat))
                    {
                        item.Material = mat ?? item.Material;
                        item.ToothColor = fileTeeth.Select(t => t.ToothColor).FirstOrDefault() ?? item.Material;
                    }
                    // Both matrices come from the same Z rotation and keep their previous value
                    // when there is none. The inverse of CI_M, or of identity when it is null,
                    // later maps the tooth axis into the part's frame.
                    item.M = ciFile.ZRotationMatrix?.Matrix ?? item.M;
                    item.CI_M = ciFile.ZRotationMatrix?.Matrix ?? item.CI_M;
                    Matrix4x4 invTransformation = item.CI_M ?? Matrix4x4.Identity;
                    invTransformation = invTransformation.InvertM();

                    string[] skipIDs = ["WaxupPontic"];

                    // Waxup pontic teeth are left out of the axis average, unless every tooth of
                    // the file is one, in which case all of them are used.
                    var activeTeeth = fileTeeth.Where(t => !skipIDs.Contains(t.ReconstructionType)).ToArray();
                    if (activeTeeth.Length == 0) activeTeeth = fileTeeth.ToArray();

                    // The prosthetic-base axis is preferred, and the plain tooth axis is used only
                    // when no active tooth has one.
                    var V = activeTeeth
                        .Select(t => t.AxisProstheticBase)
                        .Where(a => a != null)
                        .Select(a => new Vector3((float)a.X, (float)a.Y, (float)a.Z))
                        .ToArray();
                    if (V == null || V.Length == 0)
                        V = activeTeeth
                            .Select(t => t.ToothAxis)
                            .Where(a => a != null)
                            .Select(a => new Vector3((float)a.X, (float)a.Y, (float)a.Z))
                            .ToArray();

                    // The axes are averaged, not normalized, then rotated by the inverse matrix
                    // with TransformNormal, which ignores translation. For example, axes (0,0,1)
                    // and (0,1,0) average to (0,0.5,0.5). With no axes, V keeps its previous
                    // value.
                    item.V = !(V == null || V.Length == 0)
                        ? Vector3.TransformNormal(V.Aggregate(Vector3.Zero, (a, b) => (a + b)) / V.Length, invTransformation)
                        : item.V;

                    // Clearing first means the margin lists hold only the points built from this
                    // construction file.
                    item.PreparationLine.Clear();
                    item.PreparationLineEx.Clear();

                    item.ToothNumbers.Clear();
                    item.ToothNumbers.AddRange(toothNumbers);

                    //Vector4 =>  Position  +  W ToothNumber
                    var preparationLineEx = fileTeeth
                        .Select(t => new
                        {
                            Margins = t.Margin,
                            ToothNumber = t.ToothNumber
                        })
                        .Where(t => t.Margins != null && t.Margins.Any())
                        .SelectMany(t =>
                        {
                            List<Vector4> v = t.Margins.Select(pt => new Vector4(
                                                pt.X,
                                                pt.Y,
                                                pt.Z,
                                                (float)t.ToothNumber)).ToList();

                            if (v.Any()) v.Add(v[0]);

                            return v;
                        })
                        .ToList();

                    if (preparationLineEx != null && preparationLineEx.Any())
                    {
                        item.PreparationLineEx.AddRange(preparationLineEx);
                    }

                    // Pocket margins are added to the same extended list as the plain margins, so
                    // a reader can tell teeth apart only through W.
                    var preparationLinePoints = fileTeeth
                        .Select(t => new
                        {
                            Margins = t.ProstheticBasePocketMargin,
                            ToothNumber = t.ToothNumber
                        })
                        .Where(t => t.Margins != null && t.Margins.Any())
                        .SelectMany(t =>
                        {
                            var v = t.Margins.Select(pt => new Vector4(
                                                (float)pt.X,
                                                (float)pt.Y,
                                                (float)pt.Z,
                                                (float)t.ToothNumber)).ToList();

                            if (v.Any()) v.Add(v[0]);

                            return v;
                        })
                        .ToList();

                    if (preparationLinePoints != null && preparationLinePoints.Any())
                    {
                        item.PreparationLineEx.AddRange(preparationLinePoints);
                    }

                    // Emergence-profile points go into PreparationLine as XYZ only, so their tooth
                    // number is dropped.
                    var preparationLine = fileTeeth
                        .Select(t => new
                        {
                            Margins = t.MarginEmergenceProfile,
                            ToothNumber = t.ToothNumber
                        })
                        .Where(t => t.Margins != null && t.Margins.Any())
                        .SelectMany(t =>
                        {
                            var v = t.Margins.Select(pt => new Vector4(
                                                pt.X,
                                                pt.Y,
                                                pt.Z,
                                                (float)t.ToothNumber)).ToList();

                            if (v.Any()) v.Add(v[0]);

                            return v;
                        })
                        .ToList();

                    if (preparationLine != null && preparationLine.Any())
                    {
                        item.PreparationLine.AddRange(preparationLine.Select(p => p.XYZ()));
                    }

                    // Stays true when no tooth has a screw-on-top margin, and in that case the
                    // implant-geometry margins below are used.
                    bool _screwAccessChannel = true;

                    var screwChannel = fileTeeth
                        .Select(t => new
                        {
                            Margins = t.MarginScrewOnTop,
                            ToothNumber = t.ToothNumber
                        })
                        .Where(t => t.Margins != null && t.Margins.Any())
                        .SelectMany(t =>
                        {
                            var v = t.Margins.Select(pt => new Vector4(
                                                pt.X,
                                                pt.Y,
                                                pt.Z,
                                                (float)t.ToothNumber)).ToList();

                            if (v.Any()) v.Add(v[0]);

                            return v;
                        })
                        .ToList();

                    if (screwChannel != null && screwChannel.Any())
                    {
                        // Groups are keyed by tooth number. Since every loop is closed with one
                        // extra point, a tooth with three distinct points makes a group of four
                        // and sets the flag. Only when every tooth has more points are the
                        // screw-on-top loops kept in the extended line.
                        _screwAccessChannel = screwChannel
                            .GroupBy(t => t.W)
                            .Any(x => x.Count() <= 4);

                        if (!_screwAccessChannel) item.PreparationLineEx.AddRange(screwChannel);
                    }

                    if (_screwAccessChannel)
                    {
                        // Used in place of the screw-on-top loops. These implant-geometry margins
                        // are closed per tooth and tagged the same way.
                        var aimLine = fileTeeth
                            .Select(t => new
                            {
                                Margins = t.MarginScrewOnImplantGeometry,
                                ToothNumber = t.ToothNumber
                            })
                            .Where(t => t.Margins != null && t.Margins.Any())
                            .SelectMany(t =>
                            {
                                var v = t.Margins.Select(pt => new Vector4(
                                                    (float)pt.X,
                                                    (float)pt.Y,
                                                    (float)pt.Z,
                                                    (float)t.ToothNumber)).ToList();

                                if (v.Any()) v.Add(v[0]);

                                return v;
                            })
                            .ToList();

                        if (aimLine != null && aimLine.Any())
                        {
                            item.PreparationLineEx.AddRange(aimLine);
                        }

                        aimLine = null;
                    }

                    string partType = ciFile.PartType;
                    // Reconstruction types are ordered by tooth number so the indication mapping
                    // sees them in a fixed order whatever order Teeth has.
                    var indications = fileTeeth
                        .OrderBy(t => t.ToothNumber)
                        .Select(t => t.ReconstructionType)
                        .ToArray();

                    bool? modelWallMicroPrecise = null;
                    // Takes the first ModelWallThickness parameter found across all teeth of the
                    // file, compared case-insensitively.
                    var modelWallThicknessParameter = fileTeeth
                        .SelectMany(t => t.Parameters.Where(p =>
                            string.Equals(p.ShortName, "ModelWallThickness", StringComparison.OrdinalIgnoreCase)))
                        .FirstOrDefault();

                    // The flag stays null when the parameter is missing or has no value. Otherwise
                    // it is true only for a thickness below 0.000001, in effect zero.
                    if (modelWallThicknessParameter != null && modelWallThicknessParameter.Value.HasValue)
                    {
                        modelWallMicroPrecise = modelWallThicknessParameter.Value.Value < 0.000001;
                    }

                    // Multiple teeth are flagged only when there is more than one tooth and the
                    // core's Rectangular setting is off.
                    item.MultiTeeth = toothNumbers.Count > 1 && !PrintStudioCore.Instance.Rectangular.Value;
                    // The last two flags passed are "more than one tooth" and "twelve or more
                    // teeth". The multi-tooth flag here ignores the Rectangular setting.
                    item.Indication = MapToIndication(
                        partType,
                        indications,
                        fileName,
                        toothNumbers.Count > 1,
                        modelWallMicroPrecise,
                        toothNumbers.Count >= 12).ToString();
                    // Only the first construction file that matches feeds the item, and any later
                    // ones in the same info file are ignored.
                    break;
                }

                // Merging happens once for each info file that passed the first check, even when
                // the item picked up no values.
                cacheConstructionInfo.Merge(item);

                psc = null;
                ci = null;
                item = null;
            }
            else if (name.EndsWith($"{fileName}.png", StringComparison.OrdinalIgnoreCase))
            {
                // An image older than sourceTime is ignored, and a later qualifying image replaces
                // an earlier one.
                if (file.UtcDateTime >= sourceTime)
                {
                    imageFile = file.Path;
                }
            }
            else if (name.EndsWith($"{fileName}{PRECOMPUTED_EXTENSION}", StringComparison.OrdinalIgnoreCase))
            {
                if (file.UtcDateTime >= sourceTime)
                {
                    // The precomputed data is returned as read. Its tooth numbers are used only
                    // when no info file has supplied any by this point in the loop.
                    var itemB = await ReadPrecomputedFileAsync(file);
                    cachePrecomputedInfo = itemB;

                    if (toothNumbers == null && itemB.ToothNumbers.Any())
                    {
                        toothNumbers = itemB.ToothNumbers;
                    }
                }
            }
            else if (name.EndsWith($"{fileName}{PRINTED_EXTENSION}", StringComparison.OrdinalIgnoreCase))
            {
                // The printed marker sets the flag regardless of its time.
                preclinical = true;
            }
        }

        // When the merged indication still reads as Default, it is recomputed from the file name
        // alone with no part type and no reconstruction types.
        if (cacheConstructionInfo.Indication.AsEnum<EIndication>().GetValueOrDefault() == EIndication.Default)
        {
            cacheConstructionInfo.Indication = MapToIndication(string.Empty, [], fileName).ToString();
        }

        // hasScanFile is true if any construction file of any cached info file listed fileName as
        // a scan, even one that belongs to a different part.
        return (
            toothNumbers,
            hasScanFile,
            preclinical,
            imageFile,
            cacheConstructionInfo,
            cachePrecomputedInfo
        );
    }
}
