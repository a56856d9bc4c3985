/*
 * Builds the print studio interaction step's view model around the shared PrintStudioCore
 * instance. Nearly every member is a property derived, through AutoCompute, UIAutoCompute or
 * type-safe chains, from core properties or from members assigned a few lines earlier. The
 * selection is kept in _selectedItems, which the indication, orientation and placement casts share
 * and from which several gates are derived. Commands come last, with their enabled states tied to
 * derived bools. Sources are passed as field values, so a member must be assigned before any line
 * that derives from it; otherwise null is passed.
 */
using Dental.VisLibPP;
using Windows.System;
using Windows.UI;

using Microsoft.UI.Xaml.Media;

using OxyPlot.Series;

using System.Collections.ObjectModel;
using System.Numerics;

using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils.Popups;

using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Widget;
using Dental.VisLibPP.XMLUtils;

using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.Expands;

namespace Dental.CAD.ViewModels.PrSt;

public partial class PSInteractVM {
  /// <summary>
  /// Builds the interaction step: its modes, the usage gauges of the selected platform and
  /// plunger, the item lists, the direct-interaction values and the commands. Most values mirror
  /// the print studio core; the selected items are read and written through the casts.
  /// </summary>
  public PSInteractVM(CtorArgs args) : base(args) {
    // Every core-backed value below comes from this one instance, so the step mirrors whatever
    // state the singleton holds.
    var core = PrintStudioCore.Instance;

    // OffsetExpand receives this before the remaining members are assigned, so at that moment they
    // are still null or default.
    _expand = new OffsetExpand(this);
    Expands.Add(_expand);
    _widget = new CoordinatesWidget(App.Current.D3DMain);
    // When the watcher fires for core.Platforms, the callback starts SyncConfigurationAsync on the
    // thread pool through Task.Run rather than running it inline.
    _watcher = new CollectionWatcher<PrintStudioPlatform>(core.Platforms, () => Task.Run(SyncConfigurationAsync));

    // Modes
    Constraint = new(UID(nameof(Constraint)), new UIPropertyCA<D3DApp.EConstraints>(OnConstraintChanged));
    _constraintsResponse = new ChangeResponse<D3DApp.EConstraints>(ApplyConstraint);
    ItemsInteractionMode = new(UID(nameof(ItemsInteractionMode)), new UIPropertyCA<bool>(OnItemsInteractionModeChanged));
    // Constructing the two-way setter links core.ItemInteractionMode with ItemsInteractionMode; no
    // field keeps the instance.
    _ = new PropertyTwoWaySetter<bool>(core.ItemInteractionMode, ItemsInteractionMode);
    _freeMode = new(AutoCompute.Get(core.FreeEditing));
    // The default is !_freeMode.Value, read once here, so constrained mode starts as the opposite
    // of the core's free editing at construction time.
    ConstrainedMode = new(UID(nameof(ConstrainedMode)), new UIPropertyCA<bool>(OnConstrainedModeChanged, defaultValue: !_freeMode.Value));
    ItemFreeModificationMode = new(UID(nameof(ItemFreeModificationMode)), new UIPropertyCA<bool>(OnItemFreeModificationModeChanged));
    ConnectorsInteractionMode = new(UID(nameof(ConnectorsInteractionMode)), UIAutoCompute.Get(core.ConnectorInteractionMode));
    MultiTeethItemsInteractionMode = new(UID(nameof(MultiTeethItemsInteractionMode)), UIAutoCompute.Get(core.MultiTeethItemsInteractionMode));
    Rectangular = new(UID(nameof(Rectangular)), UIAutoCompute.Get(core.Rectangular));
    AdvancedModes = new(AutoCompute.Get(ExpertMode));
    ShowAdvancedInteraction = new(UID(nameof(ShowAdvancedInteraction)), UIAutoCompute.Get(AdvancedModes));
    ToggleConstraints = new(UID(nameof(ToggleConstraints)), UIAutoCompute.Get(ItemsInteractionMode, ItemFreeModificationMode, Either));
    IsAdvancedLayoutEnabled = new(UID(nameof(IsAdvancedLayoutEnabled)), UIAutoCompute.Get(ExpertMode, Rectangular, FirstButNotSecond));
    // InDirectInteraction is derived from Constraint through IsDirectInteraction, and it gates
    // both CommitChangesCmd and RevertChangesCmd below.
    InDirectInteraction = new(UID(nameof(InDirectInteraction)), UIAutoCompute.Get(Constraint, IsDirectInteraction));
    // These three flags combine the same pair, MultiTeethItemsInteractionMode and ExpertMode,
    // through three different helpers.
    GuidedMultiTeethItemsInteractionMode = new(UID(nameof(GuidedMultiTeethItemsInteractionMode)), UIAutoCompute.Get(MultiTeethItemsInteractionMode, ExpertMode, FirstButNotSecond));
    ExpertMultiTeethItemsInteractionMode = new(UID(nameof(ExpertMultiTeethItemsInteractionMode)), UIAutoCompute.Get(MultiTeethItemsInteractionMode, ExpertMode, Both));
    ExpertSingleToothItemsInteractionMode = new(UID(nameof(ExpertSingleToothItemsInteractionMode)), UIAutoCompute.Get(MultiTeethItemsInteractionMode, ExpertMode, SecondButNotFirst));

    // Selected platform and plunger, and their usage
    SelectedPlatform = new(AutoCompute.Get(core.SelectedPlatformProperty));
    SelectedPlunger = new(AutoCompute.Get(core.SelectedPlungerProperty));
    // Both locals are chains that feed only the four platform gauge properties below; no field
    // stores them.
    var platformMassMaximum = new Property<float>(TypeSafeChain.Get<float>(SelectedPlatformMassMaximum));
    var platformExtraIngots = new Property<int>(TypeSafeChain.Get<int>(SelectedPlatformExtraIngots));
    PlatformUsageVisible = new(UID(nameof(PlatformUsageVisible)), UIAutoCompute.Get(SelectedPlunger, Rectangular, IsPlatformUsageVisible));
    PlatformUsage = new(UID(nameof(PlatformUsage)), UITypeSafeChain.Get<float>(SelectedPlatformUsage));
    // Capacity, state, text and help of the platform all derive from the same three inputs: usage,
    // mass maximum and extra ingots.
    PlatformCapacity = new(UID(nameof(PlatformCapacity)), UIAutoCompute.Get(PlatformUsage, platformMassMaximum, platformExtraIngots, PlatformCapacityOf));
    PlatformUsageState = new(UID(nameof(PlatformUsageState)), UIAutoCompute.Get(PlatformUsage, platformMassMaximum, platformExtraIngots, PlatformUsageStateOf));
    PlatformUsageText = new(UID(nameof(PlatformUsageText)), UIAutoCompute.Get(PlatformUsage, platformMassMaximum, platformExtraIngots, PlatformUsageTextOf));
    PlatformUsageHelp = new(UID(nameof(PlatformUsageHelp)), UIAutoCompute.Get(PlatformUsage, platformMassMaximum, platformExtraIngots, PlatformUsageHelpOf));
    // SelectedPlungerMassMaximum is nullable; MassMaximumOrZero turns it into the float that the
    // plunger gauges take.
    var plungerMassMaximum = new Property<float>(TypeSafeChain.Get<float?, float>(SelectedPlungerMassMaximum, MassMaximumOrZero));
    PlungerUsageVisible = new(UID(nameof(PlungerUsageVisible)), UIAutoCompute.Get(SelectedPlunger, Rectangular, IsPlungerUsageVisible));
    PlungerUsage = new(UID(nameof(PlungerUsage)), UITypeSafeChain.Get<float>(SelectedPlungerUsage));
    // Unlike the platform, the plunger capacity is derived from the mass maximum alone, with no
    // extra-ingot input.
    PlungerCapacity = new(UID(nameof(PlungerCapacity)), UIAutoCompute.Get(plungerMassMaximum));
    PlungerUsageState = new(UID(nameof(PlungerUsageState)), UIAutoCompute.Get(PlungerUsage, plungerMassMaximum, PlungerUsageStateOf));
    PlungerUsageText = new(UID(nameof(PlungerUsageText)), UIAutoCompute.Get(PlungerUsage, plungerMassMaximum, PlungerUsageTextOf));
    PlungerUsageHelp = new(UID(nameof(PlungerUsageHelp)), UIAutoCompute.Get(PlungerUsage, plungerMassMaximum, PlungerUsageHelpOf));
    // AddPlungerCmd below is gated by this value.
    CanAddPlunger = new(UID(nameof(CanAddPlunger)), UITypeSafeChain.Get<bool>(ComputeCanAddPlunger));
    DoubleLoadOnPlatforms = new(UID(nameof(DoubleLoadOnPlatforms)), UIAutoCompute.Get(core.DoubleLoadOnPlatforms));
    TripleOrMoreLoadOnPlatforms = new(UID(nameof(TripleOrMoreLoadOnPlatforms)), UIAutoCompute.Get(core.TripleOrMoreLoadOnPlatforms));
    Platform1Imbalanced = new(UID(nameof(Platform1Imbalanced)), UIAutoCompute.Get(core.Platform1Imbalanced));
    Platform2Imbalanced = new(UID(nameof(Platform2Imbalanced)), UIAutoCompute.Get(core.Platform2Imbalanced));
    IsSeamLineCrossed = new(UID(nameof(IsSeamLineCrossed)), UIAutoCompute.Get(core.IsSeamLineCrossed));
    CoreChanges = new(UID(nameof(CoreChanges)), UIAutoCompute.Get(core.CoreChanges));

    // Brushes are set from the style when the step is shown
    OverhangsBrush = new(UID(nameof(OverhangsBrush)));
    AirTrapsBrush = new(UID(nameof(AirTrapsBrush)));
    CollisionBrush = new(UID(nameof(CollisionBrush)));
    PreparationAreaBrush = new(UID(nameof(PreparationAreaBrush)));
    PreparationAreaBackground = new(UID(nameof(PreparationAreaBackground)));

    // Entities with issues
    Items = [];
    // Items starts empty; FilteredItems exposes it through HasIssues, with core.Rectangular and
    // six per-issue accessors handed to the filter as extra inputs.
    FilteredItems = new(new FilteredObservableCollection<IPrintStudioChecked>.CtorArgs(HasIssues, [core.Rectangular],
      [OverhangsDetectedOf, CollisionsDetectedOf, PartialCollisionsDetectedOf, AirBubblesDetectedOf, BadConnectorDetectedOf, PlungerCollisionsDetectedOf]), this, Items);

    // Interaction with items
    _selectedItems = new();
    // HasSelection has no computed source here; CanPan is derived from it together with
    // ItemsPlusInteractionMode.
    HasSelection = new(UID(nameof(HasSelection)));
    AtRoot = new(UID(nameof(AtRoot)), UIAutoCompute.Get(SelectedPlatform, pla => !HasPlatform(pla)));
    ItemsPlusInteractionMode = new(UID(nameof(ItemsPlusInteractionMode)), UIAutoCompute.Get(ItemsInteractionMode, Rectangular, Both));
    // The lambda parses as a || (b & c) because & binds tighter than ||. With
    // ItemsPlusInteractionMode true the result is true whatever the rest; with it false, both free
    // modification and advanced modes must be true. For example, false, true, false gives false.
    CanAdjustHeight = new(UID(nameof(CanAdjustHeight)), UIAutoCompute.Get(ItemsPlusInteractionMode, ItemFreeModificationMode, AdvancedModes, (a, b, c) => a || b & c));
    CanAdjustRadiusAndAngle = new(UID(nameof(CanAdjustRadiusAndAngle)), UIAutoCompute.Get(ItemsInteractionMode, ItemFreeModificationMode, AdvancedModes, Rectangular, AnyModeUnlessBlocked));
    CanPan = new(UID(nameof(CanPan)), UIAutoCompute.Get(ItemsPlusInteractionMode, HasSelection, Both));
    AvoidSeamLine = new(UID(nameof(AvoidSeamLine)));
    // As with the item interaction mode, the discarded setter links core.AvoidSeamLine with
    // AvoidSeamLine.
    _ = new PropertyTwoWaySetter<bool>(core.AvoidSeamLine, AvoidSeamLine);
    // AvoidSeamLineVisible and ShowRingsParameters are built the same way, from Rectangular
    // through IsNotSet.
    AvoidSeamLineVisible = new(UID(nameof(AvoidSeamLineVisible)), UIAutoCompute.Get(Rectangular, IsNotSet));
    ShowRingsParameters = new(UID(nameof(ShowRingsParameters)), UIAutoCompute.Get(Rectangular, IsNotSet));
    // AutoOrient is true only while core.ItemsOrientation equals EOrientation.Automatic.
    AutoOrient = new(UID(nameof(AutoOrient)), UIAutoCompute.Get(core.ItemsOrientation, o => o == PrintStudioItem.EOrientation.Automatic));
    // The default is core.PrintItemOpacity, read once here; later edits go through
    // OnOpacityChangedAsync.
    Opacity = new(UID(nameof(Opacity)), new AsyncUIPropertyCA<float>(OnOpacityChangedAsync, defaultValue: core.PrintItemOpacity.Value));

    // Indications holds one resource key per EIndication value except Undefined, in GetValues
    // order; a value named V gives Indication_V_Name.
    Indications = new(Dental.Utils.Extensions.GetValues<EIndication>().Where(v => v != EIndication.Undefined).Select(v => $"Indication_{v}_Name"));
    SelectedIndication = new(UID(nameof(SelectedIndication)));
    // The three casts share _selectedItems, so indication, orientation and placement all work on
    // the same selection, each through its own Get and Apply pair.
    _indicationCast = new(_selectedItems, SelectedIndication, GetIndication, ApplyIndication);
    SelectedOrientation = new(UID(nameof(SelectedOrientation)));
    _orientationCast = new(_selectedItems, SelectedOrientation, GetOrientation, ApplyOrientation);
    Placement = new(UID(nameof(Placement)));
    _placementCast = new(_selectedItems, Placement, GetPlacement, ApplyPlacement);
    // The two title keys and ShowOrientationPerItems derive straight from _selectedItems.
    ItemsOrientationTitleKey = new(UID(nameof(ItemsOrientationTitleKey)), UIAutoCompute.Get(_selectedItems, OrientationTitleKeyOf));
    ItemsPlacementTitleKey = new(UID(nameof(ItemsPlacementTitleKey)), UIAutoCompute.Get(_selectedItems, PlacementTitleKeyOf));
    ShowOrientationPerItems = new(UID(nameof(ShowOrientationPerItems)), UIAutoCompute.Get(_selectedItems, HasItems));
    // CanRotateAroundAxis needs CanAdjustHeight, Placement and
    // ExpertMultiTeethItemsInteractionMode assigned first; moving this line up would pass null
    // sources.
    CanRotateAroundAxis = new(UID(nameof(CanRotateAroundAxis)), UIAutoCompute.Get(Rectangular, CanAdjustHeight, Placement, ExpertMultiTeethItemsInteractionMode, CanRotateAroundAxisOf));

    // Connector points
    UpperPointMode = new(AutoCompute.Get(core.ConnectorInteractionMode));
    // The two icon keys are plain strings, set before the radius button properties that depend on
    // UpperPointMode are built.
    _rbIcon1 = ":UpperPoint";
    _rbIcon2 = ":RadiusTranslation";
    RadiusButtonText = new(UID(nameof(RadiusButtonText)), UIAutoCompute.Get(UpperPointMode, RadiusButtonTextOf));
    RadiusButtonTooltip = new(UID(nameof(RadiusButtonTooltip)), UIAutoCompute.Get(UpperPointMode, RadiusButtonTooltipOf));
    RadiusButtonIcon = new(UID(nameof(RadiusButtonIcon)), UIAutoCompute.Get(UpperPointMode, RadiusButtonIconOf));
    // Lower point text and help are looked up with Resources.GetString under a key chosen by
    // ConstrainedMode, while the icon comes from LowerPointIconOf directly.
    LowerPointText = new(UID(nameof(LowerPointText)), UIAutoCompute.Get(ConstrainedMode, b => Resources.GetString(LowerPointTextKeyOf(b))));
    LowerPointHelp = new(UID(nameof(LowerPointHelp)), UIAutoCompute.Get(ConstrainedMode, b => Resources.GetString(LowerPointHelpKeyOf(b))));
    LowerPointIcon = new(UID(nameof(LowerPointIcon)), UIAutoCompute.Get(ConstrainedMode, LowerPointIconOf));

    // Rings
    _ringsH = new SingleRangeParameter($"{DefaultPrefix(args)}@PrintStudio_RingsHeight_ParamName", 0f, 10f, core.RingsHeight.Value, 0.1f) {
      Unit = Resources.GetString("Unit_MM")
    };
    // The ring height parameter is registered with the step before OnRingsHeightChangedAsync is
    // attached. Its start value is core.RingsHeight, read once, and it is shown in millimetres
    // through Unit_MM.
    RegisterParameter(_ringsH);
    _ringsH.ValueChangedAsync.Add(OnRingsHeightChangedAsync);

    // Direct interaction; scaling is shown in percent
    TranslationX = new(UID(nameof(TranslationX)));
    TranslationY = new(UID(nameof(TranslationY)));
    TranslationZ = new(UID(nameof(TranslationZ)));
    RotationX = new(UID(nameof(RotationX)));
    RotationY = new(UID(nameof(RotationY)));
    RotationZ = new(UID(nameof(RotationZ)));
    // Each scaling axis defaults to 100, meaning unchanged size, and each change goes through
    // ClampScaling.
    ScalingX = new(UID(nameof(ScalingX)), new UIPropertyCA<double?>(ClampScaling, 100.0));
    ScalingY = new(UID(nameof(ScalingY)), new UIPropertyCA<double?>(ClampScaling, 100.0));
    ScalingZ = new(UID(nameof(ScalingZ)), new UIPropertyCA<double?>(ClampScaling, 100.0));
    // _canTranslateZ and both scaling bounds derive from ExpertMode alone.
    _canTranslateZ = new(AutoCompute.Get(ExpertMode));
    _scalingMin = new(AutoCompute.Get(ExpertMode, ScalingMinOf));
    _scalingMax = new(AutoCompute.Get(ExpertMode, ScalingMaxOf));

    // Global action: adding print items
    DisplayGlobalAction = new(UID(nameof(DisplayGlobalAction)), UIAutoCompute.Get(Rectangular));
    // The three global action texts are fixed resource keys given as defaults, with no change
    // action.
    GlobalActionLabel = new(UID(nameof(GlobalActionLabel)), new UIPropertyCA<string>(null, "PrintStudio_Label_ImportSuggestion"), false);
    GlobalActionButtonCaption = new(UID(nameof(GlobalActionButtonCaption)), new UIPropertyCA<string>(null, "Button_AddPrintItem_Content"), false);
    GlobalActionButtonHelp = new(UID(nameof(GlobalActionButtonHelp)), new UIPropertyCA<string>(null, "ToolTip_AddPrintItem_Content"), false);

    // Commands
    var hasSelectedItems = new Property<bool>(AutoCompute.Get(_selectedItems, CanModifyItems));
    // hasSelectedItems gates delete, duplicate and the six align commands; hasMultipleItems gates
    // only the two spread commands.
    var hasMultipleItems = new Property<bool>(AutoCompute.Get(_selectedItems, HasMultipleItems));
    // Commands built without a CA argument get no gate property here; the others are tied to the
    // bool property inside their CA.
    LayoutCmd = new AsyncRelayCommand(RCCA(nameof(LayoutCmd)), LayoutAsync);
    // TightLayoutCmd is gated by IsAdvancedLayoutEnabled, which is derived above from ExpertMode
    // and Rectangular.
    TightLayoutCmd = new AsyncRelayCommand(RCCA(nameof(TightLayoutCmd)), new AsyncRelayCommand.CA(true, IsAdvancedLayoutEnabled), TightLayoutAsync);
    SaveCmd = new AsyncRelayCommand(RCCA(nameof(SaveCmd)), UserSaveAsync);
    DuplicatePlatformCmd = new AsyncRelayCommand(RCCA(nameof(DuplicatePlatformCmd)), DuplicatePlatformAsync);
    CenterLayoutCmd = new AsyncRelayCommand(RCCA(nameof(CenterLayoutCmd)), CenterLayoutImplAsync);
    AddPlungerCmd = new AsyncRelayCommand(RCCA(nameof(AddPlungerCmd)), new AsyncRelayCommand.CA(true, CanAddPlunger), AddPlungerImplAsync);
    SwitchToAutomaticCmd = new AsyncRelayCommand(RCCA(nameof(SwitchToAutomaticCmd)), SwitchToAutomaticAsync);
    SwitchToFileCmd = new AsyncRelayCommand(RCCA(nameof(SwitchToFileCmd)), SwitchToFileAsync);
    SwitchToMetadataCmd = new AsyncRelayCommand(RCCA(nameof(SwitchToMetadataCmd)), SwitchToMetadataAsync);
    BalanceCmd = new AsyncRelayCommand(RCCA(nameof(BalanceCmd)), BalanceImplAsync);
    // Commit and revert share the one InDirectInteraction gate.
    CommitChangesCmd = new AsyncRelayCommand(RCCA(nameof(CommitChangesCmd)), new AsyncRelayCommand.CA(true, InDirectInteraction), CommitChangesAsync);
    RevertChangesCmd = new AsyncRelayCommand(RCCA(nameof(RevertChangesCmd)), new AsyncRelayCommand.CA(true, InDirectInteraction), RevertChangesAsync);
    DeleteItemsCmd = new AsyncRelayCommand(RCCA(nameof(DeleteItemsCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), DeleteItemsImplAsync);
    DuplicateItemsCmd = new AsyncRelayCommand(RCCA(nameof(DuplicateItemsCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), DuplicateItemsImplAsync);
    AlignLeftCmd = new AsyncRelayCommand(RCCA(nameof(AlignLeftCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), AlignLeftAsync);
    AlignRightCmd = new AsyncRelayCommand(RCCA(nameof(AlignRightCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), AlignRightAsync);
    AlignMiddleCmd = new AsyncRelayCommand(RCCA(nameof(AlignMiddleCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), AlignMiddleAsync);
    AlignTopCmd = new AsyncRelayCommand(RCCA(nameof(AlignTopCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), AlignTopAsync);
    AlignBottomCmd = new AsyncRelayCommand(RCCA(nameof(AlignBottomCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), AlignBottomAsync);
    AlignCenterCmd = new AsyncRelayCommand(RCCA(nameof(AlignCenterCmd)), new AsyncRelayCommand.CA(true, hasSelectedItems), AlignCenterAsync);
    SpreadHorizontallyCmd = new AsyncRelayCommand(RCCA(nameof(SpreadHorizontallyCmd)), new AsyncRelayCommand.CA(true, hasMultipleItems), SpreadXAsync);
    SpreadVerticallyCmd = new AsyncRelayCommand(RCCA(nameof(SpreadVerticallyCmd)), new AsyncRelayCommand.CA(true, hasMultipleItems), SpreadYAsync);
  }
}
