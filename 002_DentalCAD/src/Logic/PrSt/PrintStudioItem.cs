/*
 * Declares part of a print-studio tile item as a large set of observable properties, only some of
 * which are persisted as JSON. The item finds its mesh renderer through the handle in MeshHandle
 * and hooks its pointer interaction into ItemPointReaction. Setting ColliderVolume pins the new id
 * and unpins the old one in the shared VolumeCollisionsCC instance. A relative SourcePath is
 * turned into a full path against a folder that depends on the core's Version and AfterImport
 * flags and on whether the item has an owner. The external-file list is only read or changed while
 * its lock is held.
 */
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using System.Numerics;
using System.Text;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Microsoft.UI.Xaml;
using Microsoft.Windows.Storage.Pickers;

using static System.Formats.Asn1.AsnWriter;
using GridLength = Microsoft.UI.Xaml.GridLength;
using Task = System.Threading.Tasks.Task;

using static Dental.Utils.Core.IO.Legacy;
using Nito.AsyncEx;
using System.Runtime.InteropServices.ComTypes;

using String = System.String;
using System.IO.Compression;
using System.Collections.Concurrent;
using Dental.Utils.MVVM;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Windows.UI.Core;
using FenneMex;
using System.Collections.Immutable;
using Microsoft.UI.Xaml.Documents;
using Windows.UI.Text;

namespace Dental.CAD.Logic.PrSt;

using static PrintStudioCore;
using AppResources = Dental.Utils.Resources;
using Windows.Foundation;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;
using Dental.Utils.JSONUtils;

// ReSharper disable UseCollectionExpression

#nullable enable

[JsonObject(MemberSerialization.OptIn)]
public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked {
    /// <summary>
    /// Packaged app image, used as the fallback bitmap path for the tile.
    /// </summary>
    public const string DefaultBitmap = "ms-appx:///Assets/Square150x150Logo.scale-100.png";
    /// <summary>
    /// Optional static hook shared by every item, taking an item and a string and returning a
    /// string; it stays null until something assigns it.
    /// </summary>
    public static Func<PrintStudioItem, string, string>? MaterialValidatorHook = null;

    /// <summary>
    /// A direct platform owner wins; otherwise the platform is found through the owning plunger's
    /// Parent, and the result is null when neither owner is set.
    /// </summary>
    public PrintStudioPlatform? PlatformOrigin => OwnerPla.Value ?? OwnerPlu.Value?.Parent;
    /// <summary>
    /// Every read looks up the renderer by the current MeshHandle value, so it follows handle
    /// changes. When a renderer is found, a reaction is added that forwards the start and end
    /// interaction sources and the captured and released flags to ItemPointReaction.
    /// </summary>
    public RendererBase? MeshRenderer {
        get {
          var r = App.Current.D3DMain.GetRenderer<RendererBase>(MeshHandle.Value);
          r?.AddReaction((RendererBase rx, InteractionSource start, InteractionSource end, bool captured, bool released) => ItemPointReaction(start, end, captured, released));
          return r;
        }
    }

    /// <summary>
    /// A value of -1 means no collider volume is held. The new id is pinned in VolumeCollisionsCC
    /// and the old one unpinned, so each item holds at most one pin.
    /// </summary>
    public long ColliderVolume {
        get => _colliderVolume;
        set {
            // Interlocked.Exchange stores the new id and returns the previous one in a single
            // atomic step, so two writers racing cannot both act on the same old value. Setting
            // the same id again returns early, and the pin count stays unchanged.
            var old = Interlocked.Exchange(ref _colliderVolume, value);
            if (old == value) return;
            var inst = VolumeCollisionsCC.Instance;
            // Going from 5 to 7 unpins 5 and pins 7. Going from -1 to 3 only pins 3, and going
            // from 3 to -1 only unpins 3.
            if (-1 != old) inst.Unpin(old);
            if (-1 != value) inst.Pin(value);
        }
    }

      /// <summary>
      /// The public fields in this block carry no JsonProperty attribute, so the opt-in JSON
      /// contract leaves them out of serialized state.
      /// </summary>
      public readonly Property<LTSFile?>    MainHandle;
      public readonly UIPropertyC<string?>  BitmapFilePath;
      public readonly Property<PrintStudioPlunger?> OwnerPlu;
      public readonly Property<PrintStudioPlatform?> OwnerPla;
      public readonly UIPropertyS<bool> IsAssigned;
      public readonly Property<string?> DisplaySize;
      public readonly UIPropertyN<float>    MassWithConnector;
      public readonly UIPropertyS<float>    MassOnlyConnector;
      public readonly Property<float?>      MassWithoutConnector;
      public readonly Property<float?>      VolumeWithoutConnector;
      public readonly UIPropertyC<string?>  ColorHex;
      public readonly UIPropertyC<string?>  FilterString;
      public readonly Property<LTSFile?> Source;
    /// <summary>
    /// These private async properties are not serialized and are only reachable from inside the
    /// class.
    /// </summary>
    readonly AsyncProperty<CorelessMeshRenderer?> _connector;
    readonly AsyncPropertyA<CorelessMeshRenderer?> _connectors;
    readonly CollectionWatcher<PrintStudioItem> _selectedProjectsCW;
    readonly AsyncProperty<GlyphsRenderer?> _arrows1;
    readonly AsyncProperty<GlyphsRenderer?> _arrows2;
      public UIPropertyC<string?> PlatformNr { get; }
      public UIPropertyC<string?> PlungerNr { get; }
      public UIPropertyC<string?> ItemNr { get; }
      public UIPropertyS<bool>     NotReady { get; }
    /// <summary>
    /// When there is no Source file, both the ID and the name fall back to the localized
    /// balancing-item text formatted with BalancingMass. Two such items with the same mass
    /// therefore get the same SourceID.
    /// </summary>
    public string SourceID => Source.Value?.Path ??  AppResources.GetString("PrintStudio_BalancingItem", BalancingMass.Value);
    public string SourceName => Source.Value?.Name ??  AppResources.GetString("PrintStudio_BalancingItem", BalancingMass.Value);
      public UIPropertyC<string?> Address { get; }
      public readonly UIPropertyC<string?>  HelpName;
      /// <summary>
      /// The class opts in to Newtonsoft.Json serialization, so only members marked JsonProperty,
      /// like these detection flags, are written and read back.
      /// </summary>
      [JsonProperty] public UIPropertyS<bool>     OverhangsDetected { get; }
      [JsonProperty] public UIPropertyS<bool>     AirBubblesDetected { get; }
      [JsonProperty] public UIPropertyS<bool>     CollisionsDetected { get; }
      [JsonProperty] public UIPropertyS<bool>     PartialCollisionsDetected { get; }
      [JsonProperty] public UIPropertyS<bool>     SeamLineCollisionsDetected { get; }
      [JsonProperty] public UIPropertyS<bool>     NarrowConnectorDetected { get; }
      [JsonProperty] public UIPropertyS<bool>     HasUncontrolledPrepLine { get; }
      [JsonProperty] public UIPropertyS<bool>     HasBadPrepLine { get; }
      public UIPropertyS<bool> BadConnectorDetected { get; }
      public UIPropertyS<bool> PlungerCollisionsDetected { get; }
      [JsonProperty] public readonly Property<bool> AlreadyPrinted;
      [JsonProperty] public readonly Property<bool> SkipItem;
      public readonly Property<bool> Computed;
      [JsonProperty] public readonly Property<Vector3>      OriginalCenter;
      [JsonProperty] public readonly Property<float?>       OriginalScaling;
      [JsonProperty] public readonly AsyncProperty<eDentalObject>           MeshHandle;
      [JsonProperty] public readonly AsyncProperty<eDentalObject>           CylinderHandle;
      [JsonProperty] public readonly AsyncPropertyA<eDentalObject>          CylindersHandles;
      [JsonProperty] public readonly AsyncProperty<eDentalObject>           TransformedHandle;
      [JsonProperty] public readonly UIPropertyN<Vector3>   ConnectorPoint;
      [JsonProperty] public readonly UIPropertyC<string?>   ConnectorPointXML;
      [JsonProperty] public readonly UIPropertyA<Vector3>   ConnectorPoints;
      [JsonProperty] public readonly UIPropertyA<Vector3>   AxisPoints;
      [JsonProperty] public readonly UIPropertyC<string?>   ConnectorPointsXML;
      [JsonProperty] public readonly UIPropertyN<Vector3>   AxisPoint;
      [JsonProperty] public readonly UIPropertyC<string?>   AxisPointXML;
      [JsonProperty] public readonly UIPropertyN<Vector3>   PlungerPoint;
      [JsonProperty] public readonly UIPropertyA<Vector3?>  PlungersPoints;
      public readonly Property<float>        RotationRadius;
      public readonly Property<Vector3?>     PlungerPointBackup;
      public readonly PropertyA<Vector3?>    PlungersPointsBackup;
      public readonly UIPropertyN<float>    ExactMassWithConnector;
      public readonly UIPropertyS<bool>      IsSingleActionButtonEnabled;
      [JsonProperty] public readonly UIPropertyC<string?>   Material;
      public readonly Property<string?>     MaterialUI;
      public readonly Property<string?>     ManufacturerUI;
      [JsonProperty] public readonly Property<JSONMatrix?>     M;
      [JsonProperty] public readonly Property<JSONMatrix?>     CI_M;
      public readonly UIPropertyS<float>        Units;
      [JsonProperty] public readonly Property<bool>            CustomOrientation;
      [JsonProperty] public readonly Property<JSONMatrix> MeshRendererWorld;
      [JsonProperty] public readonly Property<JSONMatrix> MeshRendererPostWorld;
      public readonly AsyncProperty<bool>   AnalysisIsPerformed;
      public readonly AsyncProperty<float>  AnalysisPrintAngle;
      public readonly AsyncProperty<float>  AnalysisMinD;
      [JsonProperty] public readonly UIPropertyC<string?>  ToothColor;
      [JsonProperty] public readonly UIPropertyC<string?>  ToothHardness;
      public readonly Property<bool>        CanAssign;
      public readonly Property<Vector3?>    ConnectorPointBackup;
      public readonly Property<Vector3?>    AxisPointBackup;
      public readonly Property<Vector3[]?>    ConnectorPointsBackup;
      public readonly Property<Vector3[]?>    AxisPointsBackup;
      public readonly UIPropertyS<bool>     ShowAdditionalInfo;
      public readonly UIPropertyS<bool>     ShowLine3;
      public readonly UIPropertyS<bool>     ShowLine4;
      public readonly UIPropertyS<bool>     ShowLine5;
      public readonly Property<string?> ItemIssues;
      public readonly Property<string?> ConnectorIssues;
      public readonly Property<bool> MissingMaterials;
      public readonly Property<string?> PrintedTag;
      public readonly Property<string?> PrintedTagColor;
      public readonly Property<string?> PrintedTagTextColor;
      public readonly Property<bool> HasCI;
      public readonly UIPropertyS<bool> NoCIWarning;
      public readonly Property<string?> PressProgramsGroup;
      public readonly Property<string?> PrintedTagHelp;

      /// <summary>
      /// These commands are marked JsonIgnore and carry no JsonProperty, so they are never
      /// serialized.
      /// </summary>
      [JsonIgnore] public readonly IRelayCommand ModifyMaterialCmd;
      [JsonIgnore] public readonly IRelayCommand OpenFolderCmd;
      public readonly UIPropertyC<string?>  DisplayName;

      /// <summary>
      /// A null, blank or rooted SourcePath is returned unchanged. A relative one such as
      /// "case1\\crown.stl" is joined onto the folder chosen by GetItemPath.
      /// </summary>
      public string? FullSourcePath {
            get {
              var str = SourcePath.Value;
              if (string.IsNullOrWhiteSpace(str) || str.IsPathRooted()) return str;
              else return CombinePaths(GetItemPath(), str);
            }
      }
      /// <summary>
      /// With core Version 0, the raw root folder of DataStorage is used. Otherwise the watched
      /// folder is used only when the import has not happened yet and the item has neither a
      /// platform nor a plunger owner; in every other case the working folder is used.
      /// </summary>
      string GetItemPath() {
        var core = PrintStudioCore.Instance;
        return core.Version.Value == 0 ? DataStorage.GetRawRootFolder().Path : ( !core.AfterImport.Value && OwnerPla.Value is null && OwnerPlu.Value is null ?
          PrintStudioStatics.WatchedFolder : PrintStudioStatics.WorkingFolder ); 
      }
      /// <summary>
      /// The contents are replaced under the list's lock, so a reader never sees a half-cleared
      /// list. The list object itself stays the same, which keeps the lock target stable.
      /// </summary>
      public void SetExtFiles(LTSFile?[] fs) { lock(_extFiles){ _extFiles.Clear(); _extFiles.AddRange(fs); } }
      /// <summary>
      /// The caller's action runs while the lock is held and gets the live list, so it can read and
      /// modify it in one step. It should not keep the list after returning.
      /// </summary>
      public void SyncExtFiles(Action<List<LTSFile?>> a) { lock(_extFiles) { a(_extFiles); } }
      /// <summary>
      /// ToArray copies the entries under the lock, so the caller can iterate the result without
      /// holding the lock while other threads change the list.
      /// </summary>
      public LTSFile?[] ExtFilesSnapshot { get { lock (_extFiles) { return _extFiles.ToArray(); } } }

      [JsonProperty] public readonly Property<float?> Volume;
      [JsonProperty] public readonly Property<Vector3?> ConnectorA;
      [JsonProperty] public readonly Property<Vector3?> ConnectorB;
      [JsonProperty] public readonly PropertyA<Vector3> ConnectorsB;
      /// <summary>
      /// SourcePath is persisted, and its relative or rooted form decides how FullSourcePath
      /// resolves it.
      /// </summary>
      [JsonProperty] public readonly AsyncProperty<string?> SourcePath;
      [JsonProperty] public readonly PropertyA<Vector3> PreparationLineA;
      [JsonProperty] public readonly PropertyA<Vector4> PreparationLineExA;
      [JsonProperty] public readonly Property<bool> InsertionDirectionFactor;
      [JsonProperty] public readonly UIPropertyS<float> Scaling;
      [JsonProperty] public readonly UIPropertyS<float> DefaultScaling;
      [JsonProperty] public readonly Property<Vector3?> OverriddenInsertionDirection;
      [JsonProperty] public readonly Property<Vector3> InsertionDirection;
      [JsonProperty] public readonly Property<string?> TooLongConnector;
      [JsonProperty] public readonly Property<string?> TooShortConnector;
      [JsonProperty] public readonly Property<string?> BadAngleConnector;
      [JsonProperty] public readonly Property<string?> ForcedConnectorMin;
      [JsonProperty] public readonly Property<string?> ForcedConnectorMax;
      [JsonProperty] public readonly Property<string?> ForcedConnectorBounds;
      [JsonProperty] public readonly Property<bool> OverriddenSkipItem;
      [JsonProperty] public readonly Property<bool> DataCorruption;
      [JsonProperty] public readonly Property<bool?> PrintOnSurface;
      [JsonProperty] public readonly Property<bool> CoreChanges;
      [JsonProperty] public readonly PropertyA<int> PreparationAreaEx;
      [JsonProperty] public readonly Property<float> IndividualDefaultScale;
      [JsonProperty] public readonly Property<float> IndividualDefaultOffset;
      [JsonProperty] public readonly Property<float?> IndividualScale;
      [JsonProperty] public readonly Property<float?> IndividualOffset;
      [JsonProperty] public readonly Property<bool> NewItem;
      [JsonProperty] public readonly UIPropertyS<bool> MultiTeeth;
      [JsonProperty] public readonly Property<bool> ConstrainedMode;
      /// <summary>
      /// Indication is the last of the persisted item settings in this block. Like the other
      /// JsonProperty members, it is restored when saved item state is deserialized.
      /// </summary>
      [JsonProperty] public readonly UIPropertyS<EIndication> Indication;

      /// <summary>
      /// These two plain fields are private and unmarked, so they are left out of JSON. They start
      /// at zero for every new item.
      /// </summary>
      int _needsCompleteCA = 0;
      float _multiTeethExactMassUsage = 0;
      /// <summary>
      /// Both open-boundary members are marked JsonProperty and are persisted together with the
      /// other detection results.
      /// </summary>
      [JsonProperty] public readonly Property<bool> HasOpenBoundaries;
      [JsonProperty] public readonly PropertyA<int> OpenBoundariesEx;

}
