/*
 * Builds a base mesh from input slots in one of two ways: a simple build from thickness alone, or,
 * in CUT app mode, an advanced build that also uses a denture border polyline, stop-area polylines
 * and an offset. Thickness and offset parameters feed an auto-computed apply flag, which compares
 * the current values with the ones last applied successfully. The inverse of that flag is
 * registered as a condition. OnShowAsync clears the remembered values and applies at once.
 * ExecuteCoreAsync writes both values to the data manager before the base execution runs.
 */
using Dental.CAD.Logic.CuTr;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.XMLUtils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
    public class BaseThicknessViewModel : ApplyViewModelBase
    {
        #region Public / UI bindable

        // Befehl - UI kann direkt an dieses Command binden
        public IRelayCommand ApplyCommand { get; }

        #endregion

        #region Tags & Parameters

        /// <summary>
        /// Both tags are joined to DefaultPrefix(args) to form the parameter identifiers.
        /// </summary>
        public const string TagDentureBorderBaseThickness = "@DentureBorder_BaseThickness";
        public const string TagBase_Offset = "@Base_Offset";

        private readonly SingleRangeParameter _thicknessParameter;
        private readonly SingleRangeParameter _offsetParameter;

        public readonly UIPropertyS<bool> AdvancedBaseCreation;

        /// <summary>
        /// Values of the last successful build; null means nothing is applied yet, and a null
        /// compares unequal to any current value, so an apply counts as pending.
        /// </summary>
        private readonly Property<float?>
            _usedThickness = new(),
            _usedOffset = new();

        /// <summary>
        /// True when no apply is pending; it is registered as a condition both here and in
        /// OnOutputsChange.
        /// </summary>
        private readonly Property<bool> _canGo;

        #endregion

        #region Ctor

        public BaseThicknessViewModel()
            : this(CtorArgs.Default) { }

        public readonly ObservableCollection<IValueParameter> AdvancedParameters = [];

        public BaseThicknessViewModel(CtorArgs args) : base(args)
        {
            // Properties
            var tp = new Property<float>();
            var op = new Property<float>();

            // 3D‑param definitions -----------------------------------------------------------------
            var un = Resources.GetString("Unit_MM");

            _thicknessParameter = new SingleRangeParameter(
                DefaultPrefix(args) + TagDentureBorderBaseThickness,
                SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.DentureBorder_BaseThickness, this),
                2f, 4f, 2f, 0.1f)
            { Unit = un };

            // The local property tp mirrors the parameter and is what the apply flag watches.
            _thicknessParameter.AttachToProperty(tp);
            RegisterParameter(_thicknessParameter, true);

            // Offset ---------------------------------------------------------------------------------
            _offsetParameter = new SingleRangeParameter(
                DefaultPrefix(args) + TagBase_Offset,
                SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.CustomTrayOffset, this),
                0f, 4f, 0.8f, 0.1f)
            { Unit = un };

            _offsetParameter.AttachToProperty(op);
            RegisterParameter(_offsetParameter, false);

            // The offset is exposed only through the advanced parameter list.
            AdvancedParameters.UIAdd(_offsetParameter);

            // UI helper‑props ------------------------------------------------------------------------
            AdvancedBaseCreation = new UIPropertyS<bool>(UID(nameof(AdvancedBaseCreation)), UIAutoCompute.Get(Resources.AppModeProperty, a => a == EAppMode.CUT));

            // Can / Apply logic ----------------------------------------------------------------------
            var _canApply = new Property<bool>(AutoCompute.Get(_usedThickness, tp, AdvancedBaseCreation,
                                                       _usedOffset, op,
                                                       (a, b, c, d, e) => a != b || c && d != e));

            // An apply is pending when the thickness differs from the last used one, or, in CUT
            // mode only, when the offset does. Example: used 2.0/0.8, current 2.0/1.2 is pending
            // in CUT mode but not in simple mode, because && binds before ||.
            ApplyCommand = new AsyncRelayCommand(RCCA(), new(true, _canApply), ApplyClickAsync);

            // The inverse of _canApply, so the condition holds only once nothing is left to apply.
            _canGo = new Property<bool>(AutoCompute.Get(_canApply, a => !a));
            AddCondition(_canGo);
        }

        #endregion

        #region View model helpers

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            DerivePreferredViewFromReference(false);
        }

        protected override Task<bool> ExecuteCoreAsync()
        {
            // The parameters are stored before the base execution runs.
            WriteParameters();
            return base.ExecuteCoreAsync();
        }

        private async Task ApplyClickAsync()
        {
            // The busy message stays up until the apply finishes, when the using scope disposes
            // it.
            using var _ = new BusyMessage.RegionByResource("MessageCalcBase");
            await ApplyAsync();
        }

        protected override async Task<bool> ProcessAsync()
        {
            var ctc = CustomTrayCore.Instance;

            // Slot 0 holds the source mesh, slot 1 its polyline, slot 2 the stop areas and slot 3
            // the stop lines.
            var srcMesh = GetInputSlotItem(0);
            var srcPoly = GetInputSlotItem(1);

            var stopAreas = ConvertInputSlot(2).ToArray();
            var stopLines = ConvertInputSlot(3).ToArray();

            var dstMesh = Outputs.FirstOrDefault();

            float thickness = _thicknessParameter.Value;
            // This local offset is reduced below for the advanced build, but the parameter value
            // itself is what gets remembered afterwards.
            float offset = _offsetParameter.Value;

            bool success;

            if (AdvancedBaseCreation.Value)
            {
                // Create the denture border or use it
                eDentalObject dstPoly = default;
                // The upper and lower checks run independently; a mesh that is neither keeps
                // dstPoly at its default.
                if (srcMesh.IsUpper())
                    dstPoly = await GeneratePolylineAsync(ctc.UpperBaseDentureBorderPolyline, eDentalObject.CustomTrayBaseDentureBorder);
                if (srcMesh.IsLower())
                    dstPoly = await GeneratePolylineAsync(ctc.LowerBaseDentureBorderPolyline, eDentalObject.CustomTrayBaseDentureBorder2);

                // Subtract the digital spacer offset from the offset
                if (srcMesh.IsUpper())
                    offset -= ctc.UpperDigitalSpacerOffset.Value;
                // The offset passed on is net of the jaw's digital spacer offset; for example, 0.8
                // with a spacer of 0.3 passes 0.5.
                if (srcMesh.IsLower())
                    offset -= ctc.LowerDigitalSpacerOffset.Value;

                // Unify input stop areas - use only ones from ctc
                var allStopAreas = stopAreas.Union(stopLines).ToArray();
                // Union drops duplicate entries, and Intersect then keeps only the stop polylines
                // that the core holds for this jaw.
                if (srcMesh.IsUpper())
                    allStopAreas = allStopAreas.Intersect(ctc.UpperStopAreaPolylines).ToArray();
                if (srcMesh.IsLower())
                    allStopAreas = allStopAreas.Intersect(ctc.LowerStopAreaPolylines).ToArray();

                // Create the base
                var res = await Tools.Tools.CreateBaseExAsync(srcMesh, srcPoly, allStopAreas, dstMesh, dstPoly, offset, thickness);
                // A null result marks failure; otherwise the result is synced into the jaw's
                // original index collection.
                success = res != null;
                if (success)
                {
                    if (srcMesh.IsUpper())
                    {
                        ctc.OriginalUpperIndices.SyncCollection(res);
                        ctc.UpperThickness.Set(thickness);
                    }
                    if (srcMesh.IsLower())
                    {
                        ctc.OriginalLowerIndices.SyncCollection(res);
                        ctc.LowerThickness.Set(thickness);
                    }
                }
            }
            else // Simple ----------------------------------------------------------------------
            {
                // The simple path uses only the thickness and ignores the polyline, the stop areas
                // and the offset.
                success = await Tools.Tools.CreateBaseAsync(srcMesh, dstMesh, thickness);
            }

            if (!success)
            {
                MainViewModel.InformationDialogByResourcesNoWait("ErrorCreatingBaseTitle", "ErrorCreatingBase", new DialogID(0));
                // Clearing the used values keeps the apply pending, so the user can retry.
                _usedOffset.Set(null); _usedThickness.Set(null);
            }
            else
            {
                // The unadjusted offset parameter is stored so that later comparisons match what
                // the UI property holds.
                _usedOffset.Set(_offsetParameter.Value); _usedThickness.Set(thickness);
            }


            return success;
        }

        private void WriteParameters()
        {
            // The thickness and offset are each passed with an upper-jaw key and a lower-jaw key
            // together with the reference object.
            eDentalObject? dob = GetReference();
            DataManager.Instance.AddData(
                dob,
                EDataManagerDataType.MinBaseThickness_UpperJaw,
                EDataManagerDataType.MinBaseThickness_LowerJaw,
                _thicknessParameter.Value);

            DataManager.Instance.AddData(
                dob,
                EDataManagerDataType.CustomTrayOffset_UpperJaw,
                EDataManagerDataType.CustomTrayOffset_LowerJaw,
                _offsetParameter.Value);
        }

        #endregion

        #region History & Style

        protected override Task SaveHistoryAsync()
        {
            // Only the thickness appears in the history text.
            string txt = "HistoryItem_Denture_Base".FormatResourceStringWithValues(new List<float> { _thicknessParameter.Value });
            return HistoryManager.AddHistoryItemAsync(this, txt);
        }

        /// <summary>
        /// After an apply, slot 0 uses the configured after-computed opacity, or 1 if none is set;
        /// input slots 1 to 3 are hidden, slot -1 gets a default style, and any other slot gets
        /// null.
        /// </summary>
        public override Style? GetStyle(int slot, eDentalObject o) => slot switch
        {
            0 => new() { Opacity = Applied ? StyleManager.Instance.GetOpacity(Style.Keys.AfterComputedOpacity) ?? 1f : 1f },
            1 => Style.Invisible,
            2 => Style.Invisible,
            3 => Style.Invisible,
            -1 => new(),
            _ => null,
        };

        protected override async Task AfterApplyAsync()
        {
            await base.AfterApplyAsync();
            // Slot 0 is refreshed so that its opacity reflects the new Applied state.
            await RefreshStyleOnSlotAsync(0);
        }

        #endregion

        #region Condition handling & lifecycle

        protected override void OnOutputsChange()
        {
            base.OnOutputsChange();
            // Conditions are rebuilt whenever the outputs change: the first output must exist and
            // _canGo must hold.
            ClearConditions();
            AddCondition(Dental.VisLib.Core.StateMachine.Instance.GetExistenceProperty(Outputs.FirstOrDefault()));
            // The null check covers the time before the constructor assigns _canGo.
            if (_canGo != null) AddCondition(_canGo);
        }

        public override async Task OnShowAsync()
        {
            await base.OnShowAsync();
            // With the used values reset, the apply flag becomes true, so showing the view always
            // triggers a fresh build.
            _usedThickness.Set(null);
            _usedOffset.Set(null);

            if (!_canGo.Value)
                await ApplyClickAsync();
        }

        #endregion

        #region Private

        /// <summary>
        /// Reuses the polyline already held by the property; otherwise it creates one whose flags
        /// are the mask plus Polyline and _3D, and stores it back in the property.
        /// </summary>
        private static async Task<eDentalObject> GeneratePolylineAsync(AsyncProperty<eDentalObject> prop, eDentalObject mask)
        {
            var poly = prop.Value;
            if (poly.IsNull())
            {
                poly = await Dental.VisLib.Core.Tools.CreateObjectAsync(mask | eDentalObject.Polyline | eDentalObject._3D);
                await prop.SetAsync(poly);
            }
            return poly;
        }
        #endregion
    }

}
