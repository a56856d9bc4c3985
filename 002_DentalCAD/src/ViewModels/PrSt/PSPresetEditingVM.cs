/*
 * Backs an editor for support-structure presets. Its parameters feed a live preview (Scheme) and a
 * caller-supplied change callback, and their values can be copied into a new or existing preset.
 * ActivePresetAsync loads a preset under an async lock with InSetting raised, so the
 * distribution-method handler does not rewrite values while they are being filled in. Init
 * decides, from the global PrintStudioCore state, whether the base option takes part.
 * GeneratePreset and PatchPreset read the same values back out, and both clamp the tip length the
 * same way the preview does.
 */
using Dental.CAD.Logic.PrSt;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Nito.AsyncEx;
using System.Collections.ObjectModel;

namespace Dental.CAD.ViewModels.PrSt
{
    public class PSPresetEditingVM : ParameterizedVMBase
    {
        /// <summary>
        /// Margin kept between tip length and penetration depth. The tip-length indicator, the
        /// preview and both preset writers use it.
        /// </summary>
        private const float Delta = 0.05f;

        /// <summary>
        /// Supplied by the owner and subscribed to every editable parameter. The
        /// distribution-method handler also invokes it with a null argument.
        /// </summary>
        private readonly AsyncEventHandler<IValueParameter>.TargetDelegate _parCallbackAsync;

        /// <summary>
        /// Preview model. UpdateScheme fills it from the current parameter values.
        /// </summary>
        public readonly PSPresetVM Scheme = new();// предварительный просмотр вида поддержки

        /// <summary>
        /// Support colour. Changes are pushed one way into Scheme.SupportColor, and UpdateScheme
        /// also copies it.
        /// </summary>
        public readonly Property<string> Color;

        #region Params
        private readonly SingleRangeParameter _supportAngle;
        private readonly BoolValueParameter _supportBase;
        private readonly SingleRangeParameter _supportMaxWeight;
        private readonly SingleRangeParameter _supportD;
        private readonly SingleRangeParameter _supportMinD;
        private readonly SingleRangeParameter _totalTipLength;
        private readonly SingleRangeParameter _minDepth;
        private readonly SingleRangeParameter _crossbarConnectR;
        private readonly SingleRangeParameter _verticalCrossbarDist;

        private readonly SingleRangeParameter _maxInclinationAngle;//при каком отклонении
        private readonly SingleRangeParameter _distanceHexGrid; // шаг между опорами сеткой
        private readonly SingleRangeParameter _distanceSmart; // шаг между опорами в умной рассадке

        /// <summary>
        /// Distribution mode: 0 is random, 1 is hex grid, 2 is smart. It decides which distance
        /// field is shown and which one MinDistance returns.
        /// </summary>
        public readonly AsyncUIPropertyS<int> ArealDistributionMethod;

        public readonly UIPropertyS<bool> MaxInclinationAngleVisible;
        public readonly UIPropertyS<bool> DistanceHexGridVisible;
        public readonly UIPropertyS<bool> DistanceSmartVisible;

        /// <summary>
        /// True when the entered tip length is below MinDepth + Delta, which is exactly when the
        /// stored and previewed tip length gets raised to that bound.
        /// </summary>
        public readonly UIPropertyS<bool> TipLengthCorrected;

        #endregion

        /// <summary>
        /// Serialises ActivePresetAsync calls, so two preset loads cannot interleave their sets or
        /// reset InSetting under each other.
        /// </summary>
        private readonly AsyncLock _lock = new();// эксклюзивный доступ к InSetting

        /// <summary>
        /// Raised only during ActivePresetAsync. The distribution-method handler checks it and does
        /// nothing while it is set.
        /// </summary>
        public bool InSetting { get; private set; }

        /// <summary>
        /// Holds only the seven range parameters listed in the constructor. The base, weight,
        /// inclination and distance parameters are not in it, so the public HoldOffAsync does not
        /// reach them.
        /// </summary>
        public readonly ObservableCollection<IValueParameter> SupportParameters = new();

        /// <summary>
        /// Each read builds a new one-element array around the single parameter.
        /// </summary>
        public IValueParameter[] MaxInclinationAngle { get => [_maxInclinationAngle]; }
        public IValueParameter[] DistanceHexGrid { get => [_distanceHexGrid]; }
        public IValueParameter[] DistanceSmart { get => [_distanceSmart]; }
        /// <summary>
        /// Hex-grid distance for mode 1, otherwise the smart distance (modes 0 and 2 alike). This
        /// is the value saved as DistanceInMethod.
        /// </summary>
        private float MinDistance { get => ArealDistributionMethod.Value == 1 ? _distanceHexGrid.Value : _distanceSmart.Value; }

        private readonly string _unitMM = Resources.GetString("Unit_MM");
        private readonly string _unitDEG = Resources.GetString("Unit_DEG");
        private readonly string _unitPTS = Resources.GetString("Unit_PTS");

        public PSPresetEditingVM(AsyncEventHandler<IValueParameter>.TargetDelegate parCallbackAsync)
        {
            _parCallbackAsync = parCallbackAsync;

            _supportBase = new BoolValueParameter("@PrintStudio_SupportStructureSupportBase_ParamName", false);
            RegisterParameter(_supportBase);

            _supportAngle = new SingleRangeParameter("@PrintStudio_SupportStructureSupportAngle_ParamName", 5, 90, 45, 5)
            {
                Unit = _unitDEG
            };
            SupportParameters.UIAdd(_supportAngle);
            RegisterParameter(_supportAngle);

            _supportD = new SingleRangeParameter("@PrintStudio_SupportStructureDiameter_ParamName", 0.2f, 3f, 1, Delta)
            {
                Unit = _unitMM
            };
            SupportParameters.UIAdd(_supportD);
            RegisterParameter(_supportD);

            _supportMinD = new SingleRangeParameter("@PrintStudio_SupportStructureMinDiameter_ParamName", 0, 3, 0.3f, Delta)
            {
                Unit = _unitMM
            };
            SupportParameters.UIAdd(_supportMinD);
            RegisterParameter(_supportMinD);

            _minDepth = new SingleRangeParameter("@PrintStudio_SupportStructureMinPenetrationDepth_ParamName", Delta, 1.5f, 0.25f, Delta)
            {
                Unit = _unitMM
            };
            SupportParameters.UIAdd(_minDepth);
            RegisterParameter(_minDepth);

            _totalTipLength = new SingleRangeParameter("@PrintStudio_SupportStructureTipLength_ParamName", 0, 5, 2f, 0.1f)
            {
                Unit = _unitMM
            }; 
            SupportParameters.UIAdd(_totalTipLength);
            RegisterParameter(_totalTipLength);

            _crossbarConnectR = new SingleRangeParameter("@PrintStudio_SupportStructureCrossbarConnectR_ParamName", 3.5f, 15, 5f, 0.1f)
            {
                Unit = _unitMM
            };
            SupportParameters.UIAdd(_crossbarConnectR);
            RegisterParameter(_crossbarConnectR);

            _verticalCrossbarDist = new SingleRangeParameter("@PrintStudio_SupportStructureVerticalCrossbarDist_ParamName", 3.5f, 15, 5f, 0.1f)
            {
                Unit = _unitMM
            };
            SupportParameters.UIAdd(_verticalCrossbarDist);
            RegisterParameter(_verticalCrossbarDist);

            Color = new();

            // Called only after every parameter UpdateScheme reads, and Color, have been created.
            // Calling it earlier would read unassigned fields.
            UpdateScheme();

            _ = new PropertyOneWaySetter<string>(Color, Scheme.SupportColor);

            // обратная связь при изменении параметров!
            #region Callbacks
            _supportMaxWeight = new SingleRangeParameter("@PrintStudio_SupportStructureMaxSupportWeight_ParamName", 0, 50, 0, 1)
            {
                Unit = _unitPTS
            };

            // Preview refresh is attached to the seven geometry parameters only; the owner
            // callback below is attached to more.
            _supportAngle.ValueChangedAsync.Add(UpdateSchemeAsync);
            _supportD.ValueChangedAsync.Add(UpdateSchemeAsync);
            _minDepth.ValueChangedAsync.Add(UpdateSchemeAsync);
            _totalTipLength.ValueChangedAsync.Add(UpdateSchemeAsync);
            _supportMinD.ValueChangedAsync.Add(UpdateSchemeAsync);
            _crossbarConnectR.ValueChangedAsync.Add(UpdateSchemeAsync);
            _verticalCrossbarDist.ValueChangedAsync.Add(UpdateSchemeAsync);

            _supportAngle.ValueChangedAsync.Add(_parCallbackAsync);
            _supportD.ValueChangedAsync.Add(_parCallbackAsync);
            _minDepth.ValueChangedAsync.Add(_parCallbackAsync);
            _totalTipLength.ValueChangedAsync.Add(_parCallbackAsync);
            _supportMinD.ValueChangedAsync.Add(_parCallbackAsync);

            // Новый параметр
            _supportMaxWeight.ValueChangedAsync.Add(_parCallbackAsync);

            _crossbarConnectR.ValueChangedAsync.Add(_parCallbackAsync);
            _verticalCrossbarDist.ValueChangedAsync.Add(_parCallbackAsync);
            #endregion

            // Local properties mirror the two parameters so the auto-computed flag can recompute
            // whenever either value changes.
            var tipLengthProp = new Property<float>();
            var minDepthProp = new Property<float>();
            _totalTipLength.AttachToProperty(tipLengthProp);
            _minDepth.AttachToProperty(minDepthProp);
            // Example: tip 2, depth 0.25 gives 2 < 0.30, so false. Tip 0.2 with the same depth
            // gives true, and 0.30 is what gets saved.
            TipLengthCorrected = new UIPropertyS<bool>(UID(nameof(TipLengthCorrected)), UIAutoCompute.Get(tipLengthProp, minDepthProp, (a, b) => a < b + Delta));

            _maxInclinationAngle = new SingleRangeParameter("@PrintStudio_MaxInclinationAngle_ParamName", 0, 90, 45, 5)
            {
                Unit = _unitDEG
            };
            ArealDistributionMethod = new AsyncUIPropertyS<int>(UID("ArealDistributionMethod"), new AsyncUIPropertyCA<int>(async (enforce, self) =>
            {
                // Skipped while a preset is loading, so the preset's own inclination angle is not
                // swapped and no extra callback fires.
                if (InSetting)
                    return;

                var before = _maxInclinationAngle.Value;
                float after = before;

                // Swaps the inclination default only when it still sits on the other mode's
                // default, within 0.01. Example: 45 and switching to smart gives 70. Switching
                // back to grid turns 70 into 45. A user value such as 60 is kept.
                switch (self.Value)
                {
                    case 0: // Случайный порядок
                    case 1: // Сетка
                        if (Math.Abs(before - 70) < 1e-2f)
                            after = 45;
                        break;

                    case 2: // Умная рассадка
                        if (Math.Abs(before - 45) < 1e-2f)
                            after = 70;
                        break;

                    default:
                        break;
                }

                if (Math.Abs(before - after) > 1e-2f)
                {
                    await _maxInclinationAngle.SetValueAsync(after);
                }

                // Null tells the owner that the mode itself changed rather than a parameter.
                await _parCallbackAsync(null);
            }, null, 1));
            // Inclination is shown for grid and smart modes but hidden for random mode.
            MaxInclinationAngleVisible = new UIPropertyS<bool>(UID(nameof(MaxInclinationAngleVisible)), UIAutoCompute.Get(ArealDistributionMethod, m => m != 0));
            _distanceHexGrid = new SingleRangeParameter("@PrintStudio_DistanceHexGrid_ParamName", 1.5f, 10f, 4f, PrintStudioCore.StepMinDistance)
            {
                Unit = _unitMM
            };
            DistanceHexGridVisible = new UIPropertyS<bool>(UID(nameof(DistanceHexGridVisible)), UIAutoCompute.Get(ArealDistributionMethod, m => m == 1));
            _distanceSmart = new SingleRangeParameter("@PrintStudio_DistanceSmart_ParamName", 1.5f, 10f, 4f, PrintStudioCore.StepMinDistance)
            {
                Unit = _unitMM
            };
            DistanceSmartVisible = new UIPropertyS<bool>(UID(nameof(DistanceSmartVisible)), UIAutoCompute.Get(ArealDistributionMethod, m => m == 2));

            // Registered only after their visibility properties exist. Their change handlers go
            // only to the owner, not to the preview.
            RegisterParameter(_maxInclinationAngle);
            RegisterParameter(_distanceHexGrid);
            RegisterParameter(_distanceSmart);

            _maxInclinationAngle.ValueChangedAsync.Add(_parCallbackAsync);
            _distanceHexGrid.ValueChangedAsync.Add(_parCallbackAsync);
            _distanceSmart.ValueChangedAsync.Add(_parCallbackAsync);
        }

        public async Task ActivePresetAsync(SupportStructurePreset preset)
        {
            // The lock is held for the whole load, including the final hold-off pass in finally.
            using (await _lock.LockAsync())
            {
                try
                {
                    InSetting = true;
                    // запрет на вызов параметров внутри обработчиков
                    await _supportD.HoldOffAsync();
                    await _supportMinD.HoldOffAsync();
                    await _minDepth.HoldOffAsync();
                    await _totalTipLength.HoldOffAsync();
                    await _supportAngle.HoldOffAsync();
                    await _supportMaxWeight.HoldOffAsync();
                    await _supportBase.HoldOffAsync();
                    await _crossbarConnectR.HoldOffAsync();
                    await _verticalCrossbarDist.HoldOffAsync();

                    await _maxInclinationAngle.HoldOffAsync();
                    await _distanceHexGrid.HoldOffAsync();
                    await _distanceSmart.HoldOffAsync();

                    // Each value is set while its parameter is held off. The distribution-method
                    // handler sees InSetting and returns early.
                    await _supportD.SetValueAsync(preset.SupportD);
                    await _supportMinD.SetValueAsync(preset.SupportMinD);
                    await _minDepth.SetValueAsync(preset.MinDepth);
                    await _totalTipLength.SetValueAsync(preset.TotalTipLength);
                    await _supportAngle.SetValueAsync(preset.SupportAngle);
                    await _supportMaxWeight.SetValueAsync(preset.SupportMaxWeight);
                    await _supportBase.SetValueAsync(preset.SupportBase);
                    await _crossbarConnectR.SetValueAsync(preset.CrossbarConnectR);
                    await _verticalCrossbarDist.SetValueAsync(preset.VerticalCrossbarDist);

                    // The mode is set before the inclination angle, and its handler exits because
                    // InSetting is raised. This way the preset's angle is the last word and is not
                    // swapped to 45 or 70.
                    await ArealDistributionMethod.SetAsync(preset.ArealDistributionMethod);
                    await _maxInclinationAngle.SetValueAsync(preset.MaxInclinationAngle);

                    // Only the distance belonging to the preset's mode is written; the other
                    // distance keeps its current value. Mode 0 writes neither.
                    if (preset.ArealDistributionMethod == 1)
                    {
                        await _distanceHexGrid.SetValueAsync(preset.DistanceInMethod);
                    }

                    if (preset.ArealDistributionMethod == 2)
                    {
                        await _distanceSmart.SetValueAsync(preset.DistanceInMethod);
                    }

                    // Rebuilds the preview once, on the UI thread, from the final loaded values.
                    await AsyncTasks.RunInUIAsync(UpdateScheme);
                }
                finally
                {
                    // Runs in finally, so each parameter gets its second HoldOffAsync and
                    // InSetting is cleared even if a set above throws.
                    await _supportD.HoldOffAsync();
                    await _supportMinD.HoldOffAsync();
                    await _minDepth.HoldOffAsync();
                    await _totalTipLength.HoldOffAsync();
                    await _supportAngle.HoldOffAsync();
                    await _supportMaxWeight.HoldOffAsync();
                    await _supportBase.HoldOffAsync();
                    await _crossbarConnectR.HoldOffAsync();
                    await _verticalCrossbarDist.HoldOffAsync();

                    await _maxInclinationAngle.HoldOffAsync();
                    await _distanceHexGrid.HoldOffAsync();
                    await _distanceSmart.HoldOffAsync();

                    InSetting = false;
                }
            }
        }

        /// <summary>
        /// Builds a new preset from the current values. IsCurvePreset and AvoidMesh are carried
        /// from oldPreset because this editor has no control for them.
        /// </summary>
        public SupportStructurePreset GeneratePreset(SupportStructurePreset oldPreset, string newName) => new(
            newName,
            false,
            false,
            oldPreset.IsCurvePreset,
            _supportD.Value,
            _supportMinD.Value,
            _minDepth.Value,
            Math.Max(_totalTipLength.Value, _minDepth.Value + Delta), // из-за ошибок округления
            _supportAngle.Value,
            oldPreset.AvoidMesh,
            (uint)_supportMaxWeight.Value,
            _supportBase.Value,
            _crossbarConnectR.Value,
            _verticalCrossbarDist.Value,

            ArealDistributionMethod.Value,
            _maxInclinationAngle.Value,
            MinDistance);

        /// <summary>
        /// Writes the same values as GeneratePreset into an existing preset in place. The name,
        /// IsCurvePreset and AvoidMesh are left untouched.
        /// </summary>
        public void PatchPreset(SupportStructurePreset preset)
        {
            preset.SupportD = _supportD.Value;
            preset.SupportMinD = _supportMinD.Value;
            preset.MinDepth = _minDepth.Value;
            preset.TotalTipLength = Math.Max(_totalTipLength.Value, _minDepth.Value + Delta); // из-за ошибок округления
            preset.SupportAngle = _supportAngle.Value;
            preset.SupportMaxWeight = (uint)_supportMaxWeight.Value;
            preset.SupportBase = _supportBase.Value;
            preset.CrossbarConnectR = _crossbarConnectR.Value;
            preset.VerticalCrossbarDist = _verticalCrossbarDist.Value;
            preset.ArealDistributionMethod = ArealDistributionMethod.Value;
            preset.MaxInclinationAngle = _maxInclinationAngle.Value;
            preset.DistanceInMethod = MinDistance;
        }

        /// <summary>
        /// Reads the global rectangular flag. When it is set, the base option is deregistered and
        /// detached from the owner callback; otherwise it is registered and attached.
        /// </summary>
        public void Init()
        {
            var psc = PrintStudioCore.Instance;
            if (psc.Rectangular.Value)
            {
                DeregisterParameter(_supportBase, true);
                _supportBase.ValueChangedAsync.Remove(_parCallbackAsync);
            }
            else
            {
                RegisterParameter(_supportBase, true);
                _supportBase.ValueChangedAsync.Add(_parCallbackAsync);
            }
        }

        public async Task HoldOffAsync()
        {
            // Copies the collection first, so the loop does not enumerate the observable
            // collection across awaits.
            var allParameters = SupportParameters.ToList();
            foreach (var p in allParameters)
            {
                await p.HoldOffAsync();
            }
        }

        private void UpdateScheme()
        {
            const int scale = 10;

            Scheme.Angle.Set(_supportAngle.Value);
            Scheme.Diameter.Set(_supportD.Value);

            // The support diameter is divided by cos(atan2(V, H)), which equals D·sqrt(V²+H²)/H.
            // Example: V = 5, H = 5, D = 1 gives 1.414, so the height is 5 + 6 + 1.414 = 12.41.
            // Anything below 8 is raised to 8.
            Scheme.Height1.Set(Math.Max(8, _verticalCrossbarDist.Value + 6 + _supportD.Value / Math.Cos(Math.Atan2(_verticalCrossbarDist.Value, _crossbarConnectR.Value))));
            // The second height and the scale of 10 are fixed and do not depend on any parameter.
            Scheme.Height2.Set(4);
            Scheme.MinDepth.Set(_minDepth.Value);
            // The tip length is clamped the same way as in the saved preset, so the preview
            // matches what is stored.
            Scheme.TipLength.Set(Math.Max(_totalTipLength.Value, _minDepth.Value + Delta));
            Scheme.MinDiameter.Set(_supportMinD.Value);
            Scheme.SupportColor.Set(Color.Value);

            Scheme.Scale.Set(scale);

            Scheme.CrossbarV.Set(_verticalCrossbarDist.Value);
            Scheme.CrossbarH.Set(_crossbarConnectR.Value);
        }

        /// <summary>
        /// Queues the refresh on the UI thread without waiting and returns a completed task, so the
        /// parameter's change chain is not held up by the redraw.
        /// </summary>
        private Task UpdateSchemeAsync(IValueParameter _)
        {
            AsyncTasks.RunInUINoWait(UpdateScheme);
            return Task.CompletedTask;
        }
    }
}
