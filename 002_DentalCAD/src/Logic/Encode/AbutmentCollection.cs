/*
 * Keeps one shared, JSON-serializable record of the abutments being encoded: per-tool-number
 * abutment data, marker models and their transforms, a sorted list of marker items, the two jaw
 * scan files, jaw zero-position matrices and the chosen export CAD. Marker data is loaded from the
 * encode library by LoadMarkerAsync and combined with matrices from SetAbutmentMatrixAsync; that
 * call also raises MarkerChanged and, once a marker already exists, writes the combined matrix
 * into the abutment data. Jaw files are stored as path strings and turned back into file objects
 * after deserialization. GenerateProjectFileAsync turns the collected abutments into a project
 * file with tooth treatments. Serialize/DeserializeAsync snapshot and restore the whole singleton
 * for history.
 */
namespace Dental.CAD.Logic.Encode;

using Microsoft.UI.Xaml;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Dental.CAD.History;
using Dental.CAD.LibraryReaders;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.CAD.Models.Encode;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.History;
using Dental.Utils.Library;
using Dental.Utils.Library.ColorScheme;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLibPP.Core;
using Dental.VisLibPP;

using Newtonsoft.Json;
using static Dental.Utils.Resources;

/// <summary>
/// All necessary information for the abutments
/// </summary>
[SingletonAttribute]
[JsonObject(MemberSerialization.OptOut)]
public class AbutmentCollection
    : SerializedPropertyChangedBase, IHistoryProvider
{
    #region Constructor and Destructor

    private AbutmentCollection()
    {
        // The file properties are JsonIgnore, so their callbacks copy the file's Path into the
        // serialized _upperJawFilePath/_lowerJawFilePath; a null file stores a null path.
        this.UpperJawFile = new Property<LTSFile>(new PropertyCA<LTSFile>((enforce, code, self) => this._upperJawFilePath.Set(self.Value?.Path)));
        this.LowerJawFile = new Property<LTSFile>(new PropertyCA<LTSFile>((enforce, code, self) => this._lowerJawFilePath.Set(self.Value?.Path)));
        // The callback replaces Guid.Empty with SettingsStoreCAD.EncodeTargetCAD, so the reset in
        // BeforeDeserializingAsync falls back to the stored setting rather than leaving an empty
        // id.
        this.SelectedTargetCADGuid = new Property<Guid>(new PropertyCA<Guid>((value, self) => value == Guid.Empty ? SettingsStoreCAD.EncodeTargetCAD : value));
        // Computed from SelectedTargetCADGuid by looking the id up in the export CAD library; it
        // yields null when that library is not loaded or no entry has the id.
        this.SelectedTargetCAD = new UIPropertyC<ExportCAD>(
            this.UID(nameof(this.SelectedTargetCAD)),
            UIAutoCompute.Get<ExportCAD, Guid>(
                this.SelectedTargetCADGuid,
                guid => LibraryLoader.Current.ExportCADLibrary?.ExportCADList.FirstOrDefault(o => o.Id == guid)
            ));
        // Only these nine properties are passed to AttachProperties; SelectedTargetCAD is left out
        // and is derived from SelectedTargetCADGuid instead.
        this.AttachProperties(this.IsConversionInfoStored, this.IsGeneratedProjectFile, this._upperJawFilePath, this._lowerJawFilePath, this.UpperJawFile, this.LowerJawFile, this.SelectedTargetCADGuid, this.UpperM, this.LowerM);
    }

    #endregion

    #region Public Methods and Operators

    /// <inheritdoc />
    public override async Task BeforeDeserializingAsync(bool flag)
    {
        // Every property and collection is reset here so that values read from the incoming
        // content do not mix with the state from before.
        await base.BeforeDeserializingAsync(flag);

        // The file hast to be erased to check whether a file exist or not
        this.UpperJawFile.Set(null);
        this.LowerJawFile.Set(null);
        this.IsConversionInfoStored.Set(false);
        this.IsGeneratedProjectFile.Set(false);
        this.SelectedTargetCADGuid.Set(Guid.Empty);
        this.UpperM.Set(Matrix4x4.Identity);
        this.LowerM.Set(Matrix4x4.Identity);

        // The readonly collections cannot be replaced, so they are emptied in place before they
        // are filled again.
        this._markers.Clear();
        this._abutments.Clear();
        this._toolMarkers.Clear();
        this.ToolToothList.Clear();
    }

    /// <inheritdoc />
    public override async Task AfterDeserializingAsync()
    {
        await base.AfterDeserializingAsync();
        // Rebuilds the file objects from the deserialized paths; an empty or null path gives a
        // null file without a lookup.
        this.UpperJawFile.Set(string.IsNullOrEmpty(this._upperJawFilePath.Value) ? null : await LTSFile.TryGetFileFromPathAsync(this._upperJawFilePath.Value));
        this.LowerJawFile.Set(string.IsNullOrEmpty(this._lowerJawFilePath.Value) ? null : await LTSFile.TryGetFileFromPathAsync(this._lowerJawFilePath.Value));
    }
    #endregion

    #region Static Fields and Constants

    /// <summary>
    /// Reading Nested.SingletonInstance runs Nested's static constructor once, so the single
    /// instance is created on first access to Instance and never again.
    /// </summary>
    public static AbutmentCollection Instance => Nested.SingletonInstance;

    #endregion

    #region Methods

    /// <inheritdoc />
    public string ID()
    {
        // The same tag is the key under which the static Serialize stores this object's JSON.
        return TagPrintStudioCoreData;
    }

    /// <inheritdoc />
    public Task CleanUpAsync()
    {
        return this.ResetAllPropertiesAsync();
    }

    /// <inheritdoc />
    public void RewriteFuture()
    {
    }
    #endregion

    #region Nested Types

    private class Nested
    {
        #region Static Fields and Constants
        static Nested()
            => SingletonInstance = new AbutmentCollection();
        internal static readonly AbutmentCollection SingletonInstance;
        #endregion
    }

    #endregion

    #region Fields

    /// <summary>
    /// Key used both as this provider's ID and as the entry name in the history dictionary.
    /// </summary>
    public const string TagPrintStudioCoreData = "AbutmentCollectionData";

    /// <summary>
    /// Abutment data keyed by tool number; the Add/Set methods create entries on demand, except
    /// SetPlatformSwitched and SetExocadSpecificParams, which need an existing entry.
    /// </summary>
    [JsonProperty]
    private readonly Dictionary<int, AbutmentInformation> _abutments = new();

    /// <summary>
    /// Marker models keyed by tool number; they hold the axis, abutment and mesh transforms that
    /// GetTransformation multiplies.
    /// </summary>
    [JsonProperty]
    private readonly Dictionary<int, MarkerModel> _toolMarkers = new();

    /// <summary>
    /// Marker items kept ordered by MarkerData.ID by OnMarkerChangedAsync.
    /// </summary>
    [JsonProperty]
    private readonly CompatibleCollection<MarkerItem> _markers = new();

    [JsonProperty]
    public readonly Dictionary<int, ToothListElement> ToolToothList = new();

    [JsonProperty]
    public readonly Property<bool> IsConversionInfoStored = new();

    [JsonProperty]
    public readonly Property<bool> IsGeneratedProjectFile = new();

    [JsonProperty]
    private readonly Property<string> _upperJawFilePath = new();

    [JsonProperty]
    private readonly Property<string> _lowerJawFilePath = new();

    [JsonIgnore]
    public readonly Property<LTSFile> UpperJawFile;

    [JsonIgnore]
    public readonly Property<LTSFile> LowerJawFile;

    [JsonIgnore]
    public readonly UIPropertyC<ExportCAD> SelectedTargetCAD;

    /// <summary>
    /// Serialized in place of SelectedTargetCAD, which is rebuilt from it.
    /// </summary>
    [JsonProperty]
    public readonly Property<Guid> SelectedTargetCADGuid;

    /// <summary>
    /// Uses to convert upper jaw to zero position
    /// </summary>
    [JsonProperty]
    public readonly Property<Matrix4x4> UpperM = new(Matrix4x4.Identity);

    /// <summary>
    /// Uses to convert lower jaw to zero position
    /// </summary>
    [JsonProperty]
    public readonly Property<Matrix4x4> LowerM = new(Matrix4x4.Identity);

    /// <summary>
    /// Raised by SetAbutmentMatrixAsync after the internal marker item list has been updated.
    /// </summary>
    [JsonIgnore]
    public readonly AsyncEventHandler<MarkerModel> MarkerChanged = new();

    #endregion
    internal void AddMatrixToAbutmentData(int id, Matrix4x4 transform)
    {
        AbutmentInformation a = new AbutmentInformation();
        // An existing entry is kept, so only Transformation changes and the other stored abutment
        // fields survive.
        if (!this._abutments.ContainsKey(id))
        {
            this._abutments.Add(id, a);
        }

        this._abutments[id].Transformation = transform;
    }

    /// <summary>
    ///     Adds <see cref="AbutmentInformation"/> to data of <see cref="AbutmentCollection"/>
    /// </summary>
    /// <param name="id">tool Number</param>
    /// <param name="implantDiameter">Implant-Diameter for new DataElement</param>
    /// <param name="height">Implant-Height for new DataElement</param>
    /// <param name="code">Implant-Code for new DataElement</param>
    /// <param name="zalnotorLibrary">Implant-Positions-Coordinate-File for new DataElement</param>
    internal void AddAbutmentInfoToData(int id, int implantDiameter, int height, byte code, string zalnotorLibrary)
    {
        // Creates the entry if needed, then overwrites just these four fields; component, article
        // number and library-specific values already stored are left as they are.
        if (!this._abutments.ContainsKey(id))
        {
            this._abutments.Add(id, new AbutmentInformation());
        }

        this._abutments[id].ImplantDiameter = implantDiameter;
        this._abutments[id].Height = height;
        this._abutments[id].Code = code;
        this._abutments[id].ZalnotorLibrary = zalnotorLibrary;
    }

    internal void SetComponentAndArticleNr(int id, string component, string articleNumber)
    {
        if (!this._abutments.ContainsKey(id))
        {
            this._abutments.Add(id, new AbutmentInformation());
        }

        this._abutments[id].Component = component;
        this._abutments[id].ArticleNumber = articleNumber;
    }

    internal bool SetPlatformSwitched(int id, int diameter)
    {
        // Unlike the Add methods, this never creates an entry; false tells the caller the tool
        // number is unknown.
        if (!this._abutments.ContainsKey(id))
        {
            return false;
        }

        // Marks the abutment as platform switched and replaces the stored implant diameter with
        // the given one.
        this._abutments[id].PlatformSwitched = true;
        this._abutments[id].ImplantDiameter = diameter;
        return true;
    }

    internal bool SetExocadSpecificParams(int id, string libraryName, string typeConfigKW, string materialShortName, string subtypeConfigKW)
    {
        // Needs an existing entry as well; returns false and changes nothing when the id is
        // missing.
        if (!this._abutments.ContainsKey(id))
        {
            return false;
        }

        this._abutments[id].LibraryName = libraryName;
        this._abutments[id].TypeConfigKW = typeConfigKW;
        this._abutments[id].MaterialShortName = materialShortName;
        this._abutments[id].SubtypeConfigKW = subtypeConfigKW;
        return true;
    }

    /// <summary>
    /// Check whether at least one abutment belongs to the given jaw.
    /// </summary>
    /// <param name="jaw">lower or upper jaw</param>
    /// <returns>true if an abutment belongs to the jaw and false otherwise</returns>
    internal bool CheckPayment(eDentalObject jaw)
    {
        foreach (KeyValuePair<int, AbutmentInformation> abutment in this._abutments)
        {
            // Tool numbers above 28 map to one library handle constant and all others to the
            // second; the jaw matches when its handle value equals that constant.
            // EnumerateAbutments uses the same split.
            long libraryHandle = abutment.Key > 28 ? 0x04000420_00010000 : 0x04000410_00010000;
            if (libraryHandle == (long)jaw)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds a new <see cref="AbutmentInformation"/> to the collection of <see cref="_abutments"/>
    /// </summary>
    /// <param name="id">Tool number of the new item.</param>
    internal void AddMarkerHandle(int id)
    {
        AbutmentInformation a = new AbutmentInformation();
        // Only fills a missing slot; an existing AbutmentInformation is never replaced.
        if (!this._abutments.ContainsKey(id))
        {
            this._abutments.Add(id, a);
        }
    }

    /// <summary>
    /// Returns null when no marker item has the given handle.
    /// </summary>
    public MarkerItem GetMarkerItem(eDentalObject o)
        => this._markers.FirstOrDefault(m => m.Handle == o);

    public async Task<LTSFolder> GetProjectFolder()
    {
        var lowerJawFolder = this.LowerJawFile.Value is not null ? await this.LowerJawFile.Value.GetParentAsync() : null;
        var upperJawFolder = this.UpperJawFile.Value is not null ? await this.UpperJawFile.Value.GetParentAsync() : null;

        // The lower jaw's folder wins when both files are set; the upper one is used only if there
        // is no lower file, and null results when neither file is set.
        return lowerJawFolder ?? upperJawFolder;
    }

    public int GetAbutmentsCountLowerJaw()
    {
        // Counts tool numbers from 31 up; for keys {11, 21, 36} this gives 1.
        return this._abutments
            .Count(a => a.Key >= 31);
    }

    public int GetAbutmentsCountUpperJaw()
    {
        // Counts tool numbers 1 to 30; for keys {11, 21, 36} this gives 2, and keys of 0 or less
        // fall into neither count.
        return this._abutments
            .Count(a => a.Key < 31 && a.Key > 0);
    }
    /// <summary>
    /// Fetch ToolNumber of <see cref="MarkerModel"/> by dental object handle.
    /// </summary>
    /// <param name="markerHandle">unique component ID, a dental object hanle.</param>
    /// <returns>tool number</returns>
    public int GetAbutmentID(eDentalObject markerHandle)
    {
        // Only abutments that also have a marker model are checked; markers without an abutment
        // entry are never found, and -1 means no match.
        foreach (KeyValuePair<int, AbutmentInformation> abutment in this._abutments)
        {
            // Get the marker model of this abutment from the dictionary 
            if (!this._toolMarkers.TryGetValue(abutment.Key, out var markerModel))
                continue;

            if (markerModel.CustomMarkerDentalObjectHandle == markerHandle)
            {
                return abutment.Key;
            }
        }
        return -1;
    }


    public MarkerModel GetMarker(int tn)
    {
        // Null when no marker model has been stored for the tool number.
        return this._toolMarkers.TryGetValue(tn, out var marker) ? marker : null;
    }

    public int Count()
    {
        // Counts abutment entries, including ones that have no marker model.
        return this._abutments.Count;
    }

    /// <summary>
    /// Fetch the crown transformation
    /// </summary>
    /// <param name="id"></param>
    /// <param name="forVisualization">with mesh transformation for visualization</param>
    /// <returns></returns>
    public Matrix4x4 GetTransformation(int id, bool forVisualization = true)
    {
        if (this._toolMarkers.ContainsKey(id))
        {
            MarkerModel marker = this._toolMarkers[id];
            // With System.Numerics row vectors, a point is moved by the axis transform first, then
            // the abutment transform, then the mesh transform; forVisualization = false swaps the
            // mesh part for identity.
            return marker.AxisTransform * marker.AbutmentTransform * (forVisualization ? marker.MeshTransform : Matrix4x4.Identity);
        }

        // A missing marker is only logged, and identity is returned so callers still get a usable
        // matrix.
        RunningLog.Instance.WriteLine("{0}.{1} *** Tooth {2} has not transformation information", nameof(AbutmentCollection), nameof(this.GetTransformation), id);
        return Matrix4x4.Identity;
    }

    /// <summary>
    /// Adds or updates the marker of a tooth in the collection of <see cref="_toolMarkers"/>.
    /// </summary>
    /// <param name="toothID">Tool number of the new item.</param>
    /// <param name="implantDiameter">Implants diameter of the new item.</param>
    /// <param name="implantHeight">Implants height of the new item.</param>
    /// <param name="implantCode">Implants code of the new item.</param>
    /// <param name="zalnotorLibrary">Link to the implant library file of the new item.</param>
    public async Task LoadMarkerAsync(int toothID,
                                      int implantDiameter,
                                      int implantHeight,
                                      byte implantCode,
                                      string zalnotorLibrary,
                                      string ScanBodyFor3ShapeExport,
                                      eDentalObject dentalObject)
    {
        // The abutment data is written before any library lookup, so it is stored even if loading
        // the marker files fails afterwards.
        this.AddAbutmentInfoToData(toothID, implantDiameter, implantHeight, implantCode, zalnotorLibrary);

        // Returns null for an empty zalnotorLibrary, and the Name below is then left null.
        // GetEncodeSubFolder is also called without an empty check.
        var fileMarkerSTL = await GenerateMarkerPathFromXMLString(zalnotorLibrary);
        
        // The library string is expected to have the form "subfolder:file"; the subfolder part
        // selects the folder whose marker library supplies the axis data.
        var subfolder = await AbutmentCollection.GetEncodeSubFolder(zalnotorLibrary);

        var markersLib = await MarkersLib.LoadAsync(subfolder.Path);
        var marker = markersLib.GetMarkerInfo();

        MarkerModel newMarker = new(toothID);

        // An existing model is reused so that the abutment and mesh transforms set by
        // SetAbutmentMatrixAsync are kept while the library fields are refreshed.
        if (this._toolMarkers.ContainsKey(toothID))
        {
            newMarker = this._toolMarkers[toothID];
        }

        newMarker.AxisAsymmetric = marker.AxisAsymmetric;
        newMarker.AxisTransform = marker.AxisTransform;
        newMarker.Name = fileMarkerSTL is null ? null : Dental.Utils.Core.IO.Legacy.GetFileNameWithoutExtension(fileMarkerSTL.Name);
        newMarker.ScanBodyFor3ShapeExport = ScanBodyFor3ShapeExport;
        newMarker.ZalnotorLibrary = zalnotorLibrary;
        newMarker.DentalObject = dentalObject;

        // The indexer adds or replaces, so a new model and an updated one are both stored under
        // toothID.
        this._toolMarkers[toothID] = newMarker;
    }

    public async Task LoadMarkerAsync(MarkerModel marker)
    {
        var library = marker.ZalnotorLibrary;
        // A marker with no library reference is ignored: no file lookup and no abutment entry.
        if (string.IsNullOrEmpty(library))
            return;

        var markerPath = await GenerateMarkerPathFromXMLString(library);

        // An abutment entry is created only when Tools.LoadMarker returns a non-null result for
        // the found file.
        if ((await Tools.LoadMarker(markerPath, marker)) is not null)
        {
            this.AddMarkerHandle(marker.ID);
        }
    }
    public static async Task<LTSFile> GenerateMarkerPathFromXMLString(string filterStringForSubFolderAndMarkerFile)
    {
        // without definition no processing could be done
        if (string.IsNullOrEmpty(filterStringForSubFolderAndMarkerFile))
            return null;

        // ok, we have a definition
        var encodeSubFolder = await GetEncodeSubFolder(filterStringForSubFolderAndMarkerFile);

        // files are relative to the encode folder
        string[] searchStrings;
        // Both parts have their spaces removed; "Brand X : Marker 4" gives the folder filter
        // "BrandX" and the file filter "Marker4". A string without ':' makes searchStrings[1]
        // throw, and text after a second ':' is ignored.
        searchStrings = filterStringForSubFolderAndMarkerFile.Split(':');
        var markerFileNameFilter = searchStrings[1].Trim();
        markerFileNameFilter = markerFileNameFilter.Replace(" ", "");

        var files = await encodeSubFolder.GetFilesAsync(markerFileNameFilter);
        // Several matching files can exist; the first one returned is used, and null means none
        // matched.
        return files.FirstOrDefault();
    }
    public static async Task<LTSFolder> GetEncodeSubFolder(string filterStringForSubFolderAndMarkerFile)
    {
        // Folder lookups are relative to the abutments library path.
        var encodeLibFolder = await AbutmentsLib.GetLibraryPathAsync();

        string[] searchStrings;
        searchStrings = filterStringForSubFolderAndMarkerFile.Split(':');
        var markerSubFolderFilter = searchStrings[0].Trim();
        markerSubFolderFilter = markerSubFolderFilter.Replace(" ", "");

        var folders = await encodeLibFolder.GetFoldersAsync(markerSubFolderFilter);
        // First() throws InvalidOperationException when no subfolder matches the filter; callers
        // receive that exception.
        return folders.First();
    }

    public async Task SetAbutmentMatrixAsync(int tooth, Matrix4x4 abutmentM, Matrix4x4 meshM)
    {
        bool isMarkerDataComplete = false;
        MarkerModel newMarker = new(tooth);

        // A marker that already exists counts as complete, so its axis transform is available for
        // the combined matrix below.
        if (this._toolMarkers.ContainsKey(tooth))
        {
            newMarker = this._toolMarkers[tooth];
            isMarkerDataComplete = true;
        }

        newMarker.AbutmentTransform = abutmentM;
        newMarker.MeshTransform = meshM;
        this._toolMarkers[tooth] = newMarker;

        // The internal marker item list is updated before outside subscribers of MarkerChanged are
        // called.
        await this.OnMarkerChangedAsync(newMarker);
        await this.MarkerChanged.InvokeAsync(newMarker);

        if (isMarkerDataComplete)
        {
            // Axis times abutment transform, without the mesh part, is what gets stored in the
            // abutment data; this matches GetTransformation with forVisualization = false.
            abutmentM = newMarker.AxisTransform * newMarker.AbutmentTransform;
            AddMatrixToAbutmentData(tooth, abutmentM);
        }
    }

    /// <summary>
    /// Handler, is called when a DataMarker changed. A new DataItem is generated and added to the MarkerItems Collection.
    /// </summary>
    /// <param name="changedMarker"> the marker data which is changed.</param>
    private async Task OnMarkerChangedAsync(MarkerModel changedMarker)
    {
        // Markers that already have a custom dental object handle are left out of the marker item
        // list.
        if (!changedMarker.CustomMarkerDentalObjectHandle.IsNull())
        {
            return;
        }

        await this.LoadMarkerAsync(changedMarker);

        MarkerItem newMarkerItem = new MarkerItem(changedMarker);
        // Whether an item is already present depends on MarkerItem's own equality; a new item is
        // added and the list is then rebuilt sorted by ID, so adding 21 to [11, 36] gives [11, 21,
        // 36].
        if (!this._markers.Contains(newMarkerItem))
        {
            this._markers.Add(newMarkerItem);

            var newOrder = this._markers.OrderBy(p => p.MarkerData.ID).ToList();
            this._markers.Clear();
            this._markers.AddRange(newOrder);
        }
    }
    /// <summary>
    ///     generate project file to preselect project information for the next CAD application
    /// </summary>
    public async Task<ProjectFile> GenerateProjectFileAsync(LTSFolder projectFolder)
    {
        // create a new project file with default settings
        ProjectFile geneatedProjectFile = new();
        // A null worktype is tolerated here: the definition id becomes Guid.Empty and all
        // treatment steps below are skipped.
        var worktypeConfiguration = WorktypeConfigDataService.GetDefaultCADWorktype(AppModeProperty.Value);
        var calculatedProjectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);

        geneatedProjectFile.LazyFolder.Set(projectFolder);
        geneatedProjectFile.Name.Set(calculatedProjectName);
        // The internal name is the Created timestamp, or the current time if Created is null,
        // formatted to the second.
        geneatedProjectFile.InternalProjectName.Set(geneatedProjectFile.Created.Value?.ToString("yyyy-MM-dd-HHmmss") ?? DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
        geneatedProjectFile.WorkTypeDefinition.Set(worktypeConfiguration?.Id.Value ?? Guid.Empty);

        // Get the default one, if not exist the first of list
        var shade = LibraryLoader.Current.ColorSchemeLibrary.ColorSchemes.FirstOrDefault(o => o.IsDefault) ?? LibraryLoader.Current.ColorSchemeLibrary.ColorSchemes.FirstOrDefault();
        // With no colour schemes at all, both the scheme and the tooth colour are set to null.
        geneatedProjectFile.ColorScheme.Set(shade?.ShortName);
        geneatedProjectFile.ToothColor.Set(shade?.Colors.FirstOrDefault()?.ShortName);

        // optional antagonist type
        var arch = worktypeConfiguration?.Configuration.Value.GetTreatmentParameters().FirstOrDefault(o => o.ShortName.Equals("antagonisttype", StringComparison.OrdinalIgnoreCase));
        if (arch is not null)
        {
            var antagonistType = arch.DefaultValueObject?.ShortName ?? arch.Values.FirstOrDefault()?.ShortName;
            geneatedProjectFile.AntagonistType.Value = antagonistType;
            // Only the articulator antagonist type also needs a jaw motion value, taken from the
            // MovementMarkerScan parameter's default or else its first value.
            if (string.Equals(antagonistType, "ArticulatorPforzheim", StringComparison.OrdinalIgnoreCase))
            {
                var motionType = worktypeConfiguration?.Configuration.Value.GetTreatmentParameters().FirstOrDefault(o => o.ShortName.Equals("MovementMarkerScan", StringComparison.OrdinalIgnoreCase));
                if (motionType is not null)
                {
                    var movementMarkerScan = motionType.DefaultValueObject?.ShortName ?? motionType.Values.FirstOrDefault()?.ShortName;
                    geneatedProjectFile.JawMotion.Value = movementMarkerScan;
                }
            }
        }

        // optional abutment tooth treatments
        if (worktypeConfiguration is not null)
        {
            // Iterates the singleton, which is this same object since the constructor is private.
            foreach (var abutment in AbutmentCollection.Instance.EnumerateAbutments())
            {
                var info = abutment.Item1;
                if (info is null) continue;

                // Get the treatments for the abutment and coping with corresponding material
                Treatment abutmentTreatment = Treatment.CreateTreatment(worktypeConfiguration, "CustomAbutment", info.MaterialShortName);
                Treatment copingTreatment = Treatment.CreateTreatment(worktypeConfiguration, "Coping", info.MaterialShortName);

                // A tooth is added only when both the custom abutment and the coping treatment
                // exist for the abutment's material; otherwise that tool number is skipped.
                if (abutmentTreatment is null || copingTreatment is null)
                {
                    continue;
                }

                Tooth t = new Tooth()
                {
                    Number = abutment.Item3
                };

                t.AddTreatment(abutmentTreatment);
                t.AddTreatment(copingTreatment);

                // add the treatments and the material at once per tooth
                await geneatedProjectFile.ApplyToothAsync(t);
            }
        }

        return geneatedProjectFile;
    }

    internal IEnumerable<Tuple<AbutmentInformation, eDentalObject, int>> EnumerateAbutments()
    {
        foreach (int key in this._abutments.Keys)
        {
            // Same above-28 split as CheckPayment; the tuple carries the abutment data, that
            // handle and the tool number.
            long libraryHandle = key > 28 ? 0x04000420_00010000 : 0x04000410_00010000;
            yield return new(this._abutments[key], (eDentalObject)libraryHandle, key);
        }
    }

    #region Implement IHistoryProvider

    public static void Serialize(ref Dictionary<string, object> dict)
    {
        // Because dict is passed by ref, a null dictionary is replaced and the caller gets the new
        // one back.
        dict ??= new();
        dict.AddOrReplaceNoCase(TagPrintStudioCoreData, JsonConvert.SerializeObject(AbutmentCollection.Instance));
    }

    public static async Task DeserializeAsync(RestoreToolStateMessage e)
    {
        e.ParseSafely(TagPrintStudioCoreData, out string data);
        // A missing entry becomes an empty string, which is then passed on to PopulateAsync.
        data ??= string.Empty;

        await AbutmentCollection.Instance.DeserializeAsync(data);
    }

    public string Serialize()
    {
        return JsonConvert.SerializeObject(AbutmentCollection.Instance);
    }

    public async Task DeserializeAsync(string content)
    {
        // Populates the existing singleton instead of creating a new object, so
        // BeforeDeserializingAsync and AfterDeserializingAsync apply.
        await AbutmentCollection.Instance.PopulateAsync(content);
    }

    #endregion Implement IHistoryProvider
}
