/*
 * Runs a custom registration step for dental objects. For the selected object it derives an upper,
 * lower or neutral mode, collects up to five picked points, and turns them into a transform that
 * orients the object. Mode flags computed from the adapter's selected item choose the instruction
 * image shown in the current step's content slider, and a go-next condition checks that the
 * selected entry has every point its mode needs. CallbackAsync previews the solution on a plane
 * and a mesh preview; unless the call is induced, it then stores the points, saves a history item
 * and moves Mode to the next missing point. Lookups in the shared dictionaries are done under
 * _dataLock.
 */
using Dental.VisLibPP;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using System.Numerics;
using Dental.VisLibPP.Core;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Renderers;
using Dental.CAD.Manager;

namespace Dental.CAD.ViewModels.CuTr
{
    public class CTCustomRegistrationVM : BaseRegistrationVM
    {
        /// <summary>
        /// Each mode flag is recomputed whenever Adapter.SelectedItem changes. It is false when
        /// nothing is selected or the selection has no mapped object; otherwise it is read from
        /// GetRegistrationMode after the antagonist fixup.
        /// </summary>
        public readonly UIPropertyS<bool> LowerMode;
        public readonly UIPropertyS<bool> UpperMode;
        public readonly UIPropertyS<bool> NeutralMode;
        /// <summary>
        /// True only for an object that is lower but not upper and was turned neutral by the
        /// "antagonistlowerjaw" condition. The upper variant is the mirror case, using
        /// "antagonistupperjaw".
        /// </summary>
        public readonly Property<bool> LowerAntagonistMode;
        public readonly Property<bool> UpperAntagonistMode;
        private readonly Property<string> _wizardImage;
        private readonly Property<string> _displayedImagePrefix;
        private readonly Property<string> _displayedImageFullName;

        public CTCustomRegistrationVM()
            : this(CtorArgs.Default)
        { }
        public CTCustomRegistrationVM(CtorArgs args) : base(args)
        {
            LowerMode = new UIPropertyS<bool>(UID(nameof(LowerMode)), UIAutoCompute.Get(Adapter.SelectedItem, selectedItem =>
            {
                // Only the mapping lookup is held under the lock. GetRegistrationMode runs after
                // the lock is released.
                eDentalObject o;
                lock (_dataLock)
                    if (selectedItem is null || !_mapping.TryGetValue(selectedItem, out o)) return false;
                GetRegistrationMode(o, out _, out var lm, out _);
                return lm;
            }));
            UpperMode = new UIPropertyS<bool>(UID(nameof(UpperMode)), UIAutoCompute.Get(Adapter.SelectedItem, selectedItem =>
            {
                eDentalObject o;
                lock (_dataLock)
                    if (selectedItem is null || !_mapping.TryGetValue(selectedItem, out o)) return false;
                GetRegistrationMode(o, out var um, out _, out _);
                return um;
            }));
            NeutralMode = new UIPropertyS<bool>(UID(nameof(NeutralMode)), UIAutoCompute.Get(Adapter.SelectedItem, selectedItem =>
            {
                eDentalObject o;
                lock (_dataLock)
                    if (selectedItem is null || !_mapping.TryGetValue(selectedItem, out o)) return false;
                GetRegistrationMode(o, out _, out _, out var nm);
                return nm;
            }));
            LowerAntagonistMode = new(AutoCompute.Get(Adapter.SelectedItem, selectedItem =>
            {
                eDentalObject o;
                lock (_dataLock)
                    if (selectedItem is null || !_mapping.TryGetValue(selectedItem, out o)) return false;
                GetRegistrationMode(o, out _, out _, out var nm);
                return nm && o.IsLower();
            }));
            UpperAntagonistMode = new(AutoCompute.Get(Adapter.SelectedItem, selectedItem =>
            {
                eDentalObject o;
                lock (_dataLock)
                    if (selectedItem is null || !_mapping.TryGetValue(selectedItem, out o)) return false;
                GetRegistrationMode(o, out _, out _, out var nm);
                return nm && o.IsUpper();
            }));
            // Priority runs lower antagonist, upper antagonist, neutral, upper, then lower. For
            // example, a lower jaw under the antagonist condition gets
            // "CustomRegistration_LowerAntagonist" even though its neutral flag is also true.
            _displayedImagePrefix = new(AutoCompute.Get(UpperMode, LowerMode, NeutralMode, UpperAntagonistMode, LowerAntagonistMode, (um, lm, nm, uam, lam) =>
            {
                return lam ? "CustomRegistration_LowerAntagonist"
                    : uam ? "CustomRegistration_UpperAntagonist"
                    : nm ? "CustomRegistration_Front"
                    : um ? "CustomRegistration_UpperJaw"
                    : /*lm*/ "CustomRegistration_LowerJaw";
            }, (enforce, fromCode, self) =>
            {
                StepSequence.Instance.CurrentStep.ContentSlider?.FilterContent(self.Value);
            }));
            // Appends the digit for the current point mode to the prefix, or "Base" for any other
            // mode. For example, neutral mode with Mode at Point3 gives
            // "CustomRegistration_Front3", and that name is sent to the slider.
            _displayedImageFullName = new(AutoCompute.Get(_displayedImagePrefix, Mode, (prefix, mode) =>
            {
                Dictionary<EMode, string> dict = new()
                {
                    { EMode.Point1, "1" },
                    { EMode.Point2, "2" },
                    { EMode.Point3, "3" },
                    { EMode.Point4, "4" },
                    { EMode.Point5, "5" },
                };
                string pn = dict.TryGetValue(mode, out var tmp) ? tmp : "Base";
                return prefix + pn;
            }, (enforce, fromCode, self) =>
            {
                StepSequence.Instance.CurrentStep.ContentSlider?.ShowSliderImage(self.Value);
            }));
            // Checks only the entry whose index equals the adapter's selected index. An entry with
            // no points at all passes, so an untouched object never blocks navigation.
            _canGoNext = new(AutoCompute.Get(() =>
            {
                bool r = true;
                lock (_dataLock)
                    foreach (var (renderer, index) in _index)
                    {
                        if (!_mapping.TryGetValue(renderer, out var obj)) continue;
                        if (!_pointSets.TryGetValue(index, out var dataForProcessing)) continue;
                        if (index != AdapterSelectedIndex.ReadonlyValue) continue;
                        if (dataForProcessing.All(pt => pt is null)) continue;
                        GetRegistrationMode(obj, out var um, out var lm, out var nm);
                        // The required points match what the Gen*Solution methods need: lower
                        // needs all five, upper needs the first four, and neutral needs the first
                        // three. For example, a lower object missing only point five sets r to
                        // false.
                        if (!(dataForProcessing[0].HasValue
                          && dataForProcessing[1].HasValue
                          && dataForProcessing[2].HasValue
                          && (nm || dataForProcessing[3].HasValue)
                          && (nm || um || dataForProcessing[4].HasValue))
                        ) { r = false; break; }
                    }
                return r;
            }));
            // The same computed flag gates both moving forward and switching between objects.
            AddCondition(_canGoNext);
            AddCanSwitchCondition(_canGoNext);
        }
        /// <summary>
        /// The flags are checked independently, so each set flag copies the points into its own
        /// BalticCore collection.
        /// </summary>
        protected override void SavePoints(eDentalObject o, List<Vector3> points)
        {
            GetRegistrationMode(o, out var um, out var lm, out var nm);
            var core = BalticCore.Instance;
            if (lm) core.LowerPoints.SyncCollection(points);
            if (um) core.UpperPoints.SyncCollection(points);
            if (nm) core.NeutralPoints.SyncCollection(points);
        }
        /// <summary>
        /// When more than one flag is set, the later assignment wins: neutral over upper, and upper
        /// over lower. The solution maps local coordinates to world coordinates and is inverted
        /// before it is returned.
        /// </summary>
        protected override Matrix4x4? GenFinalSolution(eDentalObject o, Vector3?[] data)
        {
            Matrix4x4 rotBy180 = Matrix4x4.CreateRotationY(MathF.PI);
            Matrix4x4? solution = null;
            GetRegistrationMode(o, out var um, out var lm, out var nm);
            if (lm) solution = GenLowerSolution(data);
            if (um) solution = GenUpperSolution(data);
            if (nm) solution = GenBonwilSolution(data);
            if (solution is null) return null;
            var res = solution.Value.InvertM();
            if (um | nm)
            {
                // wirkt auf Spalten, also BEVOR transponiert wird
                res = res * rotBy180;
            }

            return res;
        }
        /// <summary>
        /// Neutral means the object is neither upper nor lower. FixupAntagonists can then move a
        /// single jaw into neutral.
        /// </summary>
        private static void GetRegistrationMode(eDentalObject o, out bool um, out bool lm, out bool nm)
        {
            um = o.IsUpper();
            lm = o.IsLower();
            nm = !lm && !um;
            FixupAntagonists(ref um, ref lm, ref nm);
        }

        /// <summary>
        /// Uses five points. Points one and two fix the local X axis and the origin at their
        /// midpoint. The midpoint of points four and five sets the tilt about X, and point three
        /// sets the shift along local Y. When any point is missing, the last cumulative matrix is
        /// returned only if rotation is allowed; otherwise the result is null.
        /// </summary>
        private Matrix4x4? GenLowerSolution(Vector3?[] data)
        {
            if (!(data[0].HasValue && data[1].HasValue && data[2].HasValue && data[3].HasValue) || !(data[4].HasValue))
            {
                if (CanRotate.Value && _cumulative.HasValue) return _cumulative.Value;
                else return null;
            }
            float planeYOff = 0;
            float planeYTarget = _lowerDistanceProperty.Value;
            var a = data[0].Value;
            var b = data[1].Value;
            var fire12 = data[4].Value;
            var fire34 = data[3].Value;
            var tuehk = data[2].Value;
            var ba = b - a;
            var fequ = ba.PatchedNormalize();
            var mitpa = (a + b) / 2;
            Matrix4x4 solution = Matrix4x4.Identity;
            // System.Numerics multiplies row vectors on the left, so this matrix first turns UnitX
            // onto fequ and then moves to the midpoint. The result maps local coordinates to world
            // coordinates.
            solution *= RendererBase.RotateFromTo(Vector3.UnitX, fequ);
            solution *= Matrix4x4.CreateTranslation(mitpa);
            var mitp1234 = (fire12 + fire34) / 2;
            var fv = mitp1234 - mitpa;
            // Removes the component along the X axis, so only the offset within the plane
            // perpendicular to the a–b line drives the tilt.
            fv -= fequ * Vector3.Dot(fequ, fv);
            float sigma3 = fv.Length();
            fv = Vector3.TransformNormal(fv, solution.InvertM());
            // phi0 is the current angle of that offset in the local Y–Z plane. phi1 adds the tilt
            // whose sine is the target distance divided by sigma3. The ratio must lie within [-1,
            // 1]; otherwise Math.Asin returns NaN.
            double phi0 = Math.Atan2(fv.Z, fv.Y);
            float sigmastar = planeYTarget - planeYOff;
            double phi1 = Math.Asin(sigmastar / sigma3);
            // Pre-multiplying applies the rotation in local space, so the X axis through the
            // midpoint stays fixed.
            solution = Matrix4x4.CreateRotationX((float)(phi0 + phi1)) * solution;
            solution = Matrix4x4.CreateTranslation(0, 0, planeYOff) * solution;
            var invsol = solution.InvertM();
            // Moves point three into local space, so its Y coordinate can be used to slide the
            // origin along local Y onto point three's level.
            var tuehkeTuehk = Vector3.Transform(tuehk, invsol);
            solution = Matrix4x4.CreateTranslation(0, tuehkeTuehk.Y, 0) * solution;
            solution = SymmetryEnforcement(solution);
            return solution;
        }
        /// <summary>
        /// Same construction as the lower solution, but it needs only four points. Point four
        /// drives the tilt and point three drives the Y shift. Both distances come from the two
        /// upper distance properties, so the Z offset is not zero here.
        /// </summary>
        private Matrix4x4? GenUpperSolution(Vector3?[] data)
        {
            if (!(data[0].HasValue && data[1].HasValue && data[2].HasValue) || !(data[3].HasValue))
            {
                if (CanRotate.Value && _cumulative.HasValue) return _cumulative.Value;
                else return null;
            }

            float planeYOff1 = _upperDistance1Property.Value;
            float planeYTarget1 = _upperDistance2Property.Value;
            var a = data[0].Value;
            var b = data[1].Value;
            var fire23 = data[2].Value;
            var tuehk = data[3].Value;
            var ba = b - a;
            var fequ = ba.PatchedNormalize();
            var mitpa = (a + b) / 2;
            Matrix4x4 solution = Matrix4x4.Identity;
            solution *= RendererBase.RotateFromTo(Vector3.UnitX, fequ);
            solution *= Matrix4x4.CreateTranslation(mitpa);
            var fv = tuehk - mitpa;
            fv -= fequ * Vector3.Dot(fequ, fv);
            float sigma3 = fv.Length();
            fv = Vector3.TransformNormal(fv, solution.InvertM());
            double phi0 = Math.Atan2(fv.Z, fv.Y);
            float sigmastar = planeYTarget1 - planeYOff1;
            double phi1 = Math.Asin(sigmastar / sigma3);
            solution = Matrix4x4.CreateRotationX((float)(phi0 + phi1)) * solution;
            solution = Matrix4x4.CreateTranslation(0, 0, planeYOff1) * solution;
            var invsol = solution.InvertM();
            var fire23te = Vector3.Transform(fire23, invsol);
            solution = Matrix4x4.CreateTranslation(0, fire23te.Y, 0) * solution;
            solution = SymmetryEnforcement(solution);
            return solution;
        }
        /// <summary>
        /// Uses three points, with point three as the apex and origin. bc bisects the directions
        /// from the apex to points one and two, and ab is normal to their plane. The points must
        /// not be collinear, or the cross products cannot define a frame.
        /// </summary>
        private Matrix4x4? GenBonwilSolution(Vector3?[] data)
        {
            if (!(data[0].HasValue && data[1].HasValue) || !(data[2].HasValue))
            {
                if (CanRotate.Value && _cumulative.HasValue) return _cumulative.Value;
                else return null;
            }

            var a = data[0].Value;
            var b = data[2].Value;
            var d = data[1].Value;
            var ba = (a - b).PatchedNormalize();
            var bd = (d - b).PatchedNormalize();
            var bc = (ba + bd).PatchedNormalize();
            var ab = bc.PatchedCross(ba).PatchedNormalize();
            var y = (bc.PatchedCross(ab)).PatchedNormalize();
            Matrix4x4 solution = Matrix4x4.Identity;
            // The basis rows are y, −bc and −ab, and Translation puts the origin at the apex.
            solution.SetRow1(new Vector4(y, 0));
            solution.SetRow2(new Vector4(-bc, 0));
            solution.SetRow3(new Vector4(-ab, 0));
            solution.Translation = b;

            solution = SymmetryEnforcement(solution);
            return solution;
        }
        /// <summary>
        /// An object that is upper but not lower becomes neutral when "antagonistupperjaw" is set.
        /// An object that is lower but not upper becomes neutral when "antagonistlowerjaw" is set.
        /// At most one branch can fire, because each one requires the other jaw flag to be false.
        /// </summary>
        private static void FixupAntagonists(ref bool um, ref bool lm, ref bool nm)
        {
            bool uamode = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
            bool lamode = DataManager.Instance.GetConditionValue("antagonistupperjaw");
            if ((um & !lm) & lamode)
            {
                nm = true;
                um = false;
            }
            if ((lm & !um) & uamode)
            {
                nm = true;
                lm = false;
            }
        }
        /// <summary>
        /// Neutral objects get renderers with the "Alternate" suffix; upper and lower objects get
        /// none.
        /// </summary>
        protected override string RendererSuffix(eDentalObject o)
        {
            GetRegistrationMode(o, out var _, out var _, out var nm);
            return nm ? "Alternate" : string.Empty;
        }
        protected override async Task CallbackAsync(bool induced)
        {
            var active = _activeRenderer;
            if (active is null) return;
            var plane = _plane;
            if (plane is null) return;
            // Each branch that runs overwrites canPreview, so the last flag that is set decides
            // whether a preview is shown. An incomplete point set can still preview when a
            // Gen*Solution returns the cumulative matrix.
            Vector3?[] data = PrepareStorageData(active);
            bool canPreview = false;
            var oketT = Matrix4x4.CreateTranslation(0, -28.109764f, 0);
            var oketS = Matrix4x4.CreateScale(108.37f, 86.7f, 1.0f);
            var oketM = oketS * oketT;
            Matrix4x4 apply;
            bool um = UpperMode.Value, lm = LowerMode.Value, nm = NeutralMode.Value;
            if (um)
            {
                var m = GenUpperSolution(data);
                canPreview = m.HasValue;
                if (canPreview)
                {
                    apply = m.Value * active.VisibleWorld;
                    plane.World = oketM;
                    _meshPreview.World = apply.InvertM();
                    _meshPreview.PostWorld = Matrix4x4.Identity;
                }
            }
            if (lm)
            {
                var m = GenLowerSolution(data);
                canPreview = m.HasValue;
                if (canPreview)
                {
                    apply = m.Value * active.VisibleWorld;
                    plane.World = oketM;
                    // Unlike the upper branch, the lower preview is additionally turned half a
                    // turn about Y.
                    _meshPreview.World = apply.InvertM() * Matrix4x4.CreateRotationY(-MathF.PI);
                    _meshPreview.PostWorld = Matrix4x4.Identity;
                }
            }
            if (nm)
            {
                var m = GenBonwilSolution(data);
                canPreview = m.HasValue;
                if (canPreview)
                {
                    apply = m.Value * active.VisibleWorld;
                    plane.World = oketS;
                    // In neutral mode the plane gets only the scale, and the translation is
                    // applied to the mesh side before inverting.
                    _meshPreview.World = (oketT * apply).InvertM();
                    _meshPreview.PostWorld = Matrix4x4.Identity;
                }
            }
            // With no points picked and no solution, a fixed default orientation is shown, so the
            // preview is never empty at the start.
            if (!data[0].HasValue && !data[1].HasValue && !data[2].HasValue && !data[3].HasValue && !data[4].HasValue
                && !canPreview)
            {
                canPreview = true;
                apply = active.VisibleWorld * Matrix4x4.CreateRotationX(MathF.PI) * Matrix4x4.CreateRotationZ(MathF.PI / 2);
                plane.World = oketS;
                _meshPreview.World = (oketT * apply).InvertM();
                _meshPreview.PostWorld = Matrix4x4.Identity;
            }
            _preview.Set(canPreview, false);
            await plane.RefreshToStyle(null);
            await _meshPreview.RefreshToStyle(null);
            var t = _meshPreview.Target;
            var view = t.GetViewOf(_meshPreview.Position);
            // Sets a fixed oblique camera on the preview target on every call.
            view.View = Matrix4x4.CreateRotationZ(MathF.PI / 4) * Matrix4x4.CreateRotationX(5 * MathF.PI / 8);
            // Induced calls refresh only the visuals. They do not store data, write history or
            // change Mode.
            if (induced) return;
            UpdateStorageData(active);
            await SaveHistoryAsync("HistoryItem_CTCustomRegistration_Modify");
            await AutoSelectModeAsync();
        }

        /// <summary>
        /// Selects the first point that is still missing. Neutral stays on Point3 after its three
        /// points, upper stays on Point4, and only lower advances to Point5. For example, an upper
        /// object with four points set moves to Point4. With all five set, a non-lower object keeps
        /// its current mode.
        /// </summary>
        protected override async Task AutoSelectModeAsync()
        {
            var active = _activeRenderer;
            if (active is null) return;
            var data = PrepareStorageData(active);
            if (data is not null)
            {
                if (!data[0].HasValue)
                {
                    await Mode.SetAsync(EMode.Point1);
                    return;
                }
                else if (!data[1].HasValue)
                {
                    await Mode.SetAsync(EMode.Point2);
                    return;
                }
                else if (!data[2].HasValue)
                {
                    await Mode.SetAsync(EMode.Point3);
                    return;
                }

                else if (!data[3].HasValue)
                {
                    if (!NeutralMode.Value)
                    { await Mode.SetAsync(EMode.Point4); }
                    else
                    { await Mode.SetAsync(EMode.Point3); }
                    return;

                }

                else if (!data[4].HasValue)
                {
                    if (LowerMode.Value)
                    { await Mode.SetAsync(EMode.Point5); }
                    else
                    { await Mode.SetAsync(EMode.Point4); }
                }
                // Reached after the fifth-point branch without a return, so a lower object with
                // all five points stays on Point5.
                if (data[4].HasValue)
                {
                    if (LowerMode.Value)
                    {
                        await Mode.SetAsync(EMode.Point5);
                    }
                }
            }
        }
    }
}
