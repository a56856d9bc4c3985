/*
 * Defines one print platform of the print studio core and the state it carries: its size and
 * shape, its plungers and assigned items, its united mesh and support structures, material and
 * press program settings, mass usage, and the commands that act on it. The class is serialized
 * with Json.NET in opt-in mode, so only the fields marked with JsonProperty are written and read
 * back; the others are runtime or derived state. DestroyImplAsync tears the platform down through
 * its Parent core. AddPlungerImplAsync grows the plunger list up to MaxPlungers. The two reset
 * methods reload the press program while keeping the value that is not being reset.
 */
using Dental.VisLibPP.Core;

namespace Dental.CAD.Logic.PrSt
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Numerics;
    using System.Threading.Tasks;
    using ViewModels;
    using Dental.VisLibPP.Renderers.Primitive;
    using Dental.VisLibPP;
    using Dental.Utils.MVVM.ManagedCollections;
    using Dental.Utils.MVVM;
    using Dental.Utils.MVVM.ManagedProperties;
    using Dental.Utils;
    using Dental.CAD.Models;
    using Dental.Utils.Controls;
    using Dental.Utils.MVVM.RelayCommands;
    using Newtonsoft.Json;
    using Nito.AsyncEx;

    [JsonObject(MemberSerialization.OptIn)]
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        #region Constants

        public const int PressTemperatureIndex = 1;
        public const int HeatingRateIndex = 2;

        #endregion


        #region Properties

        /// <summary>
        /// The owning core. DestroyImplAsync unassigns items and removes this platform through it,
        /// while AddPlungerImplAsync reaches the core through PrintStudioCore.Instance instead.
        /// </summary>
        public readonly PrintStudioCore Parent;

        public readonly UIPropertyS<bool> AssignedItems;

        #endregion


        #region Events

        /// <summary>
        /// Watchers over the Plungers and Items collections, one per collection type.
        /// </summary>
        private readonly CollectionPropertyWatcher<PrintStudioPlunger> _plungersWatcher;
        private readonly CollectionPropertyWatcher<PrintStudioItem> _itemsWatcher;

        #endregion


        public readonly List<CorelessMeshRenderer> SelectedPlatformComponents = [];

        /// <summary>
        /// Triangles and edges of the T4A muffle base recessions, stored as arrays of 2D points,
        /// together with the renderer that draws that base.
        /// </summary>
        private List<Vector2[]> _T4AMuffleBaseRecessionsTriangles;
        private List<Vector2[]> _T4AMuffleBaseRecessionsEdges;
        private CorelessMeshRenderer _T4AMuffleBaseRenderer;


        #region Platform Properties

        public readonly Property<float> Height;
        public readonly Property<float> Width;
        public readonly Property<float> Depth;
        public readonly Property<bool> Rectangular;
        public readonly Property<float> Radius;

        /// <summary>
        /// Connector renderers for the platform. Access to them is guarded by _connectorLock, a
        /// Nito.AsyncEx AsyncLock, which can be held across awaits, unlike a C# lock statement.
        /// </summary>
        private readonly List<CorelessMeshRenderer> _connectors = [];
        private readonly AsyncLock _connectorLock = new();

        public readonly Property<int> SelectedPlungerIndex;

        public readonly UIPropertyC<string> DirectMaterialUI;
        public readonly UIPropertyC<string> DirectToothColor;

        /// <summary>
        /// First set of check flags, with suffix 1. A second set with suffix 2 follows. _notReady1
        /// has no counterpart here; _notReady2 is declared with the material properties.
        /// </summary>
        private readonly Property<bool> _overhangsDetected1;
        private readonly Property<bool> _airBubblesDetected1;
        private readonly Property<bool> _collisionsDetected1;
        private readonly Property<bool> _partialCollisionsDetected1;
        private readonly Property<bool> _seamLineCollisionsDetected1;
        private readonly Property<bool> _narrowConnectorDetected1;
        private readonly Property<bool> _badConnectorDetected1;
        private readonly Property<bool> _notReady1;
        private readonly Property<bool> _hasUncontrolledPrepLine1;

        private readonly Property<bool> _overhangsDetected2;
        private readonly Property<bool> _airBubblesDetected2;
        private readonly Property<bool> _collisionsDetected2;
        private readonly Property<bool> _partialCollisionsDetected2;
        private readonly Property<bool> _seamLineCollisionsDetected2;
        private readonly Property<bool> _narrowConnectorDetected2;
        private readonly Property<bool> _badConnectorDetected2;
        private readonly Property<bool> _hasUncontrolledPrepLine2;

        #endregion


        #region PlungerSetup Properties

        public readonly UIPropertyS<bool> ExpertMode;

        #endregion


        #region Material Properties

        private readonly PropertyOneWaySetter<bool> _copier;

        /// <summary>
        /// Upper bound on the plunger count. AddPlungerImplAsync refuses to add a plunger once the
        /// current count has reached this value.
        /// </summary>
        public readonly Property<int> MaxPlungers;

        public readonly Property<string> Material;

        private readonly Property<bool> _notReady2;

        public readonly UIPropertyS<int> HeatingRate;
        public readonly UIPropertyC<string> HeatingRateText;
        public readonly UIPropertyS<int> MinHeatingRate;
        public readonly UIPropertyS<int> MaxHeatingRate;

        public readonly UIPropertyS<int> PressTemperature;
        public readonly UIPropertyC<string> PressTemperatureText;
        public readonly UIPropertyS<int> MinPressTemperature;
        public readonly UIPropertyS<int> MaxPressTemperature;

        /// <summary>
        /// Defaults for the two press program values, with flags telling whether the current values
        /// equal them. ResetHeatingRate and ResetPressTemperature restore the program through
        /// SetActualPressProgram.
        /// </summary>
        private readonly Property<int> DefaultHeatingRate, DefaultPressTemperature;
        private readonly Property<bool> IsDefaultHeatingRate, IsDefaultPressTemperature;
        public readonly UIPropertyC<string> BitmapBase64, BitmapBase64_100, BitmapBase64_200;

        #endregion


        #region PlungerSetup Properties

        public readonly UIPropertyS<int> PlungerSetup;

        #endregion

        /// <summary>
        /// Support structure state. The hashes of the support structures and the mesh sit beside
        /// the raw support vertices, edges and IDs.
        /// </summary>
        public readonly AsyncProperty<bool> SupportStructuresMode;
        public readonly Property<int?> SupportStructuresHash;
        public readonly Property<int?> MeshHash;
        Vector3[] _supportVertices;
        PrintStudioCore.SupportEdge[] _supportEdges;
        uint[] _supportIDs;
        /// <summary>
        /// Three lookups keyed by uint and string: _corePoints maps an ID to a SupportPoint,
        /// _corePresets maps a name to an ID, and _coreReverse runs the opposite way, from ID to
        /// name.
        /// </summary>
        readonly Dictionary<uint, SupportPoint> _corePoints = [];
        readonly Dictionary<string, uint> _corePresets = [];
        readonly Dictionary<uint, string> _coreReverse = [];

        private readonly AsyncProperty<CorelessMeshRenderer> _outputFinalMesh;

        /// <summary>
        /// CoreChanges sits beside two numbered parts, _coreChanges1 and _coreChanges2, in the same
        /// 1/2 pairing that Group uses with _group1 and _group2.
        /// </summary>
        public readonly Property<bool> CoreChanges;
        private readonly Property<bool> _coreChanges1;
        private readonly Property<bool> _coreChanges2;

        public readonly AsyncProperty<GlyphsRenderer> SupportStructuresOverhangGlyphs;
        public readonly AsyncProperty<CorelessMeshRenderer> TextLabels;
        public readonly AsyncPropertyA<CorelessMeshRenderer> PlungerRings;

        public readonly UIPropertyC<string> Group;
        private readonly Property<string> _group1;
        private readonly Property<string> _group2;

        
        public readonly UIPropertyS<bool> HasMultiTeethItems;

        public readonly UIPropertyS<float> MassMaximum;

        /// <summary>
        /// Mass figures, each split into single-tooth items, multi-teeth items and channels, with a
        /// plain and an exact variant. These feed the displayed usage, capacity, state and help
        /// text.
        /// </summary>
        public readonly Property<float> SingleToothItemsMassUsage;
        public readonly Property<float> SingleToothItemsExactMassUsage;
        public readonly Property<float> MultiTeethItemsMassUsage;
        public readonly Property<float> MultiTeethItemsExactMassUsage;
        public readonly Property<string> MultiTeethItemsMaterial;
        public readonly UIPropertyC<string> MultiTeethItemsMaterialUI;
        public readonly UIPropertyC<string> MultiTeethItemsManufacturerUI;
        public readonly UIPropertyC<string> MultiTeethItemsMaterialColor;

        public readonly UIPropertyS<float> MassUsage;
        public readonly UIPropertyS<float> MassCapacity;
        public readonly UIPropertyC<string> MassUsageHelp;
        public readonly UIPropertyC<string> MassUsageText;
        public readonly UIPropertyS<EState> MassUsageState;
        public readonly Property<float> TotalExactMassUsage;
        public readonly Property<bool> DoubleLoadOnPlungers;
        public readonly Property<bool> TripleOrMoreLoadOnPlungers;
        public readonly Property<float> ChannelsMassUsage;

        /// <summary>
        /// Extra ingot count, and whether the UI may offer an extra ingot or the 100 g option.
        /// </summary>
        public readonly Property<int> ExtraIngots;
        public readonly UIPropertyS<bool> CanSetExtraIngot;
        public readonly UIPropertyS<bool> CanSelect100G;

        /// <summary>
        /// Outline mesh for each support platform, plus the plain and exact imbalance values and a
        /// flag telling whether the platform is imbalanced.
        /// </summary>
        public readonly Dictionary<SupportPlatform, OutlineMesh> PlatformToOutline = [];
        public readonly Property<float> Imbalance;
        public readonly Property<float> ExactImbalance;
        public readonly UIPropertyS<bool> HasImbalance;

        /// <summary>
        /// From here on, the fields marked JsonProperty make up the persisted state of the platform
        /// under opt-in serialization.
        /// </summary>
        [JsonProperty]
        public readonly Property<Vector3?> Shift;
        [JsonProperty]
        public readonly UIPropertyC<string> DisplayName;
        [JsonProperty]
        public readonly ManagedObservableCollection<PrintStudioPlunger> Plungers;
        [JsonProperty]
        public readonly AsyncProperty<eDentalObject> MeshHandle;
        [JsonProperty]
        public readonly PropertyA<int> AvoidVertices, AvoidVerticesEx;
        [JsonProperty]
        public readonly PropertyA<int> MeshHandleMapEx, MeshIndicesMapEx;
        [JsonProperty]
        public readonly AsyncProperty<CorelessMeshRenderer> UnitedMesh;
        [JsonProperty]
        public readonly AsyncProperty<MaterialConesRenderer> SupportStructuresCones;
        [JsonProperty]
        public readonly Property<string> SupportStructuresConesBackup;
        [JsonProperty]
        public readonly Property<byte[]> SupportStructuresConesBackupEx;
        [JsonProperty]
        public readonly AsyncProperty<MaterialCylindersRenderer> SupportStructuresCylinders;
        [JsonProperty]
        public readonly AsyncProperty<MaterialSpheresRenderer> SupportStructuresSpheres;
        [JsonProperty]
        public readonly AsyncPropertyA<IInstancedRenderer> SupportPlatforms;
        [JsonProperty]
        public readonly AsyncPropertyA<IGeometryShaderRenderer> SupportPlatforms2;
        [JsonProperty]
        public readonly AsyncPropertyA<IInstancedRenderer> Carvings;
        [JsonProperty]
        public readonly AsyncPropertyA<IGeometryShaderRenderer> Carvings2;
        [JsonProperty]
        public readonly AsyncProperty<CorelessMeshRenderer> UnitedMeshBackup;
        [JsonProperty]
        public readonly AsyncProperty<CorelessMeshRenderer> SummatedMeshBackup;
        [JsonProperty]
        public readonly Property<bool> LaidOit;
        [JsonProperty]
        public readonly ManagedObservableCollection<PrintStudioItem> Items;
        [JsonProperty]
        public readonly ManagedList<Vector3> SupportLines;
        [JsonProperty]
        public readonly ManagedList<Vector4> ThickeningStarts;
        [JsonProperty]
        readonly Property<int?> _cacheOverhangsHash;
        [JsonProperty]
        readonly Property<int?> _cacheStabilitiesHash;
        [JsonProperty]
        public readonly ManagedList<Vector3> UsedOverhangs;
        [JsonProperty]
        public readonly ManagedList<Vector3> DisplayedOverhangs;
        [JsonProperty]
        public readonly ManagedList<Vector3> UsedStabilities;
        [JsonProperty]
        public readonly ManagedList<SupportPoint> UsedPoints;
        [JsonProperty]
        public readonly ManagedList<SupportCurve> UsedCurves;
        [JsonProperty]
        public readonly ManagedList<SupportCurve> UsedPolylines;
        [JsonProperty]
        public readonly ManagedList<SupportCurve> UsedOpenPolylines;
        [JsonProperty]
        public readonly ManagedList<SupportPlatform> UsedSupportPlatforms;
        [JsonProperty]
        public readonly ManagedList<Carving> UsedCarvings;
        [JsonProperty]
        public readonly Property<bool> SupportsComputed;
        [JsonProperty]
        public readonly Property<string> Configuration;
        [JsonProperty]
        public readonly Property<string> ActualConfiguration;
        [JsonProperty]
        public readonly Property<string> PressProgram;
        [JsonProperty]
        public readonly Property<string> ActualPressProgram;
        [JsonProperty]
        public readonly Property<bool> IsPressProgramConservative;
        [JsonProperty]
        public readonly UIPropertyS<ESetup> ActualSetup;
        [JsonProperty]
        public readonly Property<float> SupportD;
        [JsonProperty]
        public readonly Property<float> SupportMinD;

        [JsonProperty]
        public readonly Property<bool> HadHoles;
        [JsonProperty]
        public readonly UIPropertyS<bool> AllowOneExtraIngot;
        [JsonProperty]
        private readonly Property<bool> _computedSupportPlatforms, _computedCarvings;

        /// <summary>
        /// Kept out of serialization; the field carries no JsonProperty, and JsonIgnore states this
        /// explicitly.
        /// </summary>
        [JsonIgnore]
        private int[] _indicesMeshMap;


        #region Commands

        public IRelayCommand DestroyCmd { get; }
        /// <summary>
        /// Pass automatic = true to skip the confirmation dialog, the last-platform guard and the
        /// closing core sync and notifications.
        /// </summary>
        public async Task DestroyImplAsync(bool automatic = false)
        {
            PrintStudioCore core = Parent;
            if (!automatic)
            {
                // The core always keeps its last platform. Instead of removing it, the method
                // empties it by unassigning every item and destroying every plunger. It then syncs
                // the core, shows a message and returns without disposing.
                if (core.Platforms.Count == 1)
                {
                    bool items = false, plungers = false;
                    // The loop iterates an array copy, so changes the awaited calls make to Items
                    // cannot disturb the enumeration. Plungers are handled the same way below.
                    PrintStudioItem[] pis = Items.ToArray();
                    foreach (PrintStudioItem pi in pis)
                    {
                        await core.UnassignItemAsync(pi, true);
                        items = true;
                    }
                    PrintStudioPlunger[] plus = Plungers.ToArray();
                    foreach (PrintStudioPlunger plu in plus)
                    {
                        await plu.DestroyImplAsync(true);
                        plungers = true;
                    }
                    await core.SyncConfigurationAsync(true);
                    // The non-short-circuit | needs both flags. With items = true and plungers =
                    // false, the method runs AfterSetupManipulationAsync and OnItemsChangedAsync
                    // but skips OnPlungersChangedAsync. If both flags are false, only the
                    // configuration sync has run.
                    if (items | plungers) await core.AfterSetupManipulationAsync();
                    if (items) await core.OnItemsChangedAsync(false);
                    if (plungers) await core.OnPlungersChangedAsync(false);
                    PrintStudioCore.Instance.ShowMessage(Resources.GetString("PrintStudio_Message_LastPlatformOnCore"));
                    return;
                }
                // If the user declines, the method returns before touching anything, so the
                // platform keeps its items and plungers.
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("PrintStudio_Dialog_DeletePlatform_Title"), Resources.GetString("PrintStudio_Dialog_DeletePlatform_Text"), new DialogID())) return;
            }

            {
                // Items are unassigned and plungers destroyed before the platform is taken out of
                // the core's list, so neither is left attached to a removed platform.
                PrintStudioItem[] pis = Items.ToArray();
                foreach (PrintStudioItem pi in pis)
                {
                    await core.UnassignItemAsync(pi, true);
                }
            }
            {
                PrintStudioPlunger[] plus = Plungers.ToArray();
                foreach (PrintStudioPlunger plu in plus)
                {
                    await plu.DestroyImplAsync(true);
                }
            }
            // The predicate matches by reference identity, so only this very instance is removed
            // from core.Platforms.
            await core.Platforms.UIRemoveAllAsync((pla, i, j) => ReferenceEquals(this, pla), true);

            // A user-driven removal resyncs the configuration and raises the platform change. An
            // automatic one leaves these steps out.
            if (!automatic)
            {
                await core.SyncConfigurationAsync(true);
                await core.AfterSetupManipulationAsync();
                await core.OnPlatformsChangedAsync(false);
            }
            // Disposal runs last, after the platform is already out of the core's list.
            base.Dispose();
        }

        public IRelayCommand AddPlungerCmd { get; }
        /// <summary>
        /// Returns false without any change when the limit is reached. For example, with
        /// MaxPlungers at 3 and three plungers present, 3 &lt; 3 fails and nothing is added.
        /// Otherwise it returns true.
        /// </summary>
        public async Task<bool> AddPlungerImplAsync(bool automatic = false)
        {
            int count = Plungers.ToArray().Length;
            if (!(count < MaxPlungers.Value)) return false;

            // The new plunger is built with this platform as its owner, then added through the
            // UI-aware collection.
            PrintStudioPlunger plu = new PrintStudioPlunger(this);

            await Plungers.UIAddAsync(plu);

            // Only a manual add resyncs the core and reports the plunger change. Automatic callers
            // get just the added plunger.
            if (!automatic)
            {
                PrintStudioCore core = PrintStudioCore.Instance;
                await core.SyncConfigurationAsync(true);
                await core.AfterSetupManipulationAsync();
                await core.OnPlungersChangedAsync(true);
            }

            return true;
        }

        public IRelayCommand ClickCmd { get; }

        #region Press Program

        public IRelayCommand ResetHeatingRateCmd { get; }
        private void ResetHeatingRate()
        {
            // Saves the current temperature before SetActualPressProgram overwrites it.
            int temp = PressTemperature.Value;
            SetActualPressProgram();
            // Reapplies the kept press temperature after SetActualPressProgram has replaced both
            // values, so the reset changes only the heating rate. Set as by the user, the value is
            // written back into the press program.
            PressTemperature.Set(temp, false, fromCode: false);
        }

        public IRelayCommand ResetPressTemperatureCmd { get; }
        private void ResetPressTemperature()
        {
            // Saves the current heating rate before SetActualPressProgram overwrites it.
            int rate = HeatingRate.Value;
            SetActualPressProgram();
            // Restores the heating rate captured before the program reload, so this reset changes
            // only the press temperature. The rate is written back into the press program,
            // matching ResetHeatingRate.
            HeatingRate.Set(rate, false, fromCode: false);
        }

        #endregion

        /// <summary>
        /// Command that balances the platform, exposed to the UI together with the Imbalance
        /// properties.
        /// </summary>
        public IRelayCommand BalanceCmd { get; }

        #endregion
    }
}
