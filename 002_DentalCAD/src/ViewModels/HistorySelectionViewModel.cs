/*
 * Lets the user pick a project and one of its histories, and create, load, delete or duplicate
 * them. The constructor builds reactive properties computed from the app mode, the selected
 * project, the selected history and the remote cache's update text, and it builds commands whose
 * can-execute state is bound to those properties. A refresh fills Projects from disk, runs the
 * base post-init step, and then selects a project, either by id or the first one. When forced, it
 * also loads the only history automatically. Creating a project inserts it at the top, reselects,
 * sets the app's project file and the storage folders, and then starts a new scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Models;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.Pages;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
	public class HistorySelectionViewModel : HistorySelectionViewModelBase
	{
		public UIPropertyS<bool> IsProjectSelected { get; }

		public readonly UIPropertyC<string> SelectedProjectName;
		public readonly UIPropertyC<string> NewHistoryHead;
		public readonly UIPropertyC<string> NewHistoryDescription;
		public readonly UIPropertyC<string> UpdatesAvailable;

		public HistorySelectionViewModel()
		{
			// Console, converter, assistant, soft-mill and camera modes get the "_1" variant of
			// the heading text, and every other mode gets the default string.
			NewHistoryHead = new UIPropertyC<string>(UID(nameof(NewHistoryHead)), UIAutoCompute.Get<string, EAppMode>(Resources.AppModeProperty, (EAppMode am) =>
				am switch
				{
					EAppMode.Console_MillingMachine or EAppMode.Console_Both
					or EAppMode.Console_FurnaceAndMachine or EAppMode.Console_Printer
					or EAppMode.Converter or EAppMode.BlockCutterConsole
					or EAppMode.RaltarenAssistant or EAppMode.SoftMill
					or EAppMode.Console_Camera => Resources.GetString("HistorySelection_NewProject_1"),
					_ => Resources.GetString("HistorySelection_NewProject"),
				}
			));
			// Covers the same modes as NewHistoryHead but lists them in a different order, so a
			// new mode must be added to both switches.
			NewHistoryDescription = new UIPropertyC<string>(UID(nameof(NewHistoryDescription)), UIAutoCompute.Get<string, EAppMode>(Resources.AppModeProperty, (EAppMode am) =>
				am switch
				{
					EAppMode.Console_MillingMachine or EAppMode.Console_Both
					or EAppMode.Console_FurnaceAndMachine or EAppMode.Console_Printer
					or EAppMode.Converter or EAppMode.RaltarenAssistant or EAppMode.SoftMill
					or EAppMode.BlockCutterConsole or EAppMode.Console_Camera => Resources.GetString("HistorySelection_NewHistory_1"),
					_ => Resources.GetString("HistorySelection_NewHistory"),
				}
			));

			// True only while a history is selected. It is local because it only gates the delete
			// command.
			IPropertyByType<bool> CanDeleteOrDuplicateHistory = new Property<bool>(AutoCompute.Get<bool, ContextedSceneInformation>(SelectedHistory, a => a != null));
			// True while a project is selected. It gates both creating and loading histories.
			IsProjectSelected = new UIPropertyS<bool>(UID(nameof(IsProjectSelected)), UIAutoCompute.Get<bool, ContextedProjectFile>(SelectedProject, c => c != null));

			CreateHistoryCommand = new AsyncRelayCommand<string>(RCCA(nameof(CreateHistoryCommand)), new AsyncRelayCommand<string>.CA(true, IsProjectSelected, null), CreateNewSceneAndStartAsync);
			DeleteHistoryCommand = new AsyncRelayCommand(RCCA(nameof(DeleteHistoryCommand)), new AsyncRelayCommand.CA(true, CanDeleteOrDuplicateHistory), DeleteHistoryExecuteAsync);
			// Walks SelectedHistory, then its Data, then ChangeDate, and a null at any step gives
			// a null date. Duplicating is therefore enabled only for a selected history that has a
			// change date.
			IPropertyByType<bool> hasChangeDate = new Property<bool>(TypeSafeChain.Get<DateTime?, bool>(
				c => SelectedHistory.ChainValue<ContextedSceneInformation>(c)?.Data?.ChangeDate.ChainValue<DateTime?>(c),
				f => f.HasValue
			));
			DuplicateHistoryCommand = new AsyncRelayCommand(RCCA(nameof(DuplicateHistoryCommand)), new AsyncRelayCommand.CA(true, hasChangeDate), DuplicateHistoryExecuteAsync);
			// Its can-execute condition depends on IsBusyPopupOpen, not on any selection.
			CreateProjectCommand = new AsyncRelayCommand(RCCA(nameof(CreateProjectCommand)), new AsyncRelayCommand.CA(false, IsBusyPopupOpen), CreateProjectExecuteAsync);
			LoadHistoryCommand = new AsyncRelayCommand(RCCA(nameof(LoadHistoryCommand)), new AsyncRelayCommand.CA(true, IsProjectSelected), LoadHistoryExecuteAsync);

			// Tracks both the SelectedProject property and the project's Name. The combiner
			// returns only the name, which is null when there is no project or no data.
			SelectedProjectName = new UIPropertyC<string>(UID(nameof(SelectedProjectName)), UIMultiChain.Get<string, ContextedProjectFile, string>(
					() => SelectedProject, () => SelectedProject.Value?.Data?.Name, (a, c) => c
				)
			);

			// A null or empty update text yields null, so no message is shown. Otherwise the
			// update text is formatted into the LocalCache_UpdatesFound resource.
			UpdatesAvailable = new UIPropertyC<string>(UID(nameof(UpdatesAvailable)), UIAutoCompute.Get<string, string>(RemoteCacheDataService.Instance.AvailableUpdates,
				s => string.IsNullOrEmpty(s) ? null : Resources.GetString("LocalCache_UpdatesFound", s)
			));

			NavigateToLocalCacheCmd = new RelayCommand(RCCA(nameof(NavigateToLocalCacheCmd)), null, NavigateToLocalCacheImpl);
		}

		/// <summary>
		/// Picks the project whose Data.Id equals search. It falls back to the first project when
		/// no search is given or nothing matches, and an empty list sets null. Example: an unknown
		/// id selects the first project.
		/// </summary>
		private async Task ResetProjectSelectionAsync(Guid? search = null)
		{
			var cpts = await ContextedProjects.GetSnapshotAsync();
			await SelectedProject.SetAsync(search == null ? cpts.FirstOrDefault() : cpts.FirstOrDefault(p => search.Value == p.Data.Id.Value) ?? cpts.FirstOrDefault());
		}


		public IRelayCommand CreateProjectCommand { get; }

		public override IRelayCommand LoadHistoryCommand { get; }
		public IRelayCommand CreateHistoryCommand { get; }
		public IRelayCommand DeleteHistoryCommand { get; }
		public IRelayCommand DuplicateHistoryCommand { get; }

		public IRelayCommand NavigateToLocalCacheCmd { get; }
		/// <summary>
		/// Opens the settings page first and then its local-cache subpage.
		/// </summary>
		private void NavigateToLocalCacheImpl()
		{
			AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
			SettingsPage.NavigateTo<SettingsLocalCachePage>();
		}

		private async Task CreateProjectExecuteAsync()
		{
			// Shows a busy region for the whole creation sequence.
			using (new RegionByResource("Message_CreatingNewHistory"))
			{
				// Reads the projects folder again on each call. When it is undefined, only a
				// warning is shown and nothing is created.
				ProjectsFolder = await DataStorage.GetProjectsFolder();
				if (ProjectsFolder == null)
				{
					await HistorySelectionModel.ShowUndefinedProjectFolderWarningAsync();
				}
				else
				{
					// The dialog is prefilled with a generated default name. A blank or
					// whitespace-only result leaves everything unchanged.
					string name = await Extensions.AcceleratedTextInputAsync(new DialogID(0),
						Resources.GetString("CreateProjectTitle"), Resources.GetString("CreateProject"), Resources.GetString("Cancel"),
						Resources.GetString("ProjectName"), 60, Extensions.GenerateDefaultName()
					);

					if (!string.IsNullOrWhiteSpace(name))
					{
						ProjectFile pf = await HistorySelectionModel.CreateProjectAsync(name, ProjectsFolder);
						// Inserts the new project at index 0. ResetProjectSelectionAsync, called
						// without an id, then selects the first entry of ContextedProjects.
						await Projects.UIInsertAsync(0, pf);
						await ResetProjectSelectionAsync();
						App.Current.ProjectFile.Set(pf);
						LTSFolder projectFolder = pf?.LazyFolder.Value;
						await DataStorage.ProjectFolder.SetAsync(projectFolder);
						// Clears the scene folder so the new scene does not start from a
						// previously selected scene folder.
						await DataStorage.SceneFolder.SetAsync(null);
						await CreateNewSceneAndStartAsync(projectFolder);
					}
				}
			}
		}
		/// <summary>
		/// Loads ProjectsFolder before refreshing, because PopulateLocalProjects reads it.
		/// </summary>
		protected override async Task InitializeAsync()
		{
			ProjectsFolder = await DataStorage.GetProjectsFolder();
			await RefreshListImplAsync();
		}
		/// <summary>
		/// With a preselected project, only DataStorage.ProjectFolder is scanned; otherwise every
		/// subfolder of ProjectsFolder is scanned. With no projects folder, projectFolders stays
		/// null when it is passed to GetProjectsAsync. Results are added newest Modified first.
		/// </summary>
		public async Task PopulateLocalProjects()
		{
			IReadOnlyList<LTSFolder> projectFolders = null;
			if (IsProjectPreSelected.Value)
				projectFolders = new List<LTSFolder> { DataStorage.ProjectFolder.Value };
			else
			{
				if (ProjectsFolder != null)
				{
					projectFolders = await ProjectsFolder.GetFoldersAsync();
				}
			}

			List<ProjectFile> projects = await GetProjectsAsync(projectFolders);
			await Projects.UIAddRangeAsync(projects.OrderByDescending(o => o.Modified.Value));
		}
		protected override async Task RefreshListImplAsync()
		{
			using (new RegionByResource("Label_AcquiringProjects"))
			{
				// Resets the refresh flag before repopulating the list.
				ResetNeedsRefresh();

				await PopulateLocalProjects();
				await PostInitActionAsync();

				if (IsProjectPreSelected.Value)
				{
					// When ExtForceScene is set, the search is null, so the first project is
					// chosen instead of the one matching SelectGuid.
					await ResetProjectSelectionAsync(ExtForceScene == null ? SelectGuid.Value : null);
					if (ExtForceLoading != null)
					{
						ContextedProjectFile cpf = SelectedProject.Value;
						// Loads automatically only when a project is selected, it has exactly one
						// history, and that history's folder does not contain the archived-history
						// marker string.
						if (cpf != null && Histories?.Count == 1 && Histories.FirstOrDefault()?.Folder.Contains(Resources.GetString("ArchivedHistoryMarker")) != true)
						{
							await LoadHistoryExecuteAsync();
						}
					}
				}
				else
				{
					await ResetProjectSelectionAsync();
				}
			}
		}

		private async Task LoadHistoryExecuteAsync()
		{
			// A project with no histories starts a new scene instead. If Histories is null,
			// neither branch runs and nothing happens.
			if (Histories?.Count == 0)
			{
				await CreateNewSceneAndStartAsync();
				return;
			}
			var si = SelectedHistory.Value?.Data;
			// Opens the history only if it has a change date. The same condition enables the
			// duplicate command.
			if (Histories?.Count > 0 && si?.ChangeDate.Value != null)
			{
				// The busy text reads as loading a history when LastStep exists, and as creating a
				// new project otherwise. Either way it is followed by the history name in
				// parentheses.
				using (new Region(si.LastStep != null ? $"{Resources.GetString("MessageBusyWidget_LoadHistory")} ({si.Name.Value})" : $"{Resources.GetString("MessageBusyWidget_CreateNewProject")} ({si.Name.Value})"))
				{
					// Sets the app's project file before opening the scene.
					App.Current.ProjectFile.Set(SelectedProject.Value.Data);
					await OpenSceneAsync(si);
				}
			}
		}
		private async Task DeleteHistoryExecuteAsync()
		{
			using (new Region(Resources.GetString("MessageDelete")))
			{
				var si = SelectedHistory.Value?.Data;
				// The confirmation text includes the history's name, change date and last step.
				var dlgResult = await MessageBox.ShowYesNoWithTitleAsync(
					Resources.GetString("DeleteHistory", si.Name.Value, si.ChangeDate.Value, si.LastStep), ContentDialogButton.Close, new DialogID(0)
				);

				if (dlgResult == EDialogResult.Yes)
				{
					// Deletes the folder on disk, then removes the entry from the list and
					// reselects. It then refreshes the load and delete commands, whose enabled
					// state depends on the selection.
					await HistorySelectionModel.DeleteHistory(si.Folder);
					await Histories.UIRemoveAsync(si);
					await ResetHistorySelectionAsync();
					LoadHistoryCommand?.RaiseCanExecuteChanged();
					DeleteHistoryCommand?.RaiseCanExecuteChanged();
				}
			}
		}
		private async Task DuplicateHistoryExecuteAsync()
		{
			using (new Region(Resources.GetString("Message_DuplicateHistory")))
			{
				string newName = await Extensions.AcceleratedTextInputAsync(
					new DialogID(0), Resources.GetString("HistorySelection_Duplicate"), Resources.GetString("HistorySelection_Duplicate"),
					Resources.GetString("Cancel"), Resources.GetString("HistorySelection_InputName"), 60, Extensions.GenerateDefaultName()
				);
				if (!string.IsNullOrWhiteSpace(newName))
				{
					// The new name must differ from every existing history name under an exact,
					// case-sensitive comparison; otherwise the user is shown a repetition warning.
					if (Histories.All(o => o.Name.Value != newName))
					{
						LTSFolder projectFolder = SelectedProject.Value.Data.LazyFolder.Value;
						var si = SelectedHistory.Value?.Data;
						// Copies the selected history's folder into the project folder under the
						// new name, carrying its last step. The copy is inserted at the top of the
						// list and the display name is set to the new name.
						var scene = await HistorySelectionModel.DuplicateHistory(projectFolder, si.Folder, newName, si.LastStep);
						await Histories.UIInsertAsync(0, scene);
						await ResetHistorySelectionAsync();
						Resources.CurrentHistoryDisplayName.Set(newName);
					}
					else
					{
						await HistorySelectionModel.WarnOfRepetitionAsync();
					}
				}
			}
		}

		/// <summary>
		/// This view model needs no extra reaction to history changes, so these overrides complete
		/// immediately.
		/// </summary>
		public override Task AfterSelectedHistoryChangedAsync(bool enforce, AsyncUIPropertyBase<ContextedSceneInformation> self) => Task.CompletedTask;

		public override Task DeleteProjectImplAsync(ContextedSceneInformation csi) => Task.CompletedTask;

		public override Task DuplicateProjectImplAsync(ContextedSceneInformation csi) => Task.CompletedTask;

		public override Task RenameProjectImplAsync(ContextedSceneInformation csi) => Task.CompletedTask;
	}
}
