/*
 * View model for one CAM's output folder. It holds the CAM id, a display name built from
 * resources, and the folder path, and lets the user pick a new folder. IsDirty turns true when the
 * folder property's callback fires. A picked folder is first registered in the future-access list
 * under a key built from the CAM id, and only then is its path stored.
 */
#region Using
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
#endregion Using

namespace Dental.Utils.Models
{
    public class CAMFolderSetting : ViewModelBase
    {
        public readonly UIPropertyC<string> CAMName;
        public readonly UIPropertyC<string> CAMFolder;
        public readonly UIPropertyS<Guid> CAMID;

        public CAMFolderSetting(CAM cam, string folderSetting)
        {
            SelectCAMFolderCommand = new AsyncRelayCommand(
                RCCA(nameof(SelectCAMFolderCommand)),
                null, 
                SelectCAMFolderImplAsync); 
            CAMFolder = new UIPropertyC<string>(
                UID(nameof(CAMFolder)),
                new UIPropertyCA<string>(callback: (_, _) => IsDirty = true, defaultValue: folderSetting));
            CAMID = new UIPropertyS<Guid>(UID(nameof(CAMID)), new UIPropertyCA<Guid>(defaultValue: cam.Id));
            CAMName = new UIPropertyC<string>(
                UID(nameof(CAMName)),
                new UIPropertyCA<string>(defaultValue: Resources.GetString("SettingsCAMFolder", cam.DisplayName)));
        }

        public IRelayCommand SelectCAMFolderCommand { get; }

        public bool IsDirty { get; private set; }

        private async Task SelectCAMFolderImplAsync()
        {
            // A null result means the picker was closed without a choice.
            var newCAMFolder = await DataStorage.PickFolderAsync(
                new DialogID(0),
                PickerViewMode.List, PickerLocationId.DocumentsLibrary,
                settingsID: "FolderPicker");

            if (newCAMFolder == null)
                return;

            // The key combines the constant prefix with the CAM id, so each CAM keeps its own
            // access entry.
            await DataStorage.AddFolderToFutureAccessList(
                newCAMFolder, 
                Constants.KEY_CAM_FOLDER_PREFIX + CAMID.Value.ToString());

            // Setting the path runs the property callback, which marks the setting as dirty.
            CAMFolder.Set(newCAMFolder.Path);
        }
    }
}
