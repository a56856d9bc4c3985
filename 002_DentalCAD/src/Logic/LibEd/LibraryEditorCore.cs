/*
 * Builds and holds the library editor's state as one lazily created singleton. It scans the data
 * storage root for tooth-editor and setup-editor projects and turns them into ToothItem and
 * TeethmasterItem lists, each with a live view of its selected entries. Its opt-in JSON settings
 * are written into and read back from a tool-state dictionary under one tag. Before a restore
 * populates the instance, BeforeDeserializingAsync resets every setting to its default.
 * TeethmasterItem copies a chosen zip and its matching png into the current project folder, or
 * removes them, then asks the second root view model to refresh.
 */
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP.FileFormats;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;


namespace Dental.CAD.Logic.LibEd
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so the item lists, selections and root view
    /// models stay out of saved state.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Singleton]
    public class LibraryEditorCore : SerializedPropertyChangedBase, IHistoryProvider
    {
        /// <summary>
        /// Backing list that FetchToothItemsAsync synchronizes. Outside code sees it through the
        /// adapter and the filtered selection.
        /// </summary>
        [JsonIgnore] private readonly ObservableCollection<ToothItem> _toothItems = new();
        [JsonIgnore] private ObservableCollectionAdapter<ToothItem> _toothItemsAdapter;
        /// <summary>
        /// Holds the tooth items whose IsSelected is true. Because IsSelected is listed as a
        /// dependency, the view updates when that flag changes, not only when items are added or
        /// removed.
        /// </summary>
        [JsonIgnore] public readonly FilteredObservableCollection<ToothItem> SelectedToothItems;
        [JsonIgnore] public readonly Property<TeethSelectionVM> RootVM1 = new();

        [JsonIgnore] private readonly ObservableCollection<TeethmasterItem> _teethmasterItems = new();
        [JsonIgnore] private ObservableCollectionAdapter<TeethmasterItem> _teethmasterItemsAdapter;
        [JsonIgnore] public readonly FilteredObservableCollection<TeethmasterItem> SelectedTeethmasterItems;
        [JsonIgnore] public readonly Property<SolbenorSelectionVM> RootVM2 = new();

        public const string AllColor = "#4549B2";
        public const string ReadyColor = "#5DB53D";
        public const string UnreadyColor = "#AF444D";

        [JsonProperty]
        public readonly Property<string> TeethsetName = new();

        [JsonProperty]
        public readonly Property<float> CoverMeshRadius = new(0.25f);

        [JsonProperty]
        public readonly Property<string> TeethProjectPath = new();

        [JsonProperty]
        public readonly Property<bool> LoadMode = new();

        [JsonProperty]
        public readonly Property<bool> OcclusalMode = new();

        [JsonProperty]
        public readonly Property<bool> CombinedMode = new();
        

        [JsonProperty]
        public readonly Property<string> FamilyName = new();

        [JsonProperty]
        public readonly Property<string> TeethShape = new();

        [JsonProperty]
        public readonly Property<float> Depth = new(6.5f);

        public const string TagCustomTrayCoreData = "LibraryEditorCoreData";

        /// <summary>
        /// Private, so the only instance is the one built by Nested. Each filtered collection wraps
        /// the same backing list as its adapter.
        /// </summary>
        private LibraryEditorCore()
        {
            _toothItemsAdapter = new(this, _toothItems, null);
            SelectedToothItems = new(new(ti => ti.IsSelected.Value, null, [ti => ti.IsSelected], null, null, null, null, false), this, _toothItems, null, null);

            _teethmasterItemsAdapter = new(this, _teethmasterItems, null);
            SelectedTeethmasterItems = new(new(ti => ti.IsSelected.Value, null, [ti => ti.IsSelected], null, null, null, null, false), this, _teethmasterItems, null, null);

            // RootVM1 and RootVM2 are attached along with the serialized settings, so
            // ResetAllPropertiesAsync in CleanUpAsync reaches them too.
            AttachProperties([RootVM1, TeethsetName, CoverMeshRadius, TeethProjectPath, LoadMode, OcclusalMode, CombinedMode, RootVM2, FamilyName, TeethShape, Depth]);
        }

        /// <summary>
        /// Rebuilds the tooth list from every project found by a deep search for ".tootheditor"
        /// files under the storage root. Projects without a readable manager project file, or
        /// without an accessible folder, are skipped.
        /// </summary>
        public async Task FetchToothItemsAsync()
        {
            var result = new List<ToothItem>();
            try
            {
                var dataFolder = await DataStorage.GetRootFolderAsync();
                if (dataFolder is null)
                    return;
                // Only files whose extension the geometry manager supports are considered as tooth
                // meshes.
                var types = GeometryManager.EnumSupportedExtensions().ToArray();
                var projects = await dataFolder.GetFilesAsync(FolderDepth.Deep, [".tootheditor"]);
                foreach (var project in projects)
                {
                    var readPath = Legacy.GetDirectoryName(project.Path);
                    var readFilePath = readPath + "\\" + Constants.MANAGER_PROJECT_FILE_NAME + Constants.MANAGER_PROJECT_FILE_EXTENSION;
                    var readFile = await LTSFile.TryGetFileFromPathAsync(readFilePath);
                    if (readFile is null)
                        continue;
                    var readData = await DataStorage.DeserializeJsonData<ProjectFile>(readFile);
                    var name = readData.Name.Value;
                    var folder = await LTSFolder.TryGetFolderFromPathAsync(readPath);
                    if (folder is null)
                        continue;
                    var files = await folder.GetFilesAsync(FolderDepth.Deep, [..types]);
                    foreach (var file in files)
                    {
                        var actualTNum = 0;
                        TeethOverviewViewModel.DetermineToothPosition(file, out var upper, out var lower, out var tnum, out var tside);
                        // A file must be placed in exactly one jaw: files marked both upper and
                        // lower, or neither, are ignored.
                        if (upper == lower)
                            continue;
                        if (tnum is not {} u_tnum)
                            continue;
                        string type = string.Empty;
                        // Without a side, the number gets a jaw prefix. Upper with tooth 5 gives
                        // type "U5" and number 15; lower with tooth 5 gives "L5" and 45.
                        if (tside is not {} u_tside)
                        {
                            if (upper)
                            {
                                type = "U";
                                actualTNum = 10;
                            }
                            else if (lower)
                            {
                                type = "L";
                                actualTNum = 40;
                            }
                        }
                        else
                        {
                            // With a side, the side becomes the tens digit. Side 2 and tooth 3
                            // give type "23" and number 23.
                            type = u_tside.ToString();
                            actualTNum = u_tside * 10;
                        }

                        type += u_tnum.ToString();
                        actualTNum += u_tnum;

                        // The second argument marks items that had no side, and the third records
                        // the jaw.
                        var item = new ToothItem(actualTNum, tside is null, upper);
                        item.SourcePath.Set(file.Path);
                        item.Group.Set(Resources.GetString(upper ? "SetupEditor_UpperJawOf" : "SetupEditor_LowerJawOf", name));
                        item.Type.Set(type);
                        item.Project.Set(name);
                        // Takes the name of the folder two levels above the mesh file, which is
                        // not necessarily the project folder read above.
                        item.ProjectPath.Set(Legacy.GetFileName(Legacy.GetDirectoryName(Legacy.GetDirectoryName(file.Path))));

                        result.Add(item);
                            
                        // Each item checks its own data right after it is added, so this runs once
                        // per item, one after another.
                        await item.CheckDataAsync();
                    }
                }
            }
            finally
            {
                await _toothItems.SyncCollectionAsync(result);
            }
            
        } 
        
        /// <summary>
        /// Same project discovery as FetchToothItemsAsync, but for ".setupeditor" projects. Each
        /// one contributes the zip files found directly beside its manager project file, not in
        /// subfolders.
        /// </summary>
        public async Task FetchTeethmasterItemsAsync()
        {
            var result = new List<TeethmasterItem>();
            try
            {
                var dataFolder = await DataStorage.GetRootFolderAsync();
                if (dataFolder is null)
                    return;
                var projects = await dataFolder.GetFilesAsync(FolderDepth.Deep, [".setupeditor"]);
                foreach (var project in projects)
                {
                    var readPath = Legacy.GetDirectoryName(project.Path);
                    var readFilePath = readPath + "\\" + Constants.MANAGER_PROJECT_FILE_NAME + Constants.MANAGER_PROJECT_FILE_EXTENSION;
                    var readFile = await LTSFile.TryGetFileFromPathAsync(readFilePath);
                    if (readFile is null)
                        continue;
                    var readData = await DataStorage.DeserializeJsonData<ProjectFile>(readFile);
                    var name = readData.Name.Value;
                    var path = await readFile.GetParentAsync();
                    if (path is null)
                        continue;
                    var files = await path.GetFilesAsync(FolderDepth.Shallow, [".zip"]);
                    foreach (var file in files)
                    {
                        var item = new TeethmasterItem();
                        item.SourcePath.Set(file.Path);
                        item.Group.Set(string.Empty);
                        // Shows the zip's display name alone when it matches the project name
                        // ignoring case. Otherwise it is qualified, so "Basic" in project "Set A"
                        // becomes "Basic (Set A)".
                        item.Project.Set(string.Equals(file.DisplayName, name, StringComparison.OrdinalIgnoreCase) ? file.DisplayName : $"{file.DisplayName} ({name})");

                        result.Add(item);
                    }
                }
            }
            finally
            {
                await _teethmasterItems.SyncCollectionAsync(result);
            }

        }

        [JsonIgnore]
        public IObservableDataCollection<ToothItem> ToothItems => _toothItemsAdapter;

        [JsonIgnore]
        public IObservableDataCollection<TeethmasterItem> TeethmasterItems => _teethmasterItemsAdapter;
        
        /// <summary>
        /// Sets each serialized setting back to its default before a restore, so values the content
        /// supplies are applied on top of a known baseline. The numbers match the field
        /// initializers.
        /// </summary>
        public override Task BeforeDeserializingAsync(bool flag)
        {
            LoadMode.Set(false);
            OcclusalMode.Set(false);
            CombinedMode.Set(false);
            CoverMeshRadius.Set(0.25f);
            TeethProjectPath.Set(null);
            TeethsetName.Set(null);
            Depth.Set(6.5f);
            FamilyName.Set(string.Empty);
            TeethShape.Set(string.Empty);
            return base.BeforeDeserializingAsync(flag);
        }
        
        /// <summary>
        /// Serializes the singleton, not the receiver; the two are the same object because the
        /// constructor is private.
        /// </summary>
        public string Serialize() => JsonConvert.SerializeObject(Instance);
        
        public async Task DeserializeAsync(string content)
        {
            await Instance.PopulateAsync(content);
        }
        
        public  string ID() => TagCustomTrayCoreData;
        
        /// <summary>
        /// Creates the dictionary when none is passed and stores the JSON under
        /// TagCustomTrayCoreData. Any earlier entry under that key is replaced, whatever its
        /// casing.
        /// </summary>
        public static void Serialize(ref Dictionary<string, object>? dict)
        {
            dict ??= new Dictionary<string, object>();
            dict.AddOrReplaceNoCase(TagCustomTrayCoreData, JsonConvert.SerializeObject(Instance));
        }
        
        /// <summary>
        /// When the message has no usable entry under the tag, an empty string is passed on to
        /// population instead of null.
        /// </summary>
        public static async Task DeserializeAsync(RestoreToolStateMessage e)
        {
            e.ParseSafely<string>(TagCustomTrayCoreData, out var data);
            data ??= string.Empty;
            await Instance.DeserializeAsync(data);
        }
        
        /// <summary>
        /// Resets every attached property, including both root view models.
        /// </summary>
        public Task CleanUpAsync() => ResetAllPropertiesAsync();
        
        public void RewriteFuture()
        {
        }

        /// <summary>
        /// First access runs Nested's static constructor, which builds the instance. Later accesses
        /// return that same object.
        /// </summary>
        public static LibraryEditorCore Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly LibraryEditorCore SingletonInstance;

            static Nested()
            {
                SingletonInstance = new();
            }
        }


    }

    

    /// <summary>
    /// Tile for one setup zip. Its preview image is expected beside the zip, with the same name and
    /// a .png extension.
    /// </summary>
    public class TeethmasterItem : TileItem
    {
        public readonly Property<string> SourcePath = new();

        public readonly UIPropertyC<string> Project;
        public readonly UIPropertyC<string> ImagePath;

        public TeethmasterItem()
        {
            Project = new(UID(nameof(Project)));
            // Recomputed from SourcePath: "D:\\lib\\a.zip" yields "D:\\lib\\a.png", and an empty
            // or null path yields null.
            ImagePath = new(UID(nameof(ImagePath)), UIAutoCompute.Get(SourcePath, s => string.IsNullOrEmpty(s) ? null : Legacy.GetFilePathWithoutExtension(s) + ".png"));

            AssignCmd = new AsyncRelayCommand(RCCA(nameof(AssignCmd)), null, async () =>
            {
                await AssignImplAsync();
                // After the copy, the second root view model refreshes its state if one is set;
                // otherwise a completed task is awaited.
                await (LibraryEditorCore.Instance.RootVM2.Value?.UpdateStateAsync() ?? Task.CompletedTask);
            });

            UnassignCmd = new AsyncRelayCommand(RCCA(nameof(UnassignCmd)), null, async () =>
            {
                await UnassignImplAsync();
                await (LibraryEditorCore.Instance.RootVM2.Value?.UpdateStateAsync() ?? Task.CompletedTask);
            });
       

            AttachProperties([SourcePath]);

        }

        /// <summary>
        /// Does nothing when no project folder is open. A source file that cannot be opened is
        /// skipped silently, so a missing png does not stop the zip from being copied.
        /// </summary>
        public async Task AssignImplAsync()
        {
            if (DataStorage.ProjectFolder.Value is not { } folder)
                return;
            async Task Process(string path)
            {
                if (await LTSFile.TryGetFileFromPathAsync(path) is not { } file)
                    return;
                // Existing files of the same name in the project folder are overwritten.
                await file.CopyAsync(folder, NameCollisionOption.ReplaceExisting);
            }

            await Process(SourcePath.Value);
            await Process(Legacy.GetFilePathWithoutExtension(SourcePath.Value) + ".png");
        }

        public IRelayCommand AssignCmd { get; }

        /// <summary>
        /// Deletes by bare file name from the project folder, matching the names that
        /// AssignImplAsync copies there.
        /// </summary>
        public async Task UnassignImplAsync()
        {
            if (DataStorage.ProjectFolder.Value is not { } folder)
                return;

            await folder.DeleteFileAsync(Legacy.GetFileName(SourcePath.Value));
            await folder.DeleteFileAsync(Legacy.GetFileNameWithoutExtension(SourcePath.Value) + ".png");
        }

        public IRelayCommand UnassignCmd { get; }

    }
}
