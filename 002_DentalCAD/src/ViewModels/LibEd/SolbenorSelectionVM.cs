/*
 * Lists teethmaster items for a library editor view and packs the .zip archives in the project
 * folder into one library archive. The constructor registers this view model, rebuilds the
 * drop-down choices whenever the set of item Project values changes, and seeds the version and
 * name defaults. Filter decides which items are shown from the search text and the chosen drop
 * entry. UpdateStateAsync turns the .zip files into AssignedItems and derives DisplayName from
 * their shared name prefix. ExecuteCoreAsync then unpacks each archive, reuses matching tooth sets
 * found by EqualDirs, rewrites tooth file paths and zips everything as DisplayName plus ".ziplib".
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Core3D_WinRT;

using Dental.CAD.Logic.LibEd;
using Dental.CAD.UserControls;
using Dental.CAD.Views.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;

using Newtonsoft.Json;

using static Dental.Utils.MVVM.ManagedProperties.PropertyExtensions;
using Dental.CAD.ViewModels.BaseClasses;

#endregion

namespace Dental.CAD.ViewModels.LibEd
{
    public class SolbenorSelectionVM : ProjectListViewModel<TeethmasterItem, ProjectListUserControl, SolbenorSelectionTopControl, SolbenorSelectionSideControl>
    {
        /// <summary>
        /// Version parts edited in the UI. ExecuteCoreAsync parses them as integers, and any value
        /// that does not parse falls back to 1, 0, 0 and 0 in that order.
        /// </summary>
        public readonly UIPropertyC<string> MajorVersion, MinorVersion, Revision, Build;
        /// <summary>
        /// Base name of the produced ".ziplib" file. UpdateStateAsync overwrites it with the common
        /// prefix of the archive names.
        /// </summary>
        public readonly UIPropertyC<string> DisplayName;
        /// <summary>
        /// Passed unchanged into every version.json header that ExecuteCoreAsync writes.
        /// </summary>
        public readonly UIPropertyC<string> LicensedModuleName;

        public SolbenorSelectionVM(CtorArgs args)
            : base(args)
        {
            // Turns on filtering and the project drop-down for the base list, and makes this
            // instance the editor's second root view model.
            FilterFeature.Set(false, false, true, true);
            DropFeature.Set(true, false, true, true);
            LibraryEditorCore.Instance.RootVM2.Set(this, false, true, true);

            // Watches the Project value of every teethmaster item. The callback receives the
            // collected values, sorts them, and puts the reset entry first so that it is always
            // index 0 of the drop-down.
            new CollectionPropertyWatcher<TeethmasterItem>(LibraryEditorCore.Instance.TeethmasterItems.Result.UI,
                [new CollectionPropertyWatcherBase<TeethmasterItem>.Binder<string>(ti => ti.Project, data =>
                {
                    var dropChoices = new List<string>(data);
                    dropChoices.Sort();
                    dropChoices.Insert(0, Resources.GetString("LibraryEditor_ResetDropChoice"));
                    _dropChoices.SyncCollection(dropChoices);
                })]);

            BulkAssignCmd = new AsyncRelayCommand(RCCA(nameof(BulkAssignCmd), false), null, BulkAssignImplAsync);
            // Refresh only re-fetches the shared item list. It does not call UpdateStateAsync.
            RefreshCmd = new AsyncRelayCommand(RCCA(nameof(RefreshCmd), false), null, LibraryEditorCore.Instance.FetchTeethmasterItemsAsync);

            MajorVersion = new UIPropertyC<string>(UID(nameof(MajorVersion)), new UIPropertyCA<string>(null, "2"));
            MinorVersion = new UIPropertyC<string>(UID(nameof(MinorVersion)), new UIPropertyCA<string>(null, "1"));
            Revision = new UIPropertyC<string>(UID(nameof(Revision)), new UIPropertyCA<string>(null, "0"));
            // The default Build is the current Julian day number from the crypto engine, so a
            // build made on a later day gets a larger build part.
            Build = new UIPropertyC<string>(UID(nameof(Build)), new UIPropertyCA<string>(null, CryptoEngine.Instance.GetJulianDay().ToString()));
            DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)), new UIPropertyCA<string>(null, "New Solbenor"));
            LicensedModuleName = new UIPropertyC<string>(UID(nameof(LicensedModuleName)), null);
        }

        protected override IProperty[] GetVMProperties()
        {
            // Only these two properties are reported to the base class, so a change to either of
            // them can trigger a new filter pass.
            return [SearchText, DropChoice];
        }

        protected override IPropertyByType<string> GetQueryProperty() => SearchText;

        protected override IObservableDataCollection<TeethmasterItem> GetSourceCollection() => LibraryEditorCore.Instance.TeethmasterItems;

        public override ObservableCollection<TeethmasterItem> SelectedItems => LibraryEditorCore.Instance.SelectedTeethmasterItems.Result.UI;

        /// <summary>
        /// An item is shown when its source path matches the search and either its Project or its
        /// Group matches the search together with the drop choice. The reset entry is turned into
        /// an empty choice first, so choosing "reset" does not look for that literal text.
        /// </summary>
        protected override bool Filter(TeethmasterItem item, ISearchHost host)
        {
            var dropChoice = DropChoice.Value;
            if (string.Equals(dropChoice, Resources.GetString("LibraryEditor_ResetDropChoice"), StringComparison.Ordinal))
                dropChoice = string.Empty;

            return item.SourcePath.MatchSearch(host)
                && (item.Project.MatchSearch(host, dropChoice)
                    || item.Group.MatchSearch(host, dropChoice));
        }

        /// <summary>
        /// Uses the singular text only for exactly one item. A count of 0 gets the plural text, for
        /// example "0 " followed by the plural string.
        /// </summary>
        protected override string FormatSelectionText(int count) => count == 1 ? $"{count} {Resources.GetString("SingleSelectedTeethmasterItem")}" : $"{count} {Resources.GetString("MultipleSelectedTeethmasterItems")}";

        protected override string GetImportSuggestionLabelTextKey() => "Label_AddTeethmasterItem";

        protected override string GetImportSuggestionButtonCaptionKey() => "Button_AddTeethmasterItem_Content";

        protected override string GetImportSuggestionButtonHelpKey() => "ToolTip_AddTeethmasterItem_Content";

        public override Task GlobalActionAsync() => Task.CompletedTask;

        private readonly ObservableCollection<string> _dropChoices = new();
        public override ObservableCollection<string> DropChoices => _dropChoices;

        /// <summary>
        /// Grouping is switched off, which is why GroupValue returns an empty string and
        /// GroupProperty returns null.
        /// </summary>
        protected override UIPropertyCA<bool> UseGrouping() => new(null, false);

        protected override string GroupValue(TeethmasterItem o) => string.Empty;

        protected override IPropertyByType<string> GroupProperty(TeethmasterItem o) => null;

        protected override string GetNoGroupString() => Resources.GetString("TeethmasterItem_NoGroup");

        protected override async Task ClearSelectedItemsAsync()
        {
            // Works on a snapshot taken from the UI collection, so deselecting items does not
            // change the sequence being enumerated.
            var items = await SelectedItems.FromUIAsync();
            foreach (var ti in items)
            {
                ti.IsSelected.Set(false, false, true, true);
            }
        }

        /// <summary>
        /// When the view is shown, the order matters: it fetches items, waits for the filtered list
        /// to settle, resets the drop choice, and only then rebuilds AssignedItems. Hiding the view
        /// stops after the base handling.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);
            if (!show)
                return;

            await LibraryEditorCore.Instance.FetchTeethmasterItemsAsync();
            await ProjectsFiltered.WaitOperationsCompletionAsync();
            DropChoice.Set(Resources.GetString("LibraryEditor_ResetDropChoice"), false, true, true);
            await UpdateStateAsync();
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            // System.Version takes major, minor, build, revision, which is why Build is passed
            // third and Revision fourth.
            var version = new Version(MajorVersion.Value.AsInt32() ?? 1, MinorVersion.Value.AsInt32() ?? 0, Build.Value.AsInt32() ?? 0, Revision.Value.AsInt32() ?? 0);
            var pFolder = DataStorage.ProjectFolder.Value;
            if (pFolder == null)
                return false;

            // "library" is recreated empty on every run. "Teeth" and "Solbenor" inside it collect
            // the results from all archives.
            var dstFolder = await pFolder.CreateFolderAsync("library", CreationCollisionOption.ReplaceExisting);
            if (dstFolder == null)
                return false;
            var dstFolder1 = await dstFolder.CreateFolderAsync("Teeth", CreationCollisionOption.OpenIfExists);
            var dstFolder2 = await dstFolder.CreateFolderAsync("Solbenor", CreationCollisionOption.OpenIfExists);

            var files = await pFolder.GetFilesAsync(FolderDepth.Shallow, ".zip");
            // The progress total is the number of archives, but Increment is reached only by
            // archives that pass every check below.
            using (var progress = new ProgressRegion(files.Count))
            {
                foreach (var file in files)
                {
                    // "analysis" is replaced for each archive, so files left over from the
                    // previous archive never mix with the current one.
                    var srcFolder = await pFolder.CreateFolderAsync("analysis", CreationCollisionOption.ReplaceExisting);
                    if (!await file.UnzipAsync(srcFolder.Path))
                        continue;

                    var srcFolder1 = await srcFolder.TryGetFolderAsync("Teeth");
                    var srcFolder2 = await srcFolder.TryGetFolderAsync("Solbenor");
                    // Archives without both a Teeth and a Solbenor folder are skipped without
                    // being counted in the progress.
                    if (srcFolder1 == null || srcFolder2 == null)
                    {
                        continue;
                    }

                    // Each of the Teeth and Solbenor folders must contain exactly one subfolder.
                    // Archives with none or several are skipped.
                    var srcFolders1 = await srcFolder1.GetFoldersAsync();
                    if (srcFolders1.Count != 1)
                    {
                        continue;
                    }
                    srcFolder1 = srcFolders1[0];

                    var srcFolders2 = await srcFolder2.GetFoldersAsync();
                    if (srcFolders2.Count != 1)
                    {
                        continue;
                    }
                    srcFolder2 = srcFolders2[0];

                    // Only the first item of the Solbenor config is used as the teethmaster. A
                    // config that cannot be read, or that has no items, skips the archive.
                    var solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(srcFolder2, "config.xml");
                    var teethmaster = solbenor?.AllItems.FirstOrDefault();
                    if (teethmaster == null)
                    {
                        continue;
                    }

                    // Looks for a tooth set already in the library that EqualDirs finds equal to
                    // this archive's set. If several match, the last one enumerated wins, and if
                    // none match, a new folder named after the source folder is created.
                    LTSFolder substituteFolder1 = null;
                    var folders = await dstFolder1.GetFoldersAsync();
                    foreach (var folder in folders)
                    {
                        if (await EqualDirs(folder, srcFolder1))
                            substituteFolder1 = folder;
                    }
                    if (substituteFolder1 == null)
                    {
                        substituteFolder1 = await dstFolder1.CreateFolderAsync(srcFolder1.Name, CreationCollisionOption.FailIfExists);
                    }

                    // The moved folder's actual name is taken from the result, because a name
                    // collision can give it a generated unique name.
                    substituteFolder1 = await srcFolder1.MoveAsync(substituteFolder1, NameCollisionOption.GenerateUniqueName);
                    var tsName = substituteFolder1.Name;

                    foreach (var td in teethmaster.TeethDescriptors.List)
                    {
                        // Tooth names whose first character is '1' or '2' go under UpperJaw and
                        // all others go under LowerJaw. For example, a name "36" with path
                        // "x\36.stl" in set "A" becomes "Teeth\A\LowerJaw\36.stl".
                        var jaw = (td.Name[0] == '1' || td.Name[0] == '2') ? "UpperJaw" : "LowerJaw";
                        td.FilePath = $@"Teeth\{tsName}\{jaw}\{td.FilePath.GetFileName()}";
                    }
                    // The rewritten paths are saved back into config.xml before the Solbenor
                    // folder is moved, so the moved copy holds the new paths.
                    await LibraryReader.SaveDataIntoFile(srcFolder2, "config.xml", solbenor);

                    // The header title joins family name, teeth shape and display name with
                    // spaces, and the app mode is recorded as Development.
                    var pHeader = new LPLHeader(version, $"{teethmaster.FamilyName} {teethmaster.TeethShape} {teethmaster.DisplayName}", EAppMode.Development.ToString(), LicensedModuleName.Value);
                    await DataStorage.WriteFileAsync(srcFolder2, "version.json", JsonConvert.SerializeObject(pHeader), UnicodeEncoding.Utf8);

                    var substituteFolder2 = await dstFolder2.CreateFolderAsync(srcFolder2.Name, CreationCollisionOption.FailIfExists);
                    await srcFolder2.MoveAsync(substituteFolder2, NameCollisionOption.GenerateUniqueName);
                    progress.Increment();
                }
            }

            // After the loop the scratch folder is removed, the library folder is zipped into the
            // project folder, and the unzipped library folder is deleted.
            await pFolder.DeleteFolderAsync("analysis", StorageDeleteOption.PermanentDelete);
            await dstFolder.ZipAsync(Legacy.CombinePaths(pFolder, $"{DisplayName.Value}.ziplib"));
            await dstFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);

            return true;

            // Compares two folder trees recursively. Geometry files with the same name must have
            // identical mesh surfaces, and every geometry file and subfolder in f2 must also exist
            // in f1. Files or subfolders that exist only in f1 are not checked.
            static async Task<bool> EqualDirs(LTSFolder f1, LTSFolder f2)
            {
                var target = App.Current.D3DMain;
                // Only files whose extensions the geometry manager supports are compared. Other
                // files are ignored on both sides.
                var exts = GeometryManager.EnumSupportedExtensions().ToArray();
                var files1 = await f1.GetFilesAsync(FolderDepth.Shallow, exts);
                foreach (var file1 in files1)
                {
                    var file2 = await f2.TryGetFileAsync(file1.Name);
                    if (file2 == null)
                    {
                        continue;
                    }

                    var geo1 = await target.GeometryManager.GetGeometryAsync(file1.Path, null);
                    var geo2 = await target.GeometryManager.GetGeometryAsync(file2.Path, null);
                    var v1 = geo1.ExportVerticesToCore();
                    var i1 = geo1.ExportIndicesToCore();
                    var v2 = geo2.ExportVerticesToCore();
                    var i2 = geo2.ExportIndicesToCore();
                    // Runs the mesh comparison as a dispatched task with two temporary mesh
                    // handles. If any native call is reported as failed, no result is set, and
                    // GetValueOrDefault then treats the pair as different.
                    var result = await new DispatchedParallelTaskS<bool>((t) =>
                    {
                        using (var td1 = new TemporaryDentalHandle(t, VisLibPP.Core.eDentalObject.Mesh))
                        using (var td2 = new TemporaryDentalHandle(t, VisLibPP.Core.eDentalObject.Mesh))
                        {
                            if (t.FailTaskIf(API.setMesh(td1.Cast, v1, i1), nameof(API.setMesh), td1.Handle) ||
                                t.FailTaskIf(API.setMesh(td2.Cast, v2, i2), nameof(API.setMesh), td2.Handle) ||
                                t.FailTaskIf(API.areMeshesWithIdenticalSurface(td1.Cast, td2.Cast, out var _match), nameof(API.areMeshesWithIdenticalSurface), td1.Handle))
                                return;

                            t.SetTaskResult(_match);
                        }
                    }).WaitUntilFinishedAndGetResultEx();
                    if (!result.GetValueOrDefault())
                        return false;
                }

                // The reverse check only tests that the files exist, because the geometry of pairs
                // present on both sides has already been compared above.
                var files2 = await f2.GetFilesAsync(FolderDepth.Shallow, exts);
                foreach (var file2 in files2)
                {
                    var file1 = await f1.TryGetFileAsync(file2.Name);
                    if (file1 == null)
                        return false;
                }

                var folders1 = await f1.GetFoldersAsync();
                foreach (var folder1 in folders1)
                {
                    var folder2 = await f2.TryGetFolderAsync(folder1.Name);
                    if (folder2 == null)
                    {
                        continue;
                    }

                    // A subfolder pair that differs makes the whole tree differ, so the first
                    // mismatch stops the walk.
                    if (!(await EqualDirs(folder1, folder2)))
                        return false;
                }

                var folders2 = await f2.GetFoldersAsync();
                foreach (var folder2 in folders2)
                {
                    var folder1 = await f1.TryGetFolderAsync(folder2.Name);
                    if (folder1 == null)
                        return false;
                }

                return true;
            }
        }

        public IRelayCommand BulkAssignCmd
        {
            get;
        }

        /// <summary>
        /// Iterates over a copy of the selection, so changes to SelectedItems during the loop do
        /// not affect the enumeration. Each item is assigned and then deselected in turn, and the
        /// state is rebuilt once at the end.
        /// </summary>
        private async Task BulkAssignImplAsync()
        {
            var tis = SelectedItems.ToList();
            if (tis.Count == 0)
                return;

            foreach (var ti in tis)
            {
                await ti.AssignImplAsync();
                ti.IsSelected.Set(false, false, true, true);
            }
            await UpdateStateAsync();
        }

        public IRelayCommand RefreshCmd
        {
            get;
        }

        /// <summary>
        /// Builds one item per .zip file in the project folder, using the file path as SourcePath,
        /// the display name as Project and an empty Group. The finally block syncs AssignedItems
        /// even when there is no project folder or an error occurs, so in those cases the list
        /// becomes empty or partial.
        /// </summary>
        public async Task UpdateStateAsync()
        {
            var result = new List<TeethmasterItem>();
            try
            {
                var folder = DataStorage.ProjectFolder.Value;
                if (folder == null)
                    return;

                var displayNames = new List<string>();
                var files = await folder.GetFilesAsync(FolderDepth.Shallow, ".zip");
                foreach (var file in files)
                {
                    var item = new TeethmasterItem();
                    item.SourcePath.Set(file.Path, false, true, true);
                    item.Group.Set(string.Empty, false, true, true);
                    item.Project.Set(file.DisplayName, false, true, true);
                    result.Add(item);
                    displayNames.Add(file.DisplayName);
                }

                if (displayNames.Any())
                {
                    // Finds the longest prefix that all display names share. For "Acme-A1" and
                    // "Acme-B2" the last shared index is 4, the prefix is "Acme-", and trimming
                    // gives "Acme".
                    int sameIndex = -1;
                    var min = displayNames.Select(dn => dn.Length).Min();
                    for (int index = 0; index < min; index++)
                    {
                        if (displayNames.All(dn => dn[index] == displayNames[0][index]))
                            sameIndex = index;
                        else
                            break;
                    }
                    // When even the first characters differ, or any name is empty so that min is
                    // 0, sameIndex stays -1 and the name becomes "UNCLASSIFIED".
                    DisplayName.Set(sameIndex == -1 ? "UNCLASSIFIED" : displayNames[0][..(sameIndex + 1)].Trim(' ', '\r', '\n', '\t', '-', '_'), false, true, true);
                }
            }
            finally
            {
                await AssignedItems.SyncCollectionAsync(result);
            }
        }

        /// <summary>
        /// Rebuilt by UpdateStateAsync from the .zip files in the project folder, not from the
        /// shared teethmaster items.
        /// </summary>
        public readonly ObservableCollection<TeethmasterItem> AssignedItems = new();
    }
}
