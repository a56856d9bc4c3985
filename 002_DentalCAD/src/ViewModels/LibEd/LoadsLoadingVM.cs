/*
 * Runs a library-editor step where the user loads upper and lower blank meshes, and optionally
 * configurable blanks, then clicks on a blank to fix the coordinate frame of that jaw's loads.
 * Showing the step reads existing meshes, vendor IDs and stored frames from the project folder and
 * config.xml. Hiding it clears every renderer. Picking a file copies it into the project folder
 * under a fixed prefix, moves it into jaw-scan coordinates and loads it. A click on a plain blank
 * builds a matrix kept in _matrixU or _matrixL and shown by an axis renderer. Executing writes
 * Depth back and, in load mode, stores these values, generates gingiva, teethmaster, cover and
 * margin data, and saves config.xml.
 */
using Core3D_WinRT;
using Dental.CAD.Logic.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.LibraryReaders;
using Dental.Utils.XMLUtils;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using XMLMatrix = Dental.Utils.XMLUtils.XMLMatrix;

namespace Dental.CAD.ViewModels.LibEd
{
    public class LoadsLoadingVM : ToolViewModelBase
    {
        /// <summary>
        /// Opacity multiplier for blank meshes, used both by the constructor's visibleBlanks style
        /// and by GetStyle for the upper blank object.
        /// </summary>
        private const float OpacityFactor = 0.25f;

        /// <summary>
        /// Each renderer property gets a callback in the constructor that tags the renderer with a
        /// tool object, makes it read-only and refreshes it to a style.
        /// </summary>
        private readonly AsyncProperty<RendererBase> _teethmasterU;

        private readonly AsyncProperty<RendererBase> _teethmasterL;

        private readonly AsyncProperty<RendererBase> _blankU;

        private readonly AsyncProperty<RendererBase> _blankL;

        /// <summary>
        /// Configurable blanks are optional. SetMeshAsync marks them as decoration and gives them
        /// no click reaction.
        /// </summary>
        private readonly AsyncProperty<RendererBase> _configurableBlankU;

        private readonly AsyncProperty<RendererBase> _configurableBlankL;

        public readonly UIPropertyS<bool> AllMeshes;

        public readonly UIPropertyC<string> UpperVendorID;

        public readonly UIPropertyC<string> LowerVendorID;

        public readonly UIPropertyC<string> UpperConfigurableVendorID;

        public readonly UIPropertyC<string> LowerConfigurableVendorID;

        /// <summary>
        /// Axis renderers placed at the inverse of _matrixU and _matrixL, so the current loads
        /// frame is visible in the scene.
        /// </summary>
        private readonly AsyncProperty<CoordinateAxisXZYRenderer> _arrowsU;

        private readonly AsyncProperty<CoordinateAxisXZYRenderer> _arrowsL;

        public readonly UIPropertyS<double> Depth;

        public readonly UIPropertyC<string> DepthText;

        /// <summary>
        /// Upper loads frame, taken from config.xml on show or built by a click on the upper blank.
        /// Null means no frame is set, and ExecuteCoreAsync then keeps the MatrixToLoads already
        /// stored.
        /// </summary>
        private Matrix4x4? _matrixU;

        private Matrix4x4? _matrixL;

        /// <summary>
        /// Value of HideArrows2 before the step was shown, restored when it is hidden.
        /// </summary>
        private bool _arrowsState;

        public readonly UIPropertyS<bool> DifferentIDs;




        public LoadsLoadingVM(CtorArgs ctorArgs) : base(ctorArgs)
        {
            // The one-way setter copies the negation of LibraryEditorCore's LoadMode into
            // SkipExpertInteraction.
            var notMainWindowOpen = new Property<bool>(AutoCompute.Get(LibraryEditorCore.Instance.LoadMode, a => !a));
            var _ = new PropertyOneWaySetter<bool>(notMainWindowOpen, SkipExpertInteraction);

            // Teethmaster renderers are read-only and use the plain Style.Visible.
            _teethmasterU = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _teethmasterU, true, n =>
            {
                n.CurrentToolObject = eToolObject.P38_Teethmaster_Upper;
                n.Readonly = true;
                return n.RefreshToStyle(Style.Visible, false);
            }, false)));

            _teethmasterL = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _teethmasterL, true, n =>
            {
                n.CurrentToolObject = eToolObject.P38_Teethmaster_Upper;
                n.Readonly = true;
                return n.RefreshToStyle(Style.Visible, false);
            }, false)));

            // One style shared by all four blank renderers: visible, with opacity scaled by
            // OpacityFactor.
            var visibleBlanks = new Style(true)
            {
                OpacityFactorOverride = OpacityFactor,
            };

            _blankU = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _blankU, true, n =>
            {
                n.CurrentToolObject = eToolObject.P49_LibraryEditorBlank_Upper;
                n.Readonly = true;
                return n.RefreshToStyle(visibleBlanks, false);
            }, false)));

            _blankL = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _blankL, true, n =>
            {
                n.CurrentToolObject = eToolObject.P49_LibraryEditorBlank_Upper;
                n.Readonly = true;
                return n.RefreshToStyle(visibleBlanks, false);
            }, false)));

            _configurableBlankU = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _configurableBlankU, true, n =>
            {
                n.CurrentToolObject = eToolObject.P49_LibraryEditorBlank_Upper;
                n.Readonly = true;
                return n.RefreshToStyle(visibleBlanks, false);
            }, false)));

            _configurableBlankL = new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _configurableBlankL, true, n =>
            {
                n.CurrentToolObject = eToolObject.P49_LibraryEditorBlank_Upper;
                n.Readonly = true;
                return n.RefreshToStyle(visibleBlanks, false);
            }, false)));

            _arrowsU = new AsyncProperty<CoordinateAxisXZYRenderer>(new AsyncPropertyCA<CoordinateAxisXZYRenderer>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _arrowsU, true, n =>
            {
                n.CurrentToolObject = eToolObject.Arrows;
                n.Readonly = true;
                return n.RefreshToStyle(Style.Visible, false);
            }, false)));

            _arrowsL = new AsyncProperty<CoordinateAxisXZYRenderer>(new AsyncPropertyCA<CoordinateAxisXZYRenderer>(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _arrowsL, true, n =>
            {
                n.CurrentToolObject = eToolObject.Arrows;
                n.Readonly = true;
                return n.RefreshToStyle(Style.Visible, false);
            }, false)));

            // Vendor IDs start unset and are filled from config.xml in OnVisibilityChanged.
            UpperVendorID = new UIPropertyC<string>(UID(nameof(UpperVendorID)));
            LowerVendorID = new UIPropertyC<string>(UID(nameof(LowerVendorID)));
            UpperConfigurableVendorID = new UIPropertyC<string>(UID(nameof(UpperConfigurableVendorID)));
            LowerConfigurableVendorID = new UIPropertyC<string>(UID(nameof(LowerConfigurableVendorID)));

            // True only when both plain blanks are loaded, both upper and lower vendor IDs are
            // non-empty, and the configurable blanks are either both loaded or both absent. The
            // `is not null` tests bind tighter than ==, so that clause compares the two presence
            // flags. For example, loading only the upper configurable blank gives true == false,
            // so AllMeshes is false.
            AllMeshes = new UIPropertyS<bool>(UID(nameof(AllMeshes)), UITypeSafeChain.Get<bool>(c =>
                _blankU.ChainValue(c) is not null
             && _blankL.ChainValue(c) is not null
             && _configurableBlankU.ChainValue(c) is not null == _configurableBlankL.ChainValue(c) is not null
             && !string.IsNullOrEmpty(UpperVendorID.ChainValue(c))
             && !string.IsNullOrEmpty(LowerVendorID.ChainValue(c))));
            AddCondition(AllMeshes);

            // Presence flags for the configurable blanks, passed to their delete commands below.
            var hasConfigurableU = new Property<bool>(AutoCompute.Get<bool, RendererBase>(_configurableBlankU, c => c is not null));
            var hasConfigurableL = new Property<bool>(AutoCompute.Get<bool, RendererBase>(_configurableBlankL, c => c is not null));

            // Each pick command passes a resource key for the dialog title, the file-name prefix
            // inside the project folder, and the target property. These prefixes match the names
            // that OnVisibilityChanged and ExecuteCoreAsync search for.
            PickUpperCmd = new AsyncRelayCommand(RCCA(nameof(PickUpperCmd), false, false, false, false), null, () => LoadMeshAsync("SetupEditor_PickUpperBlank", "Upper-blank", _blankU));
            PickLowerCmd = new AsyncRelayCommand(RCCA(nameof(PickLowerCmd), false, false, false, false), null, () => LoadMeshAsync("SetupEditor_PickLowerBlank", "Lower-blank", _blankL));
            PickConfigurableUpperCmd = new AsyncRelayCommand(RCCA(nameof(PickConfigurableUpperCmd), false, false, false, false), null, () => LoadMeshAsync("SetupEditor_PickConfigurableUpperBlank", "Upper-configurableBlank", _configurableBlankU));
            PickConfigurableLowerCmd = new AsyncRelayCommand(RCCA(nameof(PickConfigurableLowerCmd), false, false, false, false), null, () => LoadMeshAsync("SetupEditor_PickConfigurableLowerBlank", "Lower-configurableBlank", _configurableBlankL));
            // Delete commands remove every file with the configurable prefix and clear the
            // renderer.
            DeleteConfigurableUpperCmd = new AsyncRelayCommand(RCCA(nameof(DeleteConfigurableUpperCmd), false, false, false, false), new(true, hasConfigurableU), () => DeleteMeshAsync("Upper-configurableBlank", _configurableBlankU));
            DeleteConfigurableLowerCmd = new AsyncRelayCommand(RCCA(nameof(DeleteConfigurableLowerCmd), false, false, false, false), new(true, hasConfigurableL), () => DeleteMeshAsync("Lower-configurableBlank", _configurableBlankL));

            // False only when both IDs are non-empty and equal ignoring case. For example, "abc"
            // and "ABC" give false, while an empty upper ID gives true.
            DifferentIDs = new UIPropertyS<bool>(UID(nameof(DifferentIDs)), UIAutoCompute.Get<bool, string, string>(UpperVendorID, LowerVendorID, (a, b) =>
            {
                return string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b) || !string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            }));
            AddCondition(DifferentIDs);

            // Depth and DepthText keep each other in sync. A Depth change writes it with two
            // decimals in the current culture (1.5 becomes "1.50" where the decimal mark is a
            // point). A DepthText change parses the text and keeps the current Depth when parsing
            // fails.
            Depth = new UIPropertyS<double>(UID(nameof(Depth)), new UIPropertyCA<double>(
                (_, self) => DepthText.Set(self.Value.ToString("F2", CultureInfo.CurrentCulture))));

            DepthText = new UIPropertyC<string>(UID(nameof(DepthText)), new UIPropertyCA<string>(
                (_, self) => Depth.Set(self.Value.AsDouble() ?? Depth.Value)), false);
        }

        public IRelayCommand PickUpperCmd
        {
            get;
        }

        public IRelayCommand PickLowerCmd
        {
            get;
        }

        public IRelayCommand PickConfigurableUpperCmd
        {
            get;
        }

        public IRelayCommand PickConfigurableLowerCmd
        {
            get;
        }

        public IRelayCommand DeleteConfigurableUpperCmd
        {
            get;
        }

        public IRelayCommand DeleteConfigurableLowerCmd
        {
            get;
        }

        /// <summary>
        /// Loads a mesh file into a renderer property, or clears the property when f is null. The
        /// target is compared by reference with the fields. Only the two plain blanks become
        /// interactive and receive SetWorldReaction, while the configurable blanks are flagged as
        /// decoration; teethmaster meshes get neither.
        /// </summary>
        private async Task SetMeshAsync(LTSFile f, AsyncProperty<RendererBase> dstP)
        {
            var target = App.Current.D3DMain;
            if (f is null)
            {
                await dstP.SetAsync(null, false);
                return;
            }

            // GeometryManager reads the file into a new CorelessMeshRenderer built by the supplied
            // factory.
            var r = await target.GeometryManager.ReadAsync<CorelessMeshRenderer>(f.Path, target, () => new CorelessMeshRenderer(target), false);
            if (dstP == _blankL || dstP == _blankU)
            {
                r.AddReaction(SetWorldReaction);
                await r.IsInteractive.SetAsync(true);
            }

            if (dstP == _configurableBlankL || dstP == _configurableBlankU)
            {
                r.IsDecoration = true;
            }

            await dstP.SetAsync(r, false);
        }

        /// <summary>
        /// Deletes the prefix with every supported extension, not just one. OnVisibilityChanged and
        /// ExecuteCoreAsync take the first extension they find, so a stale file in another format
        /// could otherwise shadow a newer one.
        /// </summary>
        private async Task DeleteMeshAsync(string prefix, AsyncProperty<RendererBase> dstP)
        {
            var folder = DataStorage.ProjectFolder.Value;
            var types = GeometryManager.EnumSupportedExtensions().ToArray();
            foreach (var type in types)
            {
                await folder.DeleteFileAsync(prefix + type, StorageDeleteOption.PermanentDelete);
            }

            // The property is cleared afterwards so the scene no longer shows a mesh whose file is
            // gone.
            await SetMeshAsync(null, dstP);
        }

        /// <summary>
        /// Lets the user pick a mesh, replaces the prefix's file with a copy of it, transforms that
        /// copy into jaw-scan coordinates and loads it into dstP.
        /// </summary>
        private async Task LoadMeshAsync(string title, string prefix, AsyncProperty<RendererBase> dstP)
        {
            var folder = DataStorage.ProjectFolder.Value;
            var types = GeometryManager.EnumSupportedExtensions().ToArray();
            var file = await DataStorage.PickFileAsync(new DialogID(0), Resources.GetString(title), types);
            // A cancelled picker leaves the current file and mesh untouched.
            if (file is null) return;
            await DeleteMeshAsync(prefix, dstP);

            // The picked file is copied under prefix plus its own extension. From here on, file
            // refers to the copy, so later writes never touch the source.
            file = await file.CopyAsync(folder, prefix + file.Extension, NameCollisionOption.ReplaceExisting);

            // Each jaw's scan transform falls back to identity when its .tfm file is missing.
            var mU = await TFM.ReadAsync(folder, "UpperJawScan.tfm") ?? Matrix4x4.Identity;
            var mL = await TFM.ReadAsync(folder, "LowerJawScan.tfm") ?? Matrix4x4.Identity;
            if (file is not null)
            {
                var target = App.Current.D3DMain;
                var gm = target.GeometryManager;
                var geo = await gm.GetGeometryAsync(file.Path, target, false, false, false);
                // Prefixes containing "Lower" (Lower-blank, Lower-configurableBlank) use the lower
                // matrix; all others use the upper one.
                geo.Transform(prefix.Contains("Lower", StringComparison.OrdinalIgnoreCase) ? mL : mU);
                // The transformed geometry overwrites the copy, so the stored blank already sits
                // in jaw-scan coordinates when SetMeshAsync loads it.
                _ = await gm.Write(file.Path, geo);
            }

            await SetMeshAsync(file, dstP);
        }

        /// <summary>
        /// Click reaction of the plain blanks; a left-button click defines that jaw's loads frame.
        /// It builds a matrix that turns the clicked surface normal onto the Z axis, centres the
        /// blank in X and Y, and lowers it so its lowest point lies Depth below zero. It then adds
        /// a quarter turn about Z, stores the matrix, and moves the matching axis renderer.
        /// </summary>
        private Task<bool> SetWorldReaction(RendererBase r, InteractionSource start, InteractionSource end, bool captured, bool released)
        {
            // Only a captured interaction with the left button alone proceeds. Every path returns
            // true.
            if (!captured || !start.IsLeftMouseButtonClicked || start.IsRightMouseButtonClicked || start.IsMiddleMouseButtonClicked)
            {
                return Task.FromResult(true);
            }

            var isUpper = r == _blankU.Value;
            var isLower = r == _blankL.Value;

            // Uses the normal at the end hit, falling back to the start hit when the end has none.
            var pN = (end.HitTestResult ?? start.HitTestResult).NormalObjectSpace;
            // rN is the direction the normal is turned onto: -Z, unless the jaw-specific checks
            // below negate it together with pN.
            var rN = -Vector3.UnitZ;
            if (isUpper && pN.Z > 0)
            {
                pN *= -1;
                rN *= -1;
            }

            if (isLower && pN.Z < 0)
            {
                pN *= -1;
                rN *= -1;
            }

            // Starts from the inverse of the blank's visible world matrix. With System.Numerics
            // row vectors, each later *= appends a step applied after the earlier ones.
            var _ = r.VisibleWorld;
            var transform = _.InvertM();

            // First step: keep the normal's X and Z and rotate that direction onto rN.
            var yz = new Vector3(pN.X, 0, pN.Z).PatchedNormalize();
            transform *= RendererBase.RotateFromTo(yz, rN, false);

            // Second step: take the normal after the first rotation, keep its Y and Z, and rotate
            // that onto rN, which completes the alignment.
            var xz = Vector3.TransformNormal(pN, transform);
            var xy = new Vector3(0, xz.Y, xz.Z).PatchedNormalize();
            transform *= RendererBase.RotateFromTo(xy, rN, false);

            // The blank's vertices under the partial transform give the bounding box used to place
            // it.
            var t = r.ExtVertices.Select(v => Vector3.Transform(v.Position, transform)).ToArray();
            var bb = new QuickBoundingBox(t);
            // Shifts the box centre to X = Y = 0 and the lowest point to Z = -Depth; for example,
            // Min.Z 4.0 with Depth 0.5 gives a Z shift of -4.5. Depth is read only at click time,
            // so a later Depth change leaves a stored frame where it is.
            transform *= Matrix4x4.CreateTranslation(-bb.Center.XY0());
            transform *= Matrix4x4.CreateTranslation(new Vector3(0, 0, -bb.Min.Z - (float)Depth.Value));

            if (isUpper)
            {
                // Upper frames end with a -90° turn about Z and lower frames with +90°. The axis
                // renderer shows each frame through the inverted matrix.
                transform *= Matrix4x4.CreateRotationZ(-MathF.PI * 0.5f);
                _matrixU = transform;
                var mU = _matrixU ?? Matrix4x4.Identity;
                _arrowsU.Value.WorldM = mU.GetInverted();
            }

            if (isLower)
            {
                transform *= Matrix4x4.CreateRotationZ(MathF.PI * 0.5f);
                _matrixL = transform;
                var mL = _matrixL ?? Matrix4x4.Identity;
                _arrowsL.Value.WorldM = mL.GetInverted();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// The upper blank object gets the same translucent style as the constructor's
        /// visibleBlanks. The listed objects get null, and anything else falls back to the base
        /// class.
        /// </summary>
        public override Style GetStyle(eToolObject o)
        {
            switch (o)
            {
                case eToolObject.P50_LibraryEditorBlank_Lower:
                case eToolObject.P51_LibraryEditorConfigurableBlank_Upper:
                case eToolObject.P38_Teethmaster_Upper:
                case eToolObject.P39_Teethmaster_Lower:
                case eToolObject.P94_Cover:
                case eToolObject.Arrows:
                    return null;

                case eToolObject.P49_LibraryEditorBlank_Upper:
                    return new Style(true)
                    {
                        OpacityFactorOverride = OpacityFactor,
                    };

                default:
                    return base.GetStyle(o);
            }
        }

        /// <summary>
        /// Showing with a project folder loads all six meshes, the vendor IDs and the frames from
        /// that folder. Hiding, or showing without a folder, clears every renderer and both frames.
        /// HideArrows2 is forced on while shown and restored on hide, and Depth is taken from
        /// LibraryEditorCore on show.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            var folder = DataStorage.ProjectFolder.Value;
            var target = App.Current.D3DMain;

            if (show && folder is not null)
            {
                LTSFile upperTeethmaster = null;
                LTSFile lowerTeethmaster = null;
                LTSFile upperBlank = null;
                LTSFile lowerBlank = null;
                LTSFile upperCfgBlank = null;
                LTSFile lowerCfgBlank = null;
                var types = GeometryManager.EnumSupportedExtensions().ToArray();
                // Extensions are tried in enumeration order, and ??= stops looking once a name is
                // found, so when two formats exist for one prefix the earlier extension wins. A
                // prefix with no file stays null, and its property is cleared.
                foreach (var type in types)
                {
                    upperTeethmaster ??= await folder.TryGetFileAsync("Upper" + type);
                    lowerTeethmaster ??= await folder.TryGetFileAsync("Lower" + type);
                    upperBlank ??= await folder.TryGetFileAsync("Upper-blank" + type);
                    lowerBlank ??= await folder.TryGetFileAsync("Lower-blank" + type);
                    upperCfgBlank ??= await folder.TryGetFileAsync("Upper-configurableBlank" + type);
                    lowerCfgBlank ??= await folder.TryGetFileAsync("Lower-configurableBlank" + type);
                }

                await SetMeshAsync(upperTeethmaster, _teethmasterU);
                await SetMeshAsync(lowerTeethmaster, _teethmasterL);
                await SetMeshAsync(upperBlank, _blankU);
                await SetMeshAsync(lowerBlank, _blankL);
                await SetMeshAsync(upperCfgBlank, _configurableBlankU);
                await SetMeshAsync(lowerCfgBlank, _configurableBlankL);

                // Only the first item of config.xml is used. A missing file or item leaves the
                // vendor IDs empty and the frames null.
                var solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(folder, "config.xml");
                var teethmaster = solbenor?.AllItems.FirstOrDefault();

                UpperVendorID.Set(teethmaster?.InformationUpperJaw?.VendorID ?? string.Empty, false);
                LowerVendorID.Set(teethmaster?.InformationLowerJaw?.VendorID ?? string.Empty, false);
                UpperConfigurableVendorID.Set(teethmaster?.InformationUpperJaw?.ConfigurableVendorID ?? string.Empty, false);
                LowerConfigurableVendorID.Set(teethmaster?.InformationLowerJaw?.ConfigurableVendorID ?? string.Empty, false);

                _matrixU = teethmaster?.InformationUpperJaw?.MatrixToLoads?.Matrix;
                _matrixL = teethmaster?.InformationLowerJaw?.MatrixToLoads?.Matrix;

                // Fresh axis renderers are created on each show and placed at the inverse of the
                // stored frame, or at identity when none is stored.
                var arrowsU = new CoordinateAxisXZYRenderer(target);
                arrowsU.Initialize();
                await _arrowsU.SetAsync(arrowsU, false);

                var arrowsL = new CoordinateAxisXZYRenderer(target);
                arrowsL.Initialize();
                await _arrowsL.SetAsync(arrowsL, false);

                var mU = _matrixU ?? Matrix4x4.Identity;
                var mL = _matrixL ?? Matrix4x4.Identity;

                arrowsU.WorldM = mU.GetInverted();
                arrowsL.WorldM = mL.GetInverted();
            }
            else
            {
                await _teethmasterU.SetAsync(null, false);
                await _teethmasterL.SetAsync(null, false);
                await _blankU.SetAsync(null, false);
                await _blankL.SetAsync(null, false);
                await _configurableBlankU.SetAsync(null, false);
                await _configurableBlankL.SetAsync(null, false);
                _matrixU = null;
                _matrixL = null;
                await _arrowsU.SetAsync(null, false);
                await _arrowsL.SetAsync(null, false);
            }

            if (show)
            {
                // Saves the previous HideArrows2 value before forcing it on, so hiding can restore
                // it.
                _arrowsState = target.HideArrows2.Value;
                target.HideArrows2.Set(true);
            }
            else
            {
                target.HideArrows2.Set(_arrowsState);
            }

            if (show)
            {
                Depth.Set(LibraryEditorCore.Instance.Depth.Value);
            }
        }

        /// <summary>
        /// Commits the step. Depth is always written to LibraryEditorCore; outside load mode
        /// nothing else happens and the step succeeds. In load mode it updates the first config.xml
        /// item and derives gingiva, teethmaster, cover and margin data from the occlusal and blank
        /// meshes. It saves config.xml only after all of that succeeds, and any missing input or
        /// failed step returns false before the save.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            var core = LibraryEditorCore.Instance;
            core.Depth.Set((float)Depth.Value);
            if (!core.LoadMode.Value) return true;

            var folder = DataStorage.ProjectFolder.Value;
            if (folder is null) return false;

            var solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(folder, "config.xml");
            var teethmaster = solbenor?.AllItems?.FirstOrDefault();
            if (teethmaster is null) return false;

            teethmaster.InformationUpperJaw.VendorID = UpperVendorID.Value;
            teethmaster.InformationLowerJaw.VendorID = LowerVendorID.Value;
            teethmaster.InformationUpperJaw.ConfigurableVendorID = UpperConfigurableVendorID.Value;
            teethmaster.InformationLowerJaw.ConfigurableVendorID = LowerConfigurableVendorID.Value;

            // A frame is written only when one is set; otherwise the MatrixToLoads already in
            // config.xml is kept.
            if (_matrixU.HasValue) teethmaster.InformationUpperJaw.MatrixToLoads = new XMLMatrix(_matrixU.Value);
            if (_matrixL.HasValue) teethmaster.InformationLowerJaw.MatrixToLoads = new XMLMatrix(_matrixL.Value);

            // CoverMeshRadius is the offset for gingiva creation, cover meshes and margin
            // polylines alike.
            var offset = core.CoverMeshRadius.Value;
            var target = App.Current.D3DMain;
            var gm = target.GeometryManager;

            // Twelve increments match the twelve steps below: four mesh reads, then two each of
            // gingiva meshes, teethmaster meshes, cover meshes and margin sets.
            using (var progress = new ProgressRegion(12))
            {
                // Upper-occlusal.stl and Lower-occlusal.stl must already exist in the project
                // folder.
                var oU = await gm.GetGeometryAsync(Legacy.CombinePaths(folder.Path, "Upper-occlusal.stl"), target, false, false, false);
                progress.Increment();
                if (oU is null) return false;

                var oL = await gm.GetGeometryAsync(Legacy.CombinePaths(folder.Path, "Lower-occlusal.stl"), target, false, false, false);
                progress.Increment();
                if (oL is null) return false;

                LTSFile upperBlank = null;
                LTSFile lowerBlank = null;

                // Blank lookup uses the same first-extension-wins search as OnVisibilityChanged.
                var types = GeometryManager.EnumSupportedExtensions().ToArray();
                foreach (var type in types)
                {
                    upperBlank ??= await folder.TryGetFileAsync("Upper-blank" + type);
                    lowerBlank ??= await folder.TryGetFileAsync("Lower-blank" + type);
                }

                if (upperBlank is null) return false;
                if (lowerBlank is null) return false;

                var glU = await gm.GetGeometryAsync(upperBlank.Path, target, false, false, false);
                progress.Increment();
                if (glU is null) return false;

                var glL = await gm.GetGeometryAsync(lowerBlank.Path, target, false, false, false);
                progress.Increment();
                if (glL is null) return false;

                (Geometry gU, var lU) = await GenerateGingivaMesh(oU, glU, "Upper-gingiva.stl", true);
                progress.Increment();
                if (gU is null) return false;

                (Geometry gL, var lL) = await GenerateGingivaMesh(oL, glL, "Lower-gingiva.stl", false);
                progress.Increment();
                if (gL is null) return false;

                // Teethmaster meshes come from occlusal plus gingiva, and cover meshes from
                // occlusal plus blank.
                _ = await TeethmasterExportVM.ComputeTeethmasterAsync(oU, gU, "Upper.stl", true);
                progress.Increment();

                _ = await TeethmasterExportVM.ComputeTeethmasterAsync(oL, gL, "Lower.stl", false);
                progress.Increment();

                await TeethmasterExportVM.ComputeCoverMeshAsync(oU, glU, "Upper-cover.stl", true, offset);
                progress.Increment();

                await TeethmasterExportVM.ComputeCoverMeshAsync(oL, glL, "Lower-cover.stl", false, offset);
                progress.Increment();

                await TeethmasterExportVM.ComputeMarginPolylinesAsync(offset, oU, true, teethmaster, "teeth_upperjaw");
                progress.Increment();

                await TeethmasterExportVM.ComputeMarginPolylinesAsync(offset, oL, false, teethmaster, "teeth_lowerjaw");
                progress.Increment();

                // Records the generated file names in the config item that is saved below.
                teethmaster.UpperGingivaFilename = "Upper-gingiva.stl";
                teethmaster.LowerGingivaFilename = "Lower-gingiva.stl";
                teethmaster.UpperShellFilename = core.LoadMode.Value ? "Upper-cover.stl" : string.Empty;
                teethmaster.LowerShellFilename = core.LoadMode.Value ? "Lower-cover.stl" : string.Empty;
            }

            // The method's result is the outcome of saving the updated config.xml.
            return await LibraryReader.SaveDataIntoFile(folder, "config.xml", solbenor);

            // Runs the native gingiva computation on a dispatched task and writes the result under
            // name in the project folder. It returns the gingiva geometry with its contour point
            // lists, or a pair of nulls when the task yields no result.
            async Task<Tuple<Geometry, List<List<Vector3>>>> GenerateGingivaMesh(Geometry teeth, Geometry gingivaLoad, string name, bool isUpper)
            {
                var gm = App.Current.D3DMain.GeometryManager;
                var folder = DataStorage.ProjectFolder.Value;
                var t = new DispatchedParallelTaskC<Tuple<Geometry, List<List<Vector3>>>>((a) =>
                {
                    // Three temporary handles: x receives the teeth mesh, y the blank mesh, and z
                    // the gingiva output.
                    using var x = new TemporaryDentalHandle(a, eDentalObject.GeometryEvaluator | (isUpper ? eDentalObject.Upper : eDentalObject.Lower));
                    using var y = new TemporaryDentalHandle(a, eDentalObject.GeometryEvaluator | (isUpper ? eDentalObject.Upper : eDentalObject.Lower));
                    using var z = new TemporaryDentalHandle(a, eDentalObject.GeometryEvaluator | (isUpper ? eDentalObject.Upper : eDentalObject.Lower));

                    // The || chain stops at the first call that FailTaskIf reports as failed,
                    // returning without setting a task result.
                    if (a.FailTaskIf(API.setMesh(x.Cast, teeth.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), teeth.Indices.ToArray()), "setMesh", x.Handle) ||
                        a.FailTaskIf(API.setMesh(y.Cast, gingivaLoad.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), gingivaLoad.Indices.ToArray()), "setMesh", y.Handle) ||
                        a.FailTaskIf(API.createGingiva(x.Cast, y.Cast, offset, z.Cast, out float[] vertices, out int[] nvert), "createGingiva", z.Cast) ||
                        a.FailTaskIf(API.getMesh(z.Cast, out var g), "getMesh", z.Handle)) return;

                    // vertices is a flat float array split into points of three floats, and each
                    // nvert entry divided by three is the point count of the next contour. For
                    // example, nvert {9, 6} yields contours of points 0–2 and 3–4.
                    var contours = new List<List<Vector3>>();
                    var all = vertices.SplitByIntoArray(3, f => f.ToVector3()).ToArray();
                    var i = 0;
                    foreach (var n in nvert)
                    {
                        var d = n / 3;
                        contours.Add(new List<Vector3>(all.Skip(i).Take(d)));
                        i += d;
                    }

                    a.SetTaskResult(new Tuple<Geometry, List<List<Vector3>>>(g?.AsGeometry(), contours));
                });

                var result = await t.WaitUntilFinishedAndGetResultEx();

                var gG = result?.Item1;
                // Only a non-null geometry is written to disk.
                if (gG is not null)
                {
                    _ = await gm.Write(Legacy.CombinePaths(folder.Path, name), gG);
                }

                // A missing result becomes (null, null), which the caller treats as failure.
                return result ?? new Tuple<Geometry, List<List<Vector3>>>(null, null);
            }
        }
    }
}
