/*
 * Keeps a shared popup message list, captures five standard views of the scene as screenshots
 * (either one at a time or as a batch over files in a folder), and derives voxel slicing
 * parameters and transforms. AddPopup and RemovePopup lock the static Popups list and call
 * UpdatePopupText, which raises PopupTextChanged only when the chosen text changes.
 * BatchCustomSizedScreenshotsAsync sets an enlarged render size and calls BatchScreenshotsAsync.
 * For each stale file, that loads a mesh and calls CaptureViewsAsync, restoring render settings
 * afterwards. GetHalfDFromResolution adds a margin of 2 per axis, which GetTransformationMatrix
 * subtracts again when scaling geometry into the voxel grid.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vortice.Mathematics;
using SharpGen.Runtime;
using Vortice.Direct3D11;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.Library;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D {
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider {
        /// <summary>
        /// A duration of -1 gives an entry that never expires (DateTime.MaxValue); any other value
        /// is milliseconds from the local DateTime.Now. The returned id is what RemovePopup needs.
        /// </summary>
        public static int AddPopup(string text, int duration=-1) {
            lock (Popups) {
                int id = ++_popupID;
                Popups.Add(new PopupInfo(text, -1 == duration ? DateTime.MaxValue : (DateTime.Now + TimeSpan.FromMilliseconds(duration)), id));
                UpdatePopupText();
                return id;
            }
        }

        /// <summary>
        /// An id of 0 is treated as nothing to remove. The caller's variable is reset to 0, so
        /// repeated calls with the same variable do nothing.
        /// </summary>
        public static void RemovePopup(ref int id) {
            if (0 == id) return;
            lock (Popups) {
                // A ref parameter cannot be captured by a lambda, so its value is copied into a
                // local first.
                int lId = id;
                Popups.RemoveAll(popup => popup.ID == lId);
                id = 0;
                UpdatePopupText();
            }
        }
        /// <summary>
        /// Both callers run this while holding the lock on Popups. Expired entries are purged
        /// first. For the remaining entries, a later entry replaces the current choice if it
        /// expires no later than the choice or never expires. Example: A (expires in 10 s), B
        /// (never), C (5 s) gives A, then B, then C, because Max &gt;= 5 s, so C is shown.
        /// </summary>
        static void UpdatePopupText() {
            Popups.RemoveAll(popup => (popup.DisplayUntil < DateTime.Now));
            string txt = string.Empty;
            if (Popups.Any()) {
                PopupInfo? setPopup = null;
                foreach (var popup in Popups) {
                    if (setPopup == null || setPopup.DisplayUntil >= popup.DisplayUntil || popup.DisplayUntil == DateTime.MaxValue) {
                        setPopup = popup;
                    }
                }
                if (setPopup != null) {
                    txt = setPopup.Text;
                }
            }
            // Returning here means the event fires only on an actual change; an empty string
            // signals that no popup is left.
            if (string.Equals(_setPopupText, txt)) return;
            _setPopupText = txt;
            PopupTextChanged?.Invoke(null, txt);
        }

        public static event EventHandler<string>? PopupTextChanged;

        public static void ShowMeshWarning(D3DApp target, eDentalObject refO) {
            // The resource key depends on whether the renderer for refO is visible, and a missing
            // renderer counts as not visible. The popup expires after 10000 ms. Its id is stored
            // in the static field so HideMeshWarning can remove it; a second call overwrites the
            // stored id.
            _meshWarningPopupID = D3DApp.AddPopup(Resources.GetString(target.GetRenderer<RendererBase>(refO)?.IsVisible ?? false ? "Message_StayAtUnderlyingMesh" : "Message_ShowUnderlyingMesh", refO.SimpleDisplayName()), 10000); // 10 sec
        }
        public static void HideMeshWarning() {
            D3DApp.RemovePopup(ref _meshWarningPopupID);
        }
        /// <summary>
        /// Returns the oldest timestamp among the five screenshot files for fName. If any file is
        /// absent, it returns DateTime.MinValue so the caller regenerates them. A file whose check
        /// throws is only logged: it neither lowers the result nor counts as missing.
        /// </summary>
        public async Task<DateTime> GetMinScreenshotTime(LTSFolder dst, string fName) {
            var files = new[] {
                Resources.GetString("ScreenshotX", fName),
                Resources.GetString("ScreenshotY", fName),
                Resources.GetString("ScreenshotPositiveZ", fName),
                Resources.GetString("ScreenshotNegativeZ", fName),
                Resources.GetString("ScreenshotIsometrical", fName),
            };
            DateTime result = DateTime.MaxValue;
            bool found = true;
            foreach (var name in files) {
                try {
                    // The name is lowercased and any "missing: " text is removed before the
                    // lookup, so the name matches what the lookup in dst expects.
                    var fileName = name.ToLowerInvariant().Replace("missing: ", string.Empty);
                    var file = await dst.TryGetFileAsync(fileName);
                    if (file == null) {
                        found = false;
                        continue;
                    }
                    var tryTimestamp = file.UtcDateTime.DateTime;
                    result = tryTimestamp < result ? tryTimestamp : result;
                } catch (Exception e) {
                    RunningLog.Instance.WriteLine("{0} *** Error while checking {1} screenshot: \r\n{2}", nameof(GetMinScreenshotTime), name, e);
                }
            }
            if (!found) result = DateTime.MinValue;
            return result;
        }

        /// <summary>
        /// Every view is m0 followed by a shared -90° Z and -90° X rotation, and then one extra
        /// rotation per view. X adds -90° about Y, the two Z views add ±90° about X, and the
        /// isometric view adds -45° about Y and then arctan(1/√2) about X.
        /// </summary>
        public async Task<bool> CaptureViewsAsync(Matrix4x4 m0, int size, LTSFolder dst, string fName, RendererBase? only = null) {
            var xView = m0*Matrix4x4.CreateRotationZ(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX(-(float)(Math.PI/2))*Matrix4x4.CreateRotationY(-(float)(Math.PI/2));
            var yView = m0*Matrix4x4.CreateRotationZ(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX(-(float)(Math.PI/2));
            var zpView = m0*Matrix4x4.CreateRotationZ(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX((float)(Math.PI/2));
            var znView = m0*Matrix4x4.CreateRotationZ(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX(-(float)(Math.PI/2));
            var is1View = m0*Matrix4x4.CreateRotationZ(-(float)(Math.PI/2))*Matrix4x4.CreateRotationX(-(float)(Math.PI/2))*Matrix4x4.CreateRotationY(-(float)(Math.PI/4))*Matrix4x4.CreateRotationX(0.6154729314846060f); // Circa 35.26 deg

            var xssSpec = new ScreenshotSettings { FileName = Resources.GetString("ScreenshotX", fName), Destination = dst, View = xView, Width = size, Height = size };
            var yssSpec = new ScreenshotSettings { FileName = Resources.GetString("ScreenshotY", fName), Destination = dst, View = yView, Width = size, Height = size };
            var zpssSpec = new ScreenshotSettings { FileName = Resources.GetString("ScreenshotPositiveZ", fName), Destination = dst, View = zpView, Width = size, Height = size };
            var znssSpec = new ScreenshotSettings { FileName = Resources.GetString("ScreenshotNegativeZ", fName), Destination = dst, View = znView, Width = size, Height = size };
            var zis1ssSpec = new ScreenshotSettings { FileName = Resources.GetString("ScreenshotIsometrical", fName), Destination = dst, View = is1View, Width = size, Height = size };
            // A non-null only restricts all five captures to that single renderer.
            if (only != null) {
                xssSpec.OnlyRenderers.Add(only);
                yssSpec.OnlyRenderers.Add(only);
                zpssSpec.OnlyRenderers.Add(only);
                znssSpec.OnlyRenderers.Add(only);
                zis1ssSpec.OnlyRenderers.Add(only);
            }
            // With the split on, it is switched off while rendering is suspended, and the finally
            // block switches it back on even if the capture throws.
            if (SplitUpperAndLower.Value) {
                using (new SuspendRenderingRegion(this, true)) {
#pragma warning disable 4014
                    try {
                        SplitUpperAndLower.Set(false, false, true, true);
                        return await CaptureScreenshotsAsync(xssSpec, yssSpec, zpssSpec, znssSpec, zis1ssSpec);
                    } finally {
                        SplitUpperAndLower.Set(true, false, true, true);
                    }
#pragma warning restore 4014
                }
            }
            return await CaptureScreenshotsAsync(xssSpec, yssSpec, zpssSpec, znssSpec, zis1ssSpec);
        }
        /// <summary>
        /// Returns false if any capture fails. An unreadable file is skipped and not treated as a
        /// failure.
        /// </summary>
        public async Task<bool> BatchScreenshotsAsync(Matrix4x4 m0, int size, LTSFolder dst, List<LTSFile>? filesForScreenshots) {
            List<LTSFile> files;
            // Without an explicit list, every file in dst is considered, and only those matched by
            // a CadData or ModelData filter with CreateScreenshots set are kept.
            if (filesForScreenshots == null || !filesForScreenshots.Any()) {
                files = await dst.GetFilesAsync();
                var lib = LibraryLoader.Current.FileFilterLibrary;
                var cadFilterBundle = lib.FilterBundles.FirstOrDefault((Dental.Utils.Library.FileFilter.FilterBundle f) => f.Name.Value.Equals("CadData", StringComparison.OrdinalIgnoreCase));
                var modelFilterBundle = lib.FilterBundles.FirstOrDefault((Dental.Utils.Library.FileFilter.FilterBundle f) => f.Name.Value.Equals("ModelData", StringComparison.OrdinalIgnoreCase));
                // No Library => no filtering
                if (cadFilterBundle == null || modelFilterBundle == null) return true;
                files = files.Where((LTSFile file) => {
                    return cadFilterBundle.Filters.Any(f => f.Matches(file) && f.CreateScreenshots) ||
                           modelFilterBundle.Filters.Any(f => f.Matches(file) && f.CreateScreenshots);
                }).ToList();
            } else {
                files = filesForScreenshots;
            }
            // SSAO and MSAA 8 are forced for the batch, and the old values are restored in the
            // finally block even if a read or capture throws.
            using (new SuspendRenderingRegion(this, true)) {
                using (ProgressRegion progress = new ProgressRegion(files.Count)) {
                    bool success = true;
                    bool ssao = SSAO; int msaa = MSAA;
                    SSAO = true;
                    MSAA = 8;
                    try {
                        foreach (var file in files) {
                            var fName = file.DisplayName;
                            var minForScreenshots = await GetMinScreenshotTime(dst, fName);
                            // A file not newer than its oldest screenshot is skipped. A missing
                            // screenshot gives DateTime.MinValue, so any file timestamp exceeds it
                            // and the views are recaptured.
                            if (file.UtcDateTime.DateTime <= minForScreenshots) {
                                progress.Increment();
                                continue; // Its fresh!
                            }
                            var r = await GeometryManager.ReadAsync<Renderers.Primitive.CorelessMeshRenderer>(file.Path, this, () => new Renderers.Primitive.CorelessMeshRenderer(this), false, true);
                            if (r == null) {
                                progress.Increment();
                                continue;
                            }
                            // The mesh is normalized and given the base plane tool object and a
                            // default style before capture, so each file is rendered under the
                            // same conditions.
                            r.NormalizeGeometry();
                            r.CurrentToolObject = eToolObject.BasePlane;
                            await r.RefreshToStyle(new XMLUtils.Style(), true);
                            // The temporary renderer is disposed in the finally block whether the
                            // capture succeeds, fails or throws.
                            try {
                                if (!await CaptureViewsAsync(m0, size, dst, file.DisplayName, r)) {
                                    success = false;
                                    continue;
                                }
                            } finally {
                                await r.DisposeAsync();
                            }
                            progress.Increment();
                        }
                    } finally {
                        SSAO = ssao;
                        MSAA = msaa;
                    }
                    return success;
                }
            }
        }
        public async Task<bool> BatchCustomSizedScreenshotsAsync(Matrix4x4 m0, int size, LTSFolder dst, List<LTSFile>? files = null) {
            using (new SuspendRenderingRegion(this, true)) {
                // The screenshot target is 1.5 times size on both axes, using integer division:
                // size 1000 gives 1500, size 5 gives 7. ExtUpdateSize must run on the UI thread
                // for the new size to take effect.
                ScreenshotResolution = new Int3(3 * size / 2, 3 * size / 2, 0);
                await AsyncTasks.RunInUIAsync(this.ExtUpdateSize);
                try {
                    return await BatchScreenshotsAsync(m0, size, dst, files);
                } finally { // Default values
                    // Setting ScreenshotResolution to null and updating the size again returns to
                    // the normal render size after the batch, even on failure.
                    ScreenshotResolution = null;
                    await AsyncTasks.RunInUIAsync(this.ExtUpdateSize);
                }
            }
        }
        /// <summary>
        /// Halves each axis and adds a margin of 2 voxels: 512 gives 258, and odd 5 gives 4.
        /// </summary>
        public static Int3 GetHalfDFromResolution(Int3 resolution) {
            return new Int3(resolution.X / 2 + 2, resolution.Y / 2 + 2, resolution.Z / 2 + 2);
        }
        /// <summary>
        /// Returns a translation that moves the chosen centroid to the origin, a view of
        /// PreRotation followed by a per-axis scale, and the half extent used. By default the
        /// centroid is the bounding-box centre. DoNotTranslate uses (0, 0, fixed Z), LockZ keeps
        /// the box's X and Y with the fixed Z, and a Clamp centre overrides all three.
        /// </summary>
        static Tuple<Matrix4x4, Matrix4x4, Vector3> GetTransformationMatrix(IEnumerable<DirectX.SlicingVertex> vs, Int3 halfD, Decimal3? fixedHalfDim, SlicingRequest req) {
            var vsa = vs.Select(v => v.Position).ToArray();
            var bb = new QuickBoundingBox(vsa.Select(v => v.XYZ()));
            Vector4 centroid = new Vector4(bb.Center, 1.0f);
            if (req.DoNotTranslate) {
                float z = 0;
                if (fixedHalfDim.HasValue) z = (float)fixedHalfDim.Value.Z;
                centroid = new Vector4(0, 0, z, 1); // Not center!
            } else if (req.LockZ) {
                float z = 0;
                if (fixedHalfDim.HasValue) z = (float)fixedHalfDim.Value.Z;
                centroid.Z = z; // Not center!
            } else {
                // The fixed half size therefore applies only with DoNotTranslate or LockZ.
                fixedHalfDim = null; // When not locking Z, clear size in favor of size of BB
            }
            if (req.Clamp != null) {
                centroid = new Vector4(req.Clamp.Value.Center.X, req.Clamp.Value.Center.Y, req.Clamp.Value.Center.Z, 1.0f);
            }
            Vector3 halfDim;
            if (fixedHalfDim.HasValue) {
                halfDim = (Vector3)fixedHalfDim.Value;
            } else {
                // The box is remeasured around the centroid, and half its diagonal is used on
                // every axis. A size of (3, 4, 0) has length 5, giving a half extent of 2.5 per
                // axis, so the geometry fits in any rotation.
                bb = new QuickBoundingBox(vsa.Select(v => (v - centroid).XYZ()));
                var maxDim = bb.Size.Length() / 2.0f;
                halfDim = new Vector3(maxDim, maxDim, maxDim);
            }
            // Removes the margin added by GetHalfDFromResolution: halfD.X 258 and halfDim.X 25
            // give 256/25 = 10.24 voxels per unit.
            var scale = new Vector4((halfD.X - 2) / halfDim.X, (halfD.Y - 2) / halfDim.Y, (halfD.Z - 2) / halfDim.Z, 1.0f);
            var translate = Matrix4x4.CreateTranslation(-centroid.XYZ());
            var view = req.PreRotation;
            view *= Matrix4x4.CreateScale(scale.XYZ());
            return new Tuple<Matrix4x4, Matrix4x4, Vector3>(translate, view, halfDim);
        }

        /// <summary>
        /// Returns v minus its nearest integer, in [-0.5, 0.5]. Math.Round rounds halves to even,
        /// so 2.7 gives -0.3, 2.5 gives 0.5 and 3.5 gives -0.5.
        /// </summary>
        public float Frac(float v) {
            return v - (float)Math.Round(v);
        }
        /// <summary>
        /// With System.Numerics row vectors, the translation applies before the scale, so each axis
        /// maps x to (x + (p - o)/p) * p/o. For o = 2 and p = 4, x becomes (x + 0.5) * 2. A zero
        /// component in o or p yields infinite or NaN entries.
        /// </summary>
        private static Matrix4x4 TransformViewport(Vector3 o, Vector3 p) {
            var translate = Matrix4x4.CreateTranslation(new Vector3((p.X-o.X)/p.X, (p.Y-o.Y)/p.Y, (p.Z-o.Z)/p.Z));
            var scale = Matrix4x4.CreateScale(new Vector3(p.X/o.X, p.Y/o.Y, p.Z/o.Z));
            return translate*scale;
        }

        /// <summary>
        /// Together with ComputeZ, this packs slice bits into 32-bit words: slice 70 lands in word
        /// 2 under mask 1 &lt;&lt; 6 = 64.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static uint ComputeMask(int z) { return 1u << (z%32); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int ComputeZ(int z) { return z/32; }
        /// <summary>
        /// Per-axis voxel counts are volume in µm times antialiasing divided by the step; the X
        /// count divides by the Y step and the Y count by the X step. Example: 100 mm with a 50 µm
        /// step and aa 1 gives 2000 voxels.
        /// </summary>
        public SlicingRequest ComputeParamsForSlicing(Decimal3 printVolumeInMMs, Decimal3 printStepInUMs, Int3? aa = null, IEnumerable<MorphologyKernel>? before = null, IEnumerable<MorphologyKernel>? after = null, List<SlicingRequest.SlicingLayer>? layers = null, SlicingRequest.SlicingLayer? fastLayer = null, bool noFloodFill = false, bool mirrorAlongShortestAxis = false) {
            var allAA = aa ?? Int3.One;
            var printVolumeInUMs = printVolumeInMMs * 1000; // mm to um
            decimal x = printVolumeInUMs.X*(long)allAA.X/printStepInUMs.Y;
            decimal y = printVolumeInUMs.Y*(long)allAA.Y/printStepInUMs.X;
            decimal z = printVolumeInUMs.Z*(long)allAA.Z/printStepInUMs.Z;
            var zStepRatio = printStepInUMs.X / printStepInUMs.Y;
            decimal KernelToMorphSizeFactor = 80;
            ulong maximum450G = (ulong)Device.MaxM;
            int downscaling = 1;
            // The border is taken from the initial Z count, before either loop below can reduce z.
            int border = (int)z; // Try with maximal border size...
            var bKr = before != null ? before.ToArray() : Array.Empty<MorphologyKernel>();
            var aKr = after != null ? after.ToArray() : Array.Empty<MorphologyKernel>();
            // With morphology kernels, two volumes are budgeted, so the memory check below doubles
            // its estimate.
            int morphDepth = bKr.Any() || aKr.Any() ? 2 : 1; // One may be held in memory, the other may be in progress (so do not ask for more than 1/2)
            // Do not take 100%, leave some space even after computing the kernels and running matrix morphology transforms.
            while (((x*y*z)/KernelToMorphSizeFactor)*(decimal)morphDepth > (decimal)maximum450G * 0.49m) {
                // This operation is same as scaling the input mesh down (see scaling above)
                printStepInUMs.Z *= 2;
                // Each pass doubles the Z step, which halves z and doubles downscaling, until
                // x*y*z/80, times morphDepth, fits in 49% of Device.MaxM.
                z = (printVolumeInUMs.Z*(long)allAA.Z) / printStepInUMs.Z;
                downscaling *= 2;
            }
            // This caps the Z count at 16384: 40000 becomes 20000 and then 10000, with downscaling
            // multiplied by 4.
            while (z > 16384) {
                printStepInUMs.Z *= 2;
                z = (printVolumeInUMs.Z*(long)allAA.Z) / printStepInUMs.Z;
                downscaling *= 2;
            }
            // The casts truncate toward zero, so 2000.9 voxels become 2000.
            var resolution = new Int3((int)x, (int)y, (int)z);
            // Each component is the print dimension in mm times 50, for example 100 mm gives 5000.
            // This is the fixed half size that GetTransformationMatrix uses when translation is
            // suppressed or Z is locked.
            Decimal3 fixedHalfDim = new Decimal3(printVolumeInMMs.X * 50, printVolumeInMMs.Y * 50, printVolumeInMMs.Z * 50);
            var rv = new SlicingRequest(resolution, border, printStepInUMs, zStepRatio, fixedHalfDim, allAA, downscaling, layers, fastLayer, noFloodFill, mirrorAlongShortestAxis);
            rv.MorphologyKernelsBeforeFilling.AddRange(bKr);
            rv.MorphologyKernelsAfterFilling.AddRange(aKr);
            return rv;
        }
    }
}
