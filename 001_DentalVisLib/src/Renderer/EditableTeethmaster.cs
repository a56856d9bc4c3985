/*
 * Manages an editable teethmaster: a lower and an upper jaw mesh plus optional gingiva meshes,
 * shell meshes and margin curves, loaded from a folder's config.xml or, when that file is absent,
 * from jaw scan files found in the folder. InitializeAsync disposes earlier renderers, loads the
 * renderers (lower before upper when config.xml exists) and stores the jaw placements in _lowerM
 * and _upperM. When a user moves a jaw, Sync copies the jaw world matrices into those fields, the
 * teethmaster data and the gingiva, shell and curve renderers, and marks the object as edited.
 * SaveAsync writes the data back and clears the edited flag, while the visibility and fixation
 * setters re-style the renderers from the shared flags.
 */
#pragma warning disable CA1416 // supported in *-windows

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.XMLUtils;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Task = System.Threading.Tasks.Task;

namespace Dental.VisLib.Renderer
{
    public class EditableTeethmaster
    {
        /// <summary>
        /// Tool renderer fetched in InitializeAsync; its style follows both _OKETVisible and
        /// _visible, and DisposeAsync hides it before dropping the reference.
        /// </summary>
        private OKETRenderer _OKET;
        /// <summary>
        /// Tracks unsaved changes: set true by Sync and by margin writes, and false after a
        /// successful save or in DisposeAsync.
        /// </summary>
        public readonly Property<bool> Edited;
        /// <summary>
        /// ID of the saving-required popup, passed by reference to RemovePopup when the flag turns
        /// false.
        /// </summary>
        private int _editedPopupID;
        private readonly LTSFolder _path;

        private readonly D3DApp _target;
        /// <summary>
        /// When both jaws are loaded, index 0 holds the lower jaw and index 1 the upper jaw, which
        /// the Lower/Upper accessors, Sync and SetVisibilityAsync rely on; InitializeAsync fills
        /// the gingiva, shell and curve lists in the same lower-then-upper order.
        /// </summary>
        private readonly List<EditableMeshRenderer> _teethmasterMeshes = new List<EditableMeshRenderer>();
        private LibraryReaders.Items.Teethmaster _teethmaster;
        private LibraryReaders.Solbenor _solbenor;
        private Teeth _teethSet;
        /// <summary>
        /// Jaw placements that are also copied to the gingiva, shell and curve renderers; Sync
        /// rewrites them from the jaw meshes.
        /// </summary>
        private Matrix4x4 _lowerM = Matrix4x4.Identity;
        private Matrix4x4 _upperM = Matrix4x4.Identity;
        private bool _visible = true;
        private bool _OKETVisible = true;
        private bool _fixed;
        private bool _showLJ = true;
        private bool _showUJ = true;
        private bool _showShell;
        private bool _computeGingiva;
        private bool _computeShellBoundary2DLine;
        /// <summary>
        /// Copied to each renderer's ForceSymmetry in SetVisibilityAsync; a jaw mesh loaded while
        /// it is set also calls EnforceSymmetry once.
        /// </summary>
        public bool ForceSymmetry;
        private bool _suppressMessages;
        /// <summary>
        /// Held around every change to the four renderer lists and throughout Sync; methods that
        /// await copy the lists inside the lock and await outside it, because C# does not allow
        /// await inside a lock block.
        /// </summary>
        protected readonly object LockO = new object();
        private readonly List<DentalMeshRenderer> _gingivaMeshes = new List<DentalMeshRenderer>();
        private readonly List<DentalMeshRenderer> _shellMeshes = new List<DentalMeshRenderer>();
        private readonly List<CurveRenderer> _curves = new List<CurveRenderer>();

        public EditableTeethmaster(LTSFolder path, D3DApp target)
        {
            _path = path;
            _target = target;
            // The change action shows the saving-required popup when the flag is true and messages
            // are not suppressed, otherwise removes it, and then raises EditedChanged. The second
            // delegate returns true only for a true value on a non-empty teethmaster.
            Edited = new Property<bool>(new PropertyCA<bool>(
                () =>
                {
                    if (Edited.Value && !_suppressMessages)
                        _editedPopupID = D3DApp.AddPopup(Resources.GetString("ToothManager_SavingRequired"));
                    else
                        D3DApp.RemovePopup(ref _editedPopupID);
                    EditedChanged?.Invoke(this, this);
                }, (value, _) => value && !EmptyTeethmaster));
        }

        /// <summary>
        /// ElementAtOrDefault returns null while fewer meshes are loaded than the index needs, so
        /// these accessors never throw on a short list.
        /// </summary>
        public EditableMeshRenderer UpperTeethmaster => _teethmasterMeshes?.ElementAtOrDefault(1);

        public EditableMeshRenderer LowerTeethmaster => _teethmasterMeshes?.ElementAtOrDefault(0);

        public DentalMeshRenderer UpperGingiva => _gingivaMeshes?.ElementAtOrDefault(1);

        public DentalMeshRenderer LowerGingiva => _gingivaMeshes?.ElementAtOrDefault(0);

        public DentalMeshRenderer UpperCover => _shellMeshes?.ElementAtOrDefault(1);

        public DentalMeshRenderer LowerCover => _shellMeshes?.ElementAtOrDefault(0);

        /// <summary>
        /// Clears the edited flag first so its popup is removed, hides the tool renderer, then
        /// disposes all meshes and curves.
        /// </summary>
        public async Task DisposeAsync()
        {
            Edited.Set(false);
            if (_OKET != null)
                await _OKET.RefreshToStyle(Style.Invisible);
            _OKET = null;

            await DisposeRenderersAsync();
        }

        public virtual async Task InitializeAsync()
        {
            // Renderers left from a previous call are disposed first, which also resets the
            // teethmaster data to null.
            await DisposeRenderersAsync();
            var r = await RendererFactory.GetToolRendererForAsync(_target, eToolObject.TeethmasterObject, eDentalObject.None);
            _OKET = r as OKETRenderer;
            await SetOKETVisibilityAsync();

            if (_path != null)
            {
                // With config.xml present the saved data is read and its first item becomes the
                // teethmaster being edited.
                if (await DataStorage.IsFilePresent(_path, "config.xml"))
                {
                    EmptyTeethmaster = false;
                    _solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(_path, "config.xml");
                    _teethmaster = _solbenor.AllItems.FirstOrDefault();
                    _lowerM = _teethmaster.InformationLowerJaw.OcclusionPositionMatrix.Matrix;
                    _upperM = _teethmaster.InformationUpperJaw.OcclusionPositionMatrix.Matrix;
                    // The core transforms replace the stored occlusion matrices only when both
                    // jaws return one; if either is null the matrices read from config.xml stay.
                    var uCoreM = await Tools.GetTotalTransformAsync(eDentalObject.CORE_TM_MaxillaryTransform);
                    var lCoreM = await Tools.GetTotalTransformAsync(eDentalObject.CORE_TM_MandibularTransform);
                    if (uCoreM != null && lCoreM != null)
                    {
                        _upperM = uCoreM.Value;
                        _lowerM = lCoreM.Value;
                    }
                    // The lower jaw is loaded first so it lands at index 0, and it is the one
                    // passed as upside down.
                    await LoadTeethmasterMesh(_teethmaster.LowerJawFilename, LowerM, true);
                    await LoadTeethmasterMesh(_teethmaster.UpperJawFilename, UpperM, false);
                    // Gingiva and shells load only when the matching option was set before this
                    // call.
                    if (_computeGingiva)
                    {
                        await LoadGingivaMesh(_teethmaster.LowerGingivaFilename, LowerM,
                            eDentalObject.CORE_TM_LowerGingiva);
                        await LoadGingivaMesh(_teethmaster.UpperGingivaFilename, UpperM,
                            eDentalObject.CORE_TM_UpperGingiva);
                    }

                    if (_computeShellBoundary2DLine)
                    {
                        await LoadShellMesh(_teethmaster.LowerShellFilename, LowerM,
                            eDentalObject.CORE_TM_LowerMandibularShell);
                        await LoadShellMesh(_teethmaster.UpperShellFilename, UpperM,
                            eDentalObject.CORE_TM_UpperMaxillaryShell);
                        // Margin lines load only together with the shells, each placed with its
                        // own jaw matrix.
                        await LoadLineAsync(_teethmaster.LowerMargin, LowerM);
                        await LoadLineAsync(_teethmaster.UpperMargin, UpperM);
                    }

                    // Applies the current fixed and visible flags to the renderers just created.
                    await SetFixationAsync();
                    await SetVisibilityAsync();
                }
                else
                {
                    // Without config.xml a fresh Solbenor holding one blank teethmaster is built,
                    // and jaw meshes are picked by name from the files with supported geometry
                    // extensions.
                    EmptyTeethmaster = true;
                    _solbenor = new LibraryReaders.Solbenor();
                    _teethmaster = new LibraryReaders.Items.Teethmaster();
                    _solbenor.AllItems.Add(_teethmaster);
                    var supportedExtensions = GeometryManager.EnumSupportedExtensions().ToArray();
                    foreach (var file in await _path.GetFilesAsync(FolderDepth.CurrentLevel, supportedExtensions))
                        if (file.Name.Contains("JawScan", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only names containing JawScan count. A name with exactly one of
                            // Upper or Lower loads as that jaw; for example "UpperJawScan" gives
                            // upper true and lower false, so it loads with isUpsideDown false and
                            // sets UpperJawFilename. A name with both words or neither loads only
                            // if it also contains Combined, and then the same file is loaded
                            // twice, first as lower and then as upper.
                            var upper = file.Name.Contains("Upper", StringComparison.OrdinalIgnoreCase);
                            var lower = file.Name.Contains("Lower", StringComparison.OrdinalIgnoreCase);
                            if (upper == lower)
                            {
                                if (file.Name.Contains("Combined", StringComparison.OrdinalIgnoreCase))
                                {
                                    await LoadTeethmasterMesh(file.Path, Matrix4x4.Identity, true);
                                    await LoadTeethmasterMesh(file.Path, Matrix4x4.Identity, false);
                                    _teethmaster.UpperJawFilename = file.Name;
                                    _teethmaster.LowerJawFilename = file.Name;
                                }
                            }
                            else
                            {
                                await LoadTeethmasterMesh(file.Path, Matrix4x4.Identity, lower);
                                if (upper)
                                    _teethmaster.UpperJawFilename = file.Name;
                                if (lower)
                                    _teethmaster.LowerJawFilename = file.Name;
                            }
                        }

                    // Both jaws get new occlusion matrices because Sync later writes the jaw
                    // placements into them.
                    _teethmaster.InformationLowerJaw = new BDSInformationJaw
                    {
                        OcclusionPositionMatrix = new Dental.Utils.XMLUtils.XMLMatrix()
                    };
                    _teethmaster.InformationUpperJaw = new BDSInformationJaw
                    {
                        OcclusionPositionMatrix = new Dental.Utils.XMLUtils.XMLMatrix()
                    };
                }
            }
        }

        private async Task LoadLineAsync(XMLMargin margin, Matrix4x4 m)
        {
            // A margin without points is skipped, so no curve is created for it.
            if (margin?.Points == null)
                return;
            // The curve is looked up or created by the margin type, so loading the same type again
            // reuses that curve and replaces its points.
            var line = await GetCurveAsync(margin.Type);
            await line.SetPointsAsync(margin.Points.Select(p => new Vector3(p.X, p.Y, p.Z)));
            line.World = m;
        }

        /// <summary>
        /// Uses the lower and upper shell objects as the default outline sources.
        /// </summary>
        public Task<bool> CalculateShellBoundingAsync() =>
            CalculateShellBoundingAsync(eDentalObject.CORE_TM_LowerMandibularShell,
                eDentalObject.CORE_TM_UpperMaxillaryShell);

        public async Task<bool> CalculateShellBoundingAsync(eDentalObject m1, eDentalObject m2)
        {
            // Both outlines are computed along the negative Z direction.
            var dir = new[] { 0, 0, -1f };
            var b = await ComputeLineAsync(m1, dir, eDentalObject.CORE_TM_LowerMandibularObject,
                LowerM, "teeth_lowerjaw");
            // The upper outline is computed only when the lower one succeeded; either failure
            // returns false.
            if (b)
                b = await ComputeLineAsync(m2, dir, eDentalObject.CORE_TM_UpperMaxillaryObject,
                    UpperM, "teeth_upperjaw");
            return b;
        }

        private async Task<bool> ComputeLineAsync(eDentalObject gumAndTeeth, float[] dir, eDentalObject flags, Matrix4x4 m, string marginType)
        {
            // Runs the outline computation as a dispatched parallel task tied to the gumAndTeeth
            // object; the temporary handle is disposed when the lambda ends.
            var t = new DispatchedParallelTaskC<Vector3[]>(
                t =>
                {
                    using var tHO = new TemporaryDentalHandle(t, flags | eDentalObject.CORE_TM_RENDERER);
                    // When FailTaskIf reports a failed core call, the lambda returns without
                    // setting a result.
                    if (t.FailTaskIf(
                            Core3D_WinRT.API.computeMeshOutline((ulong)(long)gumAndTeeth, dir, tHO.Cast, 0.3f),
                            "computeMeshOutline", gumAndTeeth))
                        return;
                    // Get original points
                    if (t.FailTaskIf(Core3D_WinRT.API.getPolyline(tHO.Cast, out var floats), "getPolyline", tHO.Handle))
                        return;
                    // The polyline arrives as flat x, y, z floats, so a length not divisible by 3
                    // is rejected; for example 9 floats become 3 Vector3 points.
                    if (floats == null || floats.Length % 3 != 0)
                        return;
                    t.SetTaskResult(floats.SplitByIntoArray(3, Extensions2.ToVector3).ToArray());
                }, new[] { gumAndTeeth });
            var points = await t.WaitUntilFinishedAndGetResult();
            // Without points nothing is written and false is returned; otherwise the points
            // replace the margin named marginType and its curve is redrawn with matrix m.
            if (points == null)
                return false;
            // add to teethmaster
            await LoadLineAsync(WriteMarginToTeethmaster(_teethmaster, points, marginType), m);
            return true;
        }

        private XMLMargin WriteMarginToTeethmaster(LibraryReaders.Items.Teethmaster teethmaster, IEnumerable<Vector3> calcPoint, string marginType)
        {
            // Reuses the margin with this type or creates one, replaces all its points and sets
            // Edited, so a recomputed outline overwrites the previous one.
            var old = teethmaster.FindOrCreateMargin(marginType);
            old.Points.Clear();
            old.Points.AddRange(calcPoint.Select(item => new XMLPoint(item.X, item.Y, item.Z)));
            Edited.Set(true);
            return old;
        }

        public async Task<bool> SaveAsync()
        {
            // Nothing is saved without a folder or loaded data.
            if (_path == null)
                return false;
            if (_solbenor == null)
                return false;

            // Before writing, each item's per-jaw tooth count is recomputed from descriptor names
            // read as integers: below 30 counts as upper, otherwise lower, and the count is the
            // largest last digit. For example names 16 and 47 give upperCount 6 and lowerCount 7;
            // names that are not integers are skipped.
            foreach (var item in _solbenor.AllItems)
            {
                var upperCount = 0;
                var lowerCount = 0;
                foreach (var toothDescriptor in item.TeethDescriptors.List)
                {
                    var toothIndex = toothDescriptor.Name.AsInt();
                    if (toothIndex is { } i)
                    {
                        if (i < 30)
                            upperCount = Math.Max(upperCount, i % 10);
                        else
                            lowerCount = Math.Max(lowerCount, i % 10);
                    }

                    // The counts are written after every descriptor, so the values left by the
                    // last descriptor are final; an item with no descriptors keeps its earlier
                    // counts.
                    item.InformationLowerJaw.Teeth = lowerCount;
                    item.InformationUpperJaw.Teeth = upperCount;
                }
            }

            // In application test mode nothing is written and the save counts as a success.
            var reportSuccess = Resources.AppModeProperty.Value == EAppMode.ApplicationTest;
            if (!reportSuccess)
                reportSuccess = await LibraryReader.SaveDataIntoFile(_path, "config.xml", _solbenor);
            // Success clears Edited and shows the succeeded popup; failure keeps Edited set and
            // shows the failed popup.
            if (reportSuccess)
            {
                Edited.Set(false);
                SetFailed(false);
            }
            else
            {
                Edited.Set(true);
                SetFailed(true);
            }

            return reportSuccess;
        }

        /// <summary>
        /// Every caller passes true for isUpsideDown only when loading the lower jaw.
        /// </summary>
        private async Task LoadTeethmasterMesh(string filename, Matrix4x4 m, bool isUpsideDown)
        {
            if (string.IsNullOrEmpty(filename))
                return;
            // Each jaw gets its own core object; if none can be created the file is skipped and
            // the jaw list stays shorter.
            var objectHandle = await Tools.CreateObjectAsync(eDentalObject.CORE_USER39_SPARE);
            if (objectHandle.IsNull())
                return;
            var f = filename;
            // Relative file names are resolved against the teethmaster folder.
            if (!Legacy.IsPathRooted(f))
                f = DataStorage.MakeFolderPath(_path.Path) + filename;
            var jaw = await _target.GeometryManager.ReadAsync(f, _target,
                () => new EditableMeshRenderer(_target));
            jaw.CurrentToolObject = eToolObject.TeethmasterJaw;
            await jaw.RefreshToStyle(Style.GrabbableVisible);
            await jaw.IsInteractive.SetAsync(true);
            await jaw.DisplayContent.SetAsync(false);
            jaw.UpsideDown = isUpsideDown;
            jaw.World = m;
            jaw.PostWorld = Matrix4x4.Identity;
            // Moving a jaw triggers Sync, which copies both jaw matrices into the data and the
            // dependent renderers and marks the teethmaster edited.
            jaw.Manipulated += (_, _) =>
            {
                Sync();
            };
            jaw.CurrentDentalObject = objectHandle;
            if (ForceSymmetry)
                jaw.EnforceSymmetry();
            // The mesh is uploaded to the core before it is added to the list under LockO.
            await Tools.UploadMeshToCoreAsync(jaw);
            lock (LockO)
                _teethmasterMeshes.Add(jaw);
        }

        #region Curve

        /// <summary>
        /// Names are matched case-insensitively; a found curve is returned as is, otherwise a new
        /// closed curve is styled, initialized, named, stored in _curves and registered with the
        /// target.
        /// </summary>
        public async Task<CurveRenderer> GetCurveAsync(string name)
        {
            lock (LockO)
            {
                var c = _curves.Find(c => string.Compare(c.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
                if (c != null)
                    return c;
            }
            var newC = new CurveRenderer(_target)
            {
                TooltipVisible = false,
                CurrentToolObject = eToolObject.CurveObject
            };
            await newC.RefreshToStyle(new Style());
            return await ContinueCurveInitializationAsync(newC, name, true);
        }

        private async Task<CurveRenderer> ContinueCurveInitializationAsync(CurveRenderer newC, string name, bool closed)
        {
            await newC.InitializeAsync();
            newC.Initialize();
            await newC.RefreshToStyle(null);
            newC.Name = name;
            await newC.Closed.SetAsync(closed);
            lock (LockO)
                _curves.Add(newC);
            _target.Register(newC);
            return newC;
        }

        #endregion

        private async Task LoadShellMesh(string filename, Matrix4x4 m, eDentalObject handle)
        {
            // Shells get the shell tool object and a default style; a null renderer from an empty
            // or failed file is not added.
            var shell = await GenerateCustomRendererAsync(filename, m, handle);
            if (shell != null)
            {
                shell.CurrentToolObject = eToolObject.SolbeNorhell;
                await shell.RefreshToStyle(new Style());
                lock (LockO)
                    _shellMeshes.Add(shell);
            }
        }

        private async Task LoadGingivaMesh(string filename, Matrix4x4 m, eDentalObject handle)
        {
            // Gingiva gets its own tool object and starts with Style.Empty; a null renderer is not
            // added.
            var gingiva = await GenerateCustomRendererAsync(filename, m, handle);
            if (gingiva != null)
            {
                gingiva.CurrentToolObject = eToolObject.TeethmasterGingiva;
                await gingiva.RefreshToStyle(Style.Empty);
                lock (LockO)
                    _gingivaMeshes.Add(gingiva);
            }
        }

        private async Task<DentalMeshRenderer> GenerateCustomRendererAsync(string filename, Matrix4x4 m, eDentalObject handle)
        {
            // An empty file name yields null, which the callers skip.
            if (string.IsNullOrEmpty(filename))
                return null;
            // The mesh is first set on the core object named by handle; if that task fails no
            // renderer is created.
            var task = Tools.SetMeshEx(_path, filename, _target.GeometryManager, handle);
            await task.WaitUntilFinished();
            if (!task.Succeeded)
                return null;
            var r = await _target.GeometryManager.ReadAsync(DataStorage.MakeFolderPath(_path.Path) + filename, _target,
                () => new DentalMeshRenderer(handle, handle, _target));
            r.CurrentToolObject = eToolObject.TeethmasterManager;
            // Marked Undisposable here; DisposeRenderersAsync clears the mark before disposing it.
            r.Undisposable = true;
            await r.RefreshToStyle(new Style { CanGrab = false });
            _target.Register(handle, r);
            await Tools.UploadMeshToCoreAsync(r);
            await Tools.DoNotSave(handle).WaitUntilFinished();
            r.World = m;
            return r;
        }

        private async Task DisposeRenderersAsync()
        {
            // Lists and data are taken and cleared inside the lock, then disposed outside it
            // because the disposals are awaited.
            var objectToDestroy = new List<eDentalObject>();
            EditableMeshRenderer[] tm;
            DentalMeshRenderer[] gm, sm;
            CurveRenderer[] cl;
            lock (LockO)
            {
                tm = _teethmasterMeshes.ToArray();
                gm = _gingivaMeshes.ToArray();
                sm = _shellMeshes.ToArray();
                cl = _curves.ToArray();
                _teethmasterMeshes.Clear();
                _gingivaMeshes.Clear();
                _shellMeshes.Clear();
                _curves.Clear();
                _teethmaster = null;
                _solbenor = null;
            }

            foreach (var m in tm)
                await m.DisposeAsync();
            // Gingiva and shell renderers were created Undisposable, so the mark is cleared first;
            // their core objects are gathered and destroyed together after all renderers are
            // disposed, while jaw meshes and curves add nothing to that list.
            foreach (var m in gm)
            {
                objectToDestroy.Add(m.CurrentDentalObject);
                m.Undisposable = false;
                await m.DisposeAsync();
            }

            foreach (var m in sm)
            {
                objectToDestroy.Add(m.CurrentDentalObject);
                m.Undisposable = false;
                await m.DisposeAsync();
            }

            foreach (var m in cl)
                await m.DisposeAsync();
            await Tools.Destroy(objectToDestroy).WaitUntilFinished();
        }

        public void Sync()
        {
            lock (LockO)
            {
                // Jaw matrices are read only when exactly two jaw meshes exist, index 0 lower and
                // index 1 upper; any other count makes both identity, and a null entry gives
                // identity for its jaw.
                _lowerM = _teethmasterMeshes.Count == 2 ? _teethmasterMeshes[0]?.World ?? Matrix4x4.Identity : Matrix4x4.Identity;
                _upperM = _teethmasterMeshes.Count == 2 ? _teethmasterMeshes[1]?.World ?? Matrix4x4.Identity : Matrix4x4.Identity;

                // Without loaded data only the two fields change; the renderers and Edited are
                // left alone.
                if (_teethmaster == null)
                    return;
                _teethmaster.InformationLowerJaw.OcclusionPositionMatrix.Matrix = _lowerM;
                _teethmaster.InformationUpperJaw.OcclusionPositionMatrix.Matrix = _upperM;
                // Dependent renderers follow the jaws only when their list holds exactly two
                // entries, lower then upper.
                if (2 == _gingivaMeshes.Count)
                {
                    _gingivaMeshes[0].World = _lowerM;
                    _gingivaMeshes[1].World = _upperM;
                }

                if (2 == _shellMeshes.Count)
                {
                    _shellMeshes[0].World = _lowerM;
                    _shellMeshes[1].World = _upperM;
                }

                if (2 == _curves.Count)
                {
                    _curves[0].World = _lowerM;
                    _curves[1].World = _upperM;
                }

                _teethSet?.UpdateTeethmasterMatrices();
            }

            // Set after the lock is released, so the change action and EditedChanged subscribers
            // run without LockO held.
            Edited.Set(true);
        }

        /// <summary>
        /// Raised by the Edited change action with this instance as both sender and argument.
        /// </summary>
        public event EventHandler<EditableTeethmaster> EditedChanged;

        #region Setters and Getters

        /// <summary>
        /// Creates the descriptor collection on first use and does nothing until teethmaster data
        /// is loaded.
        /// </summary>
        public void Overwrite(int side, int tooth, Matrix4x4 m, string path)
        {
            var teethmaster = _teethmaster;
            if (teethmaster == null)
                return;
            teethmaster.TeethDescriptors ??= new TeethDescriptors();
            teethmaster.TeethDescriptors?.Overwrite(side, tooth, m, path);
        }

        public ToothDescriptor Query(int side, int tooth) => _teethmaster?.TeethDescriptors?.Query(side, tooth);

        /// <summary>
        /// Removes the descriptor found for this side and tooth, if there is one.
        /// </summary>
        public void Delete(int side, int tooth)
        {
            var d = _teethmaster?.TeethDescriptors?.Query(side, tooth);
            if (d != null)
                _teethmaster.TeethDescriptors.Remove(d);
        }

        public Matrix4x4 LowerM => _lowerM;

        public Matrix4x4 UpperM => _upperM;

        public bool OKETVisible => _OKETVisible;

        /// <summary>
        /// Like the other setters below, returns early when the value is unchanged, otherwise
        /// stores it and re-styles the affected renderers.
        /// </summary>
        public async Task SetOKEVisibleAsync(bool value)
        {
            if (_OKETVisible == value)
                return;
            _OKETVisible = value;
            await SetOKETVisibilityAsync();
        }

        /// <summary>
        /// Reports if saving succeeded.
        /// </summary>
        /// <param name="failed"></param>
        public void SetFailed(bool failed)
        {
            D3DApp.AddPopup(Resources.GetString(
                failed ? "ToothManager_SavingFailed" : "ToothManager_SavingSucceeded"), 5000);
        }

        public bool Visible => _visible;

        /// <summary>
        /// Visibility affects both the teethmaster renderers and the tool renderer, so both
        /// refreshes run.
        /// </summary>
        public async Task SetVisibleAsync(bool value)
        {
            if (_visible == value)
                return;
            _visible = value;
            await SetVisibilityAsync();
            await SetOKETVisibilityAsync();
        }

        public bool Fixed => _fixed;

        /// <summary>
        /// Fixation changes jaw interactivity and the style of the gingiva, shell and curve
        /// renderers.
        /// </summary>
        public async Task SetFixedAsync(bool value)
        {
            if (_fixed == value)
                return;
            _fixed = value;
            await SetFixationAsync();
        }

        public LTSFolder Path => _path;

        public bool ShowLJ => _showLJ;

        public async Task SetShowLJAsync(bool value)
        {
            if (_showLJ == value)
                return;
            _showLJ = value;
            await SetVisibilityAsync();
        }

        public bool ShowUJ => _showUJ;

        public async Task SetShowUJAsync(bool value)
        {
            if (_showUJ == value)
                return;
            _showUJ = value;
            await SetVisibilityAsync();
        }

        public bool ShowShellObjects => _showShell;

        public async Task SetShowShellObjectsAsync(bool value)
        {
            if (_showShell == value)
                return;
            _showShell = value;
            await SetVisibilityAsync();
        }

        /// <summary>
        /// Read only by InitializeAsync, so a change takes effect on the next initialization.
        /// </summary>
        public bool ComputeGingiva
        {
            get => _computeGingiva;
            set => _computeGingiva = value;
        }

        /// <summary>
        /// Read only by InitializeAsync, where it also controls loading of the margin lines.
        /// </summary>
        public bool ComputeShell2DBoundingLine
        {
            get => _computeShellBoundary2DLine;
            set => _computeShellBoundary2DLine = value;
        }

        /// <summary>
        /// Sync calls UpdateTeethmasterMatrices on it, and its OverviewMode switches
        /// SetVisibilityAsync to the shifted overview layout.
        /// </summary>
        public Teeth TeethSet
        {
            get => _teethSet;
            set => _teethSet = value;
        }

        private async Task SetFixationAsync()
        {
            // Gingiva, shells and curves get a Style flag that is true only when not fixed and
            // visible, while jaw meshes lose interactivity when fixed. The tasks are started under
            // the lock and awaited together outside it.
            var fixedStyle = new Style(!_fixed && _visible);
            var tasks = new List<Task>();
            lock (LockO)
            {
                foreach (var m in _teethmasterMeshes)
                    tasks.Add(m.IsInteractive.SetAsync(!_fixed));
                foreach (var m in _gingivaMeshes)
                    tasks.Add(m.RefreshToStyle(fixedStyle));
                foreach (var m in _shellMeshes)
                    tasks.Add(m.RefreshToStyle(fixedStyle));
                foreach (var m in _curves)
                    tasks.Add(m.RefreshToStyle(fixedStyle));
            }
            await tasks.WhenAllNonNull();
        }

        private async Task SetVisibilityAsync()
        {
            // Overview mode comes from the teeth set and is off when none is assigned.
            var inOverview = TeethSet?.OverviewMode ?? false;
            EditableMeshRenderer[] tm;
            DentalMeshRenderer[] gm, sm;
            CurveRenderer[] cl;
            lock (LockO)
            {
                tm = _teethmasterMeshes.ToArray();
                gm = _gingivaMeshes.ToArray();
                sm = _shellMeshes.ToArray();
                cl = _curves.ToArray();
            }

            // With exactly two jaws each follows its own ShowLJ or ShowUJ flag; any other count
            // styles every jaw from _visible alone. Overview mode also makes the jaws
            // non-interactive.
            if (tm.Length == 2)
            {
                await tm[0].RefreshToStyle(new Style(_visible && _showLJ));
                tm[0].ForceSymmetry = ForceSymmetry;
                await tm[1].RefreshToStyle(new Style(_visible && _showUJ));
                tm[1].ForceSymmetry = ForceSymmetry;

                if (inOverview)
                {
                    await tm[0].IsInteractive.SetAsync(false);
                    await tm[1].IsInteractive.SetAsync(false);
                }
            }
            else
            {
                foreach (var m in tm)
                {
                    await m.RefreshToStyle(new Style(_visible));
                    m.ForceSymmetry = ForceSymmetry;
                    if (inOverview)
                        await m.IsInteractive.SetAsync(false);
                }
            }

            // In overview mode the upper matrix is followed by a rotation of -π about X, π about Z
            // and a shift of -50 along X; with System.Numerics row vectors a point at (x, y, z)
            // after _upperM ends at (-x - 50, y, -z). The lower matrix is only shifted +50 along
            // X. These copies go to gingiva, shells and curves, and the jaw meshes keep their own
            // World.
            var uM = _upperM;
            if (inOverview)
            {
                uM *= Matrix4x4.CreateRotationX(-MathF.PI);
                uM *= Matrix4x4.CreateRotationZ(MathF.PI);
                uM *= Matrix4x4.CreateTranslation(-50, 0, 0);
            }

            var lM = _lowerM;
            if (inOverview)
                lM *= Matrix4x4.CreateTranslation(50, 0, 0);

            // A pair takes its jaw-specific flag combined with not fixed and visible, and shells
            // and curves also need ShowShellObjects; a list with any other count is hidden and its
            // symmetry switched off.
            if (gm.Length == 2)
            {
                await gm[0].RefreshToStyle(new Style(!_fixed && _visible && _showLJ));
                gm[0].World = lM;
                gm[0].ForceSymmetry = ForceSymmetry;
                await gm[1].RefreshToStyle(new Style(!_fixed && _visible && _showUJ));
                gm[1].World = uM;
                gm[1].ForceSymmetry = ForceSymmetry;
            }
            else
            {
                foreach (var m in gm)
                {
                    await m.RefreshToStyle(Style.Invisible);
                    m.ForceSymmetry = false;
                }
            }

            if (sm.Length == 2)
            {
                await sm[0].RefreshToStyle(new Style(!_fixed && _visible && _showLJ && _showShell));
                sm[0].World = lM;
                sm[0].ForceSymmetry = ForceSymmetry;
                await sm[1].RefreshToStyle(new Style(!_fixed && _visible && _showUJ && _showShell));
                sm[1].World = uM;
                sm[1].ForceSymmetry = ForceSymmetry;
            }
            else
            {
                foreach (var m in sm)
                {
                    await m.RefreshToStyle(Style.Invisible);
                    m.ForceSymmetry = false;
                }
            }

            if (cl.Length == 2)
            {
                await cl[0].RefreshToStyle(new Style(!_fixed && _visible && _showLJ && _showShell));
                cl[0].World = lM;
                cl[0].ForceSymmetry = ForceSymmetry;
                await cl[1].RefreshToStyle(new Style(!_fixed && _visible && _showUJ && _showShell));
                cl[1].World = uM;
                cl[1].ForceSymmetry = ForceSymmetry;
            }
            else
            {
                foreach (var m in cl)
                {
                    await m.RefreshToStyle(Style.Invisible);
                    m.ForceSymmetry = false;
                }
            }
        }

        private async Task SetOKETVisibilityAsync()
        {
            // There is no tool renderer before InitializeAsync or after DisposeAsync, so nothing
            // is styled then.
            if (_OKET == null)
                return;
            await _OKET.RefreshToStyle(new Style(_OKETVisible && _visible));
        }

        public bool SuppressMessages
        {
            get => _suppressMessages;
            set => _suppressMessages = value;
        }

        /// <summary>
        /// Set by InitializeAsync to true when the folder has no config.xml; the constructor's
        /// second delegate reads it.
        /// </summary>
        public bool EmptyTeethmaster { get; private set; }

        #endregion
    }
}
