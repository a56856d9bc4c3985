/*
 * Holds a whole work-type configuration and persists it as JSON: work type groups, work types,
 * materials, CAM types, attributes, field definitions, and the link rows that attach field
 * defaults to work types and to work-type/material pairs. Callers read through getters that mostly
 * hand out copies. They write through Add, Change and Remove methods that copy the incoming object
 * into the stored collections, matched by Id, and then schedule a save. Every save of the
 * configuration goes through one cached LazyAsyncEvent into Serialize, which holds a static
 * semaphore shared with WriteMergeFile, stamps Id and editor version, rotates Id when the content
 * hash changes, and writes to File. LoadFromFileAsync sets File, so an instance built any other
 * way writes nothing until File is assigned; further sections translate, validate, export, trim
 * and split the data.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.JSONUtils;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.WorkTypes.ExternalResources;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx.Synchronous;
using System.Text;
using System.Xml.Linq;

namespace Dental.Utils.WorkTypes.Json;

/// <summary>
/// Instances come from callers and from Json.NET, both on load and on the serialize/deserialize
/// round trips in the split methods; the static members are shared by all of them.
/// </summary>
public class Configuration : PropertyChangedBase
{
    /// <summary>
    /// Stamped into MinimumWorkTypeEditorVersion on every save, so each written file carries this
    /// value whatever was loaded.
    /// </summary>
    public static readonly DateTime
        LAST_BUILD_DATE = new(2018, 1, 24);

    #region fields

    /// <summary>
    /// A single static semaphore with one slot, shared by every Configuration instance. Serialize
    /// and WriteMergeFile both wait on it, so no two saves or merge writes of any configuration run
    /// at the same time. Both release it in a finally block.
    /// </summary>
    [JsonIgnore]
    private static readonly SemaphoreSlim
        _SaveLock = new(1, 1);

    /// <summary>
    /// Name of the asset read by GetSchemaDefinition.
    /// </summary>
    private static readonly string
        JSON_SCHEMA_FILENAME = "schema.json";

    /// <summary>
    /// Process-wide cache of the schema text. It stays empty until a non-empty file is read, so an
    /// empty or missing asset is looked up again on the next call.
    /// </summary>
    private static string
        JSON_SCHEMA = string.Empty;

    /// <summary>
    /// Static slot behind SetCurrent and GetCurrent; it holds whatever was last set, null included,
    /// with no locking.
    /// </summary>
    private static Configuration
        _current = null;

    /// <summary>
    /// Starts as Guid.Empty. Serialize assigns a fresh Guid on the first save that has a File, and
    /// may replace it later when the content hash changes.
    /// </summary>
    private Guid _id = Guid.Empty;

    /// <summary>
    /// The JsonProperty Order values fix the key order of the written JSON, with Id first. A stable
    /// order keeps the serialized text, and so the hash compared in Serialize, the same between
    /// saves of unchanged data.
    /// </summary>
    [JsonProperty(Order = 2)]
    public readonly UIPropertyC<string>
        DisplayName;

    [JsonProperty(Order = 3)]
    public readonly UIPropertyC<string>
        ShortName;

    private bool _isHidden;

    private long _minimumWorkTypeEditorVersion;

    /// <summary>
    /// Backing value for Hash. It is never written to JSON. While it is null, Serialize skips the
    /// hash comparison and never rotates Id.
    /// </summary>
    private string _hash;

    [JsonProperty(Order = 6)]
    public readonly CompatibleSynchronizedCollection<CamType>
        CamTypes = new();

    [JsonProperty(Order = 7)]
    public readonly CompatibleSynchronizedCollection<GroupAttribute>
        GroupAttributes = new();

    [JsonProperty(Order = 8)]
    public readonly CompatibleSynchronizedCollection<MaterialAbutmentType>
        MatrialAbutmentTypes = new();

    [JsonProperty(Order = 9)]
    public readonly CompatibleSynchronizedCollection<MaterialProperty>
        MaterialProperties = new();

    [JsonProperty(Order = 10)]
    public readonly CompatibleSynchronizedCollection<Material>
        Materials = new();

    private Fields _fields = new();

    [JsonProperty(Order = 12)]
    public readonly CompatibleSynchronizedCollection<TreatmentParameter>
        TreatmentParameters = new();

    [JsonProperty(Order = 13)]
    public readonly CompatibleSynchronizedCollection<WorkTypeGroup>
        WorkTypeGroups = new();

    [JsonProperty(Order = 14)]
    public readonly CompatibleSynchronizedCollection<WorkType>
        WorkTypes = new();

    /// <summary>
    /// The work-type field collections hold one row per work type and field definition, keyed by
    /// WorkTypeId and FieldId, carrying that work type's default for the field. The Update*Link
    /// methods create and update these rows, RemoveWorkType deletes them with their work type, and
    /// CopyWorkType duplicates them.
    /// </summary>
    [JsonProperty(Order = 15)]
    public readonly CompatibleSynchronizedCollection<BooleanWorkTypeField>
        BooleanWorkTypeFields = new();

    [JsonProperty(Order = 16)]
    public readonly CompatibleSynchronizedCollection<TextWorkTypeField>
        TextWorkTypeFields = new();

    [JsonProperty(Order = 17)]
    public readonly CompatibleSynchronizedCollection<NumericWorkTypeField>
        NumericWorkTypeFields = new();

    [JsonProperty(Order = 18)]
    public readonly CompatibleSynchronizedCollection<NumericEnumerativeWorkTypeField>
        NumericEnumerativeWorkTypeFields = new();

    [JsonProperty(Order = 19)]
    public readonly CompatibleSynchronizedCollection<ProfileWorkTypeField>
        ProfileWorkTypeFields = new();

    /// <summary>
    /// The material field collections hold one row per work type/material link and field. They are
    /// keyed by WorkTypeMaterialId rather than by material, so a material's defaults can differ per
    /// work type, and each row is reachable only through an existing WorkTypeMaterials entry.
    /// </summary>
    [JsonProperty(Order = 20)]
    public readonly CompatibleSynchronizedCollection<BooleanWorkTypeMaterialField>
        BooleanWorkTypeMaterialFields = new();

    [JsonProperty(Order = 21)]
    public readonly CompatibleSynchronizedCollection<TextWorkTypeMaterialField>
        TextWorkTypeMaterialFields = new();

    [JsonProperty(Order = 22)]
    public readonly CompatibleSynchronizedCollection<NumericWorkTypeMaterialField>
        NumericWorkTypeMaterialFields = new();

    [JsonProperty(Order = 23)]
    public readonly CompatibleSynchronizedCollection<NumericEnumerativeWorkTypeMaterialField>
        NumericEnumerativeWorkTypeMaterialFields = new();

    [JsonProperty(Order = 24)]
    public readonly CompatibleSynchronizedCollection<ProfileWorkTypeMaterialField>
        ProfileWorkTypeMaterialFields = new();

    /// <summary>
    /// Join rows between a work type and a material (WorkTypeId, MaterialId). Removing a work type
    /// or a material deletes its rows here and every material field row hanging off them. Trim uses
    /// these rows to decide what is still in use.
    /// </summary>
    [JsonProperty(Order = 25)]
    public readonly CompatibleSynchronizedCollection<WorkTypeMaterial>
        WorkTypeMaterials = new();

    private Sortings _sortings = new();

    /// <summary>
    /// Created on first use by GetLazySaveEvent and kept for the life of the instance.
    /// </summary>
    [JsonIgnore] private LazyAsyncEvent
        _saveEvent;

    #endregion

    #region properties

    /// <summary>
    /// Id is written first in the JSON, so a rotated Id changes the written text; Serialize relies
    /// on this when it re-serializes after assigning a new one.
    /// </summary>
    [JsonProperty(Order = 1)]
    public Guid Id
    {
        get => _id;
        set => _ = Set(ref _id, value);
    }

    [JsonProperty(Order = 4)]
    public bool IsHidden
    {
        get => _isHidden;
        set => _ = Set(ref _isHidden, value);
    }

    /// <summary>
    /// Overwritten from LAST_BUILD_DATE on every save, so a value set by a caller only lasts until
    /// the next Serialize.
    /// </summary>
    [JsonProperty(Order = 5)]
    public long MinimumWorkTypeEditorVersion
    {
        get => _minimumWorkTypeEditorVersion;
        set => _ = Set(ref _minimumWorkTypeEditorVersion, value);
    }

    [JsonProperty(Order = 11)]
    public Fields Fields
    {
        get => _fields;
        // Null becomes an empty Fields, so the rest of the class can always dereference Fields.
        set => _fields = value ?? new Fields();
    }

    [JsonProperty(Order = 26)]
    public Sortings Sortings
    {
        get => _sortings;
        // Unlike Fields, null is stored as given; GetWorkTypeGroups and GetSortedWorkTypes both
        // need a non-null Sortings to read order numbers.
        set => _sortings = value;
    }

    /// <summary>
    /// Derived, not stored: computed from DisplayName and ShortName through
    /// WorktypeConfigDataService.ComputeFamilyName and excluded from JSON.
    /// </summary>
    [JsonIgnore]
    public readonly UIPropertyC<string>
        FamilyName;

    /// <summary>
    /// Not serialized, so it never affects the text it is compared with. LoadFromFileAsync does not
    /// set it, so until a caller assigns a hash, saves keep the current Id.
    /// </summary>
    [JsonIgnore]
    public string Hash
    {
        get => _hash;
        set => _ = Set(ref _hash, value);
    }

    /// <summary>
    /// Target of Serialize and the anchor for the parent folder the split methods write into. While
    /// it is null, saves write nothing and splitting has no folder to use.
    /// </summary>
    [JsonIgnore]
    public LTSFile File
    {
        get;
        set;
    }

    #endregion

    /// <summary>
    /// Json.NET uses this constructor, so every loaded or cloned instance gets its three
    /// UIPropertyC fields before the members from the JSON are filled in.
    /// </summary>
    [JsonConstructor]
    public Configuration()
    {
        DisplayName = new UIPropertyC<string>(UID("DisplayName"), new UIPropertyCA<string>(null, string.Empty, null, null), false);
        ShortName = new UIPropertyC<string>(UID("ShortName"), new UIPropertyCA<string>(null, string.Empty, null, null), false);
        // FamilyName is built last because its auto-compute source reads DisplayName and
        // ShortName, which must already exist.
        FamilyName = new UIPropertyC<string>(UID("FamilyName"), UIAutoCompute.Get(DisplayName, ShortName, WorktypeConfigDataService.ComputeFamilyName), false);
    }

    /// <summary>
    /// Creates the cached save event on the first call and returns that same event afterwards. The
    /// lambda captures formatting and keepGuid from the first call only, so later calls with other
    /// arguments reuse the original values. TriggerSerializeNoWait reaches it through
    /// NotifyStateChange and SerializeAsync through DirectExecuteAsync.
    /// </summary>
    private LazyAsyncEvent GetLazySaveEvent(Formatting formatting = Formatting.Indented, bool keepGuid = false)
    {
        _saveEvent ??= new LazyAsyncEvent(_ => Serialize(formatting, keepGuid)) { Delay = 1000 };
        return _saveEvent;
    }

    /// <summary>
    /// Writes the configuration to File under the static save lock. The steps run in order: ensure
    /// an Id, stamp the editor version, serialize, compare the hash, possibly rotate Id and
    /// serialize again, then pass the object to File.SerializeJsonDataAsync with the same settings.
    /// With File null the method only takes and releases the lock.
    /// </summary>
    private async Task Serialize(Formatting formatting = Formatting.Indented, bool keepGuid = false)
    {
        // Ignore makes Json.NET skip a property that would loop back to an object already being
        // written, instead of throwing; the split methods use Error instead.
        var localSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = formatting,
        };

        // Waits without a timeout, so a save queued behind a long write or an open warning dialog
        // waits for it to finish.
        await _SaveLock.WaitAsync();

        try
        {
            // File is read once into f, so the checks and the write below all target the same file
            // even if the property is reassigned meanwhile.
            var f = File;
            if (f != null)
            {
                // Gives a never-saved configuration an identity before its first write.
                if (Id == Guid.Empty)
                {
                    Id = Guid.NewGuid();
                }

                // ToFileTimeUtc turns the date into a long count of 100-nanosecond intervals,
                // which is the form the property stores.
                MinimumWorkTypeEditorVersion = LAST_BUILD_DATE.ToFileTimeUtc();
                try
                {
                    // This pass is used only to compute the content hash; the file content is
                    // produced afterwards by SerializeJsonDataAsync from the object itself.
                    var text = JsonConvert.SerializeObject(this, localSerializerSettings);
                    // The hash comparison only runs once a Hash has been assigned. With a null
                    // Hash the configuration is written as is and keeps its Id.
                    if (text != null && Hash != null)
                    {
                        // Hash of the UTF-8 bytes of the JSON text. Example: the last save stored
                        // H1, and after an edit the text hashes to H2. Unless keepGuid is set, a
                        // new Id is assigned, the text is serialized again with it, and its hash
                        // H3 becomes Hash. A following save without edits hashes to H3 again and
                        // leaves Id alone.
                        var hash = HashFunction.Hash(Encoding.UTF8.GetBytes(text));
                        if (!Hash.Equals(hash))
                        {
                            if (!keepGuid)
                                Id = Guid.NewGuid();
                            // Serializes again because Id is part of the text, so the stored hash
                            // must describe the text that contains the new Id.
                            text = JsonConvert.SerializeObject(this, localSerializerSettings);
                            hash = HashFunction.Hash(Encoding.UTF8.GetBytes(text));
                            Hash = hash;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while hashing is logged, and the save still proceeds with whatever
                    // Id is set.
                    RunningLog.Instance.LogException(ex);
                }

                // A failed write is reported in a warning dialog rather than thrown, so
                // SerializeAsync completes normally even when nothing was written.
                var r = await f.SerializeJsonDataAsync(this, localSerializerSettings);
                if (!r.Success)
                {
                    // The text comes from the ErrorSerializationFailed resource with the file's
                    // display name. The dialog is awaited while the save lock is still held, so
                    // other saves and merge writes wait until it is closed.
                    await MessageBox.ShowOkAsync(Resources.GetString("Warning"), string.Format(Resources.GetString("ErrorSerializationFailed", f.DisplayName), System.Array.Empty<object>()), new DialogID());
                }
            }
        }
        finally
        {
            // Released in finally, so an exception from the write or the dialog does not block
            // later saves and merge writes.
            _SaveLock.Release();
        }
    }

    /// <summary>
    /// Schedules a save on the shared event without waiting; most edit methods call this after
    /// changing the collections.
    /// </summary>
    public void TriggerSerializeNoWait()
    {
        GetLazySaveEvent().NotifyStateChange();
    }

    /// <summary>
    /// Runs the save directly and returns its task. Because of the caching in GetLazySaveEvent,
    /// formatting and keepGuid only take effect if this call is the one that creates the event.
    /// </summary>
    public Task SerializeAsync(Formatting formatting = Formatting.Indented, bool keepGuid = false)
    {
        return GetLazySaveEvent(formatting, keepGuid).DirectExecuteAsync();
    }

    /// <summary>
    /// Guard for the write API: any app mode other than WorkTypeEditor throws
    /// InvalidOperationException. Among the methods here, only the three WorkTypeGroup edit methods
    /// call it, and they do so before their try block, so the exception reaches the caller instead
    /// of becoming a ClientError result.
    /// </summary>
    public void CheckEditAllowed()
    {
        if (Resources.AppModeProperty.Value != EAppMode.WorkTypeEditor)
        {
            throw new InvalidOperationException("The calling program has no access to the write API of the worktype configuration");
        }
    }

    /// <summary>
    /// Collects translations by running a full save inside an interception scope; that save really
    /// writes to File when one is set. ett is read after the awaited save and before the using
    /// declaration disposes the scope at method end. The result maps an outer key to inner
    /// key/value pairs, and UploadTranslations treats the outer key as a language.
    /// </summary>
    public async Task<Dictionary<string, Dictionary<string, string>>> ExportTranslations(bool dirty = true)
    {
        using var fed = ExternalResourceHandler.InterceptTranslations(out var ett);
        await SerializeAsync();
        return ett.ExportTranslations(dirty);
    }

    /// <summary>
    /// Uploads every exported translation inside a cancelable dialog. Each outer key gets one
    /// TranslationDataService for worktype strings, with English as the other language, and each
    /// inner pair is sent with GetAsync. Cancellation is checked before each entry. It and any
    /// other exception are logged inside the callback, which returns true either way, so no error
    /// reaches the caller.
    /// </summary>
    public async Task UploadTranslations()
    {
        var uploadProgress = Resources.GetString("UploadingTranslationsProgress");
        _ = await Extensions.CancelableCommandDialogAsync<bool>(
            null,
            Resources.GetString("PleaseWait"),
            Resources.GetString("UploadingTranslations"),
            async (dialogFunction, ct) =>
            {
                try
                {
                    var translations = await ExportTranslations();

                    // Total entry count across languages, the second format argument of the
                    // progress text. Example: two languages with 3 and 2 entries give 5, and the
                    // format receives 1,5 up to 5,5.
                    var totalTranslations = translations.Values.Sum(x => x.Count);
                    var uploadedTranslations = 0;
                    foreach (var item in translations)
                    {
                        var translationsService = new TranslationDataService(
                            TranslationDataService.Types.StringsWorktype,
                            TranslationDataService.String2Lang(item.Key),
                            TranslationDataService.Languages.iso_en);

                        foreach (var innerItem in item.Value)
                        {
                            ct.ThrowIfCancellationRequested();
                            await translationsService.GetAsync(innerItem.Key, innerItem.Value, true);
                            // The dialog is fetched for each entry and may be null; the progress
                            // text is only updated when it exists.
                            var dialog = dialogFunction();

                            if (dialog != null)
                            {
                                // The update is posted to the UI thread and not awaited. The
                                // counter is incremented when that lambda runs on the UI thread,
                                // not at this point in the loop.
                                _ = AsyncTasks.RunInUI<object>(() => dialog.Content = string.Format(uploadProgress, ++uploadedTranslations, totalTranslations));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                }

                return true;
            });
    }

    #region WorkTypeGroups

    /// <summary>
    /// Returns copies of the groups, each bound to this configuration and given an OrderNr from
    /// Sortings by its ShortName, ordered by that number. The sequence is deferred, so each
    /// enumeration builds new copies and reads Sortings at that moment. Editing a copy does not
    /// change the stored group.
    /// </summary>
    public IEnumerable<WorkTypeGroup> GetWorkTypeGroups()
    {
        return WorkTypeGroups?
            .Select(x =>
            {
                return new WorkTypeGroup(x)
                {
                    Configuration = this,
                    OrderNr = Sortings.GetGroupOrderNr(x.ShortName)
                };
            })
            .OrderBy(x => x.OrderNr);
    }

    /// <summary>
    /// Stores a copy of newGroup, so later edits to the caller's object need ChangeWorkTypeGroup to
    /// take effect. Outside editor mode it throws; other failures are logged and returned as
    /// ClientError with the exception message.
    /// </summary>
    public PortalResult AddWorkTypeGroup(WorkTypeGroup newGroup)
    {
        var result = new PortalResult();
        CheckEditAllowed();

        try
        {
            WorkTypeGroups.Add(new WorkTypeGroup(newGroup));
            TriggerSerializeNoWait();
            result.ServerResult = EResult.Success;
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
            result.ServerResult = EResult.ClientError;
            result.Message = ex.Message;
        }
        return result;
    }

    /// <summary>
    /// Cascades: every work type of the group is removed through RemoveWorkType first, taking its
    /// links and field rows with it, and only then is the group removed by Id. Each RemoveWorkType
    /// call schedules its own save, and one more is scheduled at the end.
    /// </summary>
    public PortalResult RemoveWorkTypeGroup(WorkTypeGroup group)
    {
        var result = new PortalResult();
        CheckEditAllowed();

        try
        {
            // ToList snapshots the matches because RemoveWorkType removes from WorkTypes while the
            // loop runs.
            foreach (var item in WorkTypes.Where(x => x.Group == group.Id).ToList())
            {
                RemoveWorkType(item);
            }

            var grpInList = WorkTypeGroups.FirstOrDefault(x => x.Id == group.Id);
            if (grpInList != null)
            {
                WorkTypeGroups.Remove(grpInList);
            }

            TriggerSerializeNoWait();
            result.ServerResult = EResult.Success;
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
            result.ServerResult = EResult.ClientError;
            result.Message = ex.Message;
        }
        return result;
    }

    /// <summary>
    /// Copies the incoming group's data onto the stored group with the same Id. An unknown Id
    /// changes nothing and schedules no save, but the result still reports Success.
    /// </summary>
    public PortalResult ChangeWorkTypeGroup(WorkTypeGroup group)
    {
        var result = new PortalResult();
        CheckEditAllowed();

        try
        {
            var grpInList = WorkTypeGroups.FirstOrDefault(x => x.Id == group.Id);
            if (grpInList != null)
            {
                group.CopyTo(grpInList);
                TriggerSerializeNoWait();
            }
            result.ServerResult = EResult.Success;
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
            result.ServerResult = EResult.ClientError;
            result.Message = ex.Message;
        }
        return result;
    }

    #endregion

    #region workTypes

    /// <summary>
    /// Copies of the work types bound to this configuration, ordered by DisplayNameMUL. The
    /// sequence is deferred, so each enumeration creates fresh copies. Returns null only if
    /// WorkTypes itself is null.
    /// </summary>
    public IEnumerable<WorkType> GetWorkTypes()
    {
        return WorkTypes?.Select(x =>
        {
            return new WorkType(x) { Configuration = this };
        }).OrderBy(x => x.DisplayNameMUL);
    }

    /// <summary>
    /// Same copies as GetWorkTypes, ordered instead by the number Sortings gives for the pair of
    /// group short name and work type short name.
    /// </summary>
    public IEnumerable<WorkType> GetSortedWorkTypes()
    {
        return WorkTypes?
            .Select(x =>
            {
                return new WorkType(x)
                {
                    Configuration = this,
                    OrderNr = Sortings.GetWorkTypeOrderNr(x.GroupShortName, x.ShortName)
                };
            })
            .OrderBy(x => x.OrderNr);
    }

    /// <summary>
    /// Stores a copy filled by CopyTo, not the caller's object. Unlike the group methods there is
    /// no edit-mode check and no PortalResult, so exceptions propagate.
    /// </summary>
    public void AddWorkType(WorkType newWorkType)
    {
        var newWT = new WorkType();
        newWorkType.CopyTo(newWT);

        WorkTypes.Add(newWT);
        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Writes the incoming data onto the stored work type with the same Id; no match means no
    /// change and no save.
    /// </summary>
    public void ChangeWorkType(WorkType workType)
    {
        var wtInList = WorkTypes.FirstOrDefault(x => x.Id == workType.Id);
        if (wtInList != null)
        {
            workType.CopyTo(wtInList);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Deletes a work type with everything that depends on it: the material field rows of each of
    /// its links, its work-type field rows, the links themselves and finally the work type. The
    /// links are snapshotted and the field Ids collected before any removal, and one save is
    /// scheduled at the end. A work type that is not stored still has matching rows removed and
    /// still schedules a save.
    /// </summary>
    public void RemoveWorkType(WorkType workType)
    {
        var wtMaterialList = WorkTypeMaterials.Where(x => x.WorkTypeId == workType.Id).ToList();

        // Ids go into HashSets so each RemoveAll below tests membership in constant time instead
        // of rescanning a list for every row.
        var numericWorkTypeFieldsToRemove = new HashSet<Guid>(NumericWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).Select(x => x.Id));
        var numericEnumerativeWorkTypeFieldsToRemove = new HashSet<Guid>(NumericEnumerativeWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).Select(x => x.Id));
        var booleanWorkTypeFieldsToRemove = new HashSet<Guid>(BooleanWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).Select(x => x.Id));
        var textWorkTypeFieldsToRemove = new HashSet<Guid>(TextWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).Select(x => x.Id));
        var profileWorkTypeFieldsToRemove = new HashSet<Guid>(ProfileWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).Select(x => x.Id));

        // For each link, the material field rows of the five families that hang off it are
        // collected by WorkTypeMaterialId and removed.
        foreach (var wtMaterial in wtMaterialList)
        {
            var numericWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                NumericWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var numericEnumerativeWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                NumericEnumerativeWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var booleanWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                BooleanWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var textWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                TextWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var profileWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                ProfileWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            NumericWorkTypeMaterialFields.RemoveAll(x => numericWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            NumericEnumerativeWorkTypeMaterialFields.RemoveAll(x => numericEnumerativeWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            BooleanWorkTypeMaterialFields.RemoveAll(x => booleanWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            TextWorkTypeMaterialFields.RemoveAll(x => textWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            ProfileWorkTypeMaterialFields.RemoveAll(x => profileWorkTypeMaterialFieldsToRemove.Contains(x.Id));
        }

        // Runs the same per-link sweep again over the same snapshot. The collections are queried
        // anew, so it only matches rows that are still present.
        foreach (var wtMaterial in wtMaterialList)
        {
            var numericWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                NumericWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var numericEnumerativeWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                NumericEnumerativeWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var booleanWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                BooleanWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var textWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                TextWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var profileWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                ProfileWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            NumericWorkTypeMaterialFields.RemoveAll(x => numericWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            NumericEnumerativeWorkTypeMaterialFields.RemoveAll(x => numericEnumerativeWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            BooleanWorkTypeMaterialFields.RemoveAll(x => booleanWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            TextWorkTypeMaterialFields.RemoveAll(x => textWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            ProfileWorkTypeMaterialFields.RemoveAll(x => profileWorkTypeMaterialFieldsToRemove.Contains(x.Id));
        }

        // Work-type field rows are removed by the Ids collected at the start.
        NumericWorkTypeFields.RemoveAll(x => numericWorkTypeFieldsToRemove.Contains(x.Id));
        NumericEnumerativeWorkTypeFields.RemoveAll(x => numericEnumerativeWorkTypeFieldsToRemove.Contains(x.Id));
        BooleanWorkTypeFields.RemoveAll(x => booleanWorkTypeFieldsToRemove.Contains(x.Id));
        TextWorkTypeFields.RemoveAll(x => textWorkTypeFieldsToRemove.Contains(x.Id));
        ProfileWorkTypeFields.RemoveAll(x => profileWorkTypeFieldsToRemove.Contains(x.Id));

        // The snapshot's link Ids are removed in one pass.
        var wtMaterialIdsToRemove = new HashSet<Guid>(wtMaterialList.Select(x => x.Id));
        WorkTypeMaterials.RemoveAll(x => wtMaterialIdsToRemove.Contains(x.Id));

        var wtInList = WorkTypes.FirstOrDefault(x => x.Id == workType.Id);
        if (wtInList != null)
        {
            WorkTypes.Remove(wtInList);
        }

        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Duplicates a work type under a new Id in the same group, with ShortName prefixed copyOf_ and
    /// DisplayName prefixed Copy of; for example ShortName crown becomes copyOf_crown. Its material
    /// links, its work-type field rows and the material field rows of each link are duplicated too,
    /// each with a fresh Id and pointing at the copy. Nothing checks whether the new ShortName is
    /// taken, and one save is scheduled at the end.
    /// </summary>
    public void CopyWorkType(WorkType workType)
    {
        Guid newWorkTypeId = Guid.NewGuid();

        WorkType workTypeCopy = new WorkType(workType);
        workTypeCopy.Id = newWorkTypeId;
        workTypeCopy.ShortName = "copyOf_" + workType.ShortName;
        workTypeCopy.DisplayName = "Copy of " + workType.DisplayName;
        workTypeCopy.Group = workType.Group;


        // The copy is added before the dependent rows, all of which reference newWorkTypeId.
        WorkTypes.Add(workTypeCopy);

        // Each link is recreated with a new Id and the same MaterialId for the copy. The ToList
        // snapshot keeps these Add calls from changing the sequence being enumerated.
        foreach (WorkTypeMaterial wtMaterial in WorkTypeMaterials.Where(x => x.WorkTypeId == workType.Id).ToList())
        {
            WorkTypeMaterial wtMaterialCopy = new WorkTypeMaterial();
            wtMaterialCopy.Id = Guid.NewGuid();
            wtMaterialCopy.MaterialId = wtMaterial.MaterialId;
            wtMaterialCopy.WorkTypeId = newWorkTypeId;

            WorkTypeMaterials.Add(wtMaterialCopy);
        }

        // Work-type field rows of all five families are copied with their values, numeric rows
        // also with min, max and step, and re-pointed at the copy.
        foreach (NumericWorkTypeField nwtfield in NumericWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).ToList())
        {
            NumericWorkTypeField nwtfieldCopy = new NumericWorkTypeField
            {
                DefaultValue = nwtfield.DefaultValue,
                FieldId = nwtfield.FieldId,
                MaxValue = nwtfield.MaxValue,
                MinValue = nwtfield.MinValue,
                StepSize = nwtfield.StepSize,
                WorkTypeId = newWorkTypeId
            };
            // Setting Id after the initializer has the same effect as setting it inside: a new
            // Guid for each copied row.
            nwtfieldCopy.Id = Guid.NewGuid();

            NumericWorkTypeFields.Add(nwtfieldCopy);
        }

        foreach (NumericEnumerativeWorkTypeField nftfield in NumericEnumerativeWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).ToList())
        {
            NumericEnumerativeWorkTypeField nftfieldCopy = new NumericEnumerativeWorkTypeField
            {
                Id = Guid.NewGuid(),
                DefaultValue = nftfield.DefaultValue,
                FieldId = nftfield.FieldId,
                WorkTypeId = newWorkTypeId
            };

            NumericEnumerativeWorkTypeFields.Add(nftfieldCopy);
        }

        foreach (BooleanWorkTypeField bwtfield in BooleanWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).ToList())
        {
            BooleanWorkTypeField bwtfieldCopy = new BooleanWorkTypeField
            {
                Id = Guid.NewGuid(),
                DefaultValue = bwtfield.DefaultValue,
                FieldId = bwtfield.FieldId,
                WorkTypeId = newWorkTypeId
            };

            BooleanWorkTypeFields.Add(bwtfieldCopy);
        }

        foreach (TextWorkTypeField pwtfield in TextWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).ToList())
        {
            TextWorkTypeField pwtfieldCopy = new TextWorkTypeField
            {
                Id = Guid.NewGuid(),
                DefaultValue = pwtfield.DefaultValue,
                FieldId = pwtfield.FieldId,
                WorkTypeId = newWorkTypeId
            };

            TextWorkTypeFields.Add(pwtfieldCopy);
        }

        foreach (ProfileWorkTypeField bwtfield in ProfileWorkTypeFields.Where(x => x.WorkTypeId == workType.Id).ToList())
        {
            ProfileWorkTypeField bwtfieldCopy = new ProfileWorkTypeField
            {
                Id = Guid.NewGuid(),
                DefaultValue = bwtfield.DefaultValue,
                FieldId = bwtfield.FieldId,
                WorkTypeId = newWorkTypeId
            };

            ProfileWorkTypeFields.Add(bwtfieldCopy);
        }

        // Re-reads the original's links. The copies carry newWorkTypeId, so they are not picked up
        // here.
        var wtMaterialList = WorkTypeMaterials.Where(x => x.WorkTypeId == workType.Id).ToList();

        foreach (WorkTypeMaterial wtMaterial in wtMaterialList)
        {
            // The copied link is found by MaterialId and the new work type. It is never null,
            // because the loop above added one copy per original link. If the original has two
            // links to the same material, both lookups return the first copy, and the material
            // field rows of both land on it.
            WorkTypeMaterial wtMaterialCopy = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == wtMaterial.MaterialId && x.WorkTypeId == newWorkTypeId);

            // Numeric material field rows keep value, min, max and step and move to the copied
            // link; the four loops below do the same for the other families with DefaultValue
            // only.
            foreach (NumericWorkTypeMaterialField f in NumericWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).ToList())
            {
                NumericWorkTypeMaterialField f_copy = new NumericWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    WorkTypeMaterialId = wtMaterialCopy.Id,
                    FieldId = f.FieldId,
                    DefaultValue = f.DefaultValue,
                    MaxValue = f.MaxValue,
                    MinValue = f.MinValue,
                    StepSize = f.StepSize
                };

                NumericWorkTypeMaterialFields.Add(f_copy);
            }
        }

        foreach (WorkTypeMaterial wtMaterial in wtMaterialList)
        {
            WorkTypeMaterial wtMaterialCopy = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == wtMaterial.MaterialId && x.WorkTypeId == newWorkTypeId);

            foreach (NumericEnumerativeWorkTypeMaterialField f in NumericEnumerativeWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).
                         ToList())
            {
                NumericEnumerativeWorkTypeMaterialField f_copy = new NumericEnumerativeWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = f.FieldId,
                    WorkTypeMaterialId = wtMaterialCopy.Id,
                    DefaultValue = f.DefaultValue
                };

                NumericEnumerativeWorkTypeMaterialFields.Add(f_copy);
            }
        }

        foreach (WorkTypeMaterial wtMaterial in wtMaterialList)
        {
            WorkTypeMaterial wtMaterialCopy = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == wtMaterial.MaterialId && x.WorkTypeId == newWorkTypeId);

            foreach (BooleanWorkTypeMaterialField f in BooleanWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).ToList())
            {
                BooleanWorkTypeMaterialField f_copy = new BooleanWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = f.FieldId,
                    WorkTypeMaterialId = wtMaterialCopy.Id,
                    DefaultValue = f.DefaultValue
                };

                BooleanWorkTypeMaterialFields.Add(f_copy);
            }
        }

        foreach (WorkTypeMaterial wtMaterial in wtMaterialList)
        {
            WorkTypeMaterial wtMaterialCopy = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == wtMaterial.MaterialId && x.WorkTypeId == newWorkTypeId);

            foreach (TextWorkTypeMaterialField f in TextWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).ToList())
            {
                TextWorkTypeMaterialField f_copy = new TextWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = f.FieldId,
                    WorkTypeMaterialId = wtMaterialCopy.Id,
                    DefaultValue = f.DefaultValue
                };

                TextWorkTypeMaterialFields.Add(f_copy);
            }
        }

        foreach (WorkTypeMaterial wtMaterial in wtMaterialList)
        {
            WorkTypeMaterial wtMaterialCopy = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == wtMaterial.MaterialId && x.WorkTypeId == newWorkTypeId);

            foreach (ProfileWorkTypeMaterialField f in ProfileWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).ToList())
            {
                ProfileWorkTypeMaterialField f_copy = new ProfileWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = f.FieldId,
                    WorkTypeMaterialId = wtMaterialCopy.Id,
                    DefaultValue = f.DefaultValue
                };

                ProfileWorkTypeMaterialFields.Add(f_copy);
            }
        }

        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Moves the stored work type to newParent by writing its Group Id. The lookup is not
    /// null-checked, so a work type missing from WorkTypes throws NullReferenceException.
    /// </summary>
    public void ChangeGroupOfWorkType(WorkType worktype, WorkTypeGroup newParent)
    {
        WorkTypes.FirstOrDefault(x => x.Id == worktype.Id).Group = newParent.Id;
        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Returns the stored groups themselves, not copies, with neither Configuration nor OrderNr
    /// set.
    /// </summary>
    public IEnumerable<WorkTypeGroup> GetWorkTypeGroupsExceptOwn(WorkType workType)
    {
        return WorkTypeGroups.Where(x => x.Id != workType.Group);
    }

    /// <summary>
    /// Returns the stored work types of every other group, materialized and ordered by
    /// DisplayNameMUL. Unlike GetWorkTypes it hands out the stored instances and sets Configuration
    /// on them directly, so callers who edit these objects edit the configuration.
    /// </summary>
    public IEnumerable<WorkType> GetWorkTypesOfOtherGroups(WorkTypeGroup group)
    {
        var ret = WorkTypes.Where(x => x.Group != group.Id).OrderBy(x => x.DisplayNameMUL).ToList();
        foreach (var item in ret)
        {
            item.Configuration = this;
        }
        return ret;
    }


    #endregion

    #region materials

    /// <summary>
    /// Copies of the materials bound to this configuration, ordered by DisplayNameMUL and
    /// materialized with ToList, so the list is fixed at call time.
    /// </summary>
    public IEnumerable<Material> GetMaterials()
    {
        return Materials.Select(x =>
        {
            return new Material(x)
            {
                Configuration = this
            };
        }).OrderBy(m => m.DisplayNameMUL).ToList();
    }

    /// <summary>
    /// Returns the stored material, not a copy, matching ShortName without regard to case: mat1
    /// finds MAT1. A stored material with a null ShortName makes the call throw when the search
    /// reaches it.
    /// </summary>
    public Material GetMaterial(string shortName)
    {
        return Materials.FirstOrDefault(o => o.ShortName.Equals(shortName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Stores a copy made by the copy constructor.
    /// </summary>
    public void AddMaterial(Material material)
    {
        var newM = new Material(material);
        Materials.Add(newM);

        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Copies the incoming material onto the stored one with the same Id and always schedules a
    /// save.
    /// </summary>
    public void ChangeMaterial(Material material)
    {
        var mInList = Materials.FirstOrDefault(x => x.Id == material.Id);
        material.CopyTo(mInList);

        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Removes a material and its uses: the material field rows of each link to it, the links, and
    /// its Id in the AllowedMaterials of every text field restriction. The material is removed
    /// last. The save is scheduled only if the material was found, even though the earlier steps
    /// have already changed the collections.
    /// </summary>
    public void RemoveMaterial(Material material)
    {
        var wtMaterialList = WorkTypeMaterials.Where(x => x.MaterialId == material.Id).ToList();

        foreach (WorkTypeMaterial wtMaterial in wtMaterialList)
        {
            var numericWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                NumericWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var numericEnumerativeWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                NumericEnumerativeWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var booleanWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                BooleanWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var textWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                TextWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            var profileWorkTypeMaterialFieldsToRemove = new HashSet<Guid>(
                ProfileWorkTypeMaterialFields.Where(x => x.WorkTypeMaterialId == wtMaterial.Id).Select(x => x.Id));

            NumericWorkTypeMaterialFields.RemoveAll(x => numericWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            NumericEnumerativeWorkTypeMaterialFields.RemoveAll(x => numericEnumerativeWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            BooleanWorkTypeMaterialFields.RemoveAll(x => booleanWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            TextWorkTypeMaterialFields.RemoveAll(x => textWorkTypeMaterialFieldsToRemove.Contains(x.Id));
            ProfileWorkTypeMaterialFields.RemoveAll(x => profileWorkTypeMaterialFieldsToRemove.Contains(x.Id));
        }

        var wtMaterialIdsToRemove = new HashSet<Guid>(wtMaterialList.Select(x => x.Id));
        WorkTypeMaterials.RemoveAll(x => wtMaterialIdsToRemove.Contains(x.Id));

        // Text fields are the only field type whose restrictions are scanned here; a null
        // restriction list is skipped.
        foreach (TextField textField in Fields.TextFields)
        {
            if (textField.MaterialRestrictionList != null)
            {
                foreach (MaterialRestriction materialRestriction in textField.MaterialRestrictionList)
                {
                    if (materialRestriction.AllowedMaterials.Contains(material.Id))
                    {
                        _ = materialRestriction.AllowedMaterials.Remove(material.Id);
                    }
                }
            }
        }

        var mInList = Materials.FirstOrDefault(x => x.Id == material.Id);
        if (mInList != null)
        {
            _ = Materials.Remove(mInList);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Creates a copy under a new Id with the copyOf_ and Copy of prefixes and links it to every
    /// work type that Usages.GetUsageMaterial lists for the source. It also gives the copy fresh
    /// copies of the source's property links. Material field rows of the source's links are not
    /// copied, so the new links start without per-material defaults. Returns the new Id.
    /// </summary>
    public Guid CopyMaterial(Material material)
    {
        var copy = new Material(material);
        copy.Id = Guid.NewGuid();
        copy.ShortName = "copyOf_" + material.ShortName;
        copy.DisplayName = "Copy of " + material.DisplayName;

        // Do not copy properties as they are linked by id and will add garbage
        copy.Properties.Clear();

        // Add links between material and usages
        foreach (WorkType usage in Usages.GetUsageMaterial(material).ToList())
        {
            WorkTypeMaterial wtMaterial = new WorkTypeMaterial();
            wtMaterial.Id = Guid.NewGuid();
            wtMaterial.MaterialId = copy.Id;
            wtMaterial.WorkTypeId = usage.Id;

            WorkTypeMaterials.Add(wtMaterial);
        }

        // Each property link is copied with a new Id, so the copy's links share no Ids with the
        // source's.
        foreach (Material2Property m2p in material.Properties)
        {
            Material2Property newM2P = new Material2Property(m2p);
            newM2P.Id = Guid.NewGuid();

            copy.Properties.Add(newM2P);
        }

        Materials.Add(copy);
        TriggerSerializeNoWait();

        return copy.Id;
    }

    #endregion

    #region CamTypes

    /// <summary>
    /// Copies of the CAM types ordered by DisplayNameMUL; unlike most getters, it does not set
    /// Configuration on them.
    /// </summary>
    public IEnumerable<CamType> GetCamTypes()
    {
        return CamTypes.Select(x =>
        {
            return new CamType(x);
        }).OrderBy(x => x.DisplayNameMUL);
    }

    public void AddCAMType(CamType camType)
    {
        var newCT = new CamType(camType);
        CamTypes.Add(newCT);

        TriggerSerializeNoWait();
    }

    public void ChangeCAMType(CamType camType)
    {
        var ctInList = CamTypes.FirstOrDefault(x => x.Id == camType.Id);
        if (ctInList != null)
        {
            camType.CopyTo(ctInList);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Before removing the CAM type, rewrites the CamTypeId string of every material that mentions
    /// it. The string is rebuilt from CamTypeDecomposedIDs, leaving the removed Id out and joining
    /// the rest with CamType.CAMTYPE_SEPARATOR. Example: Ids A, B, C with B removed give A,
    /// separator, C; a material that only had B gets an empty string.
    /// </summary>
    public void RemoveCAMType(CamType camType)
    {
        // The filter is a substring test on the Id's string form, while the rebuild below compares
        // whole Guids.
        foreach (var item in Materials.Where(x => x.CamTypeId.Contains(camType.Id.ToString())).ToList())
        {
            var newCamTypeId = "";
            foreach (Guid camTypeId in item.CamTypeDecomposedIDs)
            {
                if (camTypeId == camType.Id)
                {
                    continue;
                }
                // A separator is inserted only between Ids, never before the first one.
                if (newCamTypeId.ToString().Length > 0)
                {
                    newCamTypeId = newCamTypeId + CamType.CAMTYPE_SEPARATOR;
                }
                newCamTypeId = newCamTypeId + camTypeId.ToString();
            }
            item.CamTypeId = newCamTypeId;
        }

        var ctInList = CamTypes.FirstOrDefault(x => x.Id == camType.Id);
        if (ctInList != null)
        {
            _ = CamTypes.Remove(ctInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region GroupAttributes

    /// <summary>
    /// Copies ordered by DisplayNameMUL, deferred like the other getters.
    /// </summary>
    public IEnumerable<GroupAttribute> GetGroupAttributes()
    {
        return GroupAttributes.Select(x => new GroupAttribute(x)).OrderBy(x => x.DisplayNameMUL);
    }

    public void AddGroupAttribute(GroupAttribute groupAttribute)
    {
        var newGA = new GroupAttribute(groupAttribute);
        GroupAttributes.Add(newGA);

        TriggerSerializeNoWait();
    }

    public void ChangeGroupAttribute(GroupAttribute groupAttribute)
    {
        var gaInList = GroupAttributes.FirstOrDefault(x => x.Id == groupAttribute.Id);
        if (gaInList != null)
        {
            groupAttribute.CopyTo(gaInList);
            TriggerSerializeNoWait();
        }
    }

    public void RemoveGroupAttribute(GroupAttribute groupAttribute)
    {
        var gaInList = GroupAttributes.FirstOrDefault(x => x.Id == groupAttribute.Id);
        if (gaInList != null)
        {
            _ = GroupAttributes.Remove(gaInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region MaterialAbutmentTypes

    public IEnumerable<MaterialAbutmentType> GetMaterialAbutmentTypes()
    {
        return MatrialAbutmentTypes.Select(x =>
        {
            return new MaterialAbutmentType(x);
        }).OrderBy(x => x.DisplayNameMUL);
    }

    /// <summary>
    /// Returns the ShortNames of the abutment types whose Ids appear in the material's
    /// MaterialAbutmentTypeIds, in the DisplayNameMUL order of the types. An unknown material Id
    /// gives an empty list.
    /// </summary>
    public IEnumerable<string> GetMaterialAbutmentTypesShortName_AssignedTo(Guid materialGuid)
    {
        var abutmentsOfMaterial = new List<string>();
        var abutments = GetMaterialAbutmentTypes()?.ToList();
        var ids = GetMaterials().Where(m => m.Id == materialGuid).FirstOrDefault()?.MaterialAbutmentTypeIds;
        if (abutments != null && ids != null)
        {
            foreach (var item in abutments)
            {
                // The Id list is copied to a List once per abutment type in order to use Exists.
                if (ids.ToList().Exists(id => id == item.Id))
                    abutmentsOfMaterial.Add(item.ShortName);
            }
        }
        return abutmentsOfMaterial;
    }

    public void AddMaterialAbutmentType(MaterialAbutmentType type)
    {
        var x = new MaterialAbutmentType(type);
        MatrialAbutmentTypes.Add(x);
        TriggerSerializeNoWait();
    }

    public void ChangeMaterialAbutmentType(MaterialAbutmentType type)
    {
        var tInList = MatrialAbutmentTypes.FirstOrDefault(x => x.Id == type.Id);
        if (tInList != null)
        {
            type.CopyTo(tInList);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Strips the type's Id from every material that lists it, then removes the type; the save is
    /// scheduled only when the type itself was found.
    /// </summary>
    public void RemoveMatrialAbutmentTypes(MaterialAbutmentType type)
    {
        foreach (var item in Materials.Where(item => item.MaterialAbutmentTypeIds.ToList().Exists(i => i == type.Id)).ToList())
        {
            _ = item.MaterialAbutmentTypeIds.Remove(type.Id);
        }

        var tInList = MatrialAbutmentTypes.FirstOrDefault(x => x.Id == type.Id);
        if (tInList != null)
        {
            MatrialAbutmentTypes.Remove(tInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region TreatmentParameters

    /// <summary>
    /// Copies bound to this configuration, ordered by DisplayNameMUL.
    /// </summary>
    public IEnumerable<Dental.Utils.WorkTypes.Json.TreatmentParameter> GetTreatmentParameters()
    {
        return TreatmentParameters.Select(x =>
        {
            return new TreatmentParameter(x)
            {
                Configuration = this
            };
        }).OrderBy(x => x.DisplayNameMUL);
    }

    public void AddTreatmentParameter(TreatmentParameter param)
    {
        var newP = new TreatmentParameter(param);
        TreatmentParameters.Add(newP);

        TriggerSerializeNoWait();
    }

    public void ChangeTreatmentParameter(TreatmentParameter param)
    {
        var pInList = TreatmentParameters.FirstOrDefault(x => x.Id == param.Id);
        if (pInList != null)
        {
            param.CopyTo(pInList);
            TriggerSerializeNoWait();
        }
    }

    public void RemoveTreatmentParameter(Dental.Utils.WorkTypes.Json.TreatmentParameter param)
    {
        var pInList = TreatmentParameters.FirstOrDefault(x => x.Id == param.Id);
        if (pInList != null)
        {
            TreatmentParameters.Remove(pInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region MaterialProperties

    /// <summary>
    /// Copies bound to this configuration, in stored order; this getter does not sort.
    /// </summary>
    public IEnumerable<MaterialProperty> GetMaterialProperties()
    {
        return MaterialProperties.Select(x =>
        {
            return new MaterialProperty(x)
            {
                Configuration = this
            };
        });
    }

    public void AddMaterialProperty(MaterialProperty property)
    {
        var newP = new MaterialProperty(property);
        MaterialProperties.Add(newP);

        TriggerSerializeNoWait();
    }

    public void ChangeMaterialProperty(MaterialProperty property)
    {
        var p = MaterialProperties.FirstOrDefault(x => x.Id == property.Id);
        if (p != null)
        {
            property.CopyTo(p);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Removes the property's link from each material that has one, then the property itself. Only
    /// the first matching link per material is removed, so a material holding two links to the
    /// property keeps one. The save is scheduled only if the property was stored.
    /// </summary>
    public void RemoveMaterialProperty(MaterialProperty property)
    {
        foreach (var material in Materials.Where(x => x.Properties.Any(p => p.MaterialPropertyId == property.Id)).ToList())
        {
            var p = material.Properties.FirstOrDefault(x => x.MaterialPropertyId == property.Id);
            if (p != null)
            {
                _ = material.Properties.Remove(p);
            }
        }

        var pInList = MaterialProperties.FirstOrDefault(x => x.Id == property.Id);
        if (pInList != null)
        {
            MaterialProperties.Remove(pInList);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Builds one MaterialProperty per link of the stored material with the same Id: a copy of the
    /// master property with the link's Value, PropertyValues, translations and copied value
    /// categories laid over it. Links whose property no longer exists are skipped. A null material
    /// returns an empty list.
    /// </summary>
    public IEnumerable<MaterialProperty> GetAssignedPropertiesForMaterial(Material material)
    {
        var ret = new List<MaterialProperty>();
        if (material == null)
        {
            return ret;
        }

        foreach (var m2p in Materials.FirstOrDefault(x => x.Id == material.Id)?.Properties)
        {
            var upstreamProp = MaterialProperties.FirstOrDefault(x => x.Id == m2p.MaterialPropertyId);
            if (upstreamProp != null)
            {
                var localProjection = new MaterialProperty(upstreamProp);
                localProjection.Value = m2p.Value;
                foreach (var value in m2p.PropertyValues)
                {
                    localProjection.PropertyValues.Add(value);
                }

                foreach (var valueCategories in m2p.PropertyValueCategories)
                {
                    // Categories are copied item by item, while values and translations are added
                    // as the same objects the link holds.
                    var copy = new MaterialPropertyValuesCategory(valueCategories);
                    localProjection.PropertyValueCategories.Add(copy);
                }

                foreach (var valueTranslations in m2p.PropertyValueTranslations)
                {
                    localProjection.PropertyValueTranslations.Add(valueTranslations);
                }
                ret.Add(localProjection);
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns the stored master properties the material has no link to.
    /// </summary>
    public IEnumerable<MaterialProperty> GetAvailablePropertiesForMaterial(Material material)
    {
        var m = Materials.FirstOrDefault(x => x.Id == material.Id);

        var ret = new List<MaterialProperty>();
        var assigned = new HashSet<Guid>(m?.Properties.Select(x => x.MaterialPropertyId));
        foreach (MaterialProperty mp in MaterialProperties)
        {
            if (!assigned.Contains(mp.Id))
            {
                ret.Add(mp);
            }
        }
        return ret;
    }

    /// <summary>
    /// Replaces every link of the material with one new bare link per given property. Values,
    /// categories and translations of the old links are dropped, and the new links carry only
    /// MaterialPropertyId.
    /// </summary>
    public void ChangeMaterialProperties(Material material, IEnumerable<MaterialProperty> properties)
    {
        var materialInList = Materials.FirstOrDefault(x => x.Id == material.Id);
        materialInList.Properties.Clear();

        foreach (var mp in properties)
        {
            var m2p = new Material2Property
            {
                MaterialPropertyId = mp.Id
            };
            materialInList.Properties.Add(m2p);
        }
        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Replaces the material's link to one property with a new link that has a new Id, the
    /// property's Value and PropertyValues, and copies of its value categories.
    /// PropertyValueTranslations are not carried over. A null property does nothing.
    /// </summary>
    public void ChangeMaterialPropertyValues(Material material, MaterialProperty materialProperty)
    {
        if (materialProperty == null)
        {
            return;
        }

        // Editor mode removes any existing link and always adds a new one, so it can create a
        // link. Other modes only replace a link that already exists: an unknown material or a
        // missing link returns early, before the save.
        if (Resources.AppModeProperty.Value == EAppMode.WorkTypeEditor)
        {
            var m = Materials.FirstOrDefault(x => x.Id == material.Id);

            var prop2Remove = m.Properties.FirstOrDefault(x => x.MaterialPropertyId == materialProperty.Id);
            var prop2Add = new Material2Property
            {
                Id = Guid.NewGuid(),
                MaterialPropertyId = materialProperty.Id,
            };
            prop2Add.Value = materialProperty.Value;
            _ = m.Properties.Remove(prop2Remove);
            prop2Add.PropertyValues.AddRange(materialProperty.PropertyValues);
            foreach (var valueCategories in materialProperty.PropertyValueCategories)
            {
                var copy = new MaterialPropertyValuesCategory(valueCategories);
                prop2Add.PropertyValueCategories.Add(copy);
            }
            m.Properties.Add(prop2Add);
        }
        else
        {
            var m = Materials.FirstOrDefault(x => x.Id == material.Id);
            if (m == null)
            {
                return;
            }

            // IndexOf with a predicate gives the position of the existing link, or -1 when there
            // is none.
            var m2pToRemove = m.Properties.IndexOf(x => x.MaterialPropertyId == materialProperty.Id);
            if (m2pToRemove == -1)
            {
                return;
            }

            var m2pToAdd = new Material2Property
            {
                Id = Guid.NewGuid(),
                MaterialPropertyId = materialProperty.Id,
            };
            m2pToAdd.Value = materialProperty.Value;
            m.Properties.RemoveAt(m2pToRemove);
            m2pToAdd.PropertyValues.AddRange(materialProperty.PropertyValues);
            foreach (MaterialPropertyValuesCategory valueCategory in materialProperty.PropertyValueCategories)
            {
                var copy = new MaterialPropertyValuesCategory(valueCategory);
                m2pToAdd.PropertyValueCategories.Add(copy);
            }
            m.Properties.Add(m2pToAdd);
        }

        TriggerSerializeNoWait();
    }

    /// <summary>
    /// In editor mode Properties is cleared first and each call below then adds a fresh link.
    /// Outside editor mode the links are kept and each call replaces the link of its property.
    /// </summary>
    public void ChangeAllMaterialPropertyValues(Material material, IEnumerable<MaterialProperty> properties)
    {
        var materialInList = Materials.FirstOrDefault(x => x.Id == material.Id);
        if (Resources.AppModeProperty.Value == EAppMode.WorkTypeEditor)
            materialInList.Properties.Clear();

        // Each property goes through ChangeMaterialPropertyValues, which schedules its own save;
        // one more is scheduled after the loop.
        foreach (MaterialProperty property in properties)
        {
            ChangeMaterialPropertyValues(material, property);
        }

        TriggerSerializeNoWait();
    }

    /// <summary>
    /// Keeps the two default rows of a numeric enumerative field in line with field: the work-type
    /// row and, when a material is given, the row for the work type/material link. A missing row is
    /// created from field's values. An existing row that differs gets null when the value equals
    /// the level above, meaning no override, and the value otherwise. Example: with field Value 5,
    /// WorkTypeValue 5 stores null and WorkTypeValue 7 stores 7.
    /// </summary>
    public void UpdateNumericEnumerativeLink(WorkType workType, NumericEnumerativeField field, Material material = null)
    {
        var changed = false;

        // WorktypeValues
        var nef = GetNumericEnumerativeWorkTypeLink(workType, field);
        if (nef == null)
        {
            AddNumericEnumerativeWorkTypeLink(workType, field);
            changed = true;
        }
        else if (field.WorkTypeValue != nef.DefaultValue)
        {
            // Equal to the field's own Value means the work type does not override it, which is
            // stored as null.
            nef.DefaultValue = field.WorkTypeValue == field.Value ? null : field.WorkTypeValue;
            changed = true;
        }

        // MaterialValues
        var nefm = GetNumericEnumerativeWorkTypeMaterialLink(workType, field, material);
        // With no material, or no link between this work type and material, the lookup gives null
        // and the add below does nothing, yet changed is still set, so a save is scheduled.
        if (nefm == null)
        {
            AddNumericEnumerativeWorkTypeMaterialLink(workType, field, material);
            changed = true;
        }
        else if (nefm.DefaultValue != field.MaterialValue)
        {
            // Compared with WorkTypeValue, not Value: a material default equal to the work-type
            // default is stored as null.
            nefm.DefaultValue = field.WorkTypeValue == field.MaterialValue ? null : field.MaterialValue;
            changed = true;
        }

        if (changed)
        {
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// A new row starts with DefaultValue set to WorkTypeValue as is, without the null collapse
    /// that later updates apply.
    /// </summary>
    private void AddNumericEnumerativeWorkTypeLink(WorkType workType, NumericEnumerativeField field)
    {
        var nef = new NumericEnumerativeWorkTypeField
        {
            Id = Guid.NewGuid(), FieldId = field.Id, WorkTypeId = workType.Id, DefaultValue = field.WorkTypeValue
        };

        NumericEnumerativeWorkTypeFields.Add(nef);
    }

    private NumericEnumerativeWorkTypeField GetNumericEnumerativeWorkTypeLink(WorkType workType, NumericEnumerativeField field)
    {
        return NumericEnumerativeWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);
    }

    private void RemoveNumericEnumerativeWorkTypeLink(WorkType workType, NumericEnumerativeField field)
    {
        var nef = NumericEnumerativeWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);

        if (nef != null)
        {
            _ = NumericEnumerativeWorkTypeFields.Remove(nef);
        }
    }

    /// <summary>
    /// Material rows are found in two steps: the WorkTypeMaterials link for this work type and
    /// material, then the field row on that link. The result is null when material is null or when
    /// either step finds nothing.
    /// </summary>
    private NumericEnumerativeWorkTypeMaterialField GetNumericEnumerativeWorkTypeMaterialLink(WorkType worktype, NumericEnumerativeField field,
        Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                return NumericEnumerativeWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id);
            }
        }

        return null;
    }

    /// <summary>
    /// Passes the result of FirstOrDefault straight to Remove, which receives null when no row
    /// matches.
    /// </summary>
    private void RemoveNumericEnumerativeWorkTypeMaterialLink(WorkType worktype, NumericEnumerativeField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                _ = NumericEnumerativeWorkTypeMaterialFields.Remove(NumericEnumerativeWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id));
            }
        }
    }

    /// <summary>
    /// Creates the material row on the existing link with DefaultValue set to MaterialValue;
    /// without a material or a link, nothing is added.
    /// </summary>
    private void AddNumericEnumerativeWorkTypeMaterialLink(WorkType workType, NumericEnumerativeField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == workType.Id);
            if (wt_m != null)
            {
                var nef = new NumericEnumerativeWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(), FieldId = field.Id, WorkTypeMaterialId = wt_m.Id, DefaultValue = field.MaterialValue
                };

                NumericEnumerativeWorkTypeMaterialFields.Add(nef);
            }
        }
    }

    /// <summary>
    /// Same scheme as UpdateNumericEnumerativeLink for boolean fields, with one difference: the
    /// material row stores MaterialValue as is and is never set to null when it equals
    /// WorkTypeValue.
    /// </summary>
    public void UpdateBooleanLink(WorkType workType, BooleanField field, Material material = null)
    {
        var changed = false;

        // WorktypeValues
        var bf = GetBooleanWorkTypeLink(workType, field);
        if (bf == null)
        {
            AddBooleanWorkTypeLink(workType, field);
            changed = true;
        }
        else if (bf.DefaultValue != field.WorkTypeValue)
        {
            bf.DefaultValue = field.WorkTypeValue == field.Value ? null : field.WorkTypeValue;
            changed = true;
        }

        // MaterialValues
        var bfm = GetBooleanWorkTypeMaterialLink(workType, field, material);
        if (bfm == null)
        {
            AddBooleanWorkTypeMaterialLink(workType, field, material);
            changed = true;
        }
        else if (bfm.DefaultValue != field.MaterialValue)
        {
            // Stored directly, unlike the other Update*Link methods, which collapse a value equal
            // to the work-type value into null.
            bfm.DefaultValue = field.MaterialValue;
            changed = true;
        }

        if (changed)
        {
            TriggerSerializeNoWait();
        }
    }

    private void AddBooleanWorkTypeLink(WorkType workType, BooleanField field)
    {
        var bf = new BooleanWorkTypeField
        {
            Id = Guid.NewGuid(),
            FieldId = field.Id,
            WorkTypeId = workType.Id,
            DefaultValue = field.WorkTypeValue
        };

        BooleanWorkTypeFields.Add(bf);
    }

    private BooleanWorkTypeField GetBooleanWorkTypeLink(WorkType workType, BooleanField field)
    {
        return BooleanWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);
    }

    private void RemoveBooleanWorkTypeLink(WorkType workType, BooleanField field)
    {
        var bf = BooleanWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);

        if (bf != null)
        {
            _ = BooleanWorkTypeFields.Remove(bf);
        }
    }

    private BooleanWorkTypeMaterialField GetBooleanWorkTypeMaterialLink(WorkType worktype, BooleanField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                return BooleanWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id);
            }
        }

        return null;
    }

    private void RemoveBooleanWorkTypeMaterialLink(WorkType worktype, BooleanField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                _ = BooleanWorkTypeMaterialFields.Remove(BooleanWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id));
            }
        }
    }

    private void AddBooleanWorkTypeMaterialLink(WorkType workType, BooleanField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == workType.Id);
            if (wt_m != null)
            {
                var bf = new BooleanWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = field.Id,
                    WorkTypeMaterialId = wt_m.Id,
                    DefaultValue = field.MaterialValue
                };

                BooleanWorkTypeMaterialFields.Add(bf);
            }
        }
    }

    /// <summary>
    /// Same scheme for numeric fields. New rows also take min, max and step from the field's
    /// work-type or material members, but updates only touch DefaultValue, so later changes to
    /// those limits on field do not reach existing rows.
    /// </summary>
    public void UpdateNumericLink(WorkType workType, NumericField field, Material material = null)
    {
        var changed = false;

        // WorktypeValues
        var nf = GetNumericWorkTypeLink(workType, field);
        if (nf == null)
        {
            AddNumericWorkTypeLink(workType, field);
            changed = true;
        }
        else if (field.WorkTypeValue != nf.DefaultValue)
        {
            nf.DefaultValue = field.WorkTypeValue == field.Value ? null : field.WorkTypeValue;
            changed = true;
        }

        // MaterialValues
        var nfm = GetNumericWorkTypeMaterialLink(workType, field, material);
        if (nfm == null)
        {
            AddNumericWorkTypeMaterialLink(workType, field, material);
            changed = true;
        }
        else if (nfm.DefaultValue != field.MaterialValue)
        {
            nfm.DefaultValue = field.WorkTypeValue == field.MaterialValue ? null : field.MaterialValue;
            changed = true;
        }

        if (changed)
        {
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// The limits come from the WorkType* members of field; the material row further down uses the
    /// Material* members.
    /// </summary>
    private void AddNumericWorkTypeLink(WorkType workType, NumericField field)
    {
        var nf = new NumericWorkTypeField
        {
            Id = Guid.NewGuid(),
            FieldId = field.Id,
            WorkTypeId = workType.Id,
            DefaultValue = field.WorkTypeValue,
            MinValue = field.WorkTypeMinValue,
            MaxValue = field.WorkTypeMaxValue,
            StepSize = field.WorkTypeStepSize
        };

        NumericWorkTypeFields.Add(nf);
    }

    private NumericWorkTypeField GetNumericWorkTypeLink(WorkType workType, NumericField field)
    {
        return NumericWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);
    }

    private void RemoveNumericWorkTypeLink(WorkType workType, NumericField field)
    {
        var nf = NumericWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);

        if (nf != null)
        {
            _ = NumericWorkTypeFields.Remove(nf);
        }
    }

    private NumericWorkTypeMaterialField GetNumericWorkTypeMaterialLink(WorkType worktype, NumericField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                return NumericWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id);
            }
        }

        return null;
    }

    private void RemoveNumericWorkTypeMaterialLink(WorkType worktype, NumericField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                _ = NumericWorkTypeMaterialFields.Remove(NumericWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id));
            }
        }
    }

    private void AddNumericWorkTypeMaterialLink(WorkType workType, NumericField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == workType.Id);
            if (wt_m != null)
            {
                var nf = new NumericWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = field.Id,
                    WorkTypeMaterialId = wt_m.Id,
                    DefaultValue = field.MaterialValue,
                    MinValue = field.MaterialMinValue,
                    MaxValue = field.MaterialMaxValue,
                    StepSize = field.MaterialStepSize
                };

                NumericWorkTypeMaterialFields.Add(nf);
            }
        }
    }

    /// <summary>
    /// Same scheme for text fields: missing rows are created, and a value equal to the level above
    /// is stored as null.
    /// </summary>
    public void UpdateTextLink(WorkType workType, TextField field, Material material = null)
    {
        var changed = false;

        // WorktypeValues
        var pf = GetTextWorkTypeLink(workType, field);
        if (pf == null)
        {
            AddTextWorkTypeLink(workType, field);
            changed = true;
        }
        else if (field.WorkTypeValue != pf.DefaultValue)
        {
            pf.DefaultValue = field.WorkTypeValue == field.Value ? null : field.WorkTypeValue;
            changed = true;
        }

        // MaterialValues
        var pfm = GetTextWorkTypeMaterialLink(workType, field, material);
        if (pfm == null)
        {
            AddTextWorkTypeMaterialLink(workType, field, material);
            changed = true;
        }
        else if (pfm.DefaultValue != field.MaterialValue)
        {
            pfm.DefaultValue = field.WorkTypeValue == field.MaterialValue ? null : field.MaterialValue;
            changed = true;
        }

        if (changed)
        {
            TriggerSerializeNoWait();
        }
    }

    private void AddTextWorkTypeLink(WorkType workType, TextField field)
    {
        var tf = new TextWorkTypeField
        {
            Id = Guid.NewGuid(),
            FieldId = field.Id,
            WorkTypeId = workType.Id,
            DefaultValue = field.WorkTypeValue
        };

        TextWorkTypeFields.Add(tf);
    }

    private TextWorkTypeField GetTextWorkTypeLink(WorkType workType, TextField field)
    {
        return TextWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);
    }

    private void RemoveTextWorkTypeLink(WorkType workType, TextField field)
    {
        var pf = TextWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);

        if (pf != null)
        {
            _ = TextWorkTypeFields.Remove(pf);
        }
    }

    private TextWorkTypeMaterialField GetTextWorkTypeMaterialLink(WorkType worktype, TextField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                return TextWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id);
            }
        }

        return null;
    }

    private void RemoveTextWorkTypeMaterialLink(WorkType worktype, TextField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                _ = TextWorkTypeMaterialFields.Remove(TextWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id));
            }
        }
    }

    private void AddTextWorkTypeMaterialLink(WorkType workType, TextField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == workType.Id);
            if (wt_m != null)
            {
                var tf = new TextWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = field.Id,
                    WorkTypeMaterialId = wt_m.Id,
                    DefaultValue = field.MaterialValue
                };

                TextWorkTypeMaterialFields.Add(tf);
            }
        }
    }

    /// <summary>
    /// Same scheme for profile fields.
    /// </summary>
    public void UpdateProfileLink(WorkType workType, ProfileField field, Material material = null)
    {
        var changed = false;

        // WorktypeValues
        var pf = GetProfileWorkTypeLink(workType, field);
        if (pf == null)
        {
            AddProfileWorkTypeLink(workType, field);
            changed = true;
        }
        else if (field.WorkTypeValue != pf.DefaultValue)
        {
            pf.DefaultValue = field.WorkTypeValue == field.Value ? null : field.WorkTypeValue;
            changed = true;
        }

        // MaterialValues
        var pfm = GetProfileWorkTypeMaterialLink(workType, field, material);
        if (pfm == null)
        {
            AddProfileWorkTypeMaterialLink(workType, field, material);
            changed = true;
        }
        else if (pfm.DefaultValue != field.MaterialValue)
        {
            pfm.DefaultValue = field.WorkTypeValue == field.MaterialValue ? null : field.MaterialValue;
            changed = true;
        }

        if (changed)
        {
            TriggerSerializeNoWait();
        }
    }

    private void AddProfileWorkTypeLink(WorkType workType, ProfileField field)
    {
        var pf = new ProfileWorkTypeField
        {
            Id = Guid.NewGuid(),
            FieldId = field.Id,
            WorkTypeId = workType.Id,
            DefaultValue = field.WorkTypeValue
        };

        ProfileWorkTypeFields.Add(pf);
    }

    /// <summary>
    /// Removes at most one row, and does nothing when no row matches.
    /// </summary>
    private void RemoveProfileWorkTypeLink(WorkType workType, ProfileField field)
    {
        var pf = ProfileWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);

        if (pf != null)
        {
            _ = ProfileWorkTypeFields.Remove(pf);
        }
    }

    private ProfileWorkTypeField GetProfileWorkTypeLink(WorkType workType, ProfileField field)
    {
        return ProfileWorkTypeFields.FirstOrDefault(x => x.WorkTypeId == workType.Id && x.FieldId == field.Id);
    }

    private ProfileWorkTypeMaterialField GetProfileWorkTypeMaterialLink(WorkType worktype, ProfileField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                return ProfileWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id);
            }
        }

        return null;
    }

    private void RemoveProfileWorkTypeMaterialLink(WorkType worktype, ProfileField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == worktype.Id);

            if (wt_m != null)
            {
                _ = ProfileWorkTypeMaterialFields.Remove(ProfileWorkTypeMaterialFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeMaterialId == wt_m.Id));
            }
        }
    }

    private void AddProfileWorkTypeMaterialLink(WorkType workType, ProfileField field, Material material)
    {
        if (material != null)
        {
            var wt_m = WorkTypeMaterials.FirstOrDefault(x => x.MaterialId == material.Id && x.WorkTypeId == workType.Id);
            if (wt_m != null)
            {
                var pf = new ProfileWorkTypeMaterialField
                {
                    Id = Guid.NewGuid(),
                    FieldId = field.Id,
                    WorkTypeMaterialId = wt_m.Id,
                    DefaultValue = field.MaterialValue
                };

                ProfileWorkTypeMaterialFields.Add(pf);
            }
        }
    }

    #endregion Materialienschnittstelle

    #region Fields

    #region Boolean Filed Definitons

    /// <summary>
    /// Field definitions live in the Fields container; the getters return copies bound to this
    /// configuration, ordered by DisplayNameMUL.
    /// </summary>
    public IEnumerable<BooleanField> GetBooleanFields()
    {
        return Fields.BooleanFields.Select(x => new BooleanField(x) { Configuration = this }).OrderBy(x => x.DisplayNameMUL);
    }

    public void AddBooleanField(BooleanField field)
    {
        var newField = new BooleanField(field);
        // Only the boolean list is created on demand here; the other Add*Field methods expect
        // their list to exist.
        Fields.BooleanFields ??= new();
        Fields.BooleanFields.Add(newField);
        TriggerSerializeNoWait();
    }

    public void ChangeBooleanField(BooleanField field)
    {
        var fInList = Fields.BooleanFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            field.CopyTo(fInList);
            TriggerSerializeNoWait();
        }
    }

    /// <summary>
    /// Only the definition is removed; work-type and material rows that refer to it by FieldId stay
    /// in their collections. The same holds for the other Remove*Field methods.
    /// </summary>
    public void RemoveBooleanField(BooleanField field)
    {
        var fInList = Fields.BooleanFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            Fields.BooleanFields.Remove(fInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region Numeric Filed Definitons

    ///
    /// NumericFields
    /// 
    public IEnumerable<NumericField> GetNumericFields()
    {
        return Fields.NumericFields.Select(x => new NumericField(x) { Configuration = this }).OrderBy(x => x.DisplayNameMUL);
    }

    public void AddNumericField(NumericField field)
    {
        var newField = new NumericField(field);
        Fields.NumericFields.Add(newField);
        TriggerSerializeNoWait();
    }

    public void ChangeNumericField(NumericField field)
    {
        var fInList = Fields.NumericFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            field.CopyTo(fInList);
            TriggerSerializeNoWait();
        }
    }

    public void RemoveNumericField(NumericField field)
    {
        var fInList = Fields.NumericFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            Fields.NumericFields.Remove(fInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region Text Filed Definitons

    /// 
    /// TextFields
    /// 
    public IEnumerable<TextField> GetTextFields()
    {
        return Fields.TextFields.Select(x => new TextField(x) { Configuration = this }).OrderBy(x => x.DisplayNameMUL);
    }

    /// <summary>
    /// The stored copy is built by CopyTo into a new TextField, instead of the copy constructor
    /// used for most other field types.
    /// </summary>
    public void AddTextField(TextField field)
    {
        var newField = new TextField();
        field.CopyTo(newField);
        Fields.TextFields.Add(newField);
        TriggerSerializeNoWait();
    }

    public void ChangeTextField(TextField field)
    {
        var fInList = Fields.TextFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            field.CopyTo(fInList);
            TriggerSerializeNoWait();
        }
    }

    public void RemoveTextField(TextField field)
    {
        var fInList = Fields.TextFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            Fields.TextFields.Remove(fInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region NumericEnumerative Filed Definitons

    /// 
    /// NumericEnumerativeFields
    /// 
    public IEnumerable<NumericEnumerativeField> GetNumericEnumerativeFields()
    {
        return Fields.NumericEnumerativeFields.Select(x => new NumericEnumerativeField(x)
            { Configuration = this })
            .OrderBy(x => x.DisplayNameMUL);
    }

    public void AddNumericEnumerativeField(NumericEnumerativeField field)
    {
        var newField = new NumericEnumerativeField(field);
        Fields.NumericEnumerativeFields.Add(newField);
        TriggerSerializeNoWait();
    }

    public void ChangeNumericEnumerativeField(NumericEnumerativeField field)
    {
        var fInList = Fields.NumericEnumerativeFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            field.CopyTo(fInList);
            TriggerSerializeNoWait();
        }
    }

    public void RemoveNumericEnumerativeField(NumericEnumerativeField field)
    {
        var fInList = Fields.NumericEnumerativeFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            Fields.NumericEnumerativeFields.Remove(fInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #region Profile Filed Definitons

    /// 
    /// Profile Fields
    /// 
    public IEnumerable<ProfileField> GetProfileFields()
    {
        return Fields.ProfileFields.Select(x => new ProfileField(x) { Configuration = this }).OrderBy(x => x.DisplayNameMUL);
    }

    public void AddProfileField(ProfileField field)
    {
        var newField = new ProfileField();
        field.CopyTo(newField);
        Fields.ProfileFields.Add(newField);
        TriggerSerializeNoWait();
    }

    public void ChangeProfileField(ProfileField field)
    {
        var fInList = Fields.ProfileFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            field.CopyTo(fInList);
            TriggerSerializeNoWait();
        }
    }

    public void RemoveProfileField(ProfileField field)
    {
        var fInList = Fields.ProfileFields.FirstOrDefault(x => x.Id == field.Id);
        if (fInList != null)
        {
            Fields.ProfileFields.Remove(fInList);
            TriggerSerializeNoWait();
        }
    }

    #endregion

    #endregion

    #region Translations

    /// <summary>
    /// Union of the language keys found on groups, work types, materials and material properties,
    /// plus en, without duplicates and sorted with the default string comparer. Example: keys de
    /// and fr give de, en, fr. Translations on CAM types, fields, attributes and treatment
    /// parameters are not scanned.
    /// </summary>
    public IEnumerable<string> GetCurrentSupportedLanguages()
    {
        var list = new List<string>();

        foreach (var item in WorkTypeGroups)
        {
            list.AddRange(item.Translations.Select(y => y.LanguageKey).Distinct());
        }

        foreach (var item in WorkTypes)
        {
            list.AddRange(item.Translations.Select(y => y.LanguageKey).Distinct());
        }

        foreach (var item in Materials)
        {
            list.AddRange(item.Translations.Select(y => y.LanguageKey).Distinct());
        }

        foreach (var item in MaterialProperties)
        {
            list.AddRange(item.Translations.Select(y => y.LanguageKey).Distinct());
        }

        // default present
        list.Add("en");

        return list.Distinct().OrderBy(x => x);
    }

    /// 
    /// WorkTypeGroups
    /// 
    public IEnumerable<Translation> GetWorkTypeGroupsTranslations(string languageKey)
    {
        // One translation per group for languageKey, in ShortName order.
        var list = new List<Translation>();

        foreach (var item in WorkTypeGroups)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    /// <summary>
    /// Writes back by exact ShortName match and ignores entries without a match. No save is
    /// scheduled, so the caller has to save afterwards; the same holds for every Save*Translations
    /// method here.
    /// </summary>
    public void SaveWorkTypeGroupsTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var wtgInList = WorkTypeGroups.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (wtgInList != null)
            {
                wtgInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// WorkTypes
    /// 
    public IEnumerable<Translation> GetWorkTypeTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in WorkTypes)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveWorkTypesTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var wtInList = WorkTypes.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (wtInList != null)
            {
                wtInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// Materials
    /// 
    public IEnumerable<Translation> GetMaterialsTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in Materials)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveMaterialsTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var materialInList = Materials.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (materialInList != null)
            {
                materialInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// MeterialProperties
    /// 
    public IEnumerable<Translation> GetMaterialPropertyTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in MaterialProperties)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveMaterialPropertiesTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var mpInList = MaterialProperties.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (mpInList != null)
            {
                mpInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// MeterialTreatmentParameters
    /// 
    public IEnumerable<Translation> GetTreatmentPropertyTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in TreatmentParameters)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveTreatmentPropertiesTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var tpInList = TreatmentParameters.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (tpInList != null)
            {
                tpInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// <summary>
    /// The treatment parameter must exist: for an unknown shortName, tp is null and reading its
    /// Values throws. The list follows the stored order of the values.
    /// </summary>
    public IEnumerable<Translation> GetTreatmentPropertyValueTranslations(string shortName, string languageKey)
    {
        var tp = TreatmentParameters.FirstOrDefault(x => x.ShortName == shortName);
        var list = new List<Translation>();

        foreach (var item in tp.Values)
        {
            list.Add(item.GetTranslation(languageKey));
        }

        return list;
    }

    /// <summary>
    /// For each value of the parameter, the translation whose ShortName matches is passed on; a
    /// value with no matching entry receives null.
    /// </summary>
    public void SaveTreatmentPropertyValueTranslations(string shortName, IEnumerable<Translation> translations, bool isDefaultLanguage)
    {
        var textFieldInList = TreatmentParameters.FirstOrDefault(x => x.ShortName == shortName);
        if (textFieldInList != null)
        {
            foreach (var value in textFieldInList.Values)
            {
                value.AddOrChangeTranslation(
                    translations.FirstOrDefault(x => x.ShortName == value.ShortName), isDefaultLanguage);
            }
        }
    }

    /// 
    /// NumericEnumerativeField
    /// 
    public IEnumerable<Translation> GetNumericEnumerativeFieldTranslations(string languageKey)
    {
        // Field translations also carry the field's GroupShortName and are ordered by group, then
        // by ShortName.
        var list = new List<Translation>();

        foreach (var item in Fields.NumericEnumerativeFields)
        {
            var translation = item.GetTranslation(languageKey);
            translation.GroupShortName = item.GroupShortName;
            list.Add(translation);
        }

        return list.OrderBy(x => x.GroupShortName).ThenBy(x => x.ShortName);
    }

    public void SaveNumericEnumerativeFieldTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var fieldInList = Fields.NumericEnumerativeFields.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (fieldInList != null)
            {
                fieldInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    public IEnumerable<Translation> GetNumericFieldTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in Fields.NumericFields)
        {
            var translation = item.GetTranslation(languageKey);
            translation.GroupShortName = item.GroupShortName;
            list.Add(translation);
        }

        return list.OrderBy(x => x.GroupShortName).ThenBy(x => x.ShortName);
    }

    public void SaveNumericFieldTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var fieldInList = Fields.NumericFields.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (fieldInList != null)
            {
                fieldInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    public IEnumerable<Translation> GetBooleanFieldTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in Fields.BooleanFields)
        {
            var translation = item.GetTranslation(languageKey);
            translation.GroupShortName = item.GroupShortName;
            list.Add(translation);
        }

        return list.OrderBy(x => x.GroupShortName).ThenBy(x => x.ShortName);
    }

    public void SaveBooleanFieldTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var fieldInList = Fields.BooleanFields.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (fieldInList != null)
            {
                fieldInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    public IEnumerable<Translation> GetTextFieldTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in Fields.TextFields)
        {
            var translation = item.GetTranslation(languageKey);
            translation.GroupShortName = item.GroupShortName;
            list.Add(translation);
        }

        return list.OrderBy(x => x.GroupShortName).ThenBy(x => x.ShortName);
    }

    public void SaveTextFieldTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var fieldInList = Fields.TextFields.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (fieldInList != null)
            {
                fieldInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    public IEnumerable<Translation> GetProfileFieldTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in Fields.ProfileFields)
        {
            var translation = item.GetTranslation(languageKey);
            translation.GroupShortName = item.GroupShortName;
            list.Add(translation);
        }

        return list.OrderBy(x => x.GroupShortName).ThenBy(x => x.ShortName);
    }

    public void SaveProfileFieldTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var fieldInList = Fields.ProfileFields.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (fieldInList != null)
            {
                fieldInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// CamTypes
    /// 
    public IEnumerable<Translation> GetCamTypeTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in CamTypes)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveCamTypeTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var camTypeInList = CamTypes.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (camTypeInList != null)
            {
                camTypeInList.AddOrChangeTranslation(translation, false);
            }
        }
    }
    /// 
    /// GroupAttributes
    /// 

    public string GetGroupAttributeTranslation(string groupShortName)
    {
        // Blank input returns null rather than the fallback text.
        if (string.IsNullOrWhiteSpace(groupShortName))
        {
            return null;
        }

        // The lookup uses the current language from SettingsStoreBase rather than a parameter.
        var groupAttributeInList = GroupAttributes.FirstOrDefault(f => f.ShortName == groupShortName)?.GetTranslation(SettingsStoreBase.Language);
        var value = groupAttributeInList?.Value;

        // Picks the translated Value if it is not blank, else the translation's DefaultValue, else
        // a fixed text. Example: groupShortName abc with no stored attribute gives No translation:
        // abc.
        return !string.IsNullOrWhiteSpace(value) ? value : groupAttributeInList?.DefaultValue ?? $"No translation: {groupShortName}";
    }

    public IEnumerable<Translation> GetGroupAttributesTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in GroupAttributes)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveGroupAttributesTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var groupAttributeInList = GroupAttributes.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (groupAttributeInList != null)
            {
                groupAttributeInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// MaterialAbutmentTypes
    /// 
    public IEnumerable<Translation> GetMaterialAbutmentTypeTranslations(string languageKey)
    {
        var list = new List<Translation>();

        foreach (var item in MatrialAbutmentTypes)
        {
            var translation = item.GetTranslation(languageKey);
            list.Add(translation);
        }

        return list.OrderBy(x => x.ShortName);
    }

    public void SaveMaterialAbutmentTypeTranslations(IEnumerable<Translation> translations)
    {
        foreach (var translation in translations)
        {
            var materialAbutmentTypeInList = MatrialAbutmentTypes.FirstOrDefault(x => x.ShortName == translation.ShortName);
            if (materialAbutmentTypeInList != null)
            {
                materialAbutmentTypeInList.AddOrChangeTranslation(translation, false);
            }
        }
    }

    /// 
    /// Field values / choices
    ///

    public IEnumerable<Translation> GetTextFieldValueTranslations(string shortName, string languageKey)
    {
        // The text field must exist; an unknown shortName leaves textField null and the loop
        // throws.
        var textField = Fields.TextFields.FirstOrDefault(x => x.ShortName == shortName);
        var list = new List<Translation>();

        foreach (var choice in textField.Choices)
        {
            list.Add(choice.GetTranslation(languageKey));
        }

        return list;
    }

    public void SaveTextFieldValueTranslations(string shortName, IEnumerable<Translation> translations, bool isDefaultLanguage)
    {
        var textFieldInList = Fields.TextFields.FirstOrDefault(x => x.ShortName == shortName);
        if (textFieldInList != null)
        {
            foreach (var value in textFieldInList.Choices)
            {
                value.AddOrChangeTranslation(
                    translations.FirstOrDefault(x => x.ShortName == value.ShortName), isDefaultLanguage);
            }
        }
    }

    public IEnumerable<Translation> GetNumericEnumerativeFieldValueTranslations(string shortName, string languageKey)
    {
        // Same precondition as the text-field variant, applied to the options of a numeric
        // enumerative field.
        var numericEnumerativeField = Fields.NumericEnumerativeFields.FirstOrDefault(x => x.ShortName == shortName);
        var list = new List<Translation>();

        foreach (var option in numericEnumerativeField.Options)
        {
            list.Add(option.GetTranslation(languageKey));
        }

        return list;
    }

    public void SaveNumericEnumerativeFieldValueTranslations(string shortName, IEnumerable<Translation> translations, bool isDefaultLanguage)
    {
        var numericEnumerativeFieldInList = Fields.NumericEnumerativeFields.FirstOrDefault(x => x.ShortName == shortName);
        if (numericEnumerativeFieldInList != null)
        {
            foreach (var value in numericEnumerativeFieldInList.Options)
            {
                value.AddOrChangeTranslation(
                    translations.FirstOrDefault(x => x.ShortName == value.ShortName), isDefaultLanguage);
            }
        }
    }

    public IEnumerable<Translation> GetProfileFieldValueTranslations(string shortName, string languageKey)
    {
        // Same precondition, applied to the profiles of a profile field.
        var profileField = Fields.ProfileFields.FirstOrDefault(x => x.ShortName == shortName);
        var list = new List<Translation>();

        foreach (var profile in profileField.Profiles)
        {
            list.Add(profile.GetTranslation(languageKey));
        }

        return list;
    }

    public void SaveProfileFieldValueTranslations(string shortName, IEnumerable<Translation> translations, bool isDefaultLanguage)
    {
        var profileFieldInList = Fields.ProfileFields.FirstOrDefault(x => x.ShortName == shortName);
        if (profileFieldInList != null)
        {
            foreach (var value in profileFieldInList.Profiles)
            {
                value.AddOrChangeTranslation(
                    translations.FirstOrDefault(x => x.ShortName == value.ShortName), isDefaultLanguage);
            }
        }
    }

    /// <summary>
    /// Lists one entry per choice of the property for language, in AllChoices order: the existing
    /// translation for that language and key, or a new placeholder with an empty Value. Language en
    /// and a null property both give an empty list.
    /// </summary>
    public IEnumerable<MaterialPropertyValueTranslation> GetAllMaterialPropertyValuesForTranslation(MaterialProperty property, string language)
    {
        var ret = new List<MaterialPropertyValueTranslation>();
        if (language == "en")
        {
            return ret;
        }

        if (property == null)
        {
            return ret;
        }


        foreach (var choice in property.AllChoices)
        {
            var translation = property.PropertyValueTranslations.FirstOrDefault(x => x.Language == language && x.Key == choice);
            if (translation == null)
            {
                ret.Add(new MaterialPropertyValueTranslation { Key = choice, Language = language, Value = string.Empty });
            }
            else
            {
                ret.Add(translation);
            }
        }

        return ret;
    }

    /// <summary>
    /// Replaces the link's value translations for one language: all entries with that Language are
    /// removed, then translations are added as given, whatever Language they carry. Does nothing if
    /// the material or its link to property is missing, and schedules no save.
    /// </summary>
    public void UpdateMaterialPropertyValueTranslations(Material material, MaterialProperty property, IEnumerable<MaterialPropertyValueTranslation> translations, string language)
    {
        var m = Materials.FirstOrDefault(x => x.Id == material.Id);

        if (m != null)
        {
            var p = m.Properties.FirstOrDefault(x => x.MaterialPropertyId == property.Id);

            if (p != null)
            {

                // ToList snapshots the matches because the loop removes from the collection it
                // filters.
                foreach (var t in p.PropertyValueTranslations.Where(x => x.Language == language).ToList())
                {
                    p.PropertyValueTranslations.Remove(t);
                }

                foreach (var t in translations)
                {
                    p.PropertyValueTranslations.Add(t);
                }
            }
        }
    }

    #endregion

    #region Config validation

    /// <summary>
    /// Runs the work type, material and field Id checks in that order. Each later check only runs
    /// while the result is still successful, so the result reports the first duplicate found.
    /// </summary>
    public PortalResult CheckConsistency(string configurationName)
    {
        var ret = new PortalResult();

        CheckWorktypes(ret, configurationName);
        CheckMaterials(ret, configurationName);
        CheckFields(ret, configurationName);

        return ret;
    }

    private void CheckWorktypes(PortalResult result, string configurationName)
    {
        var ids = new List<Guid>();
        ids.AddRange(WorkTypes.Select(x => x.Id).Distinct());

        // Fewer distinct Ids than rows means a duplicate. Example: Ids A, A, B give 2 distinct Ids
        // against 3 rows.
        if ((ids.Count < WorkTypes.Count))
        {
            result.ServerResult = EResult.ClientError;
            result.Message = Resources.GetString("WorktypeIdsNotUniqueMessage", configurationName);
        }
        else
        {
            result.ServerResult = EResult.Success;
        }
    }

    private void CheckMaterials(PortalResult result, string configurationName)
    {
        if (result.Success)
        {
            var ids = new List<Guid>();
            ids.AddRange(Materials.Select(x => x.Id).Distinct());

            if ((ids.Count < Materials.Count))
            {
                result.ServerResult = EResult.ClientError;
                result.Message = Resources.GetString("MaterialIdsNotUniqueMessage", configurationName);
            }
            else
            {
                result.ServerResult = EResult.Success;
            }
        }
    }

    private void CheckFields(PortalResult result, string configurationName)
    {
        if (result.Success)
        {
            var ids = Fields.GetAllFieldIds().Distinct().ToList();
            // Compared with the total row count of the five field lists.
            var count = Fields.NumericFields.Count + Fields.BooleanFields.Count + Fields.TextFields.Count + Fields.NumericEnumerativeFields.Count + Fields.ProfileFields.Count;
            if ((ids.Count < count))
            {
                result.ServerResult = EResult.ClientError;
                result.Message = Resources.GetString("FieldIdsNotUniqueMessage", configurationName);
            }
            else
            {
                result.ServerResult = EResult.Success;
            }
        }
    }

    #endregion

    #region export

    /// <summary>
    /// Writes an XML index of the configuration: a Configuration root named after DisplayName, with
    /// one section each for work types, materials, material properties and the five field kinds.
    /// Each entry is an element named after the item's runtime type, holding its ShortName as text
    /// and its Id as an attribute, sorted by ShortName.
    /// </summary>
    public async Task ExportMasterData(LTSFile toFile)
    {
        var doc = new XDocument();
        // Root Element
        var eleRoot = new XElement("Configuration");
        XAttribute attName = new XAttribute("name", DisplayName.Value);
        eleRoot.Add(attName);
        doc.Add(eleRoot);
        // WorkTypes Element
        var eleWorkTypes = new XElement("WorkTypes");
        eleRoot.Add(eleWorkTypes);
        // Add children
        foreach (var item in WorkTypes.OrderBy(x => x.ShortName))
        {
            // GetType().Name makes the tag follow the runtime type, so a derived instance gets its
            // own tag name.
            XElement eleWorkType = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleWorkType.Add(attId);
            eleWorkTypes.Add(eleWorkType);
        }


        // Materials Element
        var eleMaterials = new XElement("Materials");
        eleRoot.Add(eleMaterials);
        // Add children
        foreach (var item in Materials.OrderBy(x => x.ShortName))
        {
            XElement eleMaterial = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleMaterial.Add(attId);
            eleMaterials.Add(eleMaterial);
        }

        // MaterialProperties Element
        var eleMaterialProperties = new XElement("MaterialProperties");
        eleRoot.Add(eleMaterialProperties);
        // Add children
        foreach (var item in MaterialProperties.OrderBy(x => x.ShortName))
        {
            XElement eleMaterialProperty = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleMaterialProperty.Add(attId);
            eleMaterialProperties.Add(eleMaterialProperty);
        }

        // NumericFields Element
        var eleNumericFields = new XElement("NumericFields");
        eleRoot.Add(eleNumericFields);
        // Add children
        foreach (var item in Fields.NumericFields.OrderBy(x => x.ShortName))
        {
            XElement eleNumericField = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleNumericField.Add(attId);
            eleNumericFields.Add(eleNumericField);
        }

        // NumericEnumerativeFields Element
        var eleNumericEnumerativeFields = new XElement("NumericEnumerativeFields");
        eleRoot.Add(eleNumericEnumerativeFields);
        // Add children
        foreach (var item in Fields.NumericEnumerativeFields.OrderBy(x => x.ShortName))
        {
            XElement eleNumericEnumerativeField = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleNumericEnumerativeField.Add(attId);
            eleNumericEnumerativeFields.Add(eleNumericEnumerativeField);
        }

        // BooleanFields Element
        var eleBooleanFields = new XElement("BooleanFields");
        eleRoot.Add(eleBooleanFields);
        // Add children
        foreach (var item in Fields.BooleanFields.OrderBy(x => x.ShortName))
        {
            XElement eleBooleanField = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleBooleanField.Add(attId);
            eleBooleanFields.Add(eleBooleanField);
        }

        // TextFields Element
        var eleTextFields = new XElement("TextFields");
        eleRoot.Add(eleTextFields);
        // Add children
        foreach (var item in Fields.TextFields.OrderBy(x => x.ShortName))
        {
            XElement eleTextField = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleTextField.Add(attId);
            eleTextFields.Add(eleTextField);
        }

        // ProfileFields Element
        var eleProfileFields = new XElement("ProfileFields");
        eleRoot.Add(eleProfileFields);
        // Add children
        foreach (var item in Fields.ProfileFields.OrderBy(x => x.ShortName))
        {
            XElement eleProfileField = new XElement(item.GetType().Name, item.ShortName);
            XAttribute attId = new XAttribute("Id", item.Id.ToString());
            eleProfileField.Add(attId);
            eleProfileFields.Add(eleProfileField);
        }

        // Written as UTF-8; the completion dialog's title is the display name of the current app
        // mode.
        await DataStorage.WriteFileAsync(toFile, doc.ToString(), UnicodeEncoding.Utf8);
        _ = await MessageBox.ShowOkAsync(Resources.AppModeProperty.Value.GetDisplayName(), Resources.GetString("Message_ExportFinished"), new DialogID());
    }

    #endregion

    #region Trim

    /// <summary>
    /// Trims the configuration to contain only materials and work types that actually have usages
    /// </summary>
    public void Trim()
    {
        // Without materials nothing is trimmed, so a configuration with no materials keeps all its
        // work types.
        if (!GetMaterials().Any())
        {
            return;
        }

        // Remove Materials and WorkTypes that are not used by any WorkTypes
        {
            // First pass, driven by materials: every current material Id is kept, links survive
            // only if their material exists, and work types survive only if a surviving link names
            // them. Field rows of dropped links and dropped work types go with them.
            var availableMTs = new List<Guid>(GetMaterials().Select((m) => m.Id));
            var availableWTMTs = new List<WorkTypeMaterial>(WorkTypeMaterials.Where((wtmt) => availableMTs.Any((mt) => mt == wtmt.MaterialId)));
            var availableWTs = new List<Guid>(availableWTMTs.Select((wtmt) => wtmt.WorkTypeId));

            // availableMTs holds every material Id at this point, so this removal finds nothing in
            // the first pass.
            Materials.RemoveAll((mt) => availableMTs.All((id) => id != mt.Id));
            WorkTypeMaterials.RemoveAll((mtwt) => availableWTMTs.All((a) => a.Id != mtwt.Id));
            WorkTypes.RemoveAll((wt) => availableWTs.All((id) => id != wt.Id));
            NumericWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            TextWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            BooleanWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            NumericEnumerativeWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            ProfileWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));

            NumericWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            TextWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            BooleanWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            NumericEnumerativeWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            ProfileWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
        }

        // Remove everything that is not used by any Material
        {
            // Second pass, driven by the work types left after the first: links survive only if
            // their work type exists, and materials only if a surviving link names them. Example:
            // materials M1 and M2, work types W1, W2 and W3, links W1-M1 and W2-M1. The first pass
            // drops W3 and its rows, the second drops M2, leaving W1, W2, M1 and both links.
            var availableWTs = new List<Guid>(GetWorkTypes().Select((m) => m.Id));
            var availableWTMTs = new List<WorkTypeMaterial>(WorkTypeMaterials.Where((wtmt) => availableWTs.Any((mt) => mt == wtmt.WorkTypeId)));
            var availableMTs = new List<Guid>(availableWTMTs.Select((wtmt) => wtmt.MaterialId));

            Materials.RemoveAll((mt) => availableMTs.All((id) => id != mt.Id));
            WorkTypeMaterials.RemoveAll((mtwt) => availableWTMTs.All((a) => a.Id != mtwt.Id));
            WorkTypes.RemoveAll((wt) => availableWTs.All((id) => id != wt.Id));
            NumericWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            TextWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            BooleanWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            NumericEnumerativeWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));
            ProfileWorkTypeMaterialFields.RemoveAll((f => availableWTMTs.All((a) => a.Id != f.WorkTypeMaterialId)));

            NumericWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            TextWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            BooleanWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            NumericEnumerativeWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
            ProfileWorkTypeFields.RemoveAll((f => availableWTs.All((id) => id != f.WorkTypeId)));
        }
    }

    #endregion

    #region split

    /// <summary>
    /// Writes one trimmed configuration per material next to File. For each material, Materials is
    /// narrowed to that one, the whole object is serialized and read back into a separate
    /// Configuration, and that copy is trimmed. The copy is written as ShortName.wtd, plus a
    /// version.json header built from v, the material's DisplayName and modes. The original list is
    /// put back after the loop.
    /// </summary>
    public async Task SplitByMaterialsAsync(Version v, string modes)
    {
        // Error makes a reference loop throw here, where Serialize would skip it, and
        // Formatting.None writes compact JSON.
        var jss = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Error,
            Formatting = Newtonsoft.Json.Formatting.None
        };

        // The snapshot is what the loop iterates and what is restored at the end. While the loop
        // runs, Materials holds a single entry, and any reader of this instance sees that.
        var ms = Materials.ToList();
        var path = await File.GetParentAsync();

        foreach (var m in ms)
        {
            Materials.Clear();
            Materials.Add(m);

            var content = JsonConvert.SerializeObject(this, jss);
            // The JSON round trip gives an independent Configuration with no File and a null Hash,
            // so Trim can prune it without touching this instance. VersionConverter handles
            // Version values during the read.
            var config = JsonConvert.DeserializeObject<Configuration>(content, new VersionConverter());
            config.Trim();
            content = JsonConvert.SerializeObject(config, jss);

            // ReplaceExisting overwrites an earlier split file. Two materials with the same
            // ShortName write to the same file, and the later one wins.
            var dstF = await path.CreateFileAsync($"{m.ShortName}.wtd", CreationCollisionOption.ReplaceExisting);
            await DataStorage.WriteFileAsync(dstF, content, UnicodeEncoding.Utf8);
            _ = await (await LTSFile.CreateFileFromPathAsync($"{dstF.Path}.version.json")).SerializeJsonDataAsync(new Managing.LPLHeader(v, m.DisplayName, modes, string.Empty));
        }

        Materials.Clear();
        foreach (var m in ms)
        {
            Materials.Add(m);
        }
    }

    /// <summary>
    /// Same procedure per work type: WorkTypes is narrowed to one entry and the clone is trimmed,
    /// so only materials linked to that work type survive. The result is written as ShortName.wtd
    /// with its version header, and the list is restored afterwards.
    /// </summary>
    public async Task SplitByWorktypesAsync(Version v, string modes)
    {
        var jss = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Error,
            Formatting = Newtonsoft.Json.Formatting.None
        };

        var ws = WorkTypes.ToList();
        var path = await File.GetParentAsync();

        foreach (var w in ws)
        {
            WorkTypes.Clear();
            WorkTypes.Add(w);

            var content = JsonConvert.SerializeObject(this, jss);
            var config = JsonConvert.DeserializeObject<Configuration>(content, new VersionConverter());
            config.Trim();
            content = JsonConvert.SerializeObject(config, jss);

            var dstF = await path.CreateFileAsync($"{w.ShortName}.wtd", CreationCollisionOption.ReplaceExisting);
            await DataStorage.WriteFileAsync(dstF, content, UnicodeEncoding.Utf8);
            _ = await (await LTSFile.CreateFileFromPathAsync($"{dstF.Path}.version.json")).SerializeJsonDataAsync(new Managing.LPLHeader(v, w.DisplayName, modes, string.Empty));
        }

        WorkTypes.Clear();
        foreach (var w in ws)
        {
            WorkTypes.Add(w);
        }
    }

    #endregion

    #region validate

    /// <summary>
    /// Checks every material link to a property whose ShortName is profile, ignoring case. For each
    /// value category, a height is parsed from the category's DisplayName through ProfileUtils.
    /// When a height is found, the settings parsed from the category's first value must contain
    /// ModelThickness with the same integer. A mismatch or a missing setting shows a dialog and
    /// makes the result false, and checking continues, so one run can show several dialogs.
    /// </summary>
    public async Task<bool> ValidateAsync()
    {
        var valid = true;

        foreach (var m in Materials)
        {
            foreach (var m2p in m.Properties)
            {
                var id = m2p.MaterialPropertyId;
                if (string.Equals(MaterialProperties.FirstOrDefault(x => x.Id == id)?.ShortName, "profile", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var mpvc in m2p.PropertyValueCategories)
                    {
                        var key = mpvc.DisplayName;
                        var localProfileName = ProfileUtils.ParseProfileName(key);

                        // The second part of the parsed name is tried first and the fourth is the
                        // fallback; if neither converts to an int, the category needs no
                        // ModelThickness.
                        var shownHeight = localProfileName.Item2.AsInt() ?? localProfileName.Item4.AsInt();
                        var needsHeight = shownHeight != null;

                        var modelThicknessFound = false;
                        // Only the first value string of the category is inspected.
                        var settings = ProfileUtils.SplitProfileString(mpvc.Values.FirstOrDefault());
                        foreach (var set in settings)
                        {
                            var k = set.Key;
                            var v = set.Value;
                            if (string.Equals(k, "ModelThickness", StringComparison.OrdinalIgnoreCase))
                            {
                                if (needsHeight)
                                {
                                    // Example: a height of 3 with ModelThickness 4 fails, and
                                    // ModelThickness 3 passes.
                                    if (v.AsInt() != shownHeight)
                                    {
                                        valid = false;
                                        _ = await MessageBox.ShowOkAsync(Resources.GetString("WTDCheck_BadModelThickness_Title"),
                                            Resources.GetString("WTDCheck_BadModelThickness", m.DisplayName, key), new DialogID(3));
                                    }

                                    modelThicknessFound = true;
                                }
                            }
                        }

                        if (needsHeight && !modelThicknessFound)
                        {
                            valid = false;
                            _ = await MessageBox.ShowOkAsync(Resources.GetString("WTDCheck_MissingModelThickness_Title"),
                                        Resources.GetString("WTDCheck_MissingModelThickness", m.DisplayName, key), new DialogID(6));

                        }
                    }
                }
            }
        }

        return valid;
    }

    #endregion

    #region Load

    /// <summary>
    /// Deserializes the file into a new instance. On success File is set, so later saves go back to
    /// the same file. On failure the result carries ClientError and a message, with Data null. Hash
    /// stays null, so saves of a loaded configuration keep its Id until a caller sets Hash.
    /// </summary>
    public static async Task<PortalResult<Configuration>> LoadFromFileAsync(LTSFile file)
    {
        var result = new PortalResult<Configuration>();
        result.Data = await DataStorage.DeserializeJsonData<Configuration>(file, false);

        if (result.Data == null)
        {
            result.Message = Resources.GetString("Error_LoadingWorkTypeConfiguration");
            result.ServerResult = EResult.ClientError;
        }
        else
        {
            result.Data.File = file;
            result.ServerResult = EResult.Success;
        }
        return result;
    }

    #endregion

    #region schema

    /// <summary>
    /// Reads the schema asset once and keeps it in JSON_SCHEMA. With no assets folder the cache
    /// stays empty and the empty string is returned.
    /// </summary>
    private static async Task<string> GetSchemaDefinition()
    {
        if (string.IsNullOrEmpty(JSON_SCHEMA))
        {
            var folder = await DataStorage.GetAssetsFolder();

            if (folder != null)
                JSON_SCHEMA = await DataStorage.ReadTextFileAsync(folder, JSON_SCHEMA_FILENAME, false, true, UnicodeEncoding.Utf8);
        }

        return JSON_SCHEMA;
    }

    #endregion

    #region "Current instance"

    /// <summary>
    /// Sets the process-wide current configuration; the previous one is replaced without being
    /// saved.
    /// </summary>
    public static void SetCurrent(Configuration configuration)
    {
        _current = configuration;
    }

    public static Configuration GetCurrent()
    {
        return _current;
    }

    #endregion

    /// <summary>
    /// Writes the merge result and its version sidecar under the same static lock as Serialize, so
    /// merge writes and configuration saves never overlap. Nothing is written when subFolder is
    /// null or hasMergedResult is true. rootO is written compactly, and the sidecar named after
    /// MergeFile with .version.json appended holds baseVersion as JSON.
    /// </summary>
    public async Task WriteMergeFile(LTSFolder subFolder, bool hasMergedResult, string MergeFile, Version baseVersion, JObject rootO)
    {
        await _SaveLock.WaitAsync();

        try
        {
            if (subFolder != null && !hasMergedResult)
            {
                // Only the Formatting of these settings is used, passed to JObject.ToString.
                var jss = new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Error,
                    Formatting = Newtonsoft.Json.Formatting.None
                };
                await DataStorage.WriteFileAsync(subFolder, MergeFile, rootO.ToString(jss.Formatting), UnicodeEncoding.Utf8);
                await DataStorage.WriteFileAsync(subFolder, $"{MergeFile}.version.json", baseVersion.StringifyJson(), UnicodeEncoding.Utf8);
            }
        }
        finally
        {
            _SaveLock.Release();
        }
    }
}
