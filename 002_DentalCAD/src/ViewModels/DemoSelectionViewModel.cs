/*
 * Lists demo packages and builds a new scene from the selected one. The list is a fixed empty
 * entry, then local cached packages, then remote packages, keeping only those whose mode lists
 * contain both demo and the current app mode. SetupDemoSceneAsync runs in two passes. The first
 * pass either writes a placeholder for the empty entry or installs a remote package through a
 * temporary download folder and swaps in the matching local package. The second pass copies a
 * local package into the scene and renames its history. Folders qualify only if they contain .stp
 * files, and no project is created automatically.
 */
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Pages;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.History;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Portal;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.CAD.ViewModels
{
    public class DemoSelectionViewModel : ProjectSelectionViewModel
    {
        /// <summary>
        /// Placeholder list entry meaning "no package". SetupDemoSceneAsync matches it by type and
        /// gives it only an empty working folder.
        /// </summary>
        public class EmptyDemoProject : ViewModelBase, ILPLPackage
        {
            public EmptyDemoProject()
            {
                DisplayName = new UIPropertyC<string>(UID(), UIAutoCompute.Get(() => Resources.GetString("EmptyCustomDemoProject_DisplayName")));
                Translate(DisplayName);
            }

            public UIPropertyC<string> DisplayName { get; }
        }

        #region fields

        private readonly FilteredObservableCollection<LocalCachePackage> _localDemoPackages;
        private readonly FilteredObservableCollection<LPLHeader> _remoteDemoPackages;

        #endregion

        #region constructor

        public DemoSelectionViewModel()
        {
            {
                var propertyAppMode = Resources.AppModeProperty;

                // Wrapping mode lists and the search term in semicolons makes Contains match whole
                // entries. For example, ";demo;PlateDesigner;" contains ";demo;" but ";demo2;"
                // does not. The mode text is built once, when this constructor runs.
                var demo = $";{EAppMode.demo};";
                var mode = $";{propertyAppMode.Value};";

                _localDemoPackages = new FilteredObservableCollection<LocalCachePackage>(
                    new FilteredObservableCollection<LocalCachePackage>.CtorArgs(
                        h => $";{string.Join(';', h.SupportedModes.Value?.Select(m => m.ToString()) ?? Array.Empty<string>())};".Contains(demo) &&
                             $";{string.Join(';', h.SupportedModes.Value?.Select(m => m.ToString()) ?? Array.Empty<string>())};".Contains(mode),
                        [propertyAppMode],
                        [h => h.SupportedModes],
                        null, null, null, null,
                        false), this,
                    LocalCacheDataService.Instance,
                    null, null, null);

                _remoteDemoPackages = new FilteredObservableCollection<LPLHeader>(
                    new FilteredObservableCollection<LPLHeader>.CtorArgs(
                        h => $";{h.Modes.Value};".Contains(demo) &&
                             $";{h.Modes.Value};".Contains(mode),
                        [propertyAppMode],
                        [h => h.Modes],
                        null, null, null, null,
                        false), this,
                    RemoteCacheDataService.Instance,
                    null, null, null);

                DefaultDemoPackage = new EmptyDemoProject();
                DemoPackages = new LogicObservableCollection<ILPLPackage, LocalCachePackage, LPLHeader>(
                    this,
                    new CastedObservableCollection<LocalCachePackage, ILPLPackage>(_localDemoPackages.Result.UI, this),
                    new CastedObservableCollection<LPLHeader, ILPLPackage>(_remoteDemoPackages.Result.UI, this),
                    (a, b) => new ILPLPackage[] { DefaultDemoPackage }.Union(a).Union(b).ToList(),
                    null, null, null);

                // The selection defaults to the empty entry and is indexed against the merged
                // list.
                SelectedPackage = new UIPropertyC<ILPLPackage>(UID(), new UIPropertyCA<ILPLPackage>(defaultValue: DefaultDemoPackage,
                    indexedOn: new IndexedOn<ILPLPackage>(() => DemoPackages.Result.UI)));

                // Creation is enabled only while no busy popup is open and a package is selected.
                var canCreateProject = new Property<bool>(AutoCompute.Get<bool, bool, ILPLPackage>(IsBusyPopupOpen, SelectedPackage, (a, b) => !a && b != null));
                CreateProjectCommand = new AsyncRelayCommand(RCCA(),
                    new AsyncRelayCommand.CA(true, canCreateProject),
                    CreateProjectExecuteAsync);
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Accepts a folder only if at least one .stp file exists anywhere beneath it.
        /// </summary>
        protected override async Task<bool> AdditionalCheckAsync(LTSFolder folder)
        {
            var checkFiles = await folder.GetRecursiveFilesAsync("*.stp");
            return checkFiles.Any();
        }

        protected override bool CreateNewProjectAutomatically => false;

        /// <summary>
        /// Returns without changes if the scene has no folder or no package is given. The first
        /// switch can replace a remote header with its installed local package, so that the second
        /// switch can copy it.
        /// </summary>
        public static async Task SetupDemoSceneAsync(SceneInformation scene, string sceneName, ILPLPackage package)
        {
            var sceneFolder = await scene.GetSceneFolderAsync();
            if (sceneFolder == null)
                return;
            if (package == null)
                return;

            var cmpIgnoreCase = StringComparison.OrdinalIgnoreCase;

            switch (package)
            {
                case EmptyDemoProject:
                    {
                        // Creates a temporary working folder named from resources and writes an
                        // empty fake.stp file into it.
                        var workingFolder = await sceneFolder.CreateFolderAsync(Resources.GetStringOrDefault("TemporaryFolder", "Temporary Folder"));
                        await DataStorage.WriteFileAsync(workingFolder, "fake.stp", []);

                        break;
                    }

                case LPLHeader remote:
                    {
                        var folder = await DataStorage.TemporaryFolder.GetLTSAsync();
                        if (folder == null)
                            break;

                        // GenerateUniqueName keeps this download folder apart from any existing
                        // folder of the same name.
                        folder = await folder.CreateFolderAsync("download-package", CreationCollisionOption.GenerateUniqueName);
                        if (folder == null)
                            break;

                        // Name, type and modes are captured so the installed copy can be found in
                        // the local cache afterwards.
                        string dn = remote.DisplayName.Value!;
                        string tp = remote.Type.Value!;
                        string md = remote.Modes.Value!;

                        try
                        {
                            // After a successful install, the first local package whose name, type
                            // and joined modes match, ignoring case, becomes the package. If the
                            // install fails or nothing matches, the package stays an LPLHeader and
                            // the second switch does nothing.
                            if (await RemoteCacheDataService.Instance.InstallPackageAsync(remote, folder, null, true, false, null))
                            {
                                var packages = await LocalCacheDataService.Instance.DataHook.FromUIAsync();
                                foreach (var tryPackage in packages)
                                {
                                    if (string.Equals(tryPackage.DisplayName.Value, dn, cmpIgnoreCase) &&
                                        string.Equals(tryPackage.Type.Value, tp, cmpIgnoreCase) &&
                                        string.Equals(string.Join(';', tryPackage.SupportedModes.Value!.Select(m => m.ToString())), md, cmpIgnoreCase))
                                    {
                                        package = tryPackage;
                                        break;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs even if installing throws, so the download folder is always
                            // removed.
                            await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                        }

                        break;
                    }
            }

            switch (package)
            {
                case LocalCachePackage local:
                    {
                        var contentFolder = local.Folder!;
                        // Copies the package folder's content into the scene folder, with
                        // version.json given as the filter argument.
                        await contentFolder.FilteredCopyAsync(sceneFolder, null, "version.json");

                        // If the copied history file exists and deserializes, its name is set to
                        // sceneName and it is written back. Otherwise the file is left as copied.
                        var sceneFile = await sceneFolder.TryGetFileAsync(Resources.GetString("HistoryDataFileName"));
                        if (sceneFile != null)
                        {
                            var storedData = await DataStorage.DeserializeJsonData<HistoryList>(sceneFile, false);
                            if (storedData != null)
                            {
                                storedData.Name = sceneName;
                                await DataStorage.SerializeJsonDataAsync(sceneFile, storedData);
                            }
                        }

                        break;
                    }
            }
        }

        protected override async Task NewSceneSetupAsync(ProjectFile project, SceneInformation scene, string sceneName)
        {
            // The Value! relies on a selection being present, which canCreateProject requires
            // before the command can run.
            await SetupDemoSceneAsync(scene, sceneName, SelectedPackage.Value!);
        }

        #endregion

        #region properties

        public readonly LogicObservableCollection<ILPLPackage, LocalCachePackage, LPLHeader> DemoPackages;

        #endregion

        #region commands

        public override IRelayCommand CreateProjectCommand { get; }

        #endregion


        public readonly UIPropertyC<ILPLPackage> SelectedPackage;
        public readonly ILPLPackage DefaultDemoPackage;
    }
}
