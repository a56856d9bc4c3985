/*
 * Presents seven print-compensation settings (four scalings, an XY offset, and upper and lower
 * compensation) as range parameters, and tracks for each one an effective default. That default is
 * the core's current value unless a per-session override is stored. Every parameter change is
 * reported to Root.ParameterCallbackAsync. ShowScaleWarning compares the shown values with the
 * effective defaults, and ResetScalingCmd puts them back. ApplyOverrides and SetOverridesAsync
 * move values between the parameters and the core's interactive properties. CollectParameters and
 * RestoreOverrides save and reload the overrides under the tag keys.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;

namespace Dental.CAD.ViewModels.Expands
{
    public class CompensationExpand : SizeableVMBase, IExpandVM
    {
        #region Floats

        /// <summary>
        /// These keys are written by CollectParameters and read by RestoreOverrides, so a renamed
        /// tag stops saved overrides from being restored.
        /// </summary>
        private const string TagOverriddenDefaultScaling = "overriddendefaultscaling";
        private const string TagOverriddenDefaultScalingXY = "overriddendefaultscalingxy";
        private const string TagOverriddenDefaultScalingX = "overriddendefaultscalingx";
        private const string TagOverriddenDefaultScalingY = "overriddendefaultscalingy";
        private const string TagOverriddenDefaultOffsetXY = "overriddendefaultoffsetxy";
        private const string TagOverriddenDefaultUpperCompensation = "overriddendefaultuppercompensation";
        private const string TagOverriddenDefaultLowerCompensation = "overriddendefaultlowercompensation";

        /// <summary>
        /// A null override means the matching core value is the default. A non-null value pins the
        /// default to that number until ResetOverrides or RestoreOverrides replaces it.
        /// </summary>
        private readonly Property<float?> _overriddenDefaultScaling = new();
        private readonly Property<float?> _overriddenDefaultScalingXY = new();
        private readonly Property<float?> _overriddenDefaultScalingX = new();
        private readonly Property<float?> _overriddenDefaultScalingY = new();
        private readonly Property<float?> _overriddenDefaultOffsetXY = new();
        private readonly Property<float?> _overriddenDefaultUpperCompensation = new();
        private readonly Property<float?> _overriddenDefaultLowerCompensation = new();

        #endregion

		#region Parameters

        public readonly PSExportVM Root;

		/// <summary>
		/// Effective defaults are computed as override ?? core value. For example, if core.Scaling
		/// is 1.002 and there is no override, the default is 1.002; an override of 0.998 gives
		/// 0.998. These defaults are factors and millimetres, not percent.
		/// </summary>
		private readonly Property<float> _defaultScaling2Use;
        private readonly Property<float> _defaultScalingXY2Use;
        private readonly Property<float> _defaultScalingX2Use;
        private readonly Property<float> _defaultScalingY2Use;
        private readonly Property<float> _defaultOffsetXY2Use;
        private readonly Property<float> _defaultUpperCompensation2Use;
        private readonly Property<float> _defaultLowerCompensation2Use;

        /// <summary>
        /// The scaling parameters hold percent, where 100 means a factor of 1, while the core holds
        /// factors. This is why values are multiplied or divided by 100 whenever they cross between
        /// the two.
        /// </summary>
        private readonly SingleRangeParameter _scaling;
        private readonly SingleRangeParameter _scalingXY;
        private readonly SingleRangeParameter _scalingX;
        private readonly SingleRangeParameter _scalingY;
        private readonly SingleRangeParameter _offsetXY;
        private readonly SingleRangeParameter _upperCompensation;
		private readonly SingleRangeParameter _lowerCompensation;
        
		/// <summary>
		/// True when any tracked parameter differs from its effective default beyond a per-setting
		/// tolerance. It is also passed to ResetScalingCmd when the command is built.
		/// </summary>
		public readonly UIPropertyS<bool> ShowScaleWarning;

        #endregion

		#region Constructor

        public CompensationExpand(PSExportVM root) : base()
        {
            Root = root;
            // The focus callback does nothing, so focus changes have no side effect here.
            Focused = new AsyncUIPropertyS<bool>(UID(nameof(Focused)),
                new AsyncUIPropertyCA<bool>((enforce, self) => Task.CompletedTask));

            var core = PrintStudioCore.Instance;

            _defaultScaling2Use = new(AutoCompute.Get<float, float, float?>(core.Scaling, _overriddenDefaultScaling, (a, b) => b ?? a));
            _defaultScalingXY2Use = new(AutoCompute.Get<float, float, float?>(core.ScalingXY, _overriddenDefaultScalingXY, (a, b) => b ?? a));
            _defaultScalingX2Use = new(AutoCompute.Get<float, float, float?>(core.GlobalScalingX, _overriddenDefaultScalingX, (a, b) => b ?? a));
            _defaultScalingY2Use = new(AutoCompute.Get<float, float, float?>(core.GlobalScalingY, _overriddenDefaultScalingY, (a, b) => b ?? a));
            _defaultOffsetXY2Use = new(AutoCompute.Get<float, float, float?>(core.OffsetXY, _overriddenDefaultOffsetXY, (a, b) => b ?? a));
            _defaultUpperCompensation2Use = new(AutoCompute.Get<float, float, float?>(core.UpperCompensation, _overriddenDefaultUpperCompensation, (a, b) => b ?? a));
            _defaultLowerCompensation2Use = new(AutoCompute.Get<float, float, float?>(core.LowerCompensation, _overriddenDefaultLowerCompensation, (a, b) => b ?? a));

            var mm = Resources.GetString("Unit_MM");
            var percent = Resources.GetString("Unit_PCT");

            _scaling = new SingleRangeParameter("@PrintStudio_Scaling_ParamName", 95f, 105f, 100f, 0.001f) { Unit = percent };
            // Each parameter gets the same callback, so Root sees every value change, not only the
            // ones RespondAsync reacts to.
            _scaling.ValueChangedAsync.Add(Root.ParameterCallbackAsync);
            _scalingXY = new SingleRangeParameter("@PrintStudio_ScalingXY_ParamName", 95f, 105f, 100f, 0.001f) { Unit = percent };
            _scalingXY.ValueChangedAsync.Add(Root.ParameterCallbackAsync);
            _scalingX = new SingleRangeParameter("@PrintStudio_ScalingX_ParamName", 95f, 105f, 100f, 0.001f) { Unit = percent };
            _scalingX.ValueChangedAsync.Add(Root.ParameterCallbackAsync);
            _scalingY = new SingleRangeParameter("@PrintStudio_ScalingY_ParamName", 95f, 105f, 100f, 0.001f) { Unit = percent };
            _scalingY.ValueChangedAsync.Add(Root.ParameterCallbackAsync);
            _offsetXY = new SingleRangeParameter("@PrintStudio_OffsetXY_ParamName", -0.2f, 0.2f, 0f, 0.001f) { Unit = mm };
            _offsetXY.ValueChangedAsync.Add(Root.ParameterCallbackAsync);
            _upperCompensation = new SingleRangeParameter("@PrintStudio_UpperCompensation_ParamName", 0f, 0.4f, 0f, 0.001f) { Unit = mm };
            _upperCompensation.ValueChangedAsync.Add(Root.ParameterCallbackAsync);
            _lowerCompensation = new SingleRangeParameter("@PrintStudio_LowerCompensation_ParamName", 0f, 0.4f, 0f, 0.001f) { Unit = mm };
            _lowerCompensation.ValueChangedAsync.Add(Root.ParameterCallbackAsync);

			// These mirror properties exist so the ShowScaleWarning chain can read the current
			// parameter values. The X and Y scalings get no mirror, so their values do not take
			// part in the warning.
			Property<float> setScaling = new();
			_scaling.AttachToProperty(setScaling);
            Property<float> setScalingXY = new();
            _scalingXY.AttachToProperty(setScalingXY);
            Property<float> setOffsetXY = new();
            _offsetXY.AttachToProperty(setOffsetXY);
            Property<float> setUpperCompensation = new();
            _upperCompensation.AttachToProperty(setUpperCompensation);
            Property<float> setLowerCompensation = new();
            _lowerCompensation.AttachToProperty(setLowerCompensation);

            // Scaling percent is divided by 100 before it is compared with the factor default. For
            // example, 100.05 becomes 1.0005 against a default of 1.0, a difference of 0.0005,
            // which is above 1e-6 and so raises the warning. The offset uses a looser 1e-2 mm
            // tolerance and the compensations use 1e-5 mm.
            ShowScaleWarning = new(
                UID(nameof(ShowScaleWarning)),
                UITypeSafeChain.Get((ITypeSafeChain c) =>
                    Math.Abs(setScaling.ChainValue(c) / 100f - _defaultScaling2Use.ChainValue(c)) > 1e-6f ||
                    Math.Abs(setScalingXY.ChainValue(c) / 100f - _defaultScalingXY2Use.ChainValue(c)) > 1e-6f ||
                    Math.Abs(setOffsetXY.ChainValue(c) - _defaultOffsetXY2Use.ChainValue(c)) > 1e-2f ||
                    Math.Abs(setUpperCompensation.ChainValue(c) - _defaultUpperCompensation2Use.ChainValue(c)) > 1e-5f ||
                    Math.Abs(setLowerCompensation.ChainValue(c) - _defaultLowerCompensation2Use.ChainValue(c)) > 1e-5f
                    ));

            // The command is built with ShowScaleWarning as its condition and runs
            // ResetScalingImplAsync when invoked.
            ResetScalingCmd = new AsyncRelayCommand(RCCA(nameof(ResetScalingCmd)),
                new AsyncRelayCommand.CA(true, ShowScaleWarning), ResetScalingImplAsync);
        }

        #endregion

        /// <summary>
        /// These interface members do nothing; the expand's work is done through the public methods
        /// further down.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;
        public Task OnHidingAsync() => Task.CompletedTask;
        public Task OnShowingAsync() => Task.CompletedTask;
        public Task RestoreStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;
        public void CollectOptionalParameters(Dictionary<string, object> parameters) { }
        public Task<bool> ExecuteAsync() => Task.FromResult(true);
        public Task UndoExecuteAsync() => Task.CompletedTask;
        public void SaveSettings() { }
        public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;

        #region Properties

        /// <summary>
        /// No active-state property, icon or license mode is provided; each returns null.
        /// </summary>
        public ISyncPropertyByType<bool> Active => null;
        public AsyncUIPropertyS<bool> Focused { get; }
        public string ExpandType => "Expand_CompensationExpand";
        public virtual string ExpandIcon => null;
        public EAppMode? License => null;

        public IRelayCommand ResetScalingCmd { get; }
        /// <summary>
        /// Overrides are cleared first, so the defaults read below are the core's current values
        /// and not earlier pinned ones.
        /// </summary>
        private async Task ResetScalingImplAsync()
        {
            ResetOverrides();

            // Factor defaults are converted to percent, so a core scaling of 1.003 sets the
            // parameter to 100.3. Offset and compensation are copied unchanged in millimetres.
            await _scaling.SetValueAsync(_defaultScaling2Use.Value * 100f);
            await _scalingXY.SetValueAsync(_defaultScalingXY2Use.Value * 100f);
            await _scalingX.SetValueAsync(_defaultScalingX2Use.Value * 100f);
            await _scalingY.SetValueAsync(_defaultScalingY2Use.Value * 100f);
            await _offsetXY.SetValueAsync(_defaultOffsetXY2Use.Value);
            await _upperCompensation.SetValueAsync(_defaultUpperCompensation2Use.Value);
            await _lowerCompensation.SetValueAsync(_defaultLowerCompensation2Use.Value);

            // One final callback with a null parameter follows the seven individual updates.
            await Root.ParameterCallbackAsync(null);
        }

        /// <summary>
        /// A new array is built on each access, always in the same seven-item order.
        /// </summary>
        public IValueParameter[] CompensationParameters =>
            new IValueParameter[] { _scaling, _scalingXY, _scalingX, _scalingY, _offsetXY, _upperCompensation, _lowerCompensation };

        /// <summary>
        /// 清除本次修改而预设的默认补偿参数
        /// </summary>
        public void ResetOverrides()
        {
            // Setting null lets each effective default fall back to the live core value.
            _overriddenDefaultScaling.Set(null);
            _overriddenDefaultScalingXY.Set(null);
            _overriddenDefaultScalingX.Set(null);
            _overriddenDefaultScalingY.Set(null);
            _overriddenDefaultOffsetXY.Set(null);
            _overriddenDefaultUpperCompensation.Set(null);
            _overriddenDefaultLowerCompensation.Set(null);
        }

        /// <summary>
        /// All seven keys are written even when an override is null, so the dictionary always holds
        /// the full set.
        /// </summary>
        public void CollectParameters(Dictionary<string, object> dict)
        {
            dict.AddOrReplaceNoCase(TagOverriddenDefaultScaling, _overriddenDefaultScaling.Value);
            dict.AddOrReplaceNoCase(TagOverriddenDefaultScalingXY, _overriddenDefaultScalingXY.Value);
            dict.AddOrReplaceNoCase(TagOverriddenDefaultScalingX, _overriddenDefaultScalingX.Value);
            dict.AddOrReplaceNoCase(TagOverriddenDefaultScalingY, _overriddenDefaultScalingY.Value);
            dict.AddOrReplaceNoCase(TagOverriddenDefaultOffsetXY, _overriddenDefaultOffsetXY.Value);
            dict.AddOrReplaceNoCase(TagOverriddenDefaultUpperCompensation, _overriddenDefaultUpperCompensation.Value);
            dict.AddOrReplaceNoCase(TagOverriddenDefaultLowerCompensation, _overriddenDefaultLowerCompensation.Value);
        }

        /// <summary>
        /// All seven values are parsed before any is set, so the overrides are replaced together as
        /// one group.
        /// </summary>
        public void RestoreOverrides(RestoreToolStateMessage e)
        {
            e.ParseSafely(TagOverriddenDefaultScaling, out float? defaultScaling, Conversions.AsFloat);
            e.ParseSafely(TagOverriddenDefaultScalingXY, out float? defaultScalingXY, Conversions.AsFloat);
            e.ParseSafely(TagOverriddenDefaultScalingX, out float? defaultScalingX, Conversions.AsFloat);
            e.ParseSafely(TagOverriddenDefaultScalingY, out float? defaultScalingY, Conversions.AsFloat);
            e.ParseSafely(TagOverriddenDefaultOffsetXY, out float? defaultOffsetXY, Conversions.AsFloat);
            e.ParseSafely(TagOverriddenDefaultUpperCompensation, out float? defaultUpperCompensation, Conversions.AsFloat);
            e.ParseSafely(TagOverriddenDefaultLowerCompensation, out float? defaultLowerCompensation, Conversions.AsFloat);

            _overriddenDefaultScaling.Set(defaultScaling);
            _overriddenDefaultScalingXY.Set(defaultScalingXY);
            _overriddenDefaultScalingX.Set(defaultScalingX);
            _overriddenDefaultScalingY.Set(defaultScalingY);
            _overriddenDefaultOffsetXY.Set(defaultOffsetXY);
            _overriddenDefaultUpperCompensation.Set(defaultUpperCompensation);
            _overriddenDefaultLowerCompensation.Set(defaultLowerCompensation);
        }

        /// <summary>
        /// Takes a snapshot of the core's current values as overrides. Later changes to the core
        /// then no longer move the effective defaults until the overrides are cleared.
        /// </summary>
        public void ChangeMaterial()
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            _overriddenDefaultScaling.Set(core.Scaling.Value);
            _overriddenDefaultScalingXY.Set(core.ScalingXY.Value);
            _overriddenDefaultScalingX.Set(core.GlobalScalingX.Value);
            _overriddenDefaultScalingY.Set(core.GlobalScalingY.Value);
            _overriddenDefaultOffsetXY.Set(core.OffsetXY.Value);
            _overriddenDefaultUpperCompensation.Set(core.UpperCompensation.Value);
            _overriddenDefaultLowerCompensation.Set(core.LowerCompensation.Value);
        }

        /// <summary>
        /// Scalings are stored in the core as a ratio of the chosen value to the core value. For
        /// example, _scaling 101 with core.Scaling 1.0 gives 101 / 1.0 / 100 = 1.01, and 100 gives
        /// 1.0, meaning no change. Offset and compensations are stored as absolute millimetres.
        /// </summary>
        public void ApplyOverrides()
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            core.ScalingInteractive.Set(_scaling.Value / core.Scaling.Value / 100f);
            core.ScalingXYInteractive.Set(_scalingXY.Value / core.ScalingXY.Value / 100f);
            core.GlobalScalingXInteractive.Set(_scalingX.Value / core.GlobalScalingX.Value / 100f);
            core.GlobalScalingYInteractive.Set(_scalingY.Value / core.GlobalScalingY.Value / 100f);
            core.OffsetXYInteractive.Set(_offsetXY.Value);
            core.UpperCompensationInteractive.Set(_upperCompensation.Value);
            core.LowerCompensationInteractive.Set(_lowerCompensation.Value);
        }

        /// <summary>
        /// This reverses ApplyOverrides. An interactive ratio of 1.01 with core 1.0 gives 1.01 *
        /// 1.0 * 100 = 101 percent. With reset, the ratio is taken as 1, so each scaling shows the
        /// core value in percent, and offset and compensations take the core values.
        /// </summary>
        public async Task SetOverridesAsync(bool reset)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            await _scaling.SetValueAsync((reset ? 1f : core.ScalingInteractive.Value) * core.Scaling.Value * 100f);
            await _scalingXY.SetValueAsync((reset ? 1f : core.ScalingXYInteractive.Value) * core.ScalingXY.Value * 100f);
            await _scalingX.SetValueAsync((reset ? 1f : core.GlobalScalingXInteractive.Value) * core.GlobalScalingX.Value * 100f);
            await _scalingY.SetValueAsync((reset ? 1f : core.GlobalScalingYInteractive.Value) * core.GlobalScalingY.Value * 100f);
            await _offsetXY.SetValueAsync(reset ? core.OffsetXY.Value : core.OffsetXYInteractive.Value);
            await _upperCompensation.SetValueAsync(reset ? core.UpperCompensation.Value : core.UpperCompensationInteractive.Value);
            await _lowerCompensation.SetValueAsync(reset ? core.LowerCompensation.Value : core.LowerCompensationInteractive.Value);
        }

        /// <summary>
        /// Only the offset and the two compensation parameters, matched by name ignoring case, make
        /// the core rebuild its compensated output mesh. Scaling changes and a null argument cause
        /// nothing here.
        /// </summary>
        public async Task RespondAsync(IValueParameter s)
        {
            if (s is { } && (
                string.Equals(s.Name, _offsetXY.Name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(s.Name, _upperCompensation.Name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(s.Name, _lowerCompensation.Name, StringComparison.OrdinalIgnoreCase)))
            {
                await PrintStudioCore.Instance.GetAndCompensateOutputMeshAsync();
            }
        }

        #endregion
    }
}
