/*
 * Drives a face preview that shows a photo texture on a vertical plane next to a chosen set of
 * library jaw and gingiva meshes. A folder the user picks is remembered in the platform's
 * future-access list. Each time the view is shown, LoadTexturesAsync turns that folder's PNG files
 * into textures and its text files into TeethPlacementParams, and PopulateSolbenorAsync loads
 * every library entry's meshes and fills the name list. Picking a name through SelectedTeethmaster
 * replaces the mesh renderers with those of that entry. Each step first releases what its previous
 * run created, so showing the view again does not add to what was created before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP.DirectX;

using Windows.Storage.AccessCache;
using Dental.Utils.LibraryReaders;

namespace Dental.CAD.ViewModels
{
    public class SMFaceViewModel : SolbeNoretupViewModel
    {
        /// <summary>
        /// Name of the library entry whose meshes are shown; its callback, set up in the
        /// constructor, runs LoadSelectedTeethmasterAsync.
        /// </summary>
        public readonly AsyncUIPropertyC<string> SelectedTeethmaster;

        /// <summary>
        /// Key under which the picked folder is stored in
        /// StorageApplicationPermissions.FutureAccessList, so the folder can be reopened later
        /// without asking again.
        /// </summary>
        public const string FolderToken = "SmileAnalyticsTextureFolder";

        public SMFaceViewModel() : this(CtorArgs.Default)
        {
        }

        /// <summary>
        /// Texture ids created by the latest LoadTexturesAsync run; CleanUsedResourcesAsync deletes
        /// them before the next run.
        /// </summary>
        private readonly List<uint> _usedTextures = new List<uint>();
        /// <summary>
        /// Plane renderers created by LoadTexturesAsync; disposed in CleanUsedResourcesAsync.
        /// </summary>
        private readonly List<RendererBase> _usedPlaneRenderers = new List<RendererBase>();
        /// <summary>
        /// Renderers for the currently selected entry's four meshes; LoadSelectedTeethmasterAsync
        /// replaces the whole set on each selection.
        /// </summary>
        private readonly List<RendererBase> _usedTeethmasterRenderers = new List<RendererBase>();

        /// <summary>
        /// Bindable list of the entry names that are keys in _teethmasterObjects.
        /// </summary>
        public readonly ObservableCollection<string> Solbenor = new ObservableCollection<string>();
        /// <summary>
        /// Maps an entry's DisplayName to its mesh handles in the order lower jaw, upper jaw, lower
        /// gingiva, upper gingiva; a mesh that failed to load stays eDentalObject.Null.
        /// </summary>
        private readonly Dictionary<string, Tuple<eDentalObject, eDentalObject, eDentalObject, eDentalObject>> _teethmasterObjects = new Dictionary<string, Tuple<eDentalObject, eDentalObject, eDentalObject, eDentalObject>>();
        /// <summary>
        /// Static, so the library XML is read once and then shared by every instance of this view
        /// model.
        /// </summary>
        private static Solbenor _solbenor;

        /// <summary>
        /// Values read from one placement text file: two 4x4 matrices and eight 2D points.
        /// </summary>
        public struct TeethPlacementParams
        {
            public Matrix4x4 upperTeethRot;
            public Matrix4x4 lowerTeethRot;
            public Vector2[] teethPoints;
        }

        /// <summary>
        /// One entry per text file, in file-name order, filled by LoadTexturesAsync and cleared
        /// with the textures.
        /// </summary>
        private readonly List<TeethPlacementParams> _teethPlacements = new List<TeethPlacementParams>();

        public SMFaceViewModel(CtorArgs args) : base(args)
        {
            // The old token is removed before the new one is stored, so cancelling the picker
            // (null folder) leaves no stored folder and LoadTexturesAsync will then return at
            // once. The command does not reload anything itself.
            this.SelectFolderCommand = new AsyncRelayCommand(this.RCCA(nameof(SelectFolderCommand)), null, async delegate
            {
                LTSFolder f = await DataStorage.PickFolderAsync(new Dental.Utils.MVVM.DialogID(), PickerViewMode.List, PickerLocationId.Desktop);
                if (global::Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.ContainsItem(FolderToken))
                {
                    global::Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.Remove(FolderToken);
                }
                if (f != null)
                {
                    global::Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.AddOrReplace(FolderToken, await f.ToUWPAsync());
                }
            });

            this.LoadTexturesCommand = new AsyncRelayCommand(this.RCCA(nameof(LoadTexturesCommand)), null, this.LoadTexturesAsync);
            
            this.SelectedTeethmaster = new AsyncUIPropertyC<string>(this.UID(nameof(SelectedTeethmaster)), new AsyncUIPropertyCA<string>(async (enforce, self) =>
            {
                await this.LoadSelectedTeethmasterAsync();
            }));
        }

        //________________________________________

        public IRelayCommand SelectFolderCommand { get; }
        public IRelayCommand LoadTexturesCommand { get; }

        //________________________________________

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            if (show)
            {
                await this.LoadTexturesAsync();
                await this.PopulateSolbenorAsync();
            }
        }

        //________________________________________

        public override Style GetStyle(eToolObject o)
        {
            switch (o)
            {
                case eToolObject.SMFaceUpper:
                case eToolObject.SMFaceLower:
                    return new Style();
            }
            return base.GetStyle(o);
        }

        //________________________________________

        public async Task LoadTexturesAsync()
        {
            // Without a stored folder the method returns before cleaning, so textures and planes
            // from an earlier load stay in place.
            if (!global::Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.ContainsItem(FolderToken)) return;

            // Frees the previous textures, placements and planes so the lists below hold only this
            // run's results.
            await this.CleanUsedResourcesAsync();

            D3DApp target = App.Current.D3DMain;

            LTSFolder folder = await DataStorage.GetFolderFromFutureAccessListRaw(FolderToken);
            // Only the folder's top level is read, filtered to .png and .txt files.
            List<LTSFile> allFiles = await folder.GetFilesAsync(FolderDepth.Shallow, ".png", ".txt");
            // Sorting by name keeps both _usedTextures and _teethPlacements in a stable,
            // name-based order across loads.
            allFiles = allFiles.OrderBy(file => file.Name).ToList();

            foreach (var file in allFiles)
            {
                string fname = file.Path.ToLowerInvariant();
                if (fname.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Each image becomes a texture through the texture manager, and its id is kept
                    // so it can be deleted later.
                    _usedTextures.Add((await target.TextureManager.LoadOnceAndGetAsync(fname)).ToSingleId());
                }
                if (fname.EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The lambda below captures this local itself, not a copy, so the fields it
                    // writes on the worker thread are what gets added after the await.
                    TeethPlacementParams placement = new TeethPlacementParams();
                    await Task.Run(() =>
                            {
                                Task.Yield();
                                string[] separator = { " " };
                                string[] fileContent = System.IO.File.ReadAllLines(fname);
                                string[][] upperTeethAxis = new string[4][];
                                // Each row is split on spaces with empty entries dropped, so "1  0
                                // 0 0" gives four tokens, and token j of row i lands in
                                // M(i+1)(j+1).
                                upperTeethAxis[0] = fileContent[1].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                upperTeethAxis[1] = fileContent[2].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                upperTeethAxis[2] = fileContent[3].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                upperTeethAxis[3] = fileContent[4].Split(separator, StringSplitOptions.RemoveEmptyEntries);

                                // A token that Conversions.AsFileFloat cannot turn into a number
                                // gives null, which is stored as 0.
                                placement.upperTeethRot.M11 = Conversions.AsFileFloat(upperTeethAxis[0][0]) ?? 0;
                                placement.upperTeethRot.M12 = Conversions.AsFileFloat(upperTeethAxis[0][1]) ?? 0;
                                placement.upperTeethRot.M13 = Conversions.AsFileFloat(upperTeethAxis[0][2]) ?? 0;
                                placement.upperTeethRot.M14 = Conversions.AsFileFloat(upperTeethAxis[0][3]) ?? 0;
                                placement.upperTeethRot.M21 = Conversions.AsFileFloat(upperTeethAxis[1][0]) ?? 0;
                                placement.upperTeethRot.M22 = Conversions.AsFileFloat(upperTeethAxis[1][1]) ?? 0;
                                placement.upperTeethRot.M23 = Conversions.AsFileFloat(upperTeethAxis[1][2]) ?? 0;
                                placement.upperTeethRot.M24 = Conversions.AsFileFloat(upperTeethAxis[1][3]) ?? 0;
                                placement.upperTeethRot.M31 = Conversions.AsFileFloat(upperTeethAxis[2][0]) ?? 0;
                                placement.upperTeethRot.M32 = Conversions.AsFileFloat(upperTeethAxis[2][1]) ?? 0;
                                placement.upperTeethRot.M33 = Conversions.AsFileFloat(upperTeethAxis[2][2]) ?? 0;
                                placement.upperTeethRot.M34 = Conversions.AsFileFloat(upperTeethAxis[2][3]) ?? 0;
                                placement.upperTeethRot.M41 = Conversions.AsFileFloat(upperTeethAxis[3][0]) ?? 0;
                                placement.upperTeethRot.M42 = Conversions.AsFileFloat(upperTeethAxis[3][1]) ?? 0;
                                placement.upperTeethRot.M43 = Conversions.AsFileFloat(upperTeethAxis[3][2]) ?? 0;
                                placement.upperTeethRot.M44 = Conversions.AsFileFloat(upperTeethAxis[3][3]) ?? 0;

                                string[][] lowerTeethAxis = new string[4][];
                                lowerTeethAxis[0] = fileContent[7].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                lowerTeethAxis[1] = fileContent[8].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                lowerTeethAxis[2] = fileContent[9].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                lowerTeethAxis[3] = fileContent[10].Split(separator, StringSplitOptions.RemoveEmptyEntries);

                                placement.lowerTeethRot.M11 = Conversions.AsFileFloat(lowerTeethAxis[0][0]) ?? 0;
                                placement.lowerTeethRot.M12 = Conversions.AsFileFloat(lowerTeethAxis[0][1]) ?? 0;
                                placement.lowerTeethRot.M13 = Conversions.AsFileFloat(lowerTeethAxis[0][2]) ?? 0;
                                placement.lowerTeethRot.M14 = Conversions.AsFileFloat(lowerTeethAxis[0][3]) ?? 0;
                                placement.lowerTeethRot.M21 = Conversions.AsFileFloat(lowerTeethAxis[1][0]) ?? 0;
                                placement.lowerTeethRot.M22 = Conversions.AsFileFloat(lowerTeethAxis[1][1]) ?? 0;
                                placement.lowerTeethRot.M23 = Conversions.AsFileFloat(lowerTeethAxis[1][2]) ?? 0;
                                placement.lowerTeethRot.M24 = Conversions.AsFileFloat(lowerTeethAxis[1][3]) ?? 0;
                                placement.lowerTeethRot.M31 = Conversions.AsFileFloat(lowerTeethAxis[2][0]) ?? 0;
                                placement.lowerTeethRot.M32 = Conversions.AsFileFloat(lowerTeethAxis[2][1]) ?? 0;
                                placement.lowerTeethRot.M33 = Conversions.AsFileFloat(lowerTeethAxis[2][2]) ?? 0;
                                placement.lowerTeethRot.M34 = Conversions.AsFileFloat(lowerTeethAxis[2][3]) ?? 0;
                                placement.lowerTeethRot.M41 = Conversions.AsFileFloat(lowerTeethAxis[3][0]) ?? 0;
                                placement.lowerTeethRot.M42 = Conversions.AsFileFloat(lowerTeethAxis[3][1]) ?? 0;
                                placement.lowerTeethRot.M43 = Conversions.AsFileFloat(lowerTeethAxis[3][2]) ?? 0;
                                placement.lowerTeethRot.M44 = Conversions.AsFileFloat(lowerTeethAxis[3][3]) ?? 0;

                                string[][] teethPoints = new string[8][];
                                teethPoints[0] = fileContent[13].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[1] = fileContent[14].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[2] = fileContent[15].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[3] = fileContent[16].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[4] = fileContent[17].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[5] = fileContent[18].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[6] = fileContent[19].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                teethPoints[7] = fileContent[20].Split(separator, StringSplitOptions.RemoveEmptyEntries);

                                // Each point line gives X from its first token and Y from its
                                // second; any tokens after these are not read.
                                placement.teethPoints = new Vector2[8];
                                placement.teethPoints[0] = new Vector2(Conversions.AsFileFloat(teethPoints[0][0]) ?? 0, Conversions.AsFileFloat(teethPoints[0][1]) ?? 0);
                                placement.teethPoints[1] = new Vector2(Conversions.AsFileFloat(teethPoints[1][0]) ?? 0, Conversions.AsFileFloat(teethPoints[1][1]) ?? 0);
                                placement.teethPoints[2] = new Vector2(Conversions.AsFileFloat(teethPoints[2][0]) ?? 0, Conversions.AsFileFloat(teethPoints[2][1]) ?? 0);
                                placement.teethPoints[3] = new Vector2(Conversions.AsFileFloat(teethPoints[3][0]) ?? 0, Conversions.AsFileFloat(teethPoints[3][1]) ?? 0);
                                placement.teethPoints[4] = new Vector2(Conversions.AsFileFloat(teethPoints[4][0]) ?? 0, Conversions.AsFileFloat(teethPoints[4][1]) ?? 0);
                                placement.teethPoints[5] = new Vector2(Conversions.AsFileFloat(teethPoints[5][0]) ?? 0, Conversions.AsFileFloat(teethPoints[5][1]) ?? 0);
                                placement.teethPoints[6] = new Vector2(Conversions.AsFileFloat(teethPoints[6][0]) ?? 0, Conversions.AsFileFloat(teethPoints[6][1]) ?? 0);
                                placement.teethPoints[7] = new Vector2(Conversions.AsFileFloat(teethPoints[7][0]) ?? 0, Conversions.AsFileFloat(teethPoints[7][1]) ?? 0);
                            });
                    _teethPlacements.Add(placement);
                }
            }

            // A single vertical plane shows the first loaded image.
            var plane = new RectanglePlaneRenderer(eDentalObject.Null, eDentalObject.Null, target, RectanglePlaneRenderer.EOrientation.Vertical);
            plane.CurrentToolObject = eToolObject.SMFaceLower;
            // The plane's bounding box is a cube from -100 to 100 on each axis.
            await plane.SetBBAsync(new QuickBoundingBox(new Vector3(-100, -100, -100), new Vector3(100, 100, 100)));
            target.Register(plane);
            await plane.RefreshToStyle(new Style(), false);
            plane.ResetVertexColors();

            // The material is read, edited and assigned back as a whole. When no PNG was found,
            // FirstOrDefault gives 0, the default uint, as the texture id.
            var m = plane.BaseMaterial.Value;
            m.TextureID = this._usedTextures.FirstOrDefault();
            plane.BaseMaterial = m;
            plane.ExtUseSSAO = true;
            // With System.Numerics row vectors the rotations apply left to right: Z by π/2 then by
            // π, 3π/2 in total, then a shift of 50 along X. Traced: the point (1,0,0) rotates to
            // (0,-1,0) and moves to (50,-1,0).
            plane.World = Matrix4x4.CreateRotationZ(float.Pi/2) * Matrix4x4.CreateRotationZ(float.Pi) * Matrix4x4.CreateTranslation(50, 0, 0);

            _usedPlaneRenderers.Add(plane);
        }

        /// <summary>
        /// Only textures, placements and plane renderers are released here; mesh handles and their
        /// renderers are handled by PopulateSolbenorAsync and LoadSelectedTeethmasterAsync.
        /// </summary>
        private async Task CleanUsedResourcesAsync()
        {
            var target = App.Current.D3DMain;
            foreach (var id in this._usedTextures)
            {
                // A foreach variable cannot be passed by ref, so the id is copied into a local
                // first.
                var tmpId = id;
                target.TextureManager.DeleteAndDispose(ref tmpId, true);
            }
            this._usedTextures.Clear();
            this._teethPlacements.Clear();
            foreach (var r in _usedPlaneRenderers)
            {
                await r.DisposeAsync();
            }
            this._usedPlaneRenderers.Clear();
        }

        /// <summary>
        /// Rebuilds the mesh set for every library entry: destroys all earlier meshes, loads four
        /// meshes per entry, then publishes the names and selects the first one.
        /// </summary>
        private async Task PopulateSolbenorAsync()
        {
            var target = App.Current.D3DMain;
            foreach (var p in _teethmasterObjects)
            {
                var os = p.Value;
                // Each entry's four handles are destroyed together, and the loop waits until that
                // finishes before the next entry.
                await Dental.VisLib.Core.Tools.Destroy(new[] { os.Item1, os.Item2, os.Item3, os.Item4 }).WaitUntilFinished();
            }
            _teethmasterObjects.Clear();

            // The library is loaded on the first call only; later calls and other instances reuse
            // the static copy.
            _solbenor = _solbenor ?? await LibraryReader.LoadFromXmlAsync<Solbenor>(nameof(Solbenor), "Dental.Libraries.Solbenor");

            foreach (var tm in _solbenor.AllItems)
            {
                // Each slot starts as Null and is only replaced when its mesh loads, so a missing
                // file leaves a gap instead of stopping the loop.
                eDentalObject la = eDentalObject.Null, ua = eDentalObject.Null, lg = eDentalObject.Null, ug = eDentalObject.Null;

                // Each loaded mesh is moved into the CAD coordinate system with the entry's own
                // data before it is stored.
                var h = await CAD.Tools.Tools.LoadTeethmasterMeshAsync(target, tm.LibraryFolder, tm.LowerJawFilename, eDentalObject.STRUCTURES_LOWER_GINGIVA);
                if (h.HasValue)
                {
                    la = h.Value;
                    await CAD.Tools.Tools.TransformTeethmasterMeshToCADSystemAsync(tm, la);
                }

                h = await CAD.Tools.Tools.LoadTeethmasterMeshAsync(target, tm.LibraryFolder, tm.UpperJawFilename, eDentalObject.STRUCTURES_UPPER_GINGIVA);
                if (h.HasValue)
                {
                    ua = h.Value;
                    await CAD.Tools.Tools.TransformTeethmasterMeshToCADSystemAsync(tm, ua);
                }

                h = await CAD.Tools.Tools.LoadTeethmasterMeshAsync(target, tm.LibraryFolder, tm.LowerGingivaLoadFilename, eDentalObject.STRUCTURES_LOWER_GINGIVA);
                if (h.HasValue)
                {
                    lg = h.Value;
                    await CAD.Tools.Tools.TransformTeethmasterMeshToCADSystemAsync(tm, lg);
                }

                h = await CAD.Tools.Tools.LoadTeethmasterMeshAsync(target, tm.LibraryFolder, tm.UpperGingivaLoadFilename, eDentalObject.STRUCTURES_UPPER_GINGIVA);
                if (h.HasValue)
                {
                    ug = h.Value;
                    await CAD.Tools.Tools.TransformTeethmasterMeshToCADSystemAsync(tm, ug);
                }
                // Dictionary.Add throws ArgumentException if two entries share a DisplayName.
                _teethmasterObjects.Add(tm.DisplayName, new Tuple<eDentalObject, eDentalObject, eDentalObject, eDentalObject>(la, ua, lg, ug));
            }

            var availableTm = _teethmasterObjects.Keys.ToList();
            // The bound name list is synced to the current keys, then the first name, or null when
            // there are none, is handed to SelectedTeethmaster.
            await this.Solbenor.SyncCollectionAsync(availableTm);
            await this.SelectedTeethmaster.SetAsync(availableTm.FirstOrDefault());
        }

        /// <summary>
        /// Builds renderers for the selected entry's four meshes, then disposes the set created by
        /// the previous call.
        /// </summary>
        private async Task LoadSelectedTeethmasterAsync()
        {
            var target = App.Current.D3DMain;
            // The old renderers are copied out and the list cleared before any await, so from here
            // on the list only collects renderers for the current name.
            var objectsToBeDeleted = _usedTeethmasterRenderers.ToArray();
            _usedTeethmasterRenderers.Clear();
            var tm = this.SelectedTeethmaster.Value;

            // A null name or one not in the dictionary builds nothing, but the old renderers are
            // still disposed below, leaving no meshes shown.
            var os = tm != null && _teethmasterObjects.ContainsKey(tm) ? _teethmasterObjects[tm] : null;
            if (os is not null)
            {
                {
                    // The two jaw meshes (Item1, Item2) both get the SMFaceUpper tool object, and
                    // GetStyle gives that object a default Style.
                    var r = await RendererFactory.GetDentalRendererForAsync(target, os.Item1, eDentalObject.Null);
                    r.CurrentToolObject = eToolObject.SMFaceUpper;
                    await r.RefreshToStyle(new Style(), false);
                    _usedTeethmasterRenderers.Add(r);
                }

                {
                    var r = await RendererFactory.GetDentalRendererForAsync(target, os.Item2, eDentalObject.Null);
                    r.CurrentToolObject = eToolObject.SMFaceUpper;
                    await r.RefreshToStyle(new Style(), false);
                    _usedTeethmasterRenderers.Add(r);
                }

                {
                    // The two gingiva meshes (Item3, Item4) use SMGingiva, whose style comes from
                    // the base class.
                    var r = await RendererFactory.GetDentalRendererForAsync(target, os.Item3, eDentalObject.Null);
                    r.CurrentToolObject = eToolObject.SMGingiva;
                    await r.RefreshToStyle(new Style(), false);
                    _usedTeethmasterRenderers.Add(r);
                }

                {
                    var r = await RendererFactory.GetDentalRendererForAsync(target, os.Item4, eDentalObject.Null);
                    r.CurrentToolObject = eToolObject.SMGingiva;
                    await r.RefreshToStyle(new Style(), false);
                    _usedTeethmasterRenderers.Add(r);
                }
            }

            // The old renderers are disposed only after the new ones exist.
            foreach (var r in objectsToBeDeleted)
            {
                await r.DisposeAsync();
            }
        }
    }
}
