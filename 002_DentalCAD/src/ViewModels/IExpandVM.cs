/*
 * Declares the contract for an expandable tool view model: asynchronous hooks for initialization,
 * showing, hiding, state restoration and reactivation after settings, an execute step with a
 * boolean result and its undo, settings saving, and properties for type, icon, focus, activity and
 * required license.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Newtonsoft.Json;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels
{
	public interface IExpandVM : IPropertyChanged
	{
        Task InitializeAsync();
		Task OnHidingAsync();
		Task OnShowingAsync();
        Task RestoreStateAsync(RestoreToolStateMessage e);
        /// <summary>
        /// Adds entries to the caller's dictionary instead of returning a new one.
        /// </summary>
        void CollectOptionalParameters(Dictionary<string, object> parameters);
        Task<bool> ExecuteAsync();
        Task UndoExecuteAsync();
        void SaveSettings();
        Task OnReactivatingAfterSettingsAsync();
        ISyncPropertyByType<bool> Active { get; }

		AsyncUIPropertyS<bool> Focused { get; }
        string ExpandType { get; }
		void LinkTabVM(ExpandTabVM tab);
		EAppMode? License { get; }
		string ExpandIcon { get; }
	}
}
