/*
 * Drives the raphe median plane tool, a single position slider whose value is pushed to the plane
 * renderer of each output. When a renderer reports a change, the slider's value, Min and Max are
 * pulled back from it. Slider edits go through the ValueChangedAsync handler, while renderer
 * messages reach CallbackAsync only while the tool is visible. _skipValueChanged stops a value
 * written from a renderer message from being sent straight back to the renderer. LeftValue and
 * RightValue are derived from the position and the range width.
 */
using Dental.VisLib;
using Dental.Utils;
using Dental.Utils.Parameters;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.Manager;
using Dental.VisLib.Messages;
using Dental.CAD.History;
using System;
using System.Linq;
using Style = Dental.VisLibPP.XMLUtils.Style;
using Task = System.Threading.Tasks.Task;

namespace Dental.CAD.ViewModels
{
    using Dental.CAD.Tools;

    public class RapheMedianPlaneViewModel : ToolViewModelBase
    {
        private readonly SingleRangeParameter _positionParameter;
        /// <summary>
        /// True only while CallbackAsync writes a renderer-supplied value; the try/finally resets
        /// it even if that write throws.
        /// </summary>
        private bool _skipValueChanged = false;

        public UIPropertyS<float> RightValue { get; }
        public UIPropertyS<float> LeftValue { get; }

        /// <summary>
        /// Wraps the parameter in a new one-element array on each read, for binding.
        /// </summary>
        public SingleRangeParameter[] BindingPositionParameter => new[] { _positionParameter };

        #region AutoDetectCommand

        public IRelayCommand AutoDetectCommand { get; private set; }

        /// <summary>
        /// Does nothing when the value is already 0. Otherwise the reset is written to the
        /// renderers with writeToCore true, which also records a history item.
        /// </summary>
        private async Task AutoDetectImplAsync()
        {
            if (_positionParameter.Value == 0.0f)
                return;

            await _positionParameter.SetValueAsync(0.0f);
            await UpdateRapheMedianPlaneRendererAsync(writeToCore: true);
        }

        #endregion

        #region Ctors

        public RapheMedianPlaneViewModel() : this(CtorArgs.Default)
        {
        }

        public RapheMedianPlaneViewModel(CtorArgs args) : base(args)
        {
            RightValue = new(UID(nameof(RightValue)));
            LeftValue = new(UID(nameof(LeftValue)));
            AutoDetectCommand = new AsyncRelayCommand(RCCA(nameof(AutoDetectCommand)), null, AutoDetectImplAsync);

            // Get global preferences
            var preferredMedianLimit = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.RapheMedianLimit_Slider, this);

            _positionParameter = new SingleRangeParameter(DefaultPrefix(args) + "Raphe", preferredMedianLimit, 0f, 10f, 8f, 0.5f)
            {
                Unit = Resources.GetString("Unit_MM"),
                DisplayName = string.Empty
            };

            // A released change (Hold false) refreshes LeftValue/RightValue and is written to core
            // with a history entry. While Hold is true, the renderers are only updated with
            // writeToCore false.
            _positionParameter.ValueChangedAsync.Add(async (s) =>
            {
                if (_skipValueChanged) return;

                var valueWasSetInteractive = s.Hold == false;

                if (valueWasSetInteractive)
                    CalculateLeftRightValues();

                await UpdateRapheMedianPlaneRendererAsync(valueWasSetInteractive);
            });
            RegisterParameter(_positionParameter);
        }

        /// <summary>
        /// Subscribing only while shown limits renderer messages to a visible tool; the same method
        /// group is used for add and remove.
        /// </summary>
        public override Task OnVisibilityChanged(bool show)
        {
            if (show)
            {
                RapheMedianPlaneRenderer.ChangedAsync.Add(CallbackAsync);
            }
            else
            {
                RapheMedianPlaneRenderer.ChangedAsync.Remove(CallbackAsync);
            }

            return base.OnVisibilityChanged(show);
        }

        #endregion

        private async Task UpdateRapheMedianPlaneRendererAsync(bool writeToCore)
        {
            foreach (var o in Outputs)
            {
                // Outputs without a RapheMedianPlaneRenderer yield null, which AwaitIfNonNull
                // skips. The value is negated when input slot 0 IsUpper(), so 2.5 becomes -2.5.
                await (App.Current.D3DMain.GetRenderer<RapheMedianPlaneRenderer>(o)?.CalculateRotationAsync(_positionParameter.Value * (GetInputSlotItem(0).IsUpper() ? -1 : 1), writeToCore)).AwaitIfNonNull();
            }

            if (writeToCore)
            {
                await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_MovePlane");
            }
        }

        #region Visibility

        private async Task CallbackAsync(RapheMedianPlaneMessage e)
        {
            // Ignores messages this view model sent itself and messages about planes that are not
            // in Outputs.
            if (ReferenceEquals(this, e.SenderObject) || Outputs.Contains(e.PlaneHandle) == false)
                return;

            float valueToSet = e.ActualCenterPlane;
            // Mirrors the sign flip in UpdateRapheMedianPlaneRendererAsync, but based on the
            // reference object rather than input slot 0.
            if (GetReference() is { } a && (a.IsUpper() == true))
            {
                valueToSet *= -1;
            }
            try
            {
                _skipValueChanged = true;
                // The value is set before the new Max and Min, and the skip flag stops the handler
                // from sending it back to the renderer.
                await _positionParameter.SetValueAsync(valueToSet);
                _positionParameter.Max = e.MaxCenterPlane;
                _positionParameter.Min = e.MinCenterPlane;
            }
            finally
            {
                _skipValueChanged = false;
            }
            CalculateLeftRightValues();

            // Only the end of a movement records history, so a whole drag yields one entry.
            if (e.Action == RapheMedianPlaneMessage.EAction.EndMovement)
                await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_MovePlane");
        }

        private void CalculateLeftRightValues()
        {
            // This is half the range width, not the midpoint. With Min 0, Max 10 and value 1.234
            // it gives 5, so Right is 3.77 and Left is 6.23.
            var averageWithMaxMin = (_positionParameter.Max - _positionParameter.Min) / 2;
            RightValue.Set((float)Math.Round(averageWithMaxMin - _positionParameter.Value, 2));
            LeftValue.Set((float)Math.Round(averageWithMaxMin + _positionParameter.Value, 2));
        }
        #endregion

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            DerivePreferredViewFromReference(false);
        }

        /// <summary>
        /// Slot 0 gets a plain style, slot -1 a grabbable style tied to the reference, and any
        /// other slot null.
        /// </summary>
        public override Style GetStyle(int slot, eDentalObject o)
        {
            switch (slot)
            {
                case 0: return new Style();
                case -1: return new Style() { CanGrab = true, Reference = GetReference() };
            }
            return null;
        }
    }
}
