/*
 * Drives a step that walks through the non-balancing print items one at a time, so the user can
 * edit connector points, axis points, scale and the preparation line of the selected item. When
 * the step is shown, it fetches the meshes, sets up the heat-map legend, detects connector points
 * and fills the adapter. It then selects the first item and picks the single- or multi-teeth
 * connector mode. Selecting an item pushes it into PrintStudioCore.SelectedItem and swaps modes,
 * and the Mode setter closes the previous mode before opening the new one. Most edits and the
 * finish add a history entry holding only the selected index, which RestoreToolStateAsync reads
 * back. Hiding the step reverses the setup.
 */
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Application3D;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace Dental.CAD.ViewModels.PrSt
{
    public class PSPrepareItemsVM : FlipControlledVMBase<PrintStudioItem>
    {
        public PSPrepareItemsVM() : this(CtorArgs.Default)
        {
        }

        public PSPrepareItemsVM(CtorArgs args) : base(args)
        {
            // Created first because _scaling is added to it further down the constructor.
            ScalingParameters = new ObservableCollection<IValueParameter>();

            PrintStudioCore core = PrintStudioCore.Instance;
            // canGoNext is registered as a condition of the step, and UnreadyItems shows its
            // negation for the UI.
            Property<bool> canGoNext = new Property<bool>();
            AddCondition(canGoNext);
            UnreadyItems = new UIPropertyS<bool>(UID(nameof(UnreadyItems)), UIAutoCompute.Get<bool, bool>(canGoNext, a => !a));

            // The binder recomputes canGoNext from every item's NotReady flag: it is true only
            // when no item is NotReady, and All on an empty list yields true.
            Checker = new CollectionPropertyWatcher<PrintStudioItem>(Adapter.Items,
                [new CollectionPropertyWatcherBase<PrintStudioItem>.Binder<bool>(pi => pi.NotReady, l => canGoNext.Set(l.All(b => !b)))]
                );

            // The expression reduces to NotReady || NarrowConnectorDetected ||
            // HasUncontrolledPrepLine. For example, an item that is ready and has no narrow
            // connector is still listed if its preparation line is uncontrolled.
            Func<PrintStudioItem, bool> filterFunction = item => !(!item.NotReady.Value && !item.NarrowConnectorDetected.Value) || item.HasUncontrolledPrepLine.Value;
            // The three selectors name the properties the filter reads, so the filtered list
            // follows changes to those flags on items in Adapter.Items.
            FilteredItems = new FilteredObservableCollection<PrintStudioItem>(new(filterFunction,
                null,
                new Func<PrintStudioItem, IProperty>[] { item => item.NotReady, item => item.NarrowConnectorDetected, item => item.HasUncontrolledPrepLine },
                null, null, null, null, false),
                this, Adapter.Items, null, null);

            // Reorients the selected item's insertion direction, then records a history entry
            // carrying the current item index.
            ReorientCmd = new AsyncRelayCommand(RCCA(nameof(ReorientCmd), false, false, false, false), null, async () =>
            {
                await core.ReorientItemsInsertionDirectionAsync(core.SelectedItem.Value);
                await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_FlippedInsertionDirection", CollectParameters());
            });

            // The setter first closes the previous mode, then opens the new one. Leaving
            // PreparationLine always deactivates it and records history. The other edit modes
            // record history only when core.IfChanged() reports a change, and leaving Standard or
            // Undefined records nothing.
            Mode = new AsyncUIPropertyS<EMode>(UID(nameof(Mode)), new AsyncUIPropertyCA<EMode>(async (self, value) =>
            {
                var target = App.Current.D3DMain;

                switch (value.GetAndResetPrevious())
                {
                    case EMode.PreparationLine:

                        await core.DeactivatePreparationLineAsync();
                        await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_EditedPreparationLine", CollectParameters());

                        break;
                    case EMode.ConnectorPoint:

                        if (core.IfChanged())
                        {
                            await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_EditedConnectorPoint", CollectParameters());
                        }

                        break;
                    case EMode.AxisPoint:

                        if (core.IfChanged())
                        {
                            await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_EditedAxisPoint", CollectParameters());
                        }

                        break;
                    case EMode.Scaling:

                        if (core.IfChanged())
                        {
                            await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_EditedScale", CollectParameters());
                        }

                        break;
                    case EMode.ConnectorPoints:

                        if (core.IfChanged())
                        {
                            await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_EditedConnectorPoints", CollectParameters());
                        }

                        break;

                }

                // Runs between closing the old mode and opening the new one, whichever modes are
                // involved.
                await core.ForceNormalization.DirectExecuteAsync();
                // Only Standard (0) turns interaction off. Undefined is -1, which casts to
                // uint.MaxValue and is therefore nonzero.
                core.InteractionMode.Set((uint)value.Value != 0);

                // Undefined has no case here, so the editing mode and constraints are left as they
                // were.
                switch (value.Value)
                {
                    case EMode.Standard:

                        await target.EditingMode.SetAsync(null);
                        target.Constraints.Set(D3DApp.EConstraints.Default);

                        break;

                    case EMode.AxisPoint:

                        await target.EditingMode.SetAsync(PrintStudioCore.AxisPointInteraction);
                        target.Constraints.Set(D3DApp.EConstraints.Default);

                        break;

                    case EMode.ConnectorPoint:

                        await target.EditingMode.SetAsync(PrintStudioCore.ConnectorPointInteraction);
                        target.Constraints.Set(D3DApp.EConstraints.Default);

                        break;

                    case EMode.Scaling:

                        // Scaling uses no editing interaction; it relies only on the
                        // PrintItemScaling constraint.
                        await target.EditingMode.SetAsync(null);
                        target.Constraints.Set(D3DApp.EConstraints.PrintItemScaling);

                        break;

                    case EMode.PreparationLine:

                        // The core's preparation line is activated before its interaction is
                        // installed, and the first switch deactivates it when this mode is left.
                        await core.ActivatePreparationLineAsync();

                        await target.EditingMode.SetAsync(PrintStudioCore.PreparationLineInteraction);
                        target.Constraints.Set(D3DApp.EConstraints.Default);

                        break;
                    case EMode.ConnectorPoints:

                        await target.EditingMode.SetAsync(PrintStudioCore.ConnectorPointsInteraction);
                        target.Constraints.Set(D3DApp.EConstraints.Default);

                        break;

                }
            }, null, EMode.Standard, null, false, null));

            // The chain follows SelectedItem and then its MassWithConnector, so having no selected
            // item or no mass both give the "no mass" text.
            ItemMass = new UIPropertyC<string>(UID(nameof(ItemMass)), UITypeSafeChain.Get<float?, string>(
                chain => core.SelectedItem.ChainValue(chain)?.MassWithConnector.ChainValue(chain),
                f => f.HasValue ? Dental.Utils.Resources.GetString("PrintStudio_Text_Item_Mass", f.Value) : Dental.Utils.Resources.GetString("PrintStudio_Text_Item_NoMass")));

            ItemDefaultScale = new UIPropertyC<string>(UID(nameof(ItemDefaultScale)), UITypeSafeChain.Get<float?, string>(
                chain => core.SelectedItem.ChainValue(chain)?.DefaultScaling.ChainValueOrNull(chain),
                f => f.HasValue ? Dental.Utils.Resources.GetString("PrintStudio_Text_Item_DefaultScale", f.Value) : Dental.Utils.Resources.GetString("PrintStudio_Text_Item_NoDefaultScale")));

            ItemSource = new UIPropertyC<string>(UID(nameof(ItemSource)), UITypeSafeChain.Get<LTSFile, string>(
                chain => core.SelectedItem.ChainValue(chain)?.Source.ChainValue(chain),
                f =>
                {
                    // A null file or an empty name both produce the "no source" text.
                    string? str = f?.Name;
                    return !string.IsNullOrEmpty(str) ? Dental.Utils.Resources.GetString("PrintStudio_Text_Item_Source", str) : Dental.Utils.Resources.GetString("PrintStudio_Text_Item_NoSource");
                }));

            ItemColor = new UIPropertyC<string>(UID(nameof(ItemColor)), UITypeSafeChain.Get<string, string>(
                chain => core.SelectedItem.ChainValue(chain)?.ToothColor.ChainValue(chain),
                f => !string.IsNullOrEmpty(f) ? Dental.Utils.Resources.GetString("PrintStudio_Text_Item_Color", f) : Dental.Utils.Resources.GetString("PrintStudio_Text_Item_NoColor")));

            ItemMaterial = new UIPropertyC<string>(UID(nameof(ItemMaterial)), UITypeSafeChain.Get<string, string>(
                chain => core.SelectedItem.ChainValue(chain)?.MaterialUI.ChainValue(chain),
                f => !string.IsNullOrEmpty(f) ? Dental.Utils.Resources.GetString("PrintStudio_Text_Item_Material", f) : Dental.Utils.Resources.GetString("PrintStudio_Text_Item_NoMaterial")));

            // The percentage parameter ranges from 75 to 125 with a default of 100 and a step of
            // 0.1.
            _scaling = new SingleRangeParameter(DefaultPrefix(args) + "@PrintStudio_PrepareItemScaling_ParamName", 75f, 125f, 100f, 0.1f) { Unit = this._unitPCT };
            // ItemScale holds the item's factor, and each change copies it to the percent
            // parameter on a task that is not awaited. For example, 1.05 becomes 105. With no item
            // selected the factor falls back to 0.
            ItemScale = new UIPropertyS<float>(UID(nameof(ItemScale)), UITypeSafeChain.Get<float>(
                chain => core.SelectedItem.ChainValue(chain)?.Scaling.ChainValueOrNull(chain) ?? 0,
                (enforce, value, self) => _ = Task.Run(() => _scaling.SetValueAsync(self.Value * 100f))
                ));

            DeriveCmd = new AsyncRelayCommand(RCCA(nameof(DeriveCmd), false, false, false, false), null, async () =>
            {
                await core.DeriveInsertionDirectionAsync();
                await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_SetInsertionDirection", CollectParameters());
            });
            // Parameter changes reach the core through ParCallbackAsync, which divides by 100
            // again.
            _scaling.ValueChangedAsync.Add(ParCallbackAsync);
            ScalingParameters.UIAdd(_scaling);

            // False when no item is selected, so the single-tooth layout is the fallback.
            MultiTeethMode = new UIPropertyS<bool>(UID(nameof(MultiTeethMode)), UITypeSafeChain.Get<bool>(
                chain => core.SelectedItem.ChainValue(chain)?.MultiTeeth.ChainValue(chain) ?? false));

            // All three flags hide their mode buttons while the preparation line is being edited.
            // Expert modes also require ExpertMode and a single-tooth item.
            ShowNormalSingleToothModes = new UIPropertyS<bool>(UID(nameof(ShowNormalSingleToothModes)),
                UIAutoCompute.Get<bool, EMode, bool>(Mode, MultiTeethMode, (a, b) => a != EMode.PreparationLine && !b));

            ShowNormalMultiTeethModes = new UIPropertyS<bool>(UID(nameof(ShowNormalMultiTeethModes)),
                UIAutoCompute.Get<bool, EMode, bool>(Mode, MultiTeethMode, (a, b) => a != EMode.PreparationLine && b));

            ShowExpertModes = new UIPropertyS<bool>(UID(nameof(ShowExpertModes)),
                UIAutoCompute.Get<bool, EMode, bool, bool>(Mode, ExpertMode, MultiTeethMode, (mode, expertMode, multiTeethMode) => mode != EMode.PreparationLine && expertMode && !multiTeethMode));

            // Always returns to ConnectorPoint, even for a multi-teeth item.
            ExitEditingCmd = new AsyncRelayCommand(RCCA(nameof(ExitEditingCmd), false, false, false, false), null, () => Mode.SetAsync(EMode.ConnectorPoint));
        }

        private Task ParCallbackAsync(IValueParameter s)
        {
            // Ignores changes while the parameter is held, outside interaction or during a state
            // transition. Otherwise it converts percent to factor, for example 105 becomes 1.05.
            if (s.Hold || !InInteraction || InStateTransition) return Task.CompletedTask;
            return PrintStudioCore.Instance.ScaleItemAsync(_scaling.Value / 100f);
        }

        public enum EMode
        {
            /// <summary>
            /// Standard is 0 and the rest count up from it; the Mode setter relies on Standard
            /// being the only zero value.
            /// </summary>
            Undefined = -1,
            Standard,
            ConnectorPoint,
            AxisPoint,
            Scaling,
            PreparationLine,
            ConnectorPoints
        }

        public readonly AsyncUIPropertyS<EMode> Mode;

        public readonly UIPropertyC<string> ItemMass;
        public readonly UIPropertyC<string> ItemDefaultScale;
        public readonly UIPropertyC<string> ItemSource;
        public readonly UIPropertyC<string> ItemColor;
        public readonly UIPropertyC<string> ItemMaterial;

        public readonly UIPropertyS<float> ItemScale;

        public readonly FilteredObservableCollection<PrintStudioItem> FilteredItems;
        public readonly CollectionPropertyWatcher<PrintStudioItem> Checker;
        public readonly UIPropertyS<bool> ShowNormalSingleToothModes;
        public readonly UIPropertyS<bool> ShowNormalMultiTeethModes;
        public readonly UIPropertyS<bool> ShowExpertModes;

        public readonly UIPropertyS<bool> MultiTeethMode;

        public readonly UIPropertyS<bool> UnreadyItems;

        public IRelayCommand ReorientCmd { get; }
        public IRelayCommand DeriveCmd { get; }
        public IRelayCommand ExitEditingCmd { get; }

        private readonly string _unitPCT = Resources.GetString("Unit_PCT");
        private readonly SingleRangeParameter _scaling;
        public ObservableCollection<IValueParameter> ScalingParameters;

        /// <summary>
        /// Legend and heat-map texture: loaded on show and passed by ref to DeleteAndDispose on
        /// hide.
        /// </summary>
        private uint _textureID;

        /// <summary>
        /// The adapter starts empty and is filled only when the step is shown.
        /// </summary>
        protected override ObservableCollection<PrintStudioItem> GetAdapterDataOnce() => new();

        /// <summary>
        /// After the core's selection is updated, the mode is adjusted to the item kind. A
        /// multi-teeth item moves ConnectorPoint or AxisPoint to ConnectorPoints, and a
        /// single-tooth or null item moves ConnectorPoints back to ConnectorPoint. Scaling and
        /// PreparationLine are kept.
        /// </summary>
        protected override async Task AdapterCallbackImplAsync(PrintStudioItem? selValue, int selIndex)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            await core.SelectedItem.SetAsync(selValue, true);

            if (core.SelectedItem.Value?.MultiTeeth.Value ?? false)
            {
                if (Mode.Value == EMode.ConnectorPoint || Mode.Value == EMode.AxisPoint)
                {
                    await Mode.SetAsync(EMode.ConnectorPoints);
                }
            }
            else
            {
                if (Mode.Value == EMode.ConnectorPoints)
                {
                    await Mode.SetAsync(EMode.ConnectorPoint);
                }
            }
        }

        /// <summary>
        /// For example, selIndex 2 with maxIndex 5 formats as item 3 of 5. A maxIndex of -1 shows
        /// only the item number, and a selIndex of -1 shows the no-item text.
        /// </summary>
        protected override string AdapterText(PrintStudioItem? selValue, int selIndex, int maxIndex)
            => -1 == selIndex ? Resources.GetString("PrintStudio_Text_NoItem")
            : -1 == maxIndex ? Resources.GetString("PrintStudio_Text_ItemX", selIndex + 1)
            : Resources.GetString("PrintStudio_Text_ItemXOfY", selIndex + 1, maxIndex);

        public override bool AllowReiteration => false;
        public override bool AllowNoSelection => false;

        /// <summary>
        /// Subscribes to renderer saving and registers the core's undo/redo provider before base
        /// initialisation. UninitializeAsync undoes both.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            PreferredView = D3DApp.EViewProjection.FrontView;
            PreferredZoom = 5;

            SelectMeshViewModelBase.OnSavingRenderer.Add(MeshEditorCallbackAsync);
            App.Current.MainViewModel.AddUndoRedoProvider(core.UndoRedo2);

            await base.InitializeAsync();
        }

        /// <summary>
        /// Reverses InitializeAsync and also removes the core's heat maps before the base cleanup.
        /// </summary>
        public override async Task UninitializeAsync(bool cleanupVisualization)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            App.Current.MainViewModel.RemoveUndoRedoProvider(core.UndoRedo2);
            SelectMeshViewModelBase.OnSavingRenderer.Remove(MeshEditorCallbackAsync);
            PrintStudioCore.Instance.KillHeatMaps();
            await base.UninitializeAsync(cleanupVisualization);
        }

        public override Style GetStyle(eToolObject o) => PrintStudioCore.Instance.GetStyle(o);

        public override Style GetStyle(RendererBase o) => PrintStudioCore.Instance.GetStyle(o);

        /// <summary>
        /// The steps before the base call run on both show and hide. Arrows are hidden while shown,
        /// LayoutCreated is reset on show, and platform components are displayed only while hidden.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            var core = PrintStudioCore.Instance;

            App.Current.D3DMain.HideArrows.Set(show);
            if (show) core.LayoutCreated.Set(false);
            SkipExpertInteraction.Set(core.Rectangular.Value);
            core.DisplayPlatformComponents.Set(!show);

            await base.OnVisibilityChanged(show);

            var target = App.Current.D3DMain;

            if (show)
            {
                // Fetches every item's mesh into the 3D view, skipping null handles, before
                // styling and detection.
                foreach (PrintStudioPlatform pla in core.Platforms)
                {
                    foreach (PrintStudioItem pi in pla.EnumItems())
                    {
                        eDentalObject mhand = pi.MeshHandle.Value;
                        if (!mhand.IsNull())
                        {
                            _ = await target.FetchObjectAsync(mhand);
                        }
                    }
                }

                // The legend texture is loaded once and shared with the core's heat maps. The
                // legend runs vertically from 0 to 1 without labels, and the hide branch turns
                // labels back on.
                _textureID = (await target.TextureManager.LoadOnceAndGetAsync(Dental.Utils.Core.IO.Legacy.PrependIfNotRooted(@"AppResources\icons\BadGoodScheme.png"))).ToSingleId();
                target.ColorLegendTextureID = _textureID;
                target.ColorLegendBounds = D3DApp.DefaultLegendBoundsV;
                target.LegendOrientation = D3DApp.ELegendOrientation.Vertical;
                target.LegendMin = 0;
                target.LegendMax = 1;
                target.LegendBias = 0;
                target.LegendScale = 1;
                target.LegendTitle = Resources.GetString("Value_ConnectorPointFit");
                target.LegendUnit = string.Empty;
                target.LegendShowLabels = false;
                core.HeatMapTextureID.Set(_textureID);

                await core.RefreshToStyleAsync(true);

                // Connector points are detected before the items are listed, so the filter and
                // readiness flags start from detected values.
                await core.AutoDetectConnectorPointsAsync();

                // Items with a balancing mass value are left out of the step.
                var items = core.EnumItems().Where(psi => !psi.BalancingMass.Value.HasValue);
                Adapter.Items.UIAddRange(items);

                await Adapter.SelectedIndex.SetAsync(0, true);

                // The mode is chosen after selecting index 0, so it matches the first item's kind.
                if (core.SelectedItem.Value?.MultiTeeth.Value ?? false)
                {
                    await Mode.SetAsync(EMode.ConnectorPoints);
                }
                else
                {
                    await Mode.SetAsync(EMode.ConnectorPoint);
                }

                await core.CheckMeshesAsync(Issues);

                // Click and undo/redo handlers are attached last and are the first to be removed
                // on hide.
                PrintStudioItem.ClickAsync.Add(GoToAsync);
                App.Current.MainViewModel.AfterUndoRedoAsync.Add(AfterUndoRedoAsync);
            }
            else
            {
                target.LegendShowLabels = true;
                App.Current.MainViewModel.AfterUndoRedoAsync.Remove(AfterUndoRedoAsync);
                PrintStudioItem.ClickAsync.Remove(GoToAsync);

                // Items are cleared before the mode is reset, and the core's selection is cleared
                // after that.
                await Adapter.Items.UIClearAsync();

                // Setting Standard runs the setter's closing step for the current mode, so a
                // pending edit can still add its history entry.
                await Mode.SetAsync(EMode.Standard);

                // Whatever value _textureID holds after deletion is pushed to the legend and the
                // core.
                target.TextureManager.DeleteAndDispose(ref _textureID);
                target.ColorLegendTextureID = _textureID;
                core.HeatMapTextureID.Set(_textureID);

                await core.SelectedItem.SetAsync(null);

                await core.RefreshToStyleAsync(false);
            }
        }

        /// <summary>
        /// Switches every single-tooth item, whether on a plunger or directly on a platform, to
        /// constrained mode. Multi-teeth items are left unchanged, and the Finish history entry is
        /// recorded before the base execution.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            foreach (PrintStudioPlatform pla in PrintStudioCore.Instance.Platforms)
            {
                foreach (PrintStudioPlunger plu in pla.Plungers)
                {
                    foreach (PrintStudioItem pi in plu.Items)
                    {
                        if (!pi.MultiTeeth.Value)
                        {
                            pi.ConstrainedMode.Set(true);
                        }
                    }
                }

                foreach (PrintStudioItem pi in pla.Items)
                {
                    if (!pi.MultiTeeth.Value)
                    {
                        pi.ConstrainedMode.Set(true);
                    }
                }
            }

            await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_Finish", CollectParameters());
            return await base.ExecuteCoreAsync();
        }

        /// <summary>
        /// Passes without a dialog when the core reports no narrow connector. Otherwise it joins
        /// the body text, the narrow-channel issue and the question with CRLF and returns the
        /// user's answer.
        /// </summary>
        protected override Task<bool> ValidateAsync()
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            bool narrowConnector = core.NarrowConnectorDetected.Value;
            if (!narrowConnector) return Task.FromResult(true);

            string title = Resources.GetString("Validation_" + GetVMPrefix() + "_Title");
            string text = Resources.GetString("Validation_" + GetVMPrefix() + "_Text");
            if (narrowConnector)
            {
                text = text + "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Issue_TooNarrowChannel");
            }
            text = text + "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Question");

            return MainViewModel.ConfirmationDialog(title, text, new DialogID(0));
        }

        /// <summary>
        /// Runs when a mesh renderer is saved, through the subscription made in InitializeAsync.
        /// </summary>
        private async Task MeshEditorCallbackAsync(RendererBase args)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            // Plunger items and items placed directly on a platform are searched; every item whose
            // renderer matches is synced back and has its connector point detected again.
            PrintStudioItem[] pis = core.Platforms.SelectMany(pla => pla.Plungers.SelectMany(plu => plu.Items).Concat(pla.Items)).ToArray();

            foreach (PrintStudioItem pi in pis)
            {
                // Renderers are matched by reference.
                if (pi.MeshRenderer != args) continue;
                await pi.SyncMeshBackAsync();
                await core.AutoDetectConnectorPointAsync(pi, true);
            }
        }

        /// <summary>
        /// Looks up the clicked item in Adapter.Items by reference, and a later match overrides an
        /// earlier one. An item that is not in the list selects index -1.
        /// </summary>
        private async Task GoToAsync(IPrintStudioChecked? selection)
        {
            if (selection == null) return;

            int ind = -1;
            for (int index = 0; index < Adapter.Items.Count; index++)
            {
                PrintStudioItem item = Adapter.Items[index];
                if (item == selection)
                {
                    ind = index;
                }
            }

            await Adapter.SelectedIndex.SetAsync(ind);
        }

        /// <summary>
        /// Undo or redo may change the core's selected item, so the adapter is re-synced to it.
        /// </summary>
        private Task AfterUndoRedoAsync()
        {
            var core = PrintStudioCore.Instance;
            var item = core.SelectedItem.Value;

            return Adapter.SetSelectedItemAsync(item);
        }

        /// <summary>
        /// Only the selected item index is stored, under TagItemIndex, and RestoreToolStateAsync
        /// reads it back.
        /// </summary>
        private Dictionary<string, object> CollectParameters()
        {
            Dictionary<string, object> tagToState = new()
            {
                { TagItemIndex, Adapter.SelectedIndex.Value }
            };

            return tagToState;
        }

        private const string TagItemIndex = "itemindex";

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            // Falls back to 0 when the tag is missing. An index of -1 is also mapped to 0, because
            // the step does not allow an empty selection.
            e.ParseSafely(TagItemIndex, out int itemIndex, 0, Conversions.AsInt);
            if (-1 == itemIndex) itemIndex = 0;

            await Adapter.SelectedIndex.SetAsync(itemIndex);

            await base.RestoreToolStateAsync(e);
        }

        /// <summary>
        /// Records a history entry named by evt that carries the current item index.
        /// </summary>
        public override Task SaveMostRecentStateAsync(string evt)
        {
            return HistoryManager.AddHistoryItemAsync(this, evt, CollectParameters());
        }
    }
}
