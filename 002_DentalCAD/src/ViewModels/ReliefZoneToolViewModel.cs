/*
 * Implements the relief-zone tool. ReliefZoneViewModelBase holds a hide-all toggle, builds the
 * Apply command from CanApply and that toggle, and styles each input slot. Its ProcessAsync runs
 * the relief operation on the slot-0 object, using the slot-1 objects as sources, and then colours
 * the result by vertex distance. ReliefZoneToolViewModel adds one relief parameter, read from the
 * DentureBorder_ReliefAreas setting. On apply it calls ApplyAsync and records a history entry only
 * if that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using EViewProjection = Dental.VisLibPP.Application3D.D3DApp.EViewProjection;

namespace Dental.CAD.ViewModels
{
    public class ReliefZoneToolViewModel : ReliefZoneViewModelBase
    {
        public const string TagReliefZones = "@PosteriorPalatalSeal_Relief_Zones";

        private readonly SingleRangeParameter _reliefParameter;

        public ReliefZoneToolViewModel() : this(ToolViewModelBase.CtorArgs.Default)
        {
        }

        public ReliefZoneToolViewModel(ToolViewModelBase.CtorArgs args) : base(args)
        {
            var srcParameter = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.DentureBorder_ReliefAreas, this);
            // The parameter name is DefaultPrefix(args) followed by the tag, so the key depends on
            // the constructor arguments.
            _reliefParameter = new SingleRangeParameter(DefaultPrefix(args) + TagReliefZones, srcParameter, 0, 3, 0.1f, 0.5f)
            {
                Unit = Resources.GetString("Unit_MM")
            };
            RegisterParameter(_reliefParameter);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // This runs after the base reset, so the top view is the preferred view this tool
            // keeps.
            PreferredView = EViewProjection.TopView;
        }

        public override void AfterInitialization()
        {
            base.AfterInitialization();
            GetNameAndIcon("ButtonSymbol_ReliefZone");
        }

        protected override async Task ApplyClickAsync()
        {
            using (new BusyMessage.RegionByResource("MessageCalcReliefs"))
            {
                // When ApplyAsync returns false, no history item is written.
                if (await ApplyAsync())
                {
                    var values = new List<float>
                    {
                        _reliefParameter.Value
                    };

                    // The one-element list fills the resource string, so a value of 0.5 appears as
                    // 0.5 in the history message.
                    string message = "HistoryItem_Relief".FormatResourceStringWithValues(values);
                    await HistoryManager.AddHistoryItemAsync(this, message);
                }
            }
        }

        protected override float[] GetParameterValues()
        {
            // Both entries carry the same relief value, so a value of 0.5 gives [0.5, 0.5] for
            // Relief.
            return [_reliefParameter.Value, _reliefParameter.Value];
        }
    }

    public abstract class ReliefZoneViewModelBase : DentureBorderViewModel
    {
        /// <summary>
        /// When true, GetStyle passes false for slot 1 and the Apply command is disabled.
        /// </summary>
        public readonly AsyncUIPropertyS<bool> IsCheckedHideAll;

        protected ReliefZoneViewModelBase(ToolViewModelBase.CtorArgs args) : base(args)
        {
            IsCheckedHideAll = new(UID(nameof(IsCheckedHideAll)), new AsyncUIPropertyCA<bool>(async (e, self) =>
            {
              // Turning the toggle on needs no work here, because GetStyle handles hiding. Turning
              // it off refreshes each slot-1 renderer's style, and any object without a renderer
              // is skipped.
              if (e)
                  return;

              foreach (var obj in ConvertInputSlot(1, ETernary.Yes))
                  await (App.Current.D3DMain.GetRenderer<RendererBase>(obj)?.RefreshToStyle(null)).AwaitIfNonNull();
            }));
            // The command is enabled only when CanApply is true and hide-all is false. For
            // example, CanApply true with hide-all true disables it.
            var pred = AutoCompute.Get<bool, bool, bool>(CanApply, IsCheckedHideAll, static (a, b) => a && !b);
            var pkv = new Property<bool>(pred);
            ApplyCommand = new AsyncRelayCommand(RCCA(nameof(ApplyCommand), false, false, false, false), new AsyncRelayCommand.CA(true, pkv), ApplyClickAsync);
        }

        protected abstract float[] GetParameterValues();

        protected override async Task RestoreToolStateAsync(Messages.RestoreToolStateMessage e)
        {
            using (new BusyMessage.RegionByResource("MessageCalcErase"))
            {
                await base.RestoreToolStateAsync(e);
            }
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            if (show)
            {
                // Showing the tool clears hide-all and hiding it sets hide-all. Both happen before
                // the base visibility handling.
                await IsCheckedHideAll.SetAsync(false, false, true, true);
            }
            else
            {
                await IsCheckedHideAll.SetAsync(true, false, true, true);
            }
            await base.OnVisibilityChanged(show);

            // Clearing first stops hash codes from piling up over repeated visibility changes. The
            // list is then rebuilt from slots 1 to 3.
            ClearHashCodes();

            foreach (var obj in ConvertInputSlot(1, ETernary.Yes))
                AddHashCode(StateMachine.Instance.GetHashCodeProperty(obj));
            foreach (var obj in ConvertInputSlot(2, ETernary.Yes))
                AddHashCode(StateMachine.Instance.GetHashCodeProperty(obj));
            foreach (var obj in ConvertInputSlot(3, ETernary.Yes))
                AddHashCode(StateMachine.Instance.GetHashCodeProperty(obj));
        }

        public override Style GetStyle(int slot, eDentalObject o)
        {
            bool maxilla = 1 == slot;
            bool prep = 2 == slot;
            bool bracket = 3 == slot;

            // The Style flag is true for slot 0 and for slots 2 and 3 in every case, and for slot
            // 1 only while hide-all is off. Slots 1 to 3 can be grabbed, and only slot 1 can be
            // grabbed as a whole.
            return new Style(slot == 0 || maxilla && !IsCheckedHideAll.Value || prep || bracket)
            {
                Reference = GetReference(),
                CanGrab = maxilla | prep | bracket,
                CanGrabAsWhole = maxilla
            };
        }

        #region Relais-Commands

        public IRelayCommand ApplyCommand { get; }

        #endregion

        /// <summary>
        /// By default the click does nothing; ReliefZoneToolViewModel overrides this.
        /// </summary>
        protected virtual Task ApplyClickAsync() => Task.CompletedTask;

        protected override async Task<bool> ProcessAsync()
        {
            var dst = GetInputSlotItem(0);
            var srcs = ConvertInputSlot(1, ETernary.Yes);

            var task = Tools.Tools.Relief(dst, srcs, GetParameterValues());
            var result = await task.WaitUntilFinishedAndGetResult();
            // False colours are applied only on success and only when the slot-0 object has a
            // DentalMeshRenderer. The return value depends on the task alone.
            if (task.Succeeded)
            {
                //- visualise falseColor
                var renderer = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(dst);
                if (renderer is not null)
                    await renderer.SetFalseColorsByVertexDistanceAsync(result);
            }

            return task.Succeeded;
        }
    }
}
