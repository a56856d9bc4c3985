/*
 * Runs a tool that places one or two limit planes on the lower mesh, in input slots 2 and 3, each
 * bound to a slider parameter in millimetres, and sets the opacity of the lower mesh. The second
 * plane and its slider exist only when the FrontalAlveolarPlane setting has a target object.
 * Slider changes not made from code move the plane renderer, and every change outside Hold adds a
 * history item. Showing the tool reads the first plane's offset back into its slider, hiding it
 * removes the lower mesh renderer, and visibility changes attach or detach the sliders.
 */
using D = Dental.Utils;
using VL = Dental.VisLib;
using System;
using System.Text;
using System.Threading.Tasks;
using Dental.VisLibPP;
using Dental.CAD.Manager;
using Dental.VisLib;
using Dental.Utils.Parameters;
using Dental.CAD.History;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.VisLibPP.XMLUtils;
using Dental.Utils.Core;
using eDentalObject = Dental.VisLibPP.Core.eDentalObject;
using System.Xml.Linq;

namespace Dental.CAD.ViewModels
{
    public class LabialSurfacesLimitViewModel : ToolViewModelBase
    {
        /// <summary>
        /// Used by GetStyle and OnVisibilityChanged; other methods address the same slots with the
        /// literals 2 and 3.
        /// </summary>
        private const int PlaneSlot1 = 2;
        private const int PlaneSlot2 = 3;

        private readonly SingleRangeParameter _positionParameter1;
        private readonly SingleRangeParameter _positionParameter2;

        public readonly AsyncUIPropertyS<float> VestibularOpacity;

        /// <summary>
        /// Set once in the constructor. When false, _positionParameter2 stays null, and auto-detect
        /// and history handling ignore slot 3.
        /// </summary>
        public bool HasPlane2 = false;

        #region Constructors

        public LabialSurfacesLimitViewModel() : this(CtorArgs.Default)
        {
        }

        public LabialSurfacesLimitViewModel(CtorArgs args) : base(args)
        {
            var px = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.LabialSurfaceLimit_Slider, this);
            _positionParameter1 = new SingleRangeParameter(DefaultPrefix(args) + "@LabialSurfacesLimit", px, 0f, 10f, 8f, 0.5f) { Unit = Resources.GetString("Unit_MM") };
            // Every value change runs SetCurrentValueAsync1, which may move the plane and records
            // history.
            _positionParameter1.ValueChangedAsync.Add(async s => await SetCurrentValueAsync1());
            RegisterParameter(_positionParameter1, true);

            var px2 = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.FrontalAlveolarPlane_Slider, this);
            // A non-empty TargetObject on the second setting is what enables the frontal alveolar
            // plane.
            HasPlane2 = px2.TargetObject.Length > 0;
            if (HasPlane2)
            {
                _positionParameter2 = new SingleRangeParameter(DefaultPrefix(args) + "@FrontalAlveolarPlane", px2, -5f, 5f, 0f, 0.5f) { Unit = Resources.GetString("Unit_MM") };
                _positionParameter2.ValueChangedAsync.Add(async s => await SetCurrentValueAsync2());
                RegisterParameter(_positionParameter2, true);
            }


            AutoDetectCommand = new AsyncRelayCommand(RCCA(), null, AutoDetectImplAsync);

            // Starting opacity is 0 with two planes and 0.2 with one.
            var op = HasPlane2 ? 0f : 0.2f;
            // Any opacity change re-applies the style to the lower mesh renderer.
            VestibularOpacity = new(UID(),
                new(async (enforce, code, self) => await UpdateVestibularOpacityAsync(), null, op));
        }

        #endregion Constructors

        #region ToolViewModelBase overrides

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // Only the single-plane layout switches to the front view; with two planes the base
            // view is kept.
            if (!HasPlane2)
            {
                PreferredView = D3DApp.EViewProjection.FrontView;
            }
        }

        public override async Task OnShowAsync()
        {
            var target = App.Current.D3DMain;

            // Obtains the lower mesh renderer on the main view before the opacity style is applied
            // to it.
            await RendererFactory.GetDentalRendererForAsync(target, eDentalObject.LOWER_MESH, eDentalObject.Null);
            await UpdateVestibularOpacityAsync();

            var r = App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(2));
            // on very first calls maybe null.
            if (r != null)
            {
                // Syncs slider 1 with the plane's current offset; the second plane's offset is not
                // read back here.
                await _positionParameter1.SetValueAsync(r.GetPaneOffset(), true);
            }
            await base.OnShowAsync();
        }

        public override async Task OnHideAsync()
        {
            var target = App.Current.D3DMain;
            // Takes the lower mesh renderer out of the view list; if none is found, nothing is
            // removed.
            var r2 = target.GetRenderer<DentalMeshRenderer>(eDentalObject.LOWER_MESH);
            if (r2 != null)
            {
                await target.VList.RemoveAsync(r2);
            }
            await base.OnHideAsync();
        }

        #endregion ToolViewModelBase overrides

        #region Public

        public IRelayCommand AutoDetectCommand { get; }

        #endregion Public

        #region Private

        private async Task AutoDetectImplAsync()
        {
            var r = App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(2));
            if (r != null)
            {
                // Re-suggests the plane object with 0.5f; the slot 3 plane is handled only when
                // HasPlane2.
                await Tools.Tools.ReSuggest(new[] { r.CurrentDentalObject }, 0.5f, false).WaitUntilFinished();
            }

            if (!HasPlane2) return;
            r = App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(3));
            if (r != null)
            {
                await Tools.Tools.ReSuggest(new[] { r.CurrentDentalObject }, 0.5f, false).WaitUntilFinished();
            }
        }

        private async Task UpdateVestibularOpacityAsync()
        {
            var target = App.Current.D3DMain;
            // Does nothing when the lower mesh renderer is absent, for example after OnHideAsync
            // removed it.
            var r = target.GetRenderer<DentalMeshRenderer>(eDentalObject.LOWER_MESH);
            if (r == null)
            {
                return;
            }

            var style = new Style();
            style.Opacity = VestibularOpacity.Value;
            style.IsDecoration = true;
            r.RefreshToStyle(style, false);
        }

        private async Task SetCurrentValueAsync1()
        {
            // Only changes not made from code are pushed to the plane renderer; a missing renderer
            // yields null, which AwaitIfNonNull skips.
            if (!_positionParameter1.IsChangeFromCode())
            {
                await D.Extensions.AwaitIfNonNull(App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(2))?
                .SetPaneOffsetAsync(_positionParameter1.Value));
            }

            // While Hold is set no history item is written. Otherwise the label is
            // HistoryItem_AutoDetect for automatic code changes and HistoryItem_MovePlane for all
            // others.
            if (_positionParameter1.Hold) return;
            await HistoryManager.AddHistoryItemAsync(this,
                _positionParameter1.IsChangeFromCodeAuto() ? "HistoryItem_AutoDetect" : "HistoryItem_MovePlane");

        }

        private async Task SetCurrentValueAsync2()
        {
            // Mirrors SetCurrentValueAsync1 for the plane in slot 3; it is registered only when
            // HasPlane2.
            if (!_positionParameter2.IsChangeFromCode())
            {
                await D.Extensions.AwaitIfNonNull(App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(3))?
                .SetPaneOffsetAsync(_positionParameter2.Value));
            }

            if (_positionParameter2.Hold) return;
            await HistoryManager.AddHistoryItemAsync(this,
                _positionParameter2.IsChangeFromCodeAuto() ? "HistoryItem_AutoDetect" : "HistoryItem_MovePlane");
        }

        public override Style GetStyle(int slot, eDentalObject o)
        {
            // Slot 0 gets a default style, slot 1 cannot be grabbed, and both plane slots are
            // grabbable with the tool's reference; any other slot gets null.
            return slot switch
            {
                0 => new(),
                1 => new() { CanGrab = false },
                PlaneSlot1 or PlaneSlot2 => new() { Reference = GetReference(), CanGrab = true },
                _ => null,
            };
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            var r1 = App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(PlaneSlot1));
            if (r1 != null)
            {
                // Showing binds each slider to its plane renderer and hiding unbinds it. Without a
                // second plane, _positionParameter2 is null, so r2 receives null either way.
                r1.Parameter = show ? _positionParameter1 : null;
            }
            var r2 = App.Current.D3DMain.GetRenderer<LabialSurfacesLimitPlaneRenderer>(GetInputSlotItem(PlaneSlot2));
            if (r2 != null)
            {
                r2.Parameter = show ? _positionParameter2 : null;
            }

            await base.OnVisibilityChanged(show);

        }
        #endregion Private

    }
}
