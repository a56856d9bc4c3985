/*
 * Holds the shared state of the print studio in a partial class marked as a singleton: fixed
 * tolerances and limits for connectors, collisions, supports and overhangs, observable flags for
 * detected problems, and the printer, layout, preview and selection state the rest of the class
 * works on. Because the class opts in to Json.NET member serialization, only members marked
 * JsonProperty are saved and loaded, private ones included. Several getters and the base style
 * depend on Rectangular, which switches off the mesh offset, the muffle collision distance and the
 * colour checks. Nito.AsyncEx locks are declared for the collision list, height equalization and
 * normalization.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Vortice.Mathematics;
using static Dental.CAD.Logic.PrSt.PrintStudioItem;
using WF2D = System.Drawing;
using static Dental.Utils.Resources;

namespace Dental.CAD.Logic.PrSt
{
    [JsonObject(MemberSerialization.OptIn), Singleton]
    public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked, IHistoryProvider
    {
        #region Print studio constant values 

        public const int FastLayerStepZ = 200;
        public const string FastLayerSubstituteHack = "Ninth"; // Present only in Ninth

        /// <summary>
        /// Configuration names are exact strings; Cfg200TP begins with the same text as Cfg200, so
        /// a test on the prefix "200g" alone would match both.
        /// </summary>
        public const string Cfg100 = "100g";
        public const string Cfg200 = "200g";
        public const string Cfg200TP = "200g Trixpress";
        /// <summary>
        /// Reads the global application mode on every call instead of caching it, so a mode change
        /// is seen at once by all callers.
        /// </summary>
        public static bool Trix4AllMode() => AppModeProperty.Value == EAppMode.T4A;

        public const float LoadFraction = 0.999f;
        /// <summary>
        /// The plunger radius tolerance is five times the general Delta, 0.05 against 0.01.
        /// </summary>
        public const float Delta = 0.01f;
        public const float DeltaForPlungerRadius = 0.05f;

        public const int DefaultSlicing = 50;

        /// <summary>
        /// MinSupportLength is twice SupportToleranceZ, 0.2 against 0.1.
        /// </summary>
        public const float MinSupportLength = 0.2f;
        public const float SupportToleranceZ = 0.1f;

        /// <summary>
        /// Problem flags, one per kind of issue, each starting false; the properties are get-only,
        /// so callers change the value inside the property object and never replace the object
        /// itself.
        /// </summary>
        public UIPropertyS<bool> OverhangsDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> AirBubblesDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> CollisionsDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> PartialCollisionsDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> SeamLineCollisionsDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> NarrowConnectorDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> BadConnectorDetected
        {
            get;
        } = new UIPropertyS<bool>(false);
        public UIPropertyS<bool> NotReady
        {
            get;
        } = new UIPropertyS<bool>(false);
        /// <summary>
        /// Unlike the flags above it has no initializer; as a get-only auto property it can only be
        /// assigned in a constructor and is null until then.
        /// </summary>
        public UIPropertyS<bool> PlungerCollisionsDetected
        {
            get;
        }

        public const float MinimalHeight = 4.00f; // calculated with 0.1mm height for each item

        /// <summary>
        /// CollisionD is public, while the muffle distance and mesh offset stay private and are
        /// read through the Rectangular-dependent getters below.
        /// </summary>
        public const float CollisionD = 1f;
        private const float CollisionDToMuffle = 4f;
        private const float MeshOffset = 0.5f;

        /// <summary>
        /// Rectangular layouts use no offset: Rectangular true gives 0, false gives MeshOffset,
        /// 0.5.
        /// </summary>
        public float ActualMeshOffset
        {
            get => Rectangular.Value ? 0 : MeshOffset;
        }
        /// <summary>
        /// Same switch as ActualMeshOffset: Rectangular true gives 0, false gives 4.
        /// </summary>
        public float ActualCollisionDToMuffle
        {
            get => Rectangular.Value ? 0 : CollisionDToMuffle;
        }

        /// <summary>
        /// Connector length limits, 1 to 8.
        /// </summary>
        public const float MinConnectorL = 1f;
        public const float MaxConnectorL = 8f;
        public const float ConnectorD = 3f;
        /// <summary>
        /// Radii are computed from the diameters at compile time: ConnectorD 3 gives ConnectorR
        /// 1.5, FlowChannelD 2 gives FlowChannelR 1, so changing a diameter also moves its radius.
        /// </summary>
        public const float ConnectorR = ConnectorD / 2;
        public const float FlowChannelD = 2f;
        public const float FlowChannelR = FlowChannelD / 2;
        /// <summary>
        /// The angle bounds sit 0.01 outside 45 and 90 degrees.
        /// </summary>
        public const float MinConnectorA = 44.99f;
        public const float MaxConnectorA = 90.01f;
        public const float CollisionRad = -0.1f; // check radius
        public const float CollisionCellsize = 0.3f;
        public const float CollisionThreshold = 0.01f;
        /// <summary>
        /// Worked example: a value of 1000 multiplied by 0.00097 gives 0.97.
        /// </summary>
        public const float VolumeToMass = 0.00097f; // mg -> g  
        public const float ConnectorVolumeL = 56.548668f;

        public const float UnitsMaximum = 7;
        public const float OverhangsThreshold = 0.05f;
        public const float MinAngle = 20f;
        /// <summary>
        /// A positive radius of 1e-5, far smaller than any other tolerance declared here.
        /// </summary>
        public const float AvoidZeroDegenerationR = 1e-5f;
        public const float MuteOverhangsD = 0.1f; // muffle shift for aligned points

        /// <summary>
        /// Divides the plate width by the pixel count and scales by 1000, in decimal arithmetic:
        /// XSizeMM 96 with XResolutionPX 1280 gives 96 * 1000 / 1280 = 75. A pixel count of 0
        /// returns 75 instead of dividing by zero.
        /// </summary>
        public decimal XResolutionUM
        {
            get => XResolutionPX.Value == 0 ? 75.0M : XSizeMM.Value * 1000.0M / XResolutionPX.Value;
        }
        /// <summary>
        /// Same rule as XResolutionUM on the Y axis, including the fallback of 75 when
        /// YResolutionPX is 0.
        /// </summary>
        public decimal YResolutionUM
        {
            get => YResolutionPX.Value == 0 ? 75.0M : YSizeMM.Value * 1000.0M / YResolutionPX.Value;
        }

        #region Tags

        /// <summary>
        /// Requirement tags are all-lowercase identifiers, one per editing tool;
        /// ConnectorPointsName and PointsName use mixed case instead.
        /// </summary>
        public const string ConnectorPointRequirement = "connectorpointrequirement";
        public const string ConnectorPointsName = "MultipleConnectorPoints";
        public const string AxisPointRequirement = "axispointrequirement";
        public const string PreparationLineRequirement = "preparationlinerequirement";
        public const string SupportsEditRequirement = "supportseditrequirement";
        public const string SupportsRemoveLassoRequirement = "supportsremovelassorequirement";
        public const string SupportsAddLassoRequirement = "supportsaddlassorequirement";
        public const string SupportsRemovePlaneRequirement = "supportsremoveplanerequirement";
        public const string SupportsAddPlaneRequirement = "supportsaddplanerequirement";
        public const string SupportsDrawPolyRequirement = "supportsdrawpolyrequirement";
        public const string SupportsRemovePolyRequirement = "supportsremovepolyrequirement";
        public const string SupportsModifyPolyRequirement = "supportsmodifypolyrequirement";
        public const string SupportsAssignPlaneRequirement = "supportsassignplanerequirement";
        public const string SupportsAssignLassoRequirement = "supportsassignlassorequirement";
        public const string SupportsRemoveBrushRequirement = "supportsremovebrushrequirement";
        public const string SupportsAddBrushRequirement = "supportsaddbrushrequirement";
        public const string SupportsAssignBrushRequirement = "supportsassignbrushrequirement";

        /// <summary>
        /// Indication identifiers, also lowercase.
        /// </summary>
        public const string InlayConstant = "anatomicinlay";
        public const string CrownConstant = "anatomiccrown";
        public const string VeneerConstant = "veneer";

        public const string Dependency = "RALTAREN.Libraries.Platforms";

        /// <summary>
        /// Colour keys share the "Builder:" prefix; they are names to look up, not colour values.
        /// </summary>
        public const string ComputingColorName = "Builder:PrintItem:Computing";
        public const string MissingMaterialColorName = "Builder:PrintItem:MissingMaterial";
        public const string ReadyColorName = "Builder:PrintItem:Ready";
        public const string NotReadyColorName = "Builder:PrintItem:NotReady";
        public const string PrintedColorName = "Builder:PrintItem:Printed";
        public const string PrintedTextColorName = "Builder:PrintItem:PrintedText";
        public const string PartialCollisionColorName = "Builder:Collision:Partial";
        public const string InstablePointsColorName = "Builder:Issue:InstablePoints";
        public const string AirTrapsColorName = "Builder:Issue:AirTraps";
        public const string PreparationAreaColorName = "Builder:PrintItem:PreparationArea";
        public const string PreparationAreaBackground1ColorName = "Builder:PrintItem:PreparationAreaBackground1";
        public const string PreparationAreaBackground2ColorName = "Builder:PrintItem:PreparationAreaBackground2";

        public const string PointsName = "MultiplePoints";
        /// <summary>
        /// Angle threshold of 5 degrees and overhang tolerance of 0.1, used as fixed limits.
        /// </summary>
        public const float PlaneThresholdAngle = 5f;
        public const float OverhangTolerance = 0.1f;
        /// <summary>
        /// The point and curve names also give the initial values of DefaultPointPreset and
        /// DefaultCurvePreset in the persisted block.
        /// </summary>
        public const string DefaultPointPresetName = "Medium";
        public const string DefaultCurvePresetName = "Polyline";
        public const string DefaultPlatformPresetName = "RegularGrid";
        public const string DefaultCarvingPresetName = "Checkerboard";


        public const bool UseColorChecks = false;     
        /// <summary>
        /// Because UseColorChecks is the constant false, the second term can never be true and the
        /// result equals !Rectangular.Value: Rectangular false gives true, Rectangular true gives
        /// false whatever AfterImport holds.
        /// </summary>
        public bool MakeColorChecks
        {
            get => !Rectangular.Value || (AfterImport.Value && UseColorChecks);
        }
        /// <summary>
        /// Preview and slicing images both use ".png", but through separate constants.
        /// </summary>
        public const string PreviewImageExtension = ".png";
        public const string SlicingImageExtension = ".png";

        public const string TagPrintStudioCoreData = "PrintStudioCoreData";

        #endregion Tags

        #region Multi Teeth validation

        /// <summary>
        /// Trunk length of 10 for multi teeth items; UseValidation4MultiTeeth is a compile-time
        /// constant set to false.
        /// </summary>
        public const float MultiTeethTrunkLength = 10f;
        public const bool UseValidation4MultiTeeth = false;
        #endregion
        #endregion

        #region Presets

        /// <summary>
        /// Persisted dictionaries that start empty rather than null; their public setters let
        /// deserialization or a caller replace the whole dictionary instead of filling it.
        /// </summary>
        [JsonProperty] public Dictionary<string, string> PreselectedSSData { get; set; } = new Dictionary<string, string>();
        [JsonProperty] public Dictionary<string, string> PreselectedSPData { get; set; } = new Dictionary<string, string>();
        [JsonProperty] public Dictionary<string, string> PreselectedCData { get; set; } = new Dictionary<string, string>();

        #endregion

        #region UNDO/REDO

        public readonly Property<bool> HasMissingPackages = new Property<bool>();
        /// <summary>
        /// Nine undo/redo providers, one per kind of edit as their types show; being readonly with
        /// no initializer, each can be assigned only in a constructor.
        /// </summary>
        public readonly PrintItemSetupUndoRedoProvider UndoRedo1;
        public readonly PrintItemPrepareUndoRedoProvider UndoRedo2;
        public readonly PlatformPressProgramUndoRedoProvider UndoRedo3;
        public readonly ConnectorsUndoRedoProvider UndoRedo4;
        public readonly PointsUndoRedoProvider UndoRedo5;
        public readonly MultiTeethUndoRedoProvider UndoRedo6;
        public readonly PrintItemIndicationUndoRedoProvider UndoRedo7;
        public readonly PrintItemOrientationUndoRedoProvider UndoRedo8;
        public readonly PrintItemPlacementUndoRedoProvider UndoRedo9;

        #endregion

        #region I/O

        private bool _alignView;
        private ExtendedIOWatcher<PrintStudioItem> _ioWatcher;
        /// <summary>
        /// Items seen by the file watcher, wrapped in an observable collection; the filtered
        /// collections below present subsets of items.
        /// </summary>
        private readonly ObservableCollectionWrapper<PrintStudioItem> WatcherItems;
        public readonly FilteredObservableCollection<PrintStudioItem> WatcherFilteredItems;
        public readonly FilteredObservableCollection<PrintStudioItem> AssignableItems;
        public readonly UIPropertyS<bool> AssignedItems = new UIPropertyS<bool>();
        private readonly CollectionPropertyWatcher<PrintStudioPlatform> _platformsWatcher;
        /// <summary>
        /// Texture handle as an unsigned value, 0 until assigned.
        /// </summary>
        public readonly Property<uint> HeatMapTextureID = new Property<uint>();

        /// <summary>
        /// Get-only auto properties without initializers, so they are null until a constructor sets
        /// them.
        /// </summary>
        public UIPropertyC<string> PlatformNr
        {
            get;
        }
        public UIPropertyC<string> PlungerNr
        {
            get;
        }
        public UIPropertyC<string> ItemNr
        {
            get;
        }
        public UIPropertyC<string> Address
        {
            get;
        }

        #endregion

        #region Platforms / Plungers

        public readonly Property<bool> DisplayPlatformComponents = new Property<bool>();
        /// <summary>
        /// Platform and plunger indexes are zero-based and start at 0.
        /// </summary>
        public readonly Property<int> PlatformIdx = new Property<int>(0);
        public readonly Property<int> PlungerIdx = new Property<int>(0);
        public readonly UIPropertyS<bool> ItemInteractionMode = new UIPropertyS<bool>();
        public readonly UIPropertyS<bool> MultiTeethItemsInteractionMode = new UIPropertyS<bool>(); // to make connect points visible when a multi teeth item selected
        public readonly Property<bool> InteractionMode = new Property<bool>();
        public readonly Property<bool> ShowConnectors = new Property<bool>();
        /// <summary>
        /// Objects queued for destruction, kept in insertion order.
        /// </summary>
        private readonly List<eDentalObject> _destroyQueue = new List<eDentalObject>();
        public readonly Property<bool> ConnectorInteractionMode = new Property<bool>(); // within connector mode
        private readonly Property<ExtendedIOWatcher<PrintStudioItem>> _ioWatcherProperty = new Property<ExtendedIOWatcher<PrintStudioItem>>();
        /// <summary>
        /// Nullable, so "no progress known" (null) stays distinct from a progress of 0.
        /// </summary>
        private readonly Property<float?> _ioWatcherProgress = new Property<float?>();

        #endregion

        #region Slicing

        /// <summary>
        /// Slicing state is held in public mutable fields, so any code with the instance can
        /// replace the request, the slicer or the slice range.
        /// </summary>
        public SlicingRequest _volume;
        public ISlicingService Slicer;

        public SingleRangeParameter _slicePosition;
        public int _actualSliceRange;

        #endregion Slicing

        #region Selection      

        /// <summary>
        /// The selected item is an async UI property; readonly with no initializer, so it is
        /// created in a constructor.
        /// </summary>
        public readonly AsyncUIPropertyC<PrintStudioItem> SelectedItem;

        #endregion Selection

        #region I/O       

        public readonly GeometryManager GeometryManager;
        /// <summary>
        /// Cache of XMLConstructionInfo entries handled through FileEntityCache.
        /// </summary>
        public readonly FileEntityCache<XMLConstructionInfo> CICache;
        public readonly FilteredObservableCollection<PrintStudioItem> SelectedItems;

        #endregion

        #region Progress

        public readonly AsyncEventHandler LayoutModifiedAsync;
        public readonly UIPropertyN<float> Progress;
        /// <summary>
        /// Central layout switch read by ActualMeshOffset, ActualCollisionDToMuffle,
        /// MakeColorChecks and GetBaseStyle; it starts false.
        /// </summary>
        public readonly UIPropertyS<bool> Rectangular = new UIPropertyS<bool>(false);
        public readonly UIPropertyS<bool> AvoidSeamLine = new UIPropertyS<bool>(false);
        /// <summary>
        /// Starts false, meaning no unsaved changes.
        /// </summary>
        private readonly Property<bool> _hasUnsavedChanges = new Property<bool>(false);

        #endregion

        #region Actions

        public readonly AsyncProperty<bool> InteractionAnalysis;

        #endregion

        #region Printer Dimensions

        /// <summary>
        /// Printer limits start at zero platforms, with muffles visible.
        /// </summary>
        public readonly Property<int> MaxPlatforms = new Property<int>(0);
        public readonly Property<bool> MufflesVisible = new Property<bool>(true);

        #endregion Printer Dimensions

        #region Printing Machine

        /// <summary>
        /// Nullable, so a missing compression value stays null rather than 0.
        /// </summary>
        public readonly Property<decimal?> CompressionStart = new Property<decimal?>();
        public readonly Property<decimal?> CompressionEnd = new Property<decimal?>();

        /// <summary>
        /// Plate sizes start at 0; with a non-zero pixel count XResolutionUM then gives 0 * 1000 /
        /// px = 0, and the 75 fallback applies only when the pixel count is 0.
        /// </summary>
        public readonly Property<decimal> XSizeMM = new Property<decimal>(0);
        public readonly Property<decimal> YSizeMM = new Property<decimal>(0);
        public readonly Property<decimal> ZSizeMM = new Property<decimal>(0);

        public readonly Property<int> XResolutionPX = new Property<int>(0);
        public readonly Property<int> YResolutionPX = new Property<int>(0);

        /// <summary>
        /// Split count and split margin, both integers starting at 0.
        /// </summary>
        public readonly Property<int> XSplitNumber = new Property<int>(0);
        public readonly Property<int> XSplitMargin = new Property<int>(0);



        #endregion

        #region Markers        

        /// <summary>
        /// Marker margins in pixels, starting at 0.
        /// </summary>
        public readonly Property<int> XMarginPX = new Property<int>(0);
        public readonly Property<int> YMarginPX = new Property<int>(0);
        public readonly Property<bool> NoFloodFill = new Property<bool>();

        #endregion Markers

        #region View  

        /// <summary>
        /// Three view settings for normal viewing, support structure editing and support platform
        /// editing.
        /// </summary>
        private ViewSettings _viewNormal;
        private ViewSettings _viewSupportStructuresEditing;
        private ViewSettings _viewSupportPlatformsEditing;

        #endregion View

        #region Preview

        public readonly Property<SoftwareImage4> Image;
        public readonly Property<bool> DirectFileDiscovery = new Property<bool>(false);
        public readonly AsyncProperty<bool> SupportStructuresMode;
        public readonly Property<bool> CoreChanges;
        public readonly AsyncProperty<bool> PreviewIsTransparent;
        public readonly Property<bool> PolylineClosure = new Property<bool>();
        public readonly AsyncProperty<bool> PreviewIsEditable;
        public readonly AsyncProperty<float> PreviewCurveTickDistance;

        /// <summary>
        /// Integer image data for the print plate texture.
        /// </summary>
        private SoftwareImageBase<int> _printPlateTextureData;

        #endregion Preview   

        #region Render Output

        private readonly AsyncProperty<CorelessMeshRenderer> _outputFinalMesh;

        #endregion Render Output

        #region Support structures

        public readonly SafeEventHandler<EditableMeshRenderer.EChange> BeforeSupportsChanged;

        public readonly Property<string> PointPresetToSet = new Property<string>();
        public readonly Property<string> CurvePresetToSet = new Property<string>();

        /// <summary>
        /// Observable collections raise CollectionChanged on every add, remove or clear, so bound
        /// views follow changes to the used preset lists.
        /// </summary>
        public readonly ObservableCollection<SupportStructurePreset> UsedSSPresets = new ObservableCollection<SupportStructurePreset>();
        public readonly ObservableCollection<SupportStructurePreset> UsedSSPresetsWithOverhangs = new ObservableCollection<SupportStructurePreset>();
        public readonly ObservableCollection<SupportStructurePreset> UsedSSPresetsWithOverhangsPreparationArea = new ObservableCollection<SupportStructurePreset>();
        public readonly ObservableCollection<SupportPlatformPreset> UsedSPPresets = new ObservableCollection<SupportPlatformPreset>();
        public readonly ObservableCollection<CarvingPreset> UsedCPresets = new ObservableCollection<CarvingPreset>();

        /// <summary>
        /// Two preset instances, set only in a constructor.
        /// </summary>
        public readonly SupportStructurePreset Overhangs;
        public readonly SupportStructurePreset PreparationArea;
        /// <summary>
        /// Highlight preset and its colour start as empty strings rather than null.
        /// </summary>
        public readonly Property<string> HighlightPreset = new Property<string>(string.Empty);
        public readonly Property<string> HighlightPresetColor = new Property<string>(string.Empty);
        public readonly Property<float> PrintItemOpacity = new Property<float>();

        #endregion Support structures

        #region Render Settings

        /// <summary>
        /// Smallest opacity value, 0.1.
        /// </summary>
        public const float MinimalOpacity = 0.1f;
        /// <summary>
        /// Persisted auto property that defaults to 0 when a loaded file omits it.
        /// </summary>
        [JsonProperty] public float SupportPlatformOuterRadius { get; set; }

        #endregion Render Settings

        #region Feedback

        public const bool CAMWithMaterialsImport = false;

        #endregion Feedback  

        #region Layout        

        /// <summary>
        /// Load flags for platforms carrying two loads, and three or more, both starting false.
        /// </summary>
        public readonly Property<bool> DoubleLoadOnPlatforms = new Property<bool>(false);
        public readonly Property<bool> TripleOrMoreLoadOnPlatforms = new Property<bool>(false);
        public readonly Property<bool> IsSeamLineCrossed = new Property<bool>(false);
        public readonly Property<bool> CreatingLayout = new Property<bool>(false); //to hide all other platforms
        public readonly UIPropertyS<bool> ShowMaterialLabel = new UIPropertyS<bool>(false);
        private float _usedOffset;
        private float _usedCompensationU;
        private float _usedCompensationL;
        /// <summary>
        /// Threshold compared for imbalance; the two flags below hold the result for the first and
        /// second platform.
        /// </summary>
        public const float ImbalanceThreshold = 0.10113376f;
        public readonly Property<bool> Platform1Imbalanced = new Property<bool>();
        public readonly Property<bool> Platform2Imbalanced = new Property<bool>();
        public readonly Property<PrintStudioPlatform> FirstPlatform = new Property<PrintStudioPlatform>();

        #endregion Layout

        #region Persistable         
        /// <summary>
        /// Persisted scaling, offset and compensation values, each with an Interactive counterpart
        /// that is persisted too; all are readonly fields with no initializer, so a constructor
        /// creates them.
        /// </summary>
        [JsonProperty] public readonly Property<float> Scaling;
        [JsonProperty] public readonly Property<float> ScalingXY;
        [JsonProperty] public readonly Property<float> GlobalScalingX;
        [JsonProperty] public readonly Property<float> GlobalScalingY;
        [JsonProperty] public readonly Property<float> GlobalScalingZ;
        [JsonProperty] public readonly Property<float> OffsetXY;
        [JsonProperty] public readonly Property<float> UpperCompensation;
        [JsonProperty] public readonly Property<float> LowerCompensation;
        [JsonProperty] public readonly Property<bool> FreeEditing;
        [JsonProperty] public readonly Property<int> Version;
        [JsonProperty] public readonly ManagedObservableCollection<PrintStudioPlatform> Platforms;     
        [JsonProperty] public readonly Property<bool> LayoutCreated = new Property<bool>(false);
        /// <summary>
        /// Persisted parameter list whose element factory returns null.
        /// </summary>
        [JsonProperty] public readonly ManagedList<IDentalField> Parameters = new ManagedList<IDentalField>(() => null);      

        [JsonProperty] public readonly Property<int> PrintingMaterialID = new Property<int>(); // Saved ID for importing several configurations of the same machine with different garage list version        
        [JsonProperty] public readonly Property<int> SelectedProfileID = new Property<int>(); 
        [JsonProperty] public readonly Property<string> PrintingMaterialShortName = new Property<string>(); // Printing material in XML constraints, no validation needed anymore
        [JsonProperty] public readonly AsyncProperty<string> PrinterShortName; 
        [JsonProperty] public readonly AsyncProperty<bool> FileDiscovery;
        [JsonProperty] public readonly Property<decimal> PrintDimensionsX = new Property<decimal>();
        [JsonProperty] public readonly Property<decimal> PrintDimensionsY = new Property<decimal>();
        [JsonProperty] public readonly Property<decimal> PrintDimensionsZ = new Property<decimal>();
        [JsonProperty] public readonly Property<decimal> PrintStepZ = new Property<decimal>();
        /// <summary>
        /// Persisted switch, false by default.
        /// </summary>
        [JsonProperty] public readonly Property<bool> RemoveEmpty = new Property<bool>();      
        [JsonProperty] public readonly Property<string> HistoryVersion = new Property<string>();

        [JsonProperty]
        public readonly Property<float> ThickeningR;

        [JsonProperty] public readonly Property<bool> LatePlatformMerge;      

        [JsonProperty]
        public readonly Property<float> ScalingInteractive;

        [JsonProperty]
        public readonly Property<float> ScalingXYInteractive;

        [JsonProperty]
        public readonly Property<float> GlobalScalingXInteractive;

        [JsonProperty]
        public readonly Property<float> GlobalScalingYInteractive;

        [JsonProperty]
        public readonly Property<float> OffsetXYInteractive;

        [JsonProperty]
        public readonly Property<float> UpperCompensationInteractive;

        [JsonProperty]
        public readonly Property<float> LowerCompensationInteractive;

        [JsonProperty] public readonly Property<bool> HasUnsupportedOverhangs = new Property<bool>();

        [JsonProperty] public readonly Property<bool> ModifiedOverhangPointsSet;

        [JsonProperty] public readonly Property<bool> ModifiedStabilitiesPointsSet;

        [JsonProperty] public readonly Property<bool> Snap = new Property<bool>(false);

        [JsonProperty] public readonly Property<string> DefaultPointPreset = new Property<string>(DefaultPointPresetName);
        [JsonProperty] public readonly Property<string> DefaultCurvePreset = new Property<string>(DefaultCurvePresetName);

        /// <summary>
        /// Persisted lists of unlocked presets; their factories create a new empty preset of the
        /// matching type.
        /// </summary>
        [JsonProperty] public readonly ManagedList<SupportStructurePreset> UnlockedPresets = new ManagedList<SupportStructurePreset>(() => new SupportStructurePreset());
        [JsonProperty] public readonly ManagedList<SupportPlatformPreset> UnlockedSPPresets = new ManagedList<SupportPlatformPreset>(() => new SupportPlatformPreset());
        [JsonProperty] public readonly ManagedList<CarvingPreset> UnlockedCPresets = new ManagedList<CarvingPreset>(() => new CarvingPreset());

        /// <summary>
        /// Private, yet saved and loaded because JsonProperty also applies to private members; its
        /// factory yields empty strings.
        /// </summary>
        [JsonProperty] private readonly ManagedList<string> _deletedFiles = new ManagedList<string>(() => string.Empty);
        [JsonProperty] public readonly Property<bool> AfterImport = new Property<bool>();

        [JsonProperty] public readonly Property<float> RingsHeight;

        #endregion

        #region Custom behavior        

        /// <summary>
        /// Private persisted dictionary with no initializer, so a constructor must create it before
        /// it is used.
        /// </summary>
        [JsonProperty] private readonly Dictionary<string, string> _remappingPresets;

        #endregion

        #region Misc

        /// <summary>
        /// Persisted orientation and print-on-surface settings; PrintOnSurface is a nullable bool,
        /// so it has three states: true, false and unset.
        /// </summary>
        [JsonProperty] public readonly Property<PrintStudioItem.EOrientation> ItemsOrientation;
        [JsonProperty] public readonly Property<bool?> PrintOnSurface;
        [JsonProperty] public readonly Property<bool> PreselectedEntities;

        /// <summary>
        /// Identifier of the parent project, stored as a Guid.
        /// </summary>
        [JsonProperty] public readonly Property<Guid> ParentProjectID;

        [JsonProperty] public readonly Property<bool> UseAvoidVertices;

        /// <summary>
        /// Static, so one counter is shared by all instances, and JsonIgnore keeps it out of the
        /// saved data.
        /// </summary>
        [JsonIgnore] private static int _messageID;

        #endregion

        #region Overhangs

        public UIPropertyS<bool> HasUncontrolledPrepLine
        {
            get;
        }

        #endregion

        #region Events and Background Tasks

        /// <summary>
        /// Change events for platforms, plungers and items, each carrying a bool argument.
        /// </summary>
        public readonly AsyncEventHandler<bool> PlatformsChangedAsync;
        public readonly AsyncEventHandler<bool> PlungersChangedAsync;
        public readonly AsyncEventHandler<bool> ItemsChangedAsync;

        /// <summary>
        /// Computation and I/O work go to two separate task dispatchers.
        /// </summary>
        public readonly AsyncTaskDispatcher BackgroundComputationTasks;
        public readonly AsyncTaskDispatcher BackgroundIOTasks;

        /// <summary>
        /// Heat map values per item, keyed by the item reference.
        /// </summary>
        private readonly Dictionary<PrintStudioItem, float[]> _heatMaps;

        /// <summary>
        /// Lazy event for height equalization with its own lock; Nito's AsyncLock is not reentrant,
        /// so code holding it must not await a path that takes it again.
        /// </summary>
        public readonly LazyAsyncEvent ForceHeightEqualization;
        private readonly AsyncLock _heightEqualizationLock;
        /// <summary>
        /// Items waiting for normalization; a set, so adding the same item twice keeps one entry.
        /// </summary>
        private readonly HashSet<PrintStudioItem> _toNormalize;
        public readonly LazyAsyncEvent ForceNormalization;
        private readonly AsyncLock _normalizationLock;

        #endregion

        #region Generic

        /// <summary>
        /// Platform widget and the 3D application object, set only in a constructor.
        /// </summary>
        private readonly PlatformWidget _platform2d;
        private readonly D3DApp _target;

        #endregion Generic

        #region Generic Setup

        /// <summary>
        /// Visible objects get opacity 1. Hidden objects fade only while InInteractionStep holds
        /// and the layout is neither rectangular nor being created: they then get opacity 0.1 and
        /// are marked as decoration. In every other case they get opacity 0, not decoration.
        /// </summary>
        public static Style GetBaseStyle(bool visible)
        {
            bool fading = InInteractionStep && !Instance.Rectangular.Value && !Instance.CreatingLayout.Value;
            return new Style
            {
                Opacity = visible ? 1f : fading ? 0.1f : 0f,
                IsDecoration = fading && !visible
            };
        }

        #endregion Generic Setup

        #region Preview Presentation         

        /// <summary>
        /// Returns the same renderer instance held in _preview, not a copy.
        /// </summary>
        public Dental.VisLib.Renderer.EditableMeshRenderer Preview => _preview;

        /// <summary>
        /// True exactly when a united mesh renderer is held.
        /// </summary>
        public bool HasUnitedMesh => _united != null;
        public RendererBase UnitedMesh => _united;

        #endregion Preview Presentation       

        private Dental.VisLib.Renderer.EditableMeshRenderer _preview;

        private uint _textureID;
        private RendererBase _united;

        private Dental.VisLibPP.FileFormats.Geometry _meshBackup; //This is stored , because Cancel could be called and we should not overwrite the meshbackup during the straighten link!
        /// <summary>
        /// Support backups grouped in lists under an integer key.
        /// </summary>
        private readonly Dictionary<int, List<SupportBackup>> _supportsBackup;

        /// <summary>
        /// Instanced renderers, additional renderers and negative volumes, kept as lists in a fixed
        /// order.
        /// </summary>
        private readonly List<IInstancedRenderer> _instances;
        private readonly List<RendererBase> _additionalRenderers;
        private readonly List<INegativeVolume> _negativeVolumes;
        /// <summary>
        /// Pairs of colliding objects, with a reader/writer lock declared next to them for access
        /// to the list.
        /// </summary>
        private readonly List<Tuple<eDentalObject, eDentalObject>> _colliding;
        private readonly AsyncReaderWriterLock _collidingL;

        /// <summary>
        /// The selected platform and plunger each have a private field and a public property.
        /// </summary>
        private PrintStudioPlatform _selectedPlatform;
        public readonly Property<PrintStudioPlatform> SelectedPlatformProperty;
        private PrintStudioPlunger _selectedPlunger;
        public readonly Property<PrintStudioPlunger> SelectedPlungerProperty;


        /// <summary>
        /// Three separate renderers for channel axes.
        /// </summary>
        private CorelessMeshRenderer _channelAxisRenderer1;
        private CorelessMeshRenderer _channelAxisRenderer2;
        private CorelessMeshRenderer _channelAxisRenderer3;

        #region Item Events

        /// <summary>
        /// Async events before and after an item is deleted or duplicated.
        /// </summary>
        public readonly AsyncEventHandler BeforeItemDeletingAsync;
        public readonly AsyncEventHandler AfterItemDeletedAsync;
        public readonly AsyncEventHandler BeforeItemDuplicatingAsync;
        public readonly AsyncEventHandler AfterItemDuplicatedAsync;

        /// <summary>
        /// Plunger and platform item lists, created empty so they are never null.
        /// </summary>
        private readonly List<PrintStudioItem> _plungerItems = new List<PrintStudioItem>();
        private readonly List<PrintStudioItem> _platformItems = new List<PrintStudioItem>();

        #endregion
    }
}
