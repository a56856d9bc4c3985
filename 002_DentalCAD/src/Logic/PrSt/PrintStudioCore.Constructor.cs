/*
 * Builds a PrintStudioCore by giving each managed property a default value and, where needed, a
 * change callback, then wiring the properties together. Derived values such as Address, Progress,
 * ItemInteractionMode and ShowMaterialLabel are computed from properties created earlier in the
 * constructor, so the order of assignments matters. A collection watcher over Platforms feeds
 * per-platform flags into core-level update methods. Three filtered collections are stacked on
 * WatcherItems, each one filtering the one before it. The render target from App.Current.D3DMain
 * supplies the geometry manager and hosts a hidden platform widget, and the constructed properties
 * are finally handed to AttachProperties.
 */
#nullable enable

using Windows.Storage;

using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLibPP.Widget;
using System.Numerics;
using Vortice.Mathematics;

using Windows.ApplicationModel;

using Newtonsoft.Json;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Microsoft.UI.Input;
using WinRT;
using Size = System.Drawing.Size;
using Dental.Utils.Core.Async;
using Dental.VisLibPP.Renderers.Primitive;
using ColorCode.Common;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
{
    #region constructor

    /// <summary>
    /// Being private, this constructor can only be called from inside PrintStudioCore. Any property
    /// that a later line reads must already be assigned by then, so moving a line up or down can
    /// leave a null reference.
    /// </summary>
    private PrintStudioCore()
    {
        // WatcherItems is the root source of the filtered-collection chain built further down, so
        // it has to exist before WatcherFilteredItems is constructed.
        WatcherItems = new ObservableCollectionWrapper<PrintStudioItem>(this);

        SparseSupportPlatform = null;

        // Support platform defaults: the outer radius of 3.0 exceeds the inner radius of 2.0. The
        // outer height follows ConnectorR, while the inner height is a fixed 0.8. The platform
        // itself starts switched off.
        SupportPlatformOuterRadius = 3.0f;
        SupportPlatformInnerRadius = 2.0f;

        SupportPlatformOuterHeight = ConnectorR;
        SupportPlatformInnerHeight = 0.8f;
        SupportPlatformShift = 0.0f;

        SupportPlatform = false;

        #region Print styles

        // The ring height starts at CollisionCellsize instead of a literal, so it moves with that
        // value.
        RingsHeight = new(null, CollisionCellsize);

        AfterImport = new();

        HighlightPreset = new();

        HighlightPresetColor = new();

        // The chosen point preset is handed to the preview.
        PointPresetToSet = new(new PropertyCA<string>(OnPointPresetToSetChanged, null, null));

        CurvePresetToSet = new();

        DefaultPointPreset = new(null, DefaultPointPresetName);

        DefaultCurvePreset = new(null, DefaultCurvePresetName);

        // Both lazy events wrap an async worker behind a Delay. Normalization waits 3000, six
        // times the 500 used for height equalization.
        ForceHeightEqualization = new LazyAsyncEvent(EqualizeHeightAsync) { Delay = 500 };

        ForceNormalization = new LazyAsyncEvent(NormalizeAsync) { Delay = 3000 };

        // Editability, tick distance and transparency are handed to the preview.
        PreviewIsEditable = new(new AsyncPropertyCA<bool>(OnPreviewIsEditableChangedAsync, null, true));

        PreviewCurveTickDistance = new(new AsyncPropertyCA<float>(OnPreviewCurveTickDistanceChangedAsync, null, 0.9f));

        PolylineClosure = new(null, true);

        PreviewIsTransparent = new(new AsyncPropertyCA<bool>(OnPreviewIsTransparentChangedAsync));

        Snap = new();

        HasUnsupportedOverhangs = new();

        ModifiedOverhangPointsSet = new();

        ModifiedStabilitiesPointsSet = new();

        // The interactive and committed transform sets both start neutral, with every scale at 1.0
        // and every offset and compensation at 0.0. Only the committed set has a GlobalScalingZ.
        ScalingInteractive = new(null, 1.0f);

        ScalingXYInteractive = new(null, 1.0f);

        GlobalScalingXInteractive = new(null, 1.0f);

        GlobalScalingYInteractive = new(null, 1.0f);

        OffsetXYInteractive = new(null, 0.0f);

        UpperCompensationInteractive = new(null, 0.0f);

        LowerCompensationInteractive = new(null, 0.0f);

        Scaling = new(null, 1.0f);

        ScalingXY = new(null, 1.0f);

        GlobalScalingX = new(null, 1.0f);

        GlobalScalingY = new(null, 1.0f);

        GlobalScalingZ = new(null, 1.0f);

        OffsetXY = new(null, 0.0f);

        UpperCompensation = new(null, 0.0f);

        LowerCompensation = new(null, 0.0f);

        #endregion

        _ioWatcherProperty = new();

        CoreChanges = new();

        #region Merging

        LatePlatformMerge = new();

        // The final-mesh property takes a renderer callback assembled from GetOutputFinalMesh and
        // OnOutputFinalMeshRendererChangedAsync, so reading and change handling both go through
        // that helper.
        _outputFinalMesh = new(new AsyncPropertyCA<CorelessMeshRenderer>(
            Dental.VisLib.Extensions.GetRendererPropertyCallback<CorelessMeshRenderer>(GetOutputFinalMesh, true, OnOutputFinalMeshRendererChangedAsync, false),
            null, null, false));
        #endregion

        // Switching support structures mode is handed on to every platform.
        SupportStructuresMode = new(new AsyncPropertyCA<bool>(OnSupportStructuresModeChangedAsync, null, false, false));

        Version = new();

        DirectFileDiscovery = new();

        // The same target object is stored in _target and reused below, both for GeometryManager
        // and as host of the platform widget.
        var target = App.Current.D3DMain;
        _target = target;

        Image = new();

        // Adds a build platform (AddPlatformImplAsync, not automatic).
        AddPlatformCmd = new AsyncRelayCommand(RCCA(nameof(AddPlatformCmd), false, false, false, false), null, ExecuteAddPlatformAsync);
        #region printing
        PrintingMaterialID = new();

        PrintingMaterialShortName = new();

        SelectedProfileID = new();

        ThickeningR = new();

        CompressionStart = new();

        CompressionEnd = new();

        MufflesVisible = new();

        MaxPlatforms = new();

        XSizeMM = new();

        YSizeMM = new();

        ZSizeMM = new();

        XResolutionPX = new();

        YResolutionPX = new();

        XMarginPX = new();

        YMarginPX = new();

        NoFloodFill = new();

        XSplitNumber = new();

        XSplitMargin = new();
        #endregion

        // One CA instance with a string.Empty default is shared by PlatformNr, PlungerNr and
        // ItemNr, so all three start empty.
        UIPropertyCA<string> emptyStringCA = new(null, string.Empty, null, null);

        PlatformNr = new(UID(nameof(PlatformNr)), emptyStringCA, false);

        PlungerNr = new(UID(nameof(PlungerNr)), emptyStringCA, false);

        ItemNr = new(UID(nameof(ItemNr)), emptyStringCA, false);

        // Address is formatted from the three numbers as "{a}-{b}-{c}". For example, PlatformNr
        // "2", PlungerNr "5" and ItemNr "11" give "2-5-11", and three empty inputs give "--". This
        // only works because those three properties are constructed just above.
        UIPropertyC<string> address = new(UID(nameof(Address)), UIAutoCompute.Get<string, string, string, string>(PlatformNr, PlungerNr, ItemNr, (a, b, c) => $"{a}-{b}-{c}"), false);
        // Key is set on the local before it is published to Address.
        address.Key = true;
        Address = address;

        // These detection flags start with no CA. Their values come from the Update handlers that
        // the platforms watcher binds below.
        OverhangsDetected = new(UID(nameof(OverhangsDetected)), null);

        AirBubblesDetected = new(UID(nameof(AirBubblesDetected)), null);

        CollisionsDetected = new(UID(nameof(CollisionsDetected)), null);

        PartialCollisionsDetected = new(UID(nameof(PartialCollisionsDetected)), null);

        SeamLineCollisionsDetected = new(UID(nameof(SeamLineCollisionsDetected)), null);

        NarrowConnectorDetected = new(UID(nameof(NarrowConnectorDetected)), null);

        BadConnectorDetected = new(UID(nameof(BadConnectorDetected)), null);

        NotReady = new(UID(nameof(NotReady)), null);

        PlungerCollisionsDetected = new(UID(nameof(PlungerCollisionsDetected)), null);

        HasUncontrolledPrepLine = new(UID(nameof(HasUncontrolledPrepLine)), null);

        // Turning analysis on or off recomputes the colliders of every item.
        InteractionAnalysis = new(new AsyncPropertyCA<bool>(OnInteractionAnalysisChangedAsync, null, false, false));

        _hasUnsavedChanges = new();

        HistoryVersion = new();

        GeometryManager = target.GeometryManager;

        ConnectorInteractionMode = new(new PropertyCA<bool>(OnConnectorInteractionModeChanged, null, false));

        // _ioWatcherProgress is built from a type-safe chain over GetIOWatcherProgress. It must
        // exist before Progress, which is computed from it.
        _ioWatcherProgress = new(TypeSafeChain.Get<float?>(GetIOWatcherProgress));

        FreeEditing = new();

        LayoutCreated = new();

        ShowConnectors = new();

        InteractionMode = new();

        RemoveEmpty = new();

        // Both indices start at -1, below any zero-based position. ItemInteractionMode is later
        // computed from them.
        PlatformIdx = new(null, -1);

        PlungerIdx = new(null, -1);

        PrintDimensionsX = new();

        PrintDimensionsY = new();

        PrintDimensionsZ = new();

        PrintStepZ = new();

        DisplayPlatformComponents = new(null, true);

        HeatMapTextureID = new(new PropertyCA<uint>(OnHeatMapTextureIDChanged, null, 0u));

        FileDiscovery = new(new AsyncPropertyCA<bool>(OnFileDiscoveryChangedAsync, null, false, false));

        PrinterShortName = new(new AsyncPropertyCA<string>(OnPrinterShortNameChangedAsync, null, null, false));

        // CreatePlatform is supplied as the factory for Platforms. Platforms.Source must exist
        // before the watcher that observes it.
        Platforms = new(CreatePlatform, null);

        AssignedItems = new(UID(nameof(AssignedItems)), null);

        DoubleLoadOnPlatforms = new();

        TripleOrMoreLoadOnPlatforms = new();

        IsSeamLineCrossed = new();

        // Each binder watches one property on every platform in Platforms.Source and calls the
        // matching core handler. SeamLineCollisionsDetected is bound twice, driving both
        // UpdateSeamLineCollisionsDetected and UpdateIsSeamLineCrossed. Only the DisplayName
        // binder passes true as its flag. BinderSelf binds the platform itself rather than one of
        // its properties and calls UpdateFirstPlatform.
        _platformsWatcher = new CollectionPropertyWatcher<PrintStudioPlatform>(Platforms.Source, new CollectionPropertyWatcherBase<PrintStudioPlatform>.IBinder[]
        {
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.OverhangsDetected, UpdateOverhangsDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.AirBubblesDetected, UpdateAirBubblesDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.CollisionsDetected, UpdateCollisionsDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.PartialCollisionsDetected, UpdatePartialCollisionsDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.SeamLineCollisionsDetected, UpdateSeamLineCollisionsDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.NarrowConnectorDetected, UpdateNarrowConnectorDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.BadConnectorDetected, UpdateBadConnectorDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.NotReady, UpdateNotReady, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.PlungerCollisionsDetected, UpdatePlungerCollisionsDetected, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.HasUncontrolledPrepLine, UpdateHasUncontrolledPrepLine, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.AssignedItems, UpdateAssignedItems, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<string>(p => p.DisplayName, OnPlatformNamesChanged, true, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.CoreChanges, UpdateCoreChanges, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.DoubleLoadOnPlungers, UpdateDoubleLoadOnPlatforms, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.TripleOrMoreLoadOnPlungers, UpdateTripleOrMoreLoadOnPlatforms, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.HasImbalance, UpdatePlatformImbalance, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<bool>(p => p.SeamLineCollisionsDetected, UpdateIsSeamLineCrossed, false, Array.Empty<IProperty>()),
            new CollectionPropertyWatcherBase<PrintStudioPlatform>.BinderSelf(UpdateFirstPlatform, false, Array.Empty<IProperty>()),
        });

        // The handler is added to a statically obtained event handler, so it is shared outside
        // this instance.
        PrintStudioStatics.GetWatchedFolderEventHandler().Add(AfterWatchedFolderChangedAsync);

        // The widget is registered in the target's WList and then hidden, so it stays out of view
        // until something sets IsVisible.
        _platform2d = new PlatformWidget(target);
        target.WList.Add(_platform2d);
        _platform2d.IsVisible = false;

        // SelectedItem changes rebuild the preview (CreatePreview).
        SelectedItem = new(UID(nameof(SelectedItem)), new AsyncUIPropertyCA<PrintStudioItem>(CreatePreview, null, null, null, false, null), false);

        // CICache loads its entries through LoadConstructionInfoAsync.
        CICache = new(LoadConstructionInfoAsync);

        // Progress mirrors _ioWatcherProgress through an auto-compute, so it follows that value as
        // it changes.
        Progress = new(UID(nameof(Progress)), UIAutoCompute.Get<float?>(_ioWatcherProgress));

        Rectangular = new(UID(nameof(Rectangular)), null);

        // These calls form a chain of links, with PrinterShortName linked to Rectangular and
        // Rectangular linked to InteractionAnalysis. Both targets must already exist at this
        // point.
        Dental.Utils.Extensions.AddLinkedProperty(PrinterShortName, Rectangular);
        Dental.Utils.Extensions.AddLinkedProperty(Rectangular, InteractionAnalysis);

        AvoidSeamLine = new(UID(nameof(AvoidSeamLine)), null);

        // MultiTeethItemsInteractionMode is derived through a chain from
        // IsMultiTeethPlatformSelected instead of being stored.
        MultiTeethItemsInteractionMode = new(UID(nameof(MultiTeethItemsInteractionMode)), UITypeSafeChain.Get<bool>(IsMultiTeethPlatformSelected));

        // ItemInteractionMode is recomputed by ComputeItemInteractionMode from PlatformIdx,
        // PlungerIdx and Rectangular, all of which are assigned above.
        ItemInteractionMode = new(UID(nameof(ItemInteractionMode)), UIAutoCompute.Get<bool, int, int, bool>(PlatformIdx, PlungerIdx, Rectangular, ComputeItemInteractionMode));

        ClickCmd = new AsyncRelayCommand(RCCA(nameof(ClickCmd), false, false, false, false), null, RaiseClickAsync);

        // This is the first filter stage over WatcherItems. An item passes when
        // IsWatcherFilteredItem accepts it, and the filter is re-evaluated when either trigger
        // property of an item changes. RemoveDuplicateAndAssignedItems sits in the same argument
        // slot that the next stage fills with SortItems.
        WatcherFilteredItems = new(new FilteredObservableCollection<PrintStudioItem>.CtorArgs(
            IsWatcherFilteredItem,
            null,
            new Func<PrintStudioItem, IProperty>[] { WatcherFilteredItemTrigger1, WatcherFilteredItemTrigger2 },
            null,
            null,
            RemoveDuplicateAndAssignedItems,
            null,
            false), this, WatcherItems, null, null);

        // AssignableItems filters WatcherFilteredItems, not WatcherItems, so an item must pass
        // both stages. It re-filters on four trigger properties and passes SortItems in that slot.
        AssignableItems = new(new FilteredObservableCollection<PrintStudioItem>.CtorArgs(
            IsAssignableItem,
            null,
            new Func<PrintStudioItem, IProperty>[] { AssignableItemTrigger1, AssignableItemTrigger2, AssignableItemTrigger3, AssignableItemTrigger4 },
            null,
            null,
            SortItems,
            null,
            false), this, WatcherFilteredItems, null, null);

        // SelectedItems is the last stage, taking the subset of AssignableItems that
        // IsItemSelected accepts. It re-filters when SelectedItemsTrigger changes and has no extra
        // processing argument.
        SelectedItems = new(new FilteredObservableCollection<PrintStudioItem>.CtorArgs(
            IsItemSelected,
            null,
            new Func<PrintStudioItem, IProperty>[] { SelectedItemsTrigger },
            null,
            null,
            null,
            null,
            false), this, AssignableItems, null, null);

        // ShowMaterialLabel is computed from Rectangular alone through ComputeShowMaterialLabel.
        ShowMaterialLabel = new(UID(nameof(ShowMaterialLabel)), UIAutoCompute.Get<bool, bool>(Rectangular, ComputeShowMaterialLabel));

        PrintOnSurface = new(null, false);

        UseAvoidVertices = new(null, true);

        // This call runs last so that every property built above already exists when it is
        // attached. The list includes private backing properties such as _outputFinalMesh,
        // _hasUnsavedChanges and _ioWatcherProgress alongside the public ones.
        AttachProperties(new IProperty[]
        {
            PrinterShortName, SelectedPlatformProperty, SelectedPlungerProperty, DoubleLoadOnPlatforms, TripleOrMoreLoadOnPlatforms,
            RingsHeight, PrintItemOpacity, AfterImport, HighlightPreset, HighlightPresetColor, PointPresetToSet, CurvePresetToSet,
            DefaultPointPreset, DefaultCurvePreset, PreviewIsEditable, PreviewCurveTickDistance, PolylineClosure, PreviewIsTransparent,
            Snap, HasUnsupportedOverhangs, ModifiedOverhangPointsSet, ModifiedStabilitiesPointsSet, ScalingInteractive, ScalingXYInteractive,
            GlobalScalingXInteractive, GlobalScalingYInteractive, OffsetXYInteractive, UpperCompensationInteractive, LowerCompensationInteractive,
            Scaling, ScalingXY, GlobalScalingX, GlobalScalingY, GlobalScalingZ, OffsetXY, UpperCompensation, LowerCompensation,
            LatePlatformMerge, _outputFinalMesh, Version, DirectFileDiscovery, Image, PrintingMaterialID, PrintingMaterialShortName,
            ThickeningR, CompressionStart, CompressionEnd, MufflesVisible, MaxPlatforms, XSizeMM, YSizeMM, ZSizeMM, XResolutionPX,
            YResolutionPX, NoFloodFill, InteractionAnalysis, _hasUnsavedChanges, HistoryVersion, ConnectorInteractionMode,
            _ioWatcherProgress, FreeEditing, LayoutCreated, ShowConnectors, InteractionMode, RemoveEmpty, PlatformIdx, PlungerIdx,
            PrintDimensionsX, PrintDimensionsY, PrintDimensionsZ, PrintStepZ, DisplayPlatformComponents, HeatMapTextureID,
            FileDiscovery, XMarginPX, YMarginPX, HasMissingPackages, ItemsOrientation, PrintOnSurface, FirstPlatform,
            PreselectedEntities, ParentProjectID, UseAvoidVertices, IsSeamLineCrossed, SelectedProfileID,
        });
    }

    #endregion
}
