/*
 * Wraps a WorkType for selection in a worktype-definition view, adding favorite and used flags
 * computed from the given favorites and used-ID watcher, a display string that follows the
 * favorite flag, and a command that toggles the item's ID in the favorites.
 */
using System;
using Dental.Utils.Core.Async;
using Dental.Utils.Logic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.ViewModels
{
	public class ContextedWorktype : ContextedSelection<WorkType, WorktypeDefinitionParametersVM, ContextedWorktype>
	{
		public readonly UIPropertyS<bool> IsFavorite;
		public readonly UIPropertyS<bool> IsUsed;
		public readonly UIPropertyC<string> FavoriteContent;

		public ContextedWorktype(WorkType data, WorktypeDefinitionParametersVM viewContext, IPropertyByType<ContextedWorktype> p, Favorites<Guid> favorites, CollectionWatcher<Guid> used)
			: base(data, viewContext, p)
		{
			IsFavorite = new(UID(nameof(IsFavorite)), UIAutoCompute.Get<bool>(favorites?.CW.Contains(Data.Id)));
			IsUsed = new(UID(nameof(IsUsed)), UIAutoCompute.Get<bool>(used?.Contains(Data.Id)));
			FavoriteContent = new(UID(nameof(FavoriteContent)), UIAutoCompute.Get<string, bool>(IsFavorite, isFavorite => isFavorite ? "\uEB52" : "\uEB51"), false);

			// Runs on the UI thread; IsFavorite decides between removing and adding the ID, and
			// with no favorites passed nothing happens.
			ToggleFavoriteCmd = new AsyncRelayCommand(RCCA(nameof(ToggleFavoriteCmd), false, false, false, false), null, () => AsyncTasks.RunInUIAsync(() =>
			{
				Guid id = Data.Id;
				if (IsFavorite.Value)
					favorites?.IDs.Remove(id);
				else
					favorites?.IDs.Add(id);
			}));
		}

		public IRelayCommand ToggleFavoriteCmd { get; }
	}
}
