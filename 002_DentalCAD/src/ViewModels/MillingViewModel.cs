/*
 * Two milling tool view models. The diameter tool registers a diameter parameter, and its Apply
 * command runs the base class mesh modification, which calls ProcessingCore to mill with the
 * current value; on success it adds a history entry. Executing that tool first stores the diameter
 * in DataManager for the reference jaw, then runs the base execution. The undercut tool reads a
 * milling angle limit from settings and mills undercuts on each antagonist jaw whose condition
 * value is false.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using System.Threading.Tasks;
using Dental.VisLib;
using System.Linq;

namespace Dental.CAD.ViewModels
{
    public class MillingDiameterViewModel : BackupModifyMeshViewModelBase
    {
        public const string TagUndercutsMillingDiameter = "@Undercuts_MillingDiameter";

        public MillingDiameterViewModel()
            : this(ToolViewModelBase.CtorArgs.Default)
        {

        }

        public MillingDiameterViewModel(ToolViewModelBase.CtorArgs args)
            : base(args)
        {
            var nParam = SettingsManager.Instance.GetNumericParameter(Manager.ENumericParameterEnum.MillingDiameter, this);
            // The name joins the args prefix with the shared tag, so instances created with
            // different prefixes register separate keys.
            _millingDiameterParameter = new SingleRangeParameter(DefaultPrefix(args) + TagUndercutsMillingDiameter, nParam, 0, 2, 1.2f, 0.1f)
            {
                Unit = Resources.GetString("Unit_MM"),

            };
            RegisterParameter(_millingDiameterParameter, true);
            ApplyCommand = new AsyncRelayCommand(RCCA(nameof(ApplyCommand)), null, ApplyClickAsync);
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Runs only after base initialization has finished.
            DerivePreferredViewFromReference();
        }

        protected override Task<bool> ExecuteCoreAsync()
        {
            // Writes the current diameter before the base execution runs, so the stored data
            // matches the value that is applied.
            WriteParameters();
            return base.ExecuteCoreAsync();
        }

        public IRelayCommand ApplyCommand
        {
            get;
        }

        protected override bool ProcessingCore(DispatchedParallelTask t, eDentalObject dst)
        {
            // The base modification pipeline calls this and passes the parameter's current value
            // to the milling routine.
            return Tools.Tools.MillingCore(t, dst, _millingDiameterParameter.Value);
        }

        private async Task ApplyClickAsync()
        {
            // Disposing the region ends the busy message even if an await below throws.
            using (new BusyMessage.RegionByResource("MessageCalcMilling"))
            {
                bool success = await ModifyMesh(null).WaitUntilFinishedAndReportStatus();
                // A history entry is added only when the modification reports success.
                if (success)
                {
                    List<float> values = new List<float>
                    {
                        _millingDiameterParameter.Value,
                    };
                    // The one-item list fills the resource format string; a diameter of 1.2 is
                    // inserted as 1.2.
                    string historyMeassage = Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_Milling_Diameter", values);
                    await HistoryManager.AddHistoryItemAsync(this, historyMeassage);
                }
            }
        }

        private void WriteParameters()
        {
            var reference = GetReference();
            // Both jaw keys are passed together with the reference, so DataManager can file the
            // value under the matching jaw.
            Manager.DataManager.Instance.AddData(reference, EDataManagerDataType.MillingDiameter_UpperJaw, EDataManagerDataType.MillingDiameter_LowerJaw, _millingDiameterParameter.Value);
        }

        private readonly SingleRangeParameter _millingDiameterParameter;

        protected override string GrantAttribute() => "Milled";
    }

    public class MillingUndercutViewModel : GenericToolViewModel
    {
        public MillingUndercutViewModel(CtorArgs args) : base(args)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            var slider = SettingsManager.Instance.GetNumericParameter(Manager.ENumericParameterEnum.MillingAngleLimit, this);
            // A NaN or negative default means no angle is set; the step counts as succeeded
            // without milling anything.
            if (float.IsNaN(slider.DefaultValue) || slider.DefaultValue < 0)
            {
                return true;
            }

            float millingAngle = slider.DefaultValue;
            
            var objectsToProcess = new List<eDentalObject>();
            // A true condition skips that antagonist; if both are skipped, the method returns
            // false.
            if (!DataManager.Instance.GetConditionValue("antagonistupperjaw"))
                objectsToProcess.Add(eDentalObject.AntagonistUpperJaw);
            if (!DataManager.Instance.GetConditionValue("antagonistlowerjaw"))
                objectsToProcess.Add(eDentalObject.AntagonistLowerJaw);
            
            if (objectsToProcess.Count == 0) return false;
            
            return await Tools.Tools.MillUndercuts(objectsToProcess.ToArray(), millingAngle, true).WaitUntilFinishedAndReportStatus();
        }
    }
}
