/*
 * Pairs a project file with the history-selection view model and exposes two commands: one opens
 * the file's folder, and one makes this entry the selected project and then runs the view model's
 * own load command.
 */
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.CAD.Models
{
    public class ContextedProjectFile : ContextedPlus<ProjectFile, HistorySelectionViewModelBase>
    {
        public ContextedProjectFile(ProjectFile a, HistorySelectionViewModelBase b) : base(a, b)
        {
            OpenFolderCmd = new AsyncRelayCommand(RCCA(nameof(OpenFolderCmd)), async () => await a.LazyFolder.Value.OpenInExplorerAsync());
            LoadHistoryCommand = new AsyncRelayCommand(RCCA(nameof(LoadHistoryCommand)), async () =>
            {
                // The selection is awaited before the load runs, because the load command gets a
                // null parameter and has only the view model's state to work from.
                await b.SelectedProject.SetAsync(this);
                b.LoadHistoryCommand.Execute(null);
            });
        }

        public IRelayCommand OpenFolderCmd { get; }
        public IRelayCommand LoadHistoryCommand { get; }
    }
}
