/*
 * Pairs scene information with the history-selection view model and exposes the per-entry actions
 * as commands. Delete, duplicate and rename are handled by the view model, which receives this
 * wrapper as the argument. The folder command opens the scene's project folder. Loading first
 * makes this entry the selected history and then runs the view model's own load command.
 */
using System;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Models;

namespace Dental.CAD.Models
{
    public class ContextedSceneInformation : ContextedPlus<SceneInformation, HistorySelectionViewModelBase>
    {
        public ContextedSceneInformation(SceneInformation a, HistorySelectionViewModelBase b) : base(a, b)
        {
            DeleteProjectCmd = new AsyncRelayCommand(RCCA(nameof(DeleteProjectCmd)), async () => await b.DeleteProjectImplAsync(this));
            OpenFolderCmd = new AsyncRelayCommand(RCCA(nameof(OpenFolderCmd)), async () => await a.ProjectFolder.OpenInExplorerAsync());
            DuplicateHistoryCmd = new AsyncRelayCommand(RCCA(nameof(DuplicateHistoryCmd)), async () => await b.DuplicateProjectImplAsync(this));
            RenameHistoryCmd = new AsyncRelayCommand(RCCA(nameof(RenameHistoryCmd)), async () => await b.RenameProjectImplAsync(this));
            LoadHistoryCommand = new AsyncRelayCommand(RCCA(nameof(LoadHistoryCommand)), async () =>
            {
                // Awaiting the selection first keeps the parameterless load from acting on the
                // entry that was selected before.
                await b.SelectedHistory.SetAsync(this);
                b.LoadHistoryCommand.Execute(null);
            });
        }

        public IRelayCommand DeleteProjectCmd { get; }
        public IRelayCommand OpenFolderCmd { get; }
        public IRelayCommand DuplicateHistoryCmd { get; }
        public IRelayCommand RenameHistoryCmd { get; }
        public IRelayCommand LoadHistoryCommand { get; }
    }
}
