/*
 * Digital spacer tool that offsets a mesh by a user-set amount. Apply is enabled only while the
 * parameter differs from the last applied offset. ProcessAsync stores that offset, runs
 * ModifyMesh, whose ProcessingCore offsets by it, and then updates the custom tray offsets in
 * PlateDesigner mode and records a history item. ExecuteCoreAsync writes the offset to DataManager
 * for both jaws before base execution.
 */
using Dental.CAD.Logic.CuTr;
using Dental.CAD.Logic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    public class DigitalSpacerViewModel : BackupModifyMeshViewModelBase
    {


        #region const

        public const string TagUndercutsOffset = "@Undercuts_Offset";

        #endregion

        #region fields

        private readonly SingleRangeParameter _offsetParameter;

        #endregion

        #region overrides

        protected override string GrantAttribute() => "DigitalSpaced";

        #endregion

        #region constructor

        public DigitalSpacerViewModel() : this(CtorArgs.Default)
        {
        }

        /// <summary>
        /// The offset last applied. It is compared with the parameter to enable Apply and read by
        /// ProcessingCore. It is null until InitializeAsync sets it to 0.
        /// </summary>
        private readonly Property<float> _lastOffset = new(null);

        public DigitalSpacerViewModel(CtorArgs args) : base(args)
        {
            var parameterA = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.Undercuts_Offset, this);
            // Bound to the Undercuts_Offset numeric setting, with a name made from the default
            // prefix and TagUndercutsOffset.
            _offsetParameter = new SingleRangeParameter(DefaultPrefix(args) + TagUndercutsOffset, parameterA, 0f, 1f, 0.03f, 0.01f) { Unit = Resources.GetString("Unit_MM") };
            _offsetParameter.ValueChanged += (o, value) => { ApplyCommand?.RaiseCanExecuteChanged(); };
            RegisterParameter(_offsetParameter);

            var parameterC = new Property<float>(null);
            _offsetParameter.AttachToProperty(parameterC);
            // True while the current value differs from the last applied one. For example, 0.03
            // after initialization (last 0) enables Apply; applying 0.03 disables it until the
            // value changes.
            var parameterB = new Property<bool>(AutoCompute.Get(parameterC, _lastOffset, (a, b) => a != b));
            ApplyCommand = new AsyncRelayCommand(RCCA(),
                new AsyncRelayCommand.CA(true, parameterB),
                ApplyImplAsync);
        }

        #endregion

        #region methods

        private void WriteParameters()
        {
            var reference = GetReference();
            // Stores the same offset under both the upper and lower jaw data types for the current
            // reference.
            DataManager.Instance.AddData(reference, EDataManagerDataType.Undercuts_Offset_UpperJaw, EDataManagerDataType.Undercuts_Offset_LowerJaw, _offsetParameter.Value);
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // A baseline of 0 means any non-zero parameter value enables Apply.
            _lastOffset.Set(0f);
            DerivePreferredViewFromReference();
        }

        protected override Task<bool> ExecuteCoreAsync()
        {
            // Parameters are written before base execution runs.
            WriteParameters();

            return base.ExecuteCoreAsync();
        }

        private async Task ApplyImplAsync()
        {
            using (new RegionByResource("MessageCalcDigitalSpacer"))
                await ProcessAsync();
        }

        protected override bool ProcessingCore(DispatchedParallelTask t, eDentalObject dst)
            => VisLib.Core.Tools.OffsetCore(t, dst, _lastOffset.Value);

        protected async Task<bool> ProcessAsync()
        {
            var offset = _offsetParameter.Value;

            // Must be set before ModifyMesh, because ProcessingCore reads it. Setting it also
            // disables Apply until the value changes again.
            _lastOffset.Set(offset);

            bool success = await ModifyMesh().WaitUntilFinishedAndReportStatus();
            // On failure, the tray offsets and history are left untouched.
            if (!success)
                return false;

            if (Resources.AppModeProperty.Value == EAppMode.PlateDesigner)
            {
                // Both jaws are updated when IsUpper and IsLower are both true.
                if (IsUpper)
                {
                    CustomTrayCore.Instance.UpperDigitalSpacerOffset.Set(offset);
                }
                if (IsLower)
                {
                    CustomTrayCore.Instance.LowerDigitalSpacerOffset.Set(offset);
                }
            }


            var values = new List<float> { offset };
            // The history text comes from a resource formatted with the single offset value.
            var itemEntering = "HistoryItem_Digital_Spacer".FormatResourceStringWithValues(values);

            await History.HistoryManager.AddHistoryItemAsync(this, itemEntering);

            return true;
        }

        #endregion

        #region properties

        public IRelayCommand ApplyCommand { get; private set; }

        #endregion

        #region RestoreToolState

        protected override System.Threading.Tasks.Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            // On entering from history, the stored offset is set 1 below the parameter so the two
            // differ and Apply becomes enabled. Otherwise they match and Apply stays disabled.
            if (e.IsEntranceHistory)
                _lastOffset.Set(_offsetParameter.Value - 1.000f);
            else _lastOffset.Set(_offsetParameter.Value);
            return base.RestoreToolStateAsync(e);
        }

        #endregion
    }
}
