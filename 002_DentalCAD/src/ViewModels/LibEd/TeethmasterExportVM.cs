/*
 * Edits and runs the export of a teethmaster library entry for the current project folder. Showing
 * the overlay reloads config.xml, or creates a new Solbenor with one Teethmaster, and fills the UI
 * properties from LibraryEditorCore and that teethmaster. Executing copies the values back, walks
 * the working teeth to build occlusal meshes, world-space gingiva lines and tooth centres, and
 * writes STL files. Outside load mode it also derives gingiva, teethmaster and margin data before
 * saving config.xml. The static helpers push meshes into temporary Core3D_WinRT handles on a
 * dispatched task, chain the API calls with || so the first FailTaskIf returning true ends the
 * work, then read the mesh back.
 */
using Core3D_WinRT;
using Dental.CAD.Logic.LibEd;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.Views.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Tooth = Dental.VisLib.LibraryReaders.Items.Tooth;

namespace Dental.CAD.ViewModels.LibEd
{
    /// <summary>
    /// Execute only succeeds after a show has loaded or created _teethmaster, because
    /// ExecuteCoreAsync returns false while it is null.
    /// </summary>
    public class TeethmasterExportVM : OverlayViewModelBase<TeethmasterExportControl>
    {
        // properties that we share with the core
        public readonly UIPropertyC<string> TeethsetName;
        public readonly UIPropertyC<string> TeethmasterName;
        public readonly UIPropertyC<string> UpperSize;
        public readonly UIPropertyC<string> LowerSize;
        public readonly UIPropertyC<string> UpperBowWide;
        public readonly UIPropertyC<string> LowerBowWide;
        public readonly UIPropertyS<double> CoverMeshRadius;
        public readonly UIPropertyC<string> CoverMeshRadiusText;
        public readonly UIPropertyC<string> FamilyName;
        public readonly UIPropertyC<string> TeethShape;
        /// <summary>
        /// These are choice lists only; the size and bow-width properties hold free strings, so
        /// nothing here forces their values into these lists.
        /// </summary>
        public readonly List<string> Sizes = ["Small", "Medium", "Large"];
        public readonly List<string> Wides = ["narrow", "middle", "wide"];
        /// <summary>
        /// Replaced by a fresh read on every show and written back to config.xml at the end of a
        /// successful execute.
        /// </summary>
        private Solbenor? _solbenor;
        /// <summary>
        /// The first item of _solbenor.AllItems, or a newly created one; every export writes into
        /// this instance.
        /// </summary>
        private Teethmaster? _teethmaster;

        public TeethmasterExportVM(CtorArgs ctorArgs) : base(ctorArgs)
        {
            TeethsetName = new(UID(nameof(TeethsetName)));
            TeethmasterName = new(UID(nameof(TeethmasterName)));
            UpperSize = new(UID(nameof(UpperSize)));
            LowerSize = new(UID(nameof(LowerSize)));
            UpperBowWide = new(UID(nameof(UpperBowWide)));
            LowerBowWide = new(UID(nameof(LowerBowWide)));

            // True only when all six strings are non-empty, so an empty name, size or bow width
            // keeps this condition false; family, shape and radius are not checked.
            Property<bool> properlySet = new(AutoCompute.Get
                (
                    TeethsetName,
                    TeethmasterName,
                    UpperSize,
                    LowerSize,
                    UpperBowWide,
                    LowerBowWide,
                    (tn, ts, us, ls, ub, lb) => !string.IsNullOrEmpty(tn) && !string.IsNullOrEmpty(ts) && !string.IsNullOrEmpty(us) && !string.IsNullOrEmpty(ls) && !string.IsNullOrEmpty(ub) && !string.IsNullOrEmpty(lb)
                ));
            AddCondition(properlySet);

            // Changing the number rewrites the text with two decimals in the current culture, for
            // example 0.5 becomes "0.50" where the decimal separator is a dot.
            CoverMeshRadius = new(UID(nameof(CoverMeshRadius)), new(
                (_, self) =>
                {
                    CoverMeshRadiusText.Set(self.Value.ToString("F2", CultureInfo.CurrentCulture));

                }));

            // Text that does not parse as a double falls back to the current number, so typing
            // "abc" leaves the radius unchanged while "1.25" sets it to 1.25.
            CoverMeshRadiusText = new(UID(nameof(CoverMeshRadiusText)), new(
                (_, self) =>
                {
                    CoverMeshRadius.Set(self.Value.AsDouble() ?? CoverMeshRadius.Value);

                }));

            FamilyName = new(UID(nameof(FamilyName)));
            TeethShape = new(UID(nameof(TeethShape)));
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            // Hiding the overlay does nothing beyond the base call; all loading happens on show.
            if (show)
            {
                LibraryEditorCore core = LibraryEditorCore.Instance;
                LTSFolder? folder = DataStorage.ProjectFolder.Value;

                // even if we already have a solbenor instance, lets always reload the configuration
                _solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(folder, "config.xml");

                // get us a teethmaster
                _teethmaster = _solbenor?.AllItems.FirstOrDefault();

                // none yet create one
                if (_teethmaster is null)
                {
                    // A config that was read but has an empty item list is replaced as well, so
                    // _solbenor always contains _teethmaster afterwards.
                    _solbenor = new Solbenor();
                    _teethmaster = new Teethmaster();
                    _solbenor.AllItems.Add(_teethmaster);
                    // A new teethmaster gets both jaw records, into which the export writes sizes and
                    // matrices.
                    _teethmaster.InformationLowerJaw = new BDSInformationJaw { OcclusionPositionMatrix = new() };
                    _teethmaster.InformationUpperJaw = new BDSInformationJaw { OcclusionPositionMatrix = new() };
                }

                // export the core's properties
                TeethsetName.Set(core.TeethsetName.Value);

                // The project name is used only when DisplayName is null; an empty DisplayName
                // stays empty and keeps properlySet false.
                string projectName = App.Current.ProjectFile.Value?.Name.Value ?? string.Empty;
                TeethmasterName.Set(_teethmaster?.DisplayName ?? projectName);
                // A missing jaw record yields empty strings, which the user must fill before the
                // condition becomes true.
                UpperSize.Set(_teethmaster?.InformationUpperJaw?.Size ?? string.Empty);
                LowerSize.Set(_teethmaster?.InformationLowerJaw?.Size ?? string.Empty);
                UpperBowWide.Set(_teethmaster?.InformationUpperJaw?.BowWide ?? string.Empty);
                LowerBowWide.Set(_teethmaster?.InformationLowerJaw?.BowWide ?? string.Empty);
                // Setting the number fires its handler, so the text field follows the core's
                // radius.
                CoverMeshRadius.Set(core.CoverMeshRadius.Value);
                FamilyName.Set(core.FamilyName.Value);
                TeethShape.Set(core.TeethShape.Value);
            }
        }

        /// <summary>
        /// Core properties are updated first, even when the method later returns false. It returns
        /// false with no teethmaster, no project folder or no default teeth, and otherwise returns
        /// the result of saving config.xml.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            LibraryEditorCore core = LibraryEditorCore.Instance;


            // export properties back into the core (so that its available for saving)
            core.TeethsetName.Set(TeethsetName.Value);
            // The radius is narrowed to float here and read back as offset, so the teethmaster
            // record and the margin lines both use the same rounded value.
            core.CoverMeshRadius.Set((float)CoverMeshRadius.Value);
            core.FamilyName.Set(FamilyName.Value);
            core.TeethShape.Set(TeethShape.Value);

            float offset = core.CoverMeshRadius.Value;

            try
            {
                if (_teethmaster is null)
                    return false;

                LTSFolder? folder = DataStorage.ProjectFolder.Value;
                if (folder is null)
                    return false;

                // setup from configuration form
                _teethmaster.DisplayName = TeethmasterName.Value;
                // The asymmetry axis is reset to the Z axis on every export.
                _teethmaster.AxisAsymmetric = new AxisAsymmetric { X = 0, Y = 0, Z = 1 };
                // Guards against a config that was read without jaw records, since the lines below
                // dereference both records.
                _teethmaster.InformationUpperJaw ??= new BDSInformationJaw { OcclusionPositionMatrix = new() };
                _teethmaster.InformationLowerJaw ??= new BDSInformationJaw { OcclusionPositionMatrix = new() };
                _teethmaster.InformationUpperJaw.Size = UpperSize.Value;
                _teethmaster.InformationLowerJaw.Size = LowerSize.Value;
                _teethmaster.InformationUpperJaw.BowWide = UpperBowWide.Value;
                _teethmaster.InformationLowerJaw.BowWide = LowerBowWide.Value;
                // Vendor IDs are cleared on every export, whatever the loaded config held.
                _teethmaster.InformationUpperJaw.VendorID = null;
                _teethmaster.InformationLowerJaw.VendorID = null;
                _teethmaster.InformationUpperJaw.ConfigurableVendorID = null;
                _teethmaster.InformationLowerJaw.ConfigurableVendorID = null;
                _teethmaster.CoverMeshRadius = offset;
                _teethmaster.FamilyName = FamilyName.Value;
                _teethmaster.TeethShape = TeethShape.Value;

                // read out the TFMs, and if none, just go with an inverted identity
                Matrix4x4? tfmU = await TFM.ReadAsync(folder, "UpperJawScan.tfm");
                Matrix4x4 mU = tfmU ?? Matrix4x4.Identity;
                Matrix4x4? tfmL = await TFM.ReadAsync(folder, "LowerJawScan.tfm");
                Matrix4x4 mL = tfmL ?? Matrix4x4.Identity;
                // if a combined scan is provided, use its transform for both jaws
                Matrix4x4? tfmAll = await TFM.ReadAsync(folder, "CombinedJawScan.tfm");
                // When the combined file exists it overrides both per-jaw transforms, even if
                // those were present.
                if (tfmAll.HasValue)
                {
                    mU = mL = tfmAll.Value;
                }
                // A missing file leaves the identity, whose inverse is the identity again.
                mU = mU.InvertM();
                mL = mL.InvertM();

                // Occlusion matrices are reset to their defaults on each export.
                _teethmaster.InformationUpperJaw.OcclusionPositionMatrix = new();
                _teethmaster.InformationLowerJaw.OcclusionPositionMatrix = new();
                // by convention, the matrix to produce the gingiva lines, is the inverse orientation
                _teethmaster.InformationUpperJaw.MatrixToLoads = new(mU);
                _teethmaster.InformationLowerJaw.MatrixToLoads = new(mL);

                // populate the tooth information
                _teethmaster.ToothPositions = new ToothPositions();
                _teethmaster.ToothPositions.ToothList = [];

                // find the working teeth
                EditableTeethmaster? tm = await AllEditableToothToolViewModelBases.GetDefaultTeethmaster();
                EditableTeeth? ts = await AllEditableToothToolViewModelBases.GetDefaultTeeth();
                // Both the default teethmaster and the default teeth are needed; either missing
                // ends the export, and the finally block still runs.
                if (tm is null || ts is null)
                    return false;

                // prepare the teeth as if we are exporting an assembly
                await ts.SetExtOverviewModeAsync(false);
                await ts.SetExtEditModeAsync(false);
                await ts.SetExtAssemblyModeAsync(true);

                // create the occlusal cover
                Geometry oU = new(string.Empty, false);
                Geometry oL = new(string.Empty, false);

                // need the teeth centre points and the gingiva lines
                EditableMeshRenderer[] teeth = ts.GetAllTeeth();
                // The flat point list and the per-tooth counts go together: counts [12, 15] mean
                // the first 12 points belong to the first present tooth and the next 15 to the
                // second.
                List<Vector3> lU = [];
                List<int> cU = [];
                List<List<Vector3>> glU = [];
                List<Vector3> lL = [];
                List<int> cL = [];
                List<List<Vector3>> glL = [];
                int index = 0;
                for (int side = 1; side <= 4; ++side)
                {
                    for (int tooth = 1; tooth <= 7; ++tooth)
                    {
                        // check if there is a tooth at this location (like wisdom teeth)
                        EditableMeshRenderer? r = teeth[index];
                        // Empty slots add no points, count or position, but the index still
                        // advances.
                        if (r is not null)
                        {
                            // find the transform
                            Matrix4x4 m = r.VisibleWorld;

                            // get the curve - exported by the importer - typically this is the "Equator"
                            CurveRenderer? c = await r.GetCurveAsync("Gingiva Line");
                            // "Gingiva Line" is preferred and "Equator" is the fallback; with
                            // neither, an empty list is used and a count of 0 is still recorded
                            // for this tooth.
                            c ??= await r.GetCurveAsync("Equator", true);

                            // transform to world
                            List<Vector3> pts = c?.GetOriginalPoints() ?? [];
                            // Each point is moved into world space with the tooth's VisibleWorld
                            // transform.
                            pts = pts.Select(e => Vector3.Transform(e, m)).ToList();

                            // assign to occlusal cover
                            if (side <= 2)
                            {
                                // Side 1 passes true to AppendRenderer and also gets its point
                                // order reversed; side 4 does the same for the lower jaw.
                                oU.AppendRenderer(r, side is 1);
                                if (side == 1)
                                    pts.Reverse();
                                glU.Add(pts);
                                lU.AddRange(pts);
                                cU.Add(pts.Count);
                            }
                            else
                            {
                                oL.AppendRenderer(r, side is 4);
                                if (side == 4)
                                    pts.Reverse();
                                glL.Add(pts);
                                lL.AddRange(pts);
                                cL.Add(pts.Count);
                            }

                            // get the tooth positions
                            Vector3 pt = r.GetPoints("Center").FirstOrDefault();
                            pt = Vector3.Transform(pt, m);
                            _teethmaster.ToothPositions.ToothList.Add(
                                new Tooth()
                                {
                                    Name = side.ToString() + tooth.ToString(),
                                    X = pt.X,
                                    Y = pt.Y,
                                    Z = pt.Z
                                });
                        }

                        ++index;
                    }
                }

                // write them out
                GeometryManager gm = App.Current.D3DMain.GeometryManager;
                using ProgressRegion progress = new(9);
                await gm.Write(Legacy.CombinePaths(folder.Path, "Upper-occlusal.stl"), oU);
                progress.Increment();

                await gm.Write(Legacy.CombinePaths(folder.Path, "Lower-occlusal.stl"), oL);
                progress.Increment();

                _teethmaster.UpperOcclusalFilename = "Upper-occlusal.stl";
                _teethmaster.LowerOcclusalFilename = "Lower-occlusal.stl";

                // In load mode only the occlusal files are written, and the gingiva and shell
                // filenames keep their earlier values.
                if (!core.LoadMode.Value)
                {
                    // create the gingiva covers
                    Geometry? gU = await ComputeGingivaAsync(oU, lU, cU, "Upper-gingiva.stl", true);
                    progress.Increment();

                    Geometry? gL = await ComputeGingivaAsync(oL, lL, cL, "Lower-gingiva.stl", false);
                    progress.Increment();

                    // create the teethmaster
                    Geometry? tU = gU is null ? null : await ComputeTeethmasterAsync(oU, gU, "Upper.stl", true);
                    progress.Increment();

                    Geometry? tL = gL is null ? null : await ComputeTeethmasterAsync(oL, gL, "Lower.stl", false);
                    progress.Increment();

                    // compute the margin lines
                    await ComputeMarginPolylinesAsync(offset, oU, true, _teethmaster, "teeth_upperjaw");
                    progress.Increment();

                    await ComputeMarginPolylinesAsync(offset, oL, false, _teethmaster, "teeth_lowerjaw");
                    progress.Increment();

                    _teethmaster.UpperGingivaFilename = "Upper-gingiva.stl";
                    _teethmaster.LowerGingivaFilename = "Lower-gingiva.stl";
                    _teethmaster.UpperShellFilename = string.Empty;
                    _teethmaster.LowerShellFilename = string.Empty;
                }

                // Gingiva lines and counts are stored in both modes.
                _teethmaster.UpperGingivaLines = [.. lU.Select(p => new XMLPoint(p.X, p.Y, p.Z))];
                _teethmaster.UpperGingivaCounts = [.. cU];

                _teethmaster.LowerGingivaLines = [.. lL.Select(p => new XMLPoint(p.X, p.Y, p.Z))];
                _teethmaster.LowerGingivaCounts = [.. cL];

                return await LibraryReader.SaveDataIntoFile(folder, "config.xml", _solbenor);
            }
            finally
            {
                // VisLib needs this to save the items it has in the current directory
                await AllEditableToothToolViewModelBases.CloseTeethAsync();
                await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();
            }
        }

        public static async Task<Geometry?> ComputeTeethmasterAsync(Geometry teeth, Geometry gingiva, string name, bool isUpper)
        {
            GeometryManager gm = App.Current.D3DMain.GeometryManager;
            LTSFolder? folder = DataStorage.ProjectFolder.Value;

            var task = new DispatchedParallelTaskC<Geometry?>((t) =>
            {
                // Stays default unless getMesh succeeds; a null result becomes a null task result.
                Core3D_WinRT.MeshData result = default;
                using TemporaryDentalHandle teethU = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                using TemporaryDentalHandle gingiv = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                using TemporaryDentalHandle teethmaster = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                // Teeth and gingiva go into two handles in the jaw's scene, the boolean operation
                // with mode 0 writes into the third handle, and only its largest connected
                // component is kept before reading it back.
                if (t.FailTaskIf(Core3D_WinRT.API.setMesh(teethU.Cast, teeth.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), teeth.Indices.ToArray()), nameof(Core3D_WinRT.API.setMesh), teethU.Handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.setMesh(gingiv.Cast, gingiva.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), gingiva.Indices.ToArray()), nameof(Core3D_WinRT.API.setMesh), gingiv.Handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.meshBooleanOp(teethU.Cast, gingiv.Cast, 0u, teethmaster.Cast), nameof(API.meshBooleanOp), gingiv.Cast) ||
                    t.FailTaskIf(Core3D_WinRT.API.reduceToLargestComponent(teethmaster.Cast), nameof(API.reduceToLargestComponent), teethmaster.Cast) ||
                    t.FailTaskIf(Core3D_WinRT.API.getMesh(teethmaster.Cast, out result), nameof(Core3D_WinRT.API.getMesh), teethmaster.Handle)) return;

                t.SetTaskResult(result != null ? result.AsGeometry() : null);
            });
            Geometry? geometry = await task.WaitUntilFinishedAndGetResultEx();
            if (geometry is not null)
            {
                // The file is written only for a non-null mesh, so a failed computation leaves any
                // earlier file in place.
                await gm.Write(Legacy.CombinePaths(folder.Path, name), geometry);
            }
            return geometry;
        }

        /// <summary>
        /// This version only produces a mesh in load mode, the reverse of ExecuteCoreAsync, which
        /// builds gingiva only outside load mode. Outside load mode the result is null and the
        /// named file is deleted.
        /// </summary>
        public static async Task ComputeCoverMeshAsync(Geometry teethmaster, Geometry load, string name, bool isUpper, float offset)
        {
            GeometryManager gm = App.Current.D3DMain.GeometryManager;
            LTSFolder? folder = DataStorage.ProjectFolder.Value;

            var task = new DispatchedParallelTaskC<Geometry?>((t) =>
            {
                Core3D_WinRT.MeshData result = default;
                if (!LibraryEditorCore.Instance.LoadMode.Value)
                {
                    t.SetTaskResult(null);
                    return;
                }

                using TemporaryDentalHandle teethU = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                using TemporaryDentalHandle teethL = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                using TemporaryDentalHandle covered = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                // createTeethCover takes the teethmaster and load meshes and the offset, and
                // writes the cover into the third handle.
                if (t.FailTaskIf(Core3D_WinRT.API.setMesh(teethU.Cast, teethmaster.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), teethmaster.Indices.ToArray()), nameof(Core3D_WinRT.API.setMesh), teethU.Handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.setMesh(teethL.Cast, load.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), load.Indices.ToArray()), nameof(Core3D_WinRT.API.setMesh), teethL.Handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.createTeethCover(teethU.Cast, teethL.Cast, offset, covered.Cast), nameof(Core3D_WinRT.API.createTeethCover), teethU.Handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.getMesh(covered.Cast, out result), nameof(Core3D_WinRT.API.getMesh), covered.Handle)) return;

                t.SetTaskResult(result != null ? result.AsGeometry() : null);
            });
            Geometry? geometry = await task.WaitUntilFinishedAndGetResultEx();
            if (geometry is not null)
            {
                await gm.Write(Legacy.CombinePaths(folder.Path, name), geometry);
            }
            else
            {
                // A null result removes the file, so no stale cover remains next to the other
                // outputs.
                await folder.DeleteFileAsync(name);
            }
        }

        /// <summary>
        /// Works directly on engine objects and writes no file. An upper input puts its cover in
        /// SceneUU and copies it to SceneLU; a lower input uses SceneLL and SceneUL; for any other
        /// input both slots are default.
        /// </summary>
        public static Task<eDentalObject?> ComputeCoverMeshAsync(eDentalObject teethmaster, eDentalObject load, float offset)
        {
            eDentalObject dOut = teethmaster.IsUpper() ? eDentalObject.SceneUU : (teethmaster.IsLower() ? eDentalObject.SceneLL : default);
            eDentalObject dCopy = teethmaster.IsUpper() ? eDentalObject.SceneLU : (teethmaster.IsLower() ? eDentalObject.SceneUL : default);

            DispatchedParallelTaskS<eDentalObject> cover = new((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.createTeethCover((ulong)teethmaster, (ulong)load, offset, (ulong)dOut), nameof(Core3D_WinRT.API.createTeethCover), teethmaster) ||
                    t.FailTaskIf(Core3D_WinRT.API.copy((ulong)dOut, (ulong)dCopy), nameof(Core3D_WinRT.API.copy), dOut)) return;

                t.SetTaskResult(dOut);
                t.PreventFetching = true;
            }, inputsR: [teethmaster, load], inputsC: [dOut, dCopy]);

            // If the task produces no result, the null passed here is returned.
            return cover.WaitUntilFinishedAndGetResultEx(null);
        }

        /// <summary>
        /// The mesh is loaded into a temporary handle and the margin line is computed with the
        /// offset. The flat float result is read in pairs, for example [1, 2, 3, 4] gives (1, 2, 0)
        /// and (3, 4, 0), and these replace the points of the margin named marginType.
        /// </summary>
        public static async Task ComputeMarginPolylinesAsync(float offset, Geometry teeth, bool isUpper, Teethmaster teethmaster, string marginType)
        {
            DispatchedParallelTask task = new((t) =>
            {
                using TemporaryDentalHandle teethM = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                if (t.FailTaskIf(Core3D_WinRT.API.setMesh(teethM.Cast, teeth.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), teeth.Indices.ToArray()), nameof(Core3D_WinRT.API.setMesh), teethM.Handle) ||
                    ComputeMarginPolylineCore(teethM.Handle, offset, out float[] result, t)) return;

                XMLMargin p = teethmaster.FindOrCreateMargin(marginType);
                p.Points.Clear();
                p.Points.AddRange(result.SplitByIntoArray(2, f => new XMLPoint(f[0], f[1], 0f)));
            });
            // This version reports the task status instead of returning data; its result lives
            // only in the teethmaster's margin.
            await task.WaitUntilFinishedAndReportStatusEx();
        }

        /// <summary>
        /// Same margin computation on an existing engine object, returning the pairs as Vector3
        /// values with Z set to 0.
        /// </summary>
        public static Task<Vector3[]?> ComputeMarginPolylinesAsync(float offset, eDentalObject teeth)
        {
            DispatchedParallelTaskC<Vector3[]> task = new((t) =>
            {
                if (ComputeMarginPolylineCore(teeth, offset, out float[] result, t)) return;
                t.SetTaskResult(result.SplitByIntoArray(2, f => new Vector3(f[0], f[1], 0f)).ToArray());
            }, inputsR: [teeth]);
            return task.WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Returns FailTaskIf's value, which both callers treat as the signal to stop before using
        /// result.
        /// </summary>
        private static bool ComputeMarginPolylineCore(eDentalObject teeth, float offset, out float[] result, DispatchedParallelTask t)
        {
            return t.FailTaskIf(Core3D_WinRT.API.computeMarginLine((ulong)teeth, offset, out result), nameof(Core3D_WinRT.API.computeMarginLine), teeth);
        }

        /// <summary>
        /// Builds the gingiva from the occlusal mesh and the per-tooth lines, and writes it to the
        /// named file when the result is not null.
        /// </summary>
        internal static async Task<Geometry?> ComputeGingivaAsync(Geometry teeth, List<Vector3> points, List<int> counts, string name, bool isUpper)
        {
            GeometryManager gm = App.Current.D3DMain.GeometryManager;
            LTSFolder? folder = DataStorage.ProjectFolder.Value;

            // Points are flattened to three floats each, so the counts are tripled to match, for
            // example counts [10, 8] become [30, 24] against 54 floats.
            int[] scalarCounts = [.. counts.Select(c => c * 3)];

            var task = new DispatchedParallelTaskC<Geometry?>((t) =>
            {
                Core3D_WinRT.MeshData result = default;
                using TemporaryDentalHandle gingiv = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                using TemporaryDentalHandle h = new(t, eDentalObject.Document | (isUpper ? eDentalObject.SceneU : eDentalObject.SceneL));
                if (t.FailTaskIf(Core3D_WinRT.API.setMesh(gingiv.Cast, teeth.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), teeth.Indices.ToArray()), nameof(Core3D_WinRT.API.setMesh), gingiv.Handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.createGingiva(gingiv.Cast, points.CombineUniformIntoArray(v => v.ToArray()), scalarCounts, h.Cast), nameof(Core3D_WinRT.API.createGingiva), h.Cast) ||
                    t.FailTaskIf(Core3D_WinRT.API.getMesh(h.Cast, out result), nameof(Core3D_WinRT.API.getMesh), h.Handle)) return;

                t.SetTaskResult(result != null ? result.AsGeometry() : null);
            });
            Geometry? geometry = await task.WaitUntilFinishedAndGetResultEx();
            if (geometry is not null)
            {
                // As in the other helpers, nothing is written for a null mesh, and the geometry is
                // returned to the caller.
                await gm.Write(Legacy.CombinePaths(folder.Path, name), geometry);
            }
            return geometry;
        }
    }
}
