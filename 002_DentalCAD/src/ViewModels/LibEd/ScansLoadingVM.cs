/*
 * Manages a library-editor tool step in which the user picks, replaces or removes five scan
 * meshes: upper jaw, lower jaw, combined jaws, upper gingiva and lower gingiva. Each mesh is kept
 * in the project folder under a fixed name prefix and shown through a read-only renderer. When the
 * step becomes visible, it searches the folder for each prefix across the supported geometry
 * extensions and loads what it finds; hiding the step clears all five. Picking a file deletes the
 * old copies, sets the core's combined, occlusal and load modes, and copies the file in. It also
 * writes a transform and, when a config.xml sits beside the source, applies that file's occlusion
 * matrix.
 */
using Dental.CAD.Logic.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.LibraryReaders;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.VisLibPP.FileFormats;

namespace Dental.CAD.ViewModels.LibEd
{
    public class ScansLoadingVM : ToolViewModelBase
    {
        /// <summary>
        /// Inserted between prefix and extension when a picked file's name contains "load";
        /// OnVisibilityChanged and DeleteMeshAsync also handle this variant for the three jaw
        /// prefixes.
        /// </summary>
        public const string LoadSuffix = "-load";
        public const string GingivaLoadSuffix = "-blank";
        public const string JawScanSuffix = "JawScan";
        public const string UpperJawPrefix = "UpperJawScan";
        public const string LowerJawPrefix = "LowerJawScan";
        public const string CombinedJawsPrefix = "CombinedJawScan";
        public const string UpperGingivaPrefix = "Upper-blank";
        public const string LowerGingivaPrefix = "Lower-blank";


        /// <summary>
        /// Each field holds the renderer for one mesh; a null value means that mesh is not loaded,
        /// and the flags built in the constructor depend on that.
        /// </summary>
        private readonly AsyncProperty<RendererBase> _upperJaw;
        private readonly AsyncProperty<RendererBase> _lowerJaw;
        private readonly AsyncProperty<RendererBase> _combinedJaws;
        private readonly AsyncProperty<RendererBase> _upperGingiva;
        private readonly AsyncProperty<RendererBase> _lowerGingiva;

        public readonly UIPropertyS<bool> ShowGingivaSection;

        public ScansLoadingVM(CtorArgs ctorArgs) : base(ctorArgs)
        {
            // Every renderer set into a property passes through this callback. It tags the
            // renderer with a tool object so GetStyle can style it, marks it read-only and
            // refreshes it to a new Style(true). The three jaw properties use LIB_ED_JAW_SCAN; the
            // two gingiva properties use LIB_ED_GINGIVA.
            _lowerJaw = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback<RendererBase>(() => _lowerJaw, true, n =>
            {
                n.CurrentToolObject = eToolObject.LIB_ED_JAW_SCAN;
                n.Readonly = true;
                return n.RefreshToStyle(new Style(true));
            })));
            _upperJaw = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback<RendererBase>(() => _upperJaw, true, n =>
            {
                n.CurrentToolObject = eToolObject.LIB_ED_JAW_SCAN;
                n.Readonly = true;
                return n.RefreshToStyle(new Style(true));
            })));

            _combinedJaws = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback<RendererBase>(() => _combinedJaws, true, n =>
            {
                n.CurrentToolObject = eToolObject.LIB_ED_JAW_SCAN;
                n.Readonly = true;
                return n.RefreshToStyle(new Style(true));
            })));

            _upperGingiva = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback<RendererBase>(() => _upperGingiva, true, n =>
            {
                n.CurrentToolObject = eToolObject.LIB_ED_GINGIVA;
                n.Readonly = true;
                return n.RefreshToStyle(new Style(true));
            })));
            _lowerGingiva = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback<RendererBase>(() => _lowerGingiva, true, n =>
            {
                n.CurrentToolObject = eToolObject.LIB_ED_GINGIVA;
                n.Readonly = true;
                return n.RefreshToStyle(new Style(true));
            })));

            // Recomputed whenever the matching renderer changes; these flags enable the delete
            // commands and feed the completion condition below.
            Property<bool> hUJ = new(AutoCompute.Get(_upperJaw, r => r is not null));
            Property<bool> hLJ = new(AutoCompute.Get(_lowerJaw, r => r is not null));
            Property<bool> hCJ = new(AutoCompute.Get(_combinedJaws, r => r is not null));

            // Pick commands carry no enable condition. The three trailing flags passed to
            // LoadMeshAsync are isUpper, isGingiva and isCombined, in that order.
            PickUpperJawCmd = new AsyncRelayCommand(RCCA(nameof(PickUpperJawCmd)), null, () => LoadMeshAsync("SetupEditor_PickUpper", UpperJawPrefix, _upperJaw, true, false, false));
            DeleteUpperJawCmd = new AsyncRelayCommand(RCCA(nameof(DeleteUpperJawCmd)), new AsyncRelayCommand.CA(true, hUJ), () => DeleteMeshAsync(UpperJawPrefix, _upperJaw));

            PickLowerJawCmd = new AsyncRelayCommand(RCCA(nameof(PickLowerJawCmd)), null, () => LoadMeshAsync("SetupEditor_PickLower", LowerJawPrefix, _lowerJaw, false, false, false));
            DeleteLowerJawCmd = new AsyncRelayCommand(RCCA(nameof(DeleteLowerJawCmd)), new AsyncRelayCommand.CA(true, hLJ), () => DeleteMeshAsync(LowerJawPrefix, _lowerJaw));

            PickCombinedJawsCmd = new AsyncRelayCommand(RCCA(nameof(PickCombinedJawsCmd)), null, () => LoadMeshAsync("SetupEditor_PickCombined", CombinedJawsPrefix, _combinedJaws, false, false, true));
            DeleteCombinedJawsCmd = new AsyncRelayCommand(RCCA(nameof(DeleteCombinedJawsCmd)), new AsyncRelayCommand.CA(true, hCJ), () => DeleteMeshAsync(CombinedJawsPrefix, _combinedJaws));

            Property<bool> hUG = new(AutoCompute.Get(_upperGingiva, r => r is not null));
            Property<bool> hLG = new(AutoCompute.Get(_lowerGingiva, r => r is not null));

            PickUpperGingivaCmd = new AsyncRelayCommand(RCCA(nameof(PickUpperGingivaCmd)), null, () => LoadMeshAsync("SetupEditor_PickUpperGingiva", UpperGingivaPrefix, _upperGingiva, true, true, false));
            DeleteUpperGingivaCmd = new AsyncRelayCommand(RCCA(nameof(DeleteUpperGingivaCmd)), new AsyncRelayCommand.CA(true, hUG), () => DeleteMeshAsync(UpperGingivaPrefix, _upperGingiva));
            PickLowerGingivaCmd = new AsyncRelayCommand(RCCA(nameof(PickLowerGingivaCmd)), null, () => LoadMeshAsync("SetupEditor_PickLowerGingiva", LowerGingivaPrefix, _lowerGingiva, false, true, false));
            DeleteLowerGingivaCmd = new AsyncRelayCommand(RCCA(nameof(DeleteLowerGingivaCmd)), new AsyncRelayCommand.CA(true, hLG), () => DeleteMeshAsync(LowerGingivaPrefix, _lowerGingiva));

            // Since && binds tighter than ||, the step is complete when both separate jaws or the
            // combined scan are loaded, and the gingiva meshes are both present or both absent.
            // Example: both jaws plus only the upper gingiva gives (true || false) && (true ==
            // false), which is false.
            var isContentLoaded = new Property<bool>(AutoCompute.Get(hLJ, hUJ, hLG, hUG, hCJ, (a, b, c, d, e) => (a && b || e) && c == d));
            AddCondition(isContentLoaded);

            // The gingiva section is shown only while the core's OcclusalMode is on.
            ShowGingivaSection = new UIPropertyS<bool>(UID(nameof(ShowGingivaSection)), UIAutoCompute.Get(LibraryEditorCore.Instance.OcclusalMode));
        }

        /// <summary>
        /// Both scan tool objects are always drawn visible; all other objects keep the base style.
        /// </summary>
        public override Style GetStyle(eToolObject o)
        {
            switch (o)
            {
                case eToolObject.LIB_ED_JAW_SCAN:
                case eToolObject.LIB_ED_GINGIVA:
                    return Style.Visible;

                default:
                    return base.GetStyle(o);
            }
        }
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            // With no project folder there is nothing to search, so the step falls through to
            // clearing the meshes as if hidden.
            var folder = DataStorage.ProjectFolder.Value;
            if (show && folder != null)
            {
                LTSFile upperJawFile = null;
                LTSFile lowerJawFile = null;
                LTSFile combinedJawsFile = null;
                LTSFile upperGingivaFile = null;
                LTSFile lowerGingivaFile = null;

                // Because ??= skips its right side once a file is found, the first extension in
                // the list wins. Within one extension, the plain name beats the "-load" variant.
                // Gingiva files are only looked up under their plain name.
                var types = GeometryManager.EnumSupportedExtensions().ToArray();
                foreach (var type in types)
                {
                    upperJawFile ??= await folder.TryGetFileAsync(UpperJawPrefix + type) ?? await folder.TryGetFileAsync(UpperJawPrefix + LoadSuffix + type);
                    lowerJawFile ??= await folder.TryGetFileAsync(LowerJawPrefix + type) ?? await folder.TryGetFileAsync(LowerJawPrefix + LoadSuffix + type);
                    combinedJawsFile ??= await folder.TryGetFileAsync(CombinedJawsPrefix + type) ?? await folder.TryGetFileAsync(CombinedJawsPrefix + LoadSuffix + type);
                    upperGingivaFile ??= await folder.TryGetFileAsync(UpperGingivaPrefix + type);
                    lowerGingivaFile ??= await folder.TryGetFileAsync(LowerGingivaPrefix + type);
                }

                // A file that was not found is passed as null, which clears that renderer.
                await SetMeshAsync(upperJawFile, _upperJaw);
                await SetMeshAsync(lowerJawFile, _lowerJaw);
                await SetMeshAsync(combinedJawsFile, _combinedJaws);
                await SetMeshAsync(upperGingivaFile, _upperGingiva);
                await SetMeshAsync(lowerGingivaFile, _lowerGingiva);

            }
            else
            {
                // Clears each renderer with the same flags that SetMeshAsync uses.
                await _upperJaw.SetAsync(null, false, true, true);
                await _lowerJaw.SetAsync(null, false, true, true);
                await _combinedJaws.SetAsync(null, false, true, true);
                await _upperGingiva.SetAsync(null, false, true, true);
                await _lowerGingiva.SetAsync(null, false, true, true);
            }
        }

        protected override Task<bool> ExecuteCoreAsync()
        {
            // If either gingiva mesh is loaded, LoadMode is forced on before the base execution
            // runs, overriding whatever a jaw pick set.
            if (_upperGingiva.Value is not null || _lowerGingiva.Value is not null)
            {
                LibraryEditorCore.Instance.LoadMode.Set(true, false, true, true);
            }
            return base.ExecuteCoreAsync();
        }

        public IRelayCommand PickUpperJawCmd { get; }
        public IRelayCommand DeleteUpperJawCmd { get; }
        public IRelayCommand PickLowerJawCmd { get; }
        public IRelayCommand DeleteLowerJawCmd { get; }
        public IRelayCommand PickCombinedJawsCmd { get; }
        public IRelayCommand DeleteCombinedJawsCmd { get; }
        public IRelayCommand PickUpperGingivaCmd { get; }
        public IRelayCommand DeleteUpperGingivaCmd { get; }
        public IRelayCommand PickLowerGingivaCmd { get; }
        public IRelayCommand DeleteLowerGingivaCmd { get; }

        /// <summary>
        /// Shared by all five pick commands. It shows a picker, replaces the stored copy of the
        /// mesh, updates core modes from the file name and role, aligns the copy by any occlusion
        /// data next to the source, and finally loads it.
        /// </summary>
        private async Task LoadMeshAsync(string title, string prefix, AsyncProperty<RendererBase> dstP, bool isUpper, bool isGingiva, bool isCombined)
        {
            var core = LibraryEditorCore.Instance;
            var dstFolder = DataStorage.ProjectFolder.Value;

            var types = GeometryManager.EnumSupportedExtensions().ToArray();
            var file = await DataStorage.PickFileAsync(new DialogID(0), Resources.GetString(title), types, PickerViewMode.List, PickerLocationId.DocumentsLibrary);
            // A cancelled picker leaves the current mesh and its files untouched.
            if (file is null) return;

            // Old copies are removed first so that a copy under another extension or the other
            // load variant cannot outrank the new file on the next visibility search.
            await DeleteMeshAsync(prefix, dstP);

            // Matched case-insensitively against the whole name. Example: picking "Upper_Load.stl"
            // for the upper jaw stores the copy as "UpperJawScan-load" followed by the file's
            // extension.
            var loadMode = file.Name.Contains("load", StringComparison.OrdinalIgnoreCase);
            core.CombinedMode.Set(isCombined, false, true, true);
            // Gingiva picks leave the occlusal and load modes as they were and never get the load
            // suffix.
            if(!isGingiva)
            {
                core.OcclusalMode.Set(file.Name.Contains("occlusal", StringComparison.OrdinalIgnoreCase), false, true, true);
                core.LoadMode.Set(loadMode, false, true, true);
            }
            else loadMode = false;
            // A combined scan overrides the name-based modes: occlusal is forced on and load
            // forced off.
            if(isCombined)
            {
                core.OcclusalMode.Set(true, false, true, true);
                core.LoadMode.Set(false, false, true, true);
            }

            // The source folder is read before the copy because file is then reassigned to the
            // copy in the project folder.
            var srcFolder = await file.GetParentAsync();
            file = await file.CopyAsync(dstFolder, prefix + (loadMode ? LoadSuffix : string.Empty) + file.Extension, NameCollisionOption.ReplaceExisting);
            // Jaw scans always get an identity transform, which is overwritten below if occlusion
            // data is found.
            if (!isGingiva) await TFM.WriteAsync(dstFolder, prefix + ".tfm", System.Numerics.Matrix4x4.Identity);
            var xml = await srcFolder.TryGetFileAsync("config.xml");
            if (xml is not null)
            {
                var solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(srcFolder, "config.xml");
                // Only the first item in config.xml is used.
                var teethmaster = solbenor?.AllItems.FirstOrDefault();
                if (teethmaster is not null)
                {
                    var mU = teethmaster.InformationUpperJaw.OcclusionPositionMatrix.Matrix;
                    var mL = teethmaster.InformationLowerJaw.OcclusionPositionMatrix.Matrix;

                    var target = App.Current.D3DMain;
                    // The copy, not the source, is transformed and written back. The upper matrix
                    // applies only when isUpper is set, so combined scans and lower meshes use the
                    // lower matrix. Gingiva meshes are transformed but get no .tfm file.
                    var g = await target.GeometryManager.GetGeometryAsync(file.Path, target, false, true, false);
                    g.Transform(isUpper ? mU : mL);
                    if (!isGingiva) await TFM.WriteAsync(dstFolder, prefix + ".tfm", isUpper ? mU : mL);
                    await target.GeometryManager.Write(file.Path, g);
                }
            }

            // The renderer is built from the copied, possibly transformed file.
            await SetMeshAsync(file, dstP);
        }
        /// <summary>
        /// Deletes the plain and "-load" files for every supported extension plus the prefix's .tfm
        /// file, then clears the renderer. It is used by the delete commands and before each pick.
        /// </summary>
        private async Task DeleteMeshAsync(string prefix, AsyncProperty<RendererBase> dstP)
        {
            var folder = DataStorage.ProjectFolder.Value;
            var types = GeometryManager.EnumSupportedExtensions().ToArray();

            foreach (var type in types)
            {
                await folder.DeleteFileAsync(prefix + type, StorageDeleteOption.PermanentDelete);
                await folder.DeleteFileAsync(prefix + LoadSuffix + type, StorageDeleteOption.PermanentDelete);
            }
            await folder.DeleteFileAsync(prefix + ".tfm", StorageDeleteOption.PermanentDelete);
            await SetMeshAsync(null, dstP);
        }
        /// <summary>
        /// Reads the file through the main 3D target's GeometryManager, using a
        /// CorelessMeshRenderer as the renderer factory; a null file clears the property instead.
        /// </summary>
        private async Task SetMeshAsync(LTSFile f, AsyncProperty<RendererBase> dstP)
        {
            var target = App.Current.D3DMain;
            if (f is null)
            {
                await dstP.SetAsync(null, false, true, true);
                return;
            }

            var r = await target.GeometryManager.ReadAsync(f.Path, target, () => new CorelessMeshRenderer(target), false, true);
            await dstP.SetAsync(r, false, true, true);
        }
    }
}
