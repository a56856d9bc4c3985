/*
 * Drives a denture export screen. On show it loads the upper and lower tooth arrangements, the
 * monoblock material and one default export target for all six slots, then checks licences, opens
 * the setup control and runs a demo consistency check; on hide it undoes these steps. GetContext
 * turns the view model's flags and the per-jaw base and teeth configurations from BalticCore into
 * an export context. UpdateSelectionAsync feeds that context to orientation lookups to decide
 * whether the 3D view is split and whether axes are drawn. `_isVisible`, `_upper`, `_lower` and
 * `_monoblock` are shared state, and OnVisibilityChanged must set them before OnFlipAsync or
 * GetContext rely on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Logic.Encode;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels
{
    public partial class BalticExportViewModel : ExportViewModelBase
    {
        /// <summary>
        /// Strips a colour name down to its core in three steps. First it drops everything up to
        /// and including the first "Color_" (any case). Then it twice cuts at the last underscore.
        /// Example: "Mat_Color_Pink_A_01" finds "Color_" at index 4, keeps "Pink_A_01", then
        /// "Pink_A", then "Pink". A string with no underscores comes back unchanged.
        /// </summary>
        public static string Decorate(string c)
        {
            // Null or empty input is returned as is, so callers may get null back.
            if (string.IsNullOrEmpty(c)) return c;
            int i = c.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
            if (i != -1) c = c.Substring(i + 6);
            i = c.LastIndexOf("_", StringComparison.OrdinalIgnoreCase);
            if (i != -1) c = c.Substring(0, i);
            i = c.LastIndexOf("_", StringComparison.OrdinalIgnoreCase);
            if (i != -1) c = c.Substring(0, i);
            return c;
        }

        /// <summary>
        /// The base reset runs first, so the zero-degree projection set afterwards overrides
        /// whatever preferred view the base chose.
        /// </summary>
        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            this.PreferredView = D3DApp.EViewProjection.Eie_0_Degree;
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            // Stored first because OnFlipAsync only refreshes the selection while this flag is
            // true.
            this._isVisible = show;
            // Cleared on every visibility change; it is set again below only when a jaw
            // arrangement is missing.
            this.NavigateBackToHistory = null;
            if (show)
            {
                // Arrangements and the monoblock material are loaded only in Dentition mode, so in
                // other modes `_upper` and `_lower` keep their earlier values.
                if (Resources.AppModeProperty.Value == EAppMode.Dentition)
                {
                    (Teethmaster upperTm, Teethmaster lowerTm) = await Tools.Tools.GetTeethmasterAsync();
                    this._upper = upperTm;
                    this._lower = lowerTm;
                    if (this._upper == null || this._lower == null)
                    {
                        // If either jaw has no arrangement, a navigation back to the
                        // IBaseItemViewModel type is requested.
                        this.NavigateBackToHistory = typeof(IBaseItemViewModel);
                    }

                    string upper = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticMonoblock_UpperJaw);
                    string lower = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticMonoblock_LowerJaw);
                    // The upper jaw's material wins and the lower one is the fallback. Example:
                    // upper "" and lower "X" selects "X" and turns monoblock export on. With both
                    // empty, the empty string is selected and export is off.
                    string material = upper;
                    if (string.IsNullOrEmpty(material)) material = lower;
                    await this._monoblock.SelectMaterialAsync(material);
                    this._monoblock.Export.Set(!string.IsNullOrEmpty(upper) || !string.IsNullOrEmpty(lower), false, true, true);
                }
                // All six slots start on the same default target; whether each slot is used is
                // decided later by its Enabled flag.
                Guid id = await this.DefaultExportTargetAsync();
                await this.SelectedExportTargetU1.SetAsync(id, false, true, true);
                await this.SelectedExportTargetL1.SetAsync(id, false, true, true);
                await this.SelectedExportTargetU2.SetAsync(id, false, true, true);
                await this.SelectedExportTargetL2.SetAsync(id, false, true, true);
                await this.SelectedExportTargetU3.SetAsync(id, false, true, true);
                await this.SelectedExportTargetL3.SetAsync(id, false, true, true);
            }
            else
            {
                // On hide, responses are destroyed before the base handler runs.
                this.DestroyResponses();
            }

            this.IsDemoLicense.UpdateSelfAndDependent();
            // The base handler runs after this class's own setup on show, and after
            // DestroyResponses on hide.
            await base.OnVisibilityChanged(show);

            if (show)
            {
                // Clears the previous destination and resets the export button to an idle success
                // state with no message.
                this._lastExportDestination.Set(null, false, true, true);
                this.ExportButtonHelper.InProgress.Set(false, false, true, true);
                this.ExportButtonHelper.State.Set(EState.Success, false, true, true);
                this.ExportButtonHelper.Message.Set("", false, true, true);
                await this.LicenseCheckAsync();
                // The licence handler is added here on show and removed on hide, so this pairing
                // must stay symmetric.
                App.Current.LicensesChangedAsync.Add(this.LicenseCheckAsync);
                await this.UpdateSelectionAsync();
                await PrintStudioCore.Instance.PopulateAsync(string.Empty);
            }
            else
            {
                // Removes the handler added on show, then hides any axes drawn by
                // UpdateSelectionAsync.
                App.Current.LicensesChangedAsync.Remove(this.LicenseCheckAsync);
                await App.Current.D3DMain.HideAxesAsync();
            }

            if (show)
            {
                await this.SetupControl.ShowAsync();
                // Shows the setup control first, then resets its material index to -1.
                await this.SetupControl.SelectedMaterialIndex.SetAsync(-1, true, true, true);
            }
            else
            {
                // Both custom expanders lose focus before they are removed from the visible list
                // and the setup control is hidden.
                await this.CustomPrinterExpand.Focused.SetAsync(false, false, true, true);
                await this.CustomMaterialExpand.Focused.SetAsync(false, false, true, true);
                await this.VisibleExpands.UIRemoveAllAsync((e, _, __) => e == this.CustomPrinterExpand || e == this.CustomMaterialExpand, false);
                await this.SetupControl.HideAsync();
            }

            if (show) {
                this.UpdateProjectName(null);
            }

            if (show) {
                // The check returns true for "not verified", so ConsistencyCheck becomes true only
                // when every required scan passed. On hide it is always reset to false.
                this.ConsistencyCheck.Set(!(await BalticExportViewModel.CheckDemoConsistencyAsync()), false, true, true);
            }
            else {
                this.ConsistencyCheck.Set(false, false, true, true);
            }
        }

        /// <summary>
        /// Returns false only when all checks pass: the working folder exists, the required .stp
        /// files are present, each non-antagonist scan loads and can be transformed, and every
        /// matching polyline lies on the scan mesh. A demo licence, a disabled brand flag, any
        /// missing item, any failed step or any exception yields true.
        /// </summary>
        private static async Task<bool> CheckDemoConsistencyAsync()
        {
            switch (Resources.AppLicense) {
                case ELicense.Demo:
                    return true;
                default:
                    break;
            }
            // The brand flag key is built as "Enable" + "BDS" + "DemoMode".
            if (!BrandConfig.GetBrandConfigBooleanValue("Enable" + EAppMode.BDS.ToString() + "DemoMode")) return true;
            // A busy message is shown for the whole check and disposed on every exit path,
            // including returns inside the loop.
            using (new BusyMessage.Region(Resources.GetString("Process_DemoMode_ConsistencyCheck"), false)) {
                try {
                    bool failed = true;
                    LTSFolder folder = DataStorage.SceneFolder.Value;
                    if (folder != null) {
                        // Looks up the working folder under the scene folder, using the resource
                        // name or "Working Folder" as a default.
                        folder = await folder.TryGetFolderAsync(Resources.GetStringOrDefault("WorkingFolder", "Working Folder"));
                    }
                    // If either folder is missing, `failed` stays true and the method returns
                    // true.
                    if (folder != null) {
                        List<LTSFile> files = await folder.GetFilesAsync("*.stp");
                        List<string> mustHave = new List<string>();
                        if (DataManager.Instance.AllInOneScan) {
                            mustHave.Add("allinone.stp");
                        }
                        else {
                            mustHave.Add("vestibular.stp");
                            mustHave.Add("upperjaw.stp");
                            mustHave.Add("lowerjaw.stp");
                        }
                        // Every required name must match some file case-insensitively. Extra .stp
                        // files are allowed but are skipped in the loop below.
                        if (!mustHave.All(mh => files.Any(f => string.Equals(mh, f.Name, StringComparison.OrdinalIgnoreCase)))) return true;
                        D3DApp target = App.Current.D3DMain;

                        bool isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
                        bool isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");
                        // Thresholds passed to isOnMesh: a polyline point counts as on the mesh
                        // within 0.1, and at least 0.8 of the points must qualify.
                        const float maxPrepDist2Mesh = 0.1f;
                        const float minPropPrepPointsOnMesh = 0.8f;

                        foreach (LTSFile f in files) {
                            // Geometry is loaded before the name filter, so even files that are
                            // skipped later must load or the check fails.
                            Geometry geo = await target.GeometryManager.GetGeometryAsync(f.Path, target, false, false, false);
                            if (geo == null) return true;
                            bool isAllInOne = string.Equals(f.Name, "allinone.stp", StringComparison.OrdinalIgnoreCase);
                            bool isUpper = string.Equals(f.Name, "upperjaw.stp", StringComparison.OrdinalIgnoreCase);
                            bool isLower = string.Equals(f.Name, "lowerjaw.stp", StringComparison.OrdinalIgnoreCase);
                            if (!(isAllInOne || isLower || isUpper)) continue;
                            // An antagonist jaw carries no polyline to verify, so its scan is
                            // skipped.
                            if (isLower && isLowerJawAntagonist) continue;
                            if (isUpper && isUpperJawAntagonist) continue;
                            // A temporary object holds the scan mesh. The finally block destroys
                            // it even on early returns.
                            eDentalObject tempDO = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.OriginalMesh, true, true, false, null);
                            if (tempDO.IsNull()) return true;
                            try {
                                bool code = await VisLib.Core.Tools.SetMesh(tempDO, geo.ExportVerticesToCore(), geo.ExportIndicesToCore(), true, false).WaitUntilFinishedAndReportStatusEx(null);
                                if (!code) return true;
                                eDentalObject[] polies = null;
                                Matrix4x4? m = null;
                                // Upper and all-in-one scans use the upper jaw's total transform;
                                // lower scans use the lower jaw's. The all-in-one scan checks both
                                // polylines.
                                if (isUpper) {
                                    m = await VisLib.Core.Tools.GetTotalTransformAsync(eDentalObject.Upper_OriginalJaw_UMesh);
                                    polies = new eDentalObject[] { eDentalObject.Poly_U };
                                }
                                if (isLower) {
                                    m = await VisLib.Core.Tools.GetTotalTransformAsync(eDentalObject.Lower_OriginalJaw_UMesh);
                                    polies = new eDentalObject[] { eDentalObject.Poly_L };
                                }
                                if (isAllInOne) {
                                    m = await VisLib.Core.Tools.GetTotalTransformAsync(eDentalObject.Upper_OriginalJaw_UMesh);
                                    polies = new eDentalObject[] { eDentalObject.Poly_U, eDentalObject.Poly_L };
                                }
                                if (m == null) return true;
                                code = await VisLib.Core.Tools.Transform(m.Value, tempDO, true).WaitUntilFinishedAndReportStatusEx(null);
                                if (!code) return true;
                                foreach (eDentalObject poly in polies) {
                                    // Each polyline is read and tested on a dispatched task.
                                    // Either API failure fails the task, its result then has no
                                    // value, and the method returns true.
                                    DispatchedParallelTaskS<bool> t = new DispatchedParallelTaskS<bool>(j => {
                                        if (j.FailTaskIf(Core3D_WinRT.API.getPolyline((ulong)poly, out float[] polyLinePointData), nameof(Core3D_WinRT.API.getPolyline), poly)) return;
                                        if (j.FailTaskIf(Core3D_WinRT.API.isOnMesh(polyLinePointData, (ulong)tempDO, minPropPrepPointsOnMesh, maxPrepDist2Mesh, out bool onMesh), nameof(Core3D_WinRT.API.isOnMesh), tempDO)) return;
                                        j.SetTaskResult(onMesh);
                                    }, new eDentalObject[] { tempDO, poly }, null, null, false, null, false, null);
                                    bool? isOnMesh = await t.WaitUntilFinishedAndGetResultEx(null);
                                    if (!isOnMesh.HasValue) return true;
                                    if (!isOnMesh.Value) return true;
                                }
                                polies = null;
                            }
                            finally {
                                await VisLib.Core.Tools.Destroy(new eDentalObject[] { tempDO }).WaitUntilFinishedAndReportStatusEx(null);
                            }
                        }
                        // Reached only after every file has passed.
                        failed = false;
                    }
                    return failed;
                }
                catch {
                    return true;
                }
            }
        }

        protected override bool CanHideOnOrientation => false;

        /// <summary>
        /// The base flip runs first; the selection and axes are refreshed only while the screen is
        /// visible.
        /// </summary>
        public override async Task OnFlipAsync()
        {
            await base.OnFlipAsync();
            if (this._isVisible)
            {
                await this.UpdateSelectionAsync();
            }
        }

        /// <summary>
        /// Builds on the base context. Each jaw then gets one of three export patterns: fully
        /// premanufactured exports gums only; partly premanufactured exports one combined
        /// teeth-and-gums part; otherwise gums and teeth are exported separately.
        /// </summary>
        public override Tools.Tools.ExportContext GetContext()
        {
            Tools.Tools.ExportContext ctx = base.GetContext();
            ctx.WTD = this._wtd;
            ctx.DP = this._dp;
            ctx.ExportJaws = this.ExportOriginalMeshes.Value;
            // Vestibular export and overwriting need both the user's choice and the matching Can
            // flag.
            ctx.ExportVestibular = this.ExportVestibular.Value && this.CanExportVestibular.Value;
            ctx.OverwriteJaws = this.OverwriteOriginalFiles.Value && this.CanOverwriteOriginalFiles.Value;
            // A null monoblock means no monoblock export.
            ctx.ExportMonoblock = this._monoblock != null && this._monoblock.Export.Value && this._monoblock.CanExport.Value;

            BalticCore cbalt = BalticCore.Instance;

            if (cbalt.IsUpperPremanufacturedAll) {
                ctx.U.ExportGums = true;
                ctx.U.ExportTeeth = false;
                ctx.U.ExportTeethGums = false;
            }
            else if (cbalt.IsUpperPremanufactured) {
                ctx.U.ExportGums = false;
                ctx.U.ExportTeeth = false;
                ctx.U.ExportTeethGums = true;
            }
            else {
                ctx.U.ExportGums = true;
                ctx.U.ExportTeeth = true;
                ctx.U.ExportTeethGums = false;
            }

            // ExportBlanks is only ever switched on here, for milled-load bases. For other bases
            // it keeps the value the base context set.
            if (cbalt.UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || cbalt.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) {
                ctx.U.ExportBlanks = true;
            }

            ctx.U.Material = cbalt.GetUpperMaterial();
            // Milling is used for any configuration other than Printed; loads are used exactly
            // when blanks are exported.
            ctx.U.UsesBaseMilling = cbalt.UpperBaseConfiguration.Value != EBaseConfiguration.Printed;
            ctx.U.UsesTeethMilling = cbalt.UpperTeethConfiguration.Value != ETeethConfiguration.Printed;
            ctx.U.UsesLoads = cbalt.UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || cbalt.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad;

            if (cbalt.IsLowerPremanufacturedAll) {
                ctx.L.ExportGums = true;
                ctx.L.ExportTeeth = false;
                ctx.L.ExportTeethGums = false;
            }
            else if (cbalt.IsLowerPremanufactured) {
                ctx.L.ExportGums = false;
                ctx.L.ExportTeeth = false;
                ctx.L.ExportTeethGums = true;
            }
            else {
                ctx.L.ExportGums = true;
                ctx.L.ExportTeeth = true;
                ctx.L.ExportTeethGums = false;
            }

            if (cbalt.LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || cbalt.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) {
                ctx.L.ExportBlanks = true;
            }

            ctx.L.Material = cbalt.GetLowerMaterial();
            ctx.L.UsesBaseMilling = cbalt.LowerBaseConfiguration.Value != EBaseConfiguration.Printed;
            ctx.L.UsesTeethMilling = cbalt.LowerTeethConfiguration.Value != ETeethConfiguration.Printed;
            ctx.L.UsesLoads = cbalt.LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || cbalt.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad;

            // Arrangements come from the last Dentition-mode show and may be null.
            ctx.U.TM = this._upper;
            ctx.L.TM = this._lower;
            return ctx;
        }

        public override Style GetRefinedStyle(int slot, eDentalObject o)
        {
            // Slots 3 to 12 inclusive are hidden on this screen; other slots use the base style.
            if (slot >= 3 && slot <= 12) return Style.Invisible;
            return base.GetRefinedStyle(slot, o);
        }
        public override Style GetRefinedStyle(eToolObject o)
        {
            // The export adapter tool is hidden here; other tools use the base style.
            if (o == eToolObject.ExportAdapter) return Style.Invisible;
            return base.GetRefinedStyle(o);
        }

        protected override void DisposeManaged()
        {
            // The setup control is disposed before the base releases its own resources.
            this.SetupControl.Dispose();
            base.DisposeManaged();
        }

        /// <summary>
        /// Rebuilds the context with the current slot targets, finds an orientation for each jaw,
        /// then sets the split flag, the arrow visibility and the axes.
        /// </summary>
        private async Task UpdateSelectionAsync()
        {
            Tools.Tools.ExportContext ctx = this.GetContext();
            // A disabled slot contributes no target and becomes Guid.Empty in the context.
            Guid? idU1 = this.EnabledU1.Value ? this.SelectedExportTargetU1.Value : null;
            Guid? idL1 = this.EnabledL1.Value ? this.SelectedExportTargetL1.Value : null;
            Guid? idU2 = this.EnabledU2.Value ? this.SelectedExportTargetU2.Value : null;
            Guid? idL2 = this.EnabledL2.Value ? this.SelectedExportTargetL2.Value : null;
            Guid? idU3 = this.EnabledU3.Value ? this.SelectedExportTargetU3.Value : null;
            Guid? idL3 = this.EnabledL3.Value ? this.SelectedExportTargetL3.Value : null;

            ctx.U.ExportCfg1 = idU1 ?? Guid.Empty;
            ctx.U.ExportCfg2 = idU2 ?? Guid.Empty;
            ctx.U.ExportCfg3 = idU3 ?? Guid.Empty;
            ctx.U.NF = Tools.Tools.DefaultNamingFunction;

            ctx.L.ExportCfg1 = idL1 ?? Guid.Empty;
            ctx.L.ExportCfg2 = idL2 ?? Guid.Empty;
            ctx.L.ExportCfg3 = idL3 ?? Guid.Empty;
            ctx.L.NF = Tools.Tools.DefaultNamingFunction;

            // For each jaw, slot 1 is tried, then slot 2, then slot 3, and the first non-null
            // orientation is used.
            Tools.Tools.OrientationInfo resU = await Tools.Tools.GetTransformationsAsync(ctx, ctx.U.ExportCfg1, false, true);
            if (resU == null) resU = await Tools.Tools.GetTransformationsAsync(ctx, ctx.U.ExportCfg2, false, true);
            if (resU == null) resU = await Tools.Tools.GetTransformationsAsync(ctx, ctx.U.ExportCfg3, false, true);
            Tools.Tools.OrientationInfo resL = await Tools.Tools.GetTransformationsAsync(ctx, ctx.L.ExportCfg1, false, false);
            if (resL == null) resL = await Tools.Tools.GetTransformationsAsync(ctx, ctx.L.ExportCfg2, false, false);
            if (resL == null) resL = await Tools.Tools.GetTransformationsAsync(ctx, ctx.L.ExportCfg3, false, false);
            Tools.Tools.OrientationInfo res = null;
            // With both jaws found, upper data comes from the upper result and lower data from the
            // lower result. With only one, that result is used whole.
            if (resU != null && resL != null) {
                res = new Tools.Tools.OrientationInfo(resU.ResultU, resL.ResultL, resU.LibraryU, resL.LibraryL);
            }
            else {
                if (resU != null) {
                    res = resU;
                }
                if (resL != null) {
                    res = resL;
                }
            }

            D3DApp target = App.Current.D3DMain;

            // With no orientation at all, the view is marked split and both arrows and axes are
            // hidden.
            if (res == null) {
                this.IsViewSplit.Set(true, false, true, true);
                this.HidArrows.Set(true, false, true, true);
                await target.HideAxesAsync();
            }
            else {
                // The jaws split when their transforms differ, but only if both slot 1 targets are
                // enabled. Any enabled slot 2 or 3 whose transform differs from the chosen one
                // then forces a split.
                bool split = res.ResultL != res.ResultU;
                if (!this.EnabledU1.Value || !this.EnabledL1.Value) {
                    split = false;
                }

                if (this.EnabledU2.Value) {
                    var resX = await Tools.Tools.GetTransformationsAsync(ctx, ctx.U.ExportCfg2, true, true);
                    if (resX != null) {
                        split = split || (res.ResultU != resX.ResultU);
                    }
                }

                if (this.EnabledL2.Value) {
                    var resX = await Tools.Tools.GetTransformationsAsync(ctx, ctx.L.ExportCfg2, true, false);
                    if (resX != null) {
                        split = split || (res.ResultL != resX.ResultL);
                    }
                }

                if (this.EnabledU3.Value) {
                    var resX = await Tools.Tools.GetTransformationsAsync(ctx, ctx.U.ExportCfg3, true, true);
                    if (resX != null) {
                        split = split || (res.ResultU != resX.ResultU);
                    }
                }

                if (this.EnabledL3.Value) {
                    var resX = await Tools.Tools.GetTransformationsAsync(ctx, ctx.L.ExportCfg3, true, false);
                    if (resX != null) {
                        split = split || (res.ResultL != resX.ResultL);
                    }
                }

                this.IsViewSplit.Set(split, false, true, true);
                eDentalObject view = this.Adapter.SelectedItem.Value;
                // IsViewSplit keeps the computed value. When the adapter shows a single jaw, the
                // arrows and axes are still treated as unsplit.
                if (view.IsLower() || view.IsUpper()) split = false;
                this.HidArrows.Set(split, false, true, true);
                if (split) {
                    await target.HideAxesAsync();
                }
                else {
                    // Axes are drawn from the inverse of the shown jaw's transform: the lower
                    // matrix for a lower view, otherwise the upper one.
                    Matrix4x4 m = view.IsLower() ? res.ResultL : res.ResultU;
                    m = m.InvertM();
                    await target.ShowAxesOfAsync(m);
                }
            }
        }

        /// <summary>
        /// Licences are validated for BDS mode; this is the handler added on show and removed on
        /// hide.
        /// </summary>
        private Task LicenseCheckAsync() => this.ValidateObjectLicensesAsync(EAppMode.BDS);

        private async Task BackupAsync(eDentalObject o, Tools.Tools.ExportContext ctx)
        {
            // Any original jaw mesh is mapped to its jaw's U mesh object before its handle is
            // looked up.
            if (o.IsOriginalJawMesh()) o = o.IsUpper() ? eDentalObject.Upper_OriginalJaw_UMesh : eDentalObject.Lower_OriginalJaw_UMesh;
            HandleEx h = StateMachine.Instance.GetHandleExOf(o);
            string path = h?.Source;
            // The handle's source is used only if it lies inside the destination folder (a
            // substring test). Otherwise the path is rebuilt as project file name plus ".stl",
            // with ".." in the project name turned into "."; for example "Case..1" becomes
            // "Case.1".
            if (string.IsNullOrEmpty(path) || !path.Contains(ctx.DstFolder.Path))
            {
                string projectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName).Replace("..", ".");
                path = Legacy.CombinePaths(ctx.DstFolder.Path, o.GetFileNameWithoutExtension(projectName) + ".stl");
            }
            if (string.IsNullOrEmpty(path) || !path.Contains(ctx.DstFolder.Path)) return;
            var filename = Legacy.GetFileName(path);
            // The backup name is the resource pattern filled with the base name, with the original
            // extension kept.
            var backupFilename = Resources.GetString("ExportBackupFile", new object[] { Legacy.GetFileNameWithoutExtension(filename) }) + Legacy.GetExtension(filename);
            LTSFile moveFile = await LTSFile.TryGetFileFromPathAsync(path);
            if (moveFile == null) return;
            LTSFile checkFile = await LTSFile.TryGetFileFromPathAsync(Legacy.CombinePaths(Legacy.GetDirectoryName(path), backupFilename));
            // If a backup already exists, that backup is kept and the current file is deleted
            // permanently; otherwise the file is renamed to the backup name.
            if (checkFile != null) {
                await moveFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            else {
                await moveFile.RenameAsync(backupFilename);
            }
        }

        public static CAM GetCAM(Tools.Tools.ExportJawContext ctx)
        {
            // Returns the CAM of the first slot, from 1 to 3, whose id matches a library entry, or
            // null if none does.
            return GetCAM(ctx.ExportCfg1) ?? GetCAM(ctx.ExportCfg2) ?? GetCAM(ctx.ExportCfg3);
        }

        /// <summary>
        /// Matches by Id in the CAM list obtained with Cams(true); the result is null when nothing
        /// matches.
        /// </summary>
        public static CAM GetCAM(Guid g) => LibraryLoader.Current.CamLibrary.Cams(true).FirstOrDefault(a => a.Id == g);

        public static bool InternalPrinting(Guid g)
        {
            // The ToInternalPrinting id counts as internal without a library lookup. Otherwise the
            // matched CAM's flag is used, and an unknown id yields false.
            if (g == BalticExportViewModel.ToInternalPrinting) return true;
            return LibraryLoader.Current.CamLibrary.Cams(true).FirstOrDefault(a => a.Id == g)?.InternalPrinting ?? false;
        }
    }
}
