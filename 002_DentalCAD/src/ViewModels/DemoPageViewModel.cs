/*
 * Lets the user pick a root data folder and then either opens a project passed in by navigation or
 * shows the history selection page. NavigatedToImpl stores a project path and module name, which
 * SetRootDirectoryAndSetUpMainPageAsync later reads. That method checks that the picked folder
 * holds a projects folder and that any stored path lies beneath it. It then checks that the
 * relative project folder passes App.CheckMaxPath. SelectFolderEnabled gates SelectFolderCommand
 * and is switched off once a folder has been accepted.
 */
using Dental.CAD.Pages;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Portal;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Storage.AccessCache;

#nullable enable

namespace Dental.CAD.ViewModels
{
    public class DemoPageViewModel : PaneViewModelBase, IOnNavigatedTo
    {
        #region constructor

        /// <summary>
        /// Set only by NavigatedToImpl; both stay null until a navigation passes exactly two
        /// arguments.
        /// </summary>
        private string? _path;
        private string? _moduleName;

        public DemoPageViewModel()
        {
            UserMessage = new UIPropertyC<string>(UID(), string.Empty);
            // Starts true and is set false after a successful pick, so the folder command cannot
            // run twice.
            SelectFolderEnabled = new(true);

            SelectFolderCommand = new AsyncRelayCommand(RCCA(), 
                new AsyncRelayCommand.CA(true, SelectFolderEnabled), 
                SetRootDirectoryAndSetUpMainPageAsync);

            NavigatedToCmd = new RelayCommand<string[]>(RCCA(), NavigatedToImpl);
        }

        #endregion


        #region methods

        private async Task SetRootDirectoryAndSetUpMainPageAsync()
        {
            string? errMsg = null;
            var newRootFolder = await DataStorage.PickFolderAsync(new DialogID(0));
            bool success = await DataStorage.SelectRootFolder(newRootFolder, true);

            LTSFolder? root = null;
            if (success)
            {
                root = await DataStorage.GetProjectsFolder(_path);
                // The appended backslash makes the prefix test match whole folders: with root
                // C:\Data, the path C:\Data\P1\a passes but C:\DataX\a fails. A null _path needs
                // only the projects folder to exist.
                success = root != null && (_path == null || _path.StartsWith(root.Path + "\\"));
            }

            if (!success)
            {
                errMsg = Resources.GetString("DemoPage_SelectRightPathError");
            }
            else if(_path != null)
            {
                // Strips the root path and leading separators from the directory of _path to get a
                // relative folder. With directory C:\Data\P1 and root C:\Data, the result is P1.
                var projectFolder = Legacy.GetDirectoryName(_path).Replace(root!.Path, "").TrimStart('/','\\');
                success = await App.CheckMaxPath(projectFolder!);
                if (!success)
                    errMsg = Resources.GetString("DemoPage_PathToLongError");
            }
            
            if (success)
            {
                UserMessage.Set(Resources.GetString("DemoPage_SelectRightPathSuccess"));

                SelectFolderEnabled.Set(false);

                // Opens the project only when both navigation values are non-blank; otherwise the
                // user chooses from history.
                if (!string.IsNullOrWhiteSpace(_path) && !string.IsNullOrWhiteSpace(_moduleName))
                {
                    await App.Current.LoadProjectFiles(_path);
                }
                else
                {
                    await App.CheckAndShowHistorySelectionPage(false);
                }
            }
            else
            {
                // Every path that leaves success false has already assigned errMsg.
                UserMessage.Set(errMsg);
            }
        }

        #endregion

        #region commands

        public IRelayCommand SelectFolderCommand { get; private set; }

        #endregion

        #region properties

        public UIPropertyC<string> UserMessage { get; }

        public Property<bool> SelectFolderEnabled { get; }

        #endregion

        #region INavigateTo

        public IRelayCommand NavigatedToCmd { get; }
        private void NavigatedToImpl(string?[]? args)
        {
            // Any other argument count is ignored, so values from an earlier navigation are kept.
            if (args == null || args.Length != 2) return;

            _path = args[0];
            _moduleName = args[1];
        }

        #endregion
    }
}
