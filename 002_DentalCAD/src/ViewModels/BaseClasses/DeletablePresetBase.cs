/*
 * Wraps one managed data item as a preset entry that the user can delete through DeleteCmd. After
 * the user confirms in a dialog, the item is removed through the owning context's manager. The
 * manager is then saved only if the item is locked.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using Dental.Utils;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;

using Dental.VisLibPP.Renderers;
#nullable enable

namespace Dental.CAD.ViewModels.BaseClasses
{
    public class DeletablePresetBase<TData> : ContextedPlus<TData, PresetsExpandBase<TData, DeletablePresetBase<TData>>>
        where TData : class, IManagedData
    {
        #region Public Constructor
        public DeletablePresetBase(TData data, PresetsExpandBase<TData, DeletablePresetBase<TData>> context) : base(data, context)
        {
            // The command has no can-execute check and only runs the deletion routine.
            DeleteCmd = new AsyncRelayCommand(RCCA(nameof(DeleteCmd)), null, DeleteImplAsync);
        }

        public IRelayCommand DeleteCmd { get; }

        private async Task DeleteImplAsync()
        {
            // Dialog title and text come from resources scoped by the context's namespace, with
            // the preset's display name inserted into the text.
            if (await MainViewModel.ConfirmationDialog(
                Resources.GetString($"{Context.GetResourceNameSpace()}Dialog_DeletePreset_Title"),
                Resources.GetString($"{Context.GetResourceNameSpace()}Dialog_DeletePreset_Text", Data.DisplayName.Value),
                new DialogID(1)))
            {
                await Context.Manager.DeleteAsync(Data);
                // Locked items trigger an explicit save of the manager after deletion; other items
                // are only deleted.
                if (Data.Locked)
                {
                    await Context.Manager.SaveAsync(false);
                }
            }
        }
        #endregion
    }
}
