/*
 * Exercises the Windows.Storage file API by creating and deleting files and folders, with each
 * pass timed by a RegionTimeMeasurer that is disposed when the method returns. The create pass can
 * also work at a drive root. It then creates the same folder and file names under each
 * CreationCollisionOption, swallowing the exceptions from calls expected to collide. The delete
 * pass looks up names held in shared fields and removes them, so every one of them must exist,
 * because GetFileAsync throws when a name is not found.
 */
using System;
using Windows.Storage;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage.AccessCache;
using IORegionTimeMeasurer = Dental.Utils.Core.RegionTimeMeasurer;
using RegionTimeMeasurer = Dental.Utils.Core.RegionTimeMeasurer;

namespace Dental.Utils.Core.IO;

public partial class IOTest
{
    private async Task UWP_CreateTestAsync()
    {
        using var timeMeasurer = new RegionTimeMeasurer(TestOutputName(), true);

        // Touching the drive root happens only when the test is allowed to leave its own test
        // folder.
        if (_allowTestOutsideTestFolder)
        {
            var cDrive = await StorageFolder.GetFolderFromPathAsync(_cDrive);

            try
            {
                // Any failure here is swallowed so the run continues to the folder creation below.
                await cDrive.CreateFileAsync(_fileName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
            }
            catch (Exception)
            {
            }
            await cDrive.CreateFolderAsync(_exoticSourceFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
        }

        await _folderMove.CreateFolderAsync(_exoticSourceFolderName);

        var createdFile = await _sourceFolder.CreateFileAsync(_exoticFileName);

        try
        {
            // With no option, CreateFolderAsync fails if the folder exists, so a rerun throws here
            // and the catch ignores it.
            await _sourceFolder.CreateFolderAsync(_folderToMove);
        }
        catch (Exception)
        {
        }

        // The folder now exists, so GenerateUniqueName makes a second folder under a new name
        // instead of failing.
        await _sourceFolder.CreateFolderAsync(_folderToMove, Windows.Storage.CreationCollisionOption.GenerateUniqueName);
        await _sourceFolder.CreateFolderAsync(_folderToMove, Windows.Storage.CreationCollisionOption.OpenIfExists);
        await _sourceFolder.CreateFolderAsync(_folderToMove, Windows.Storage.CreationCollisionOption.ReplaceExisting);

        try
        {
            // The name was just recreated by ReplaceExisting, so this call is expected to throw.
            await _sourceFolder.CreateFolderAsync(_folderToMove, Windows.Storage.CreationCollisionOption.FailIfExists);
        }
        catch (Exception)
        {
        }

        try
        {
            await _sourceFolder.CreateFileAsync(_fileName);
        }
        catch (Exception)
        {
        }

        await _sourceFolder.CreateFileAsync(_fileName, Windows.Storage.CreationCollisionOption.GenerateUniqueName);
        await _sourceFolder.CreateFileAsync(_fileName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
        await _sourceFolder.CreateFileAsync(_fileName, Windows.Storage.CreationCollisionOption.OpenIfExists);

        try
        {
            await _sourceFolder.CreateFileAsync(_fileName, Windows.Storage.CreationCollisionOption.FailIfExists);
        }
        catch (Exception)
        {
        }

        try
        {
            await _sourceFolder.CreateFileAsync(_protectedFileName, Windows.Storage.CreationCollisionOption.FailIfExists);
        }
        catch (Exception)
        {
        }
    }

    private async Task UWP_DeleteFileFolderTestAsync()
    {
        using var timeMeasurer = new RegionTimeMeasurer(TestOutputName());

        var file = await _sourceFolder.GetFileAsync(_fileName);
        await file.DeleteAsync();

        file = await _sourceFolder.GetFileAsync(_protectedFileName);
        await file.DeleteAsync();

        file = await _sourceFolder.GetFileAsync(_noExtensionFileName);
        // PermanentDelete skips the Recycle Bin, while the plain DeleteAsync calls use the default
        // option.
        await file.DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);

        var exoticFile = await _exoticSourceFolder.GetFileAsync(_exoticFileName);
        await exoticFile.DeleteAsync();

        await _folderMoveWriteProtected.DeleteAsync();
        await _destinationEmptyFolder.DeleteAsync();
        await _destinationConflictFolder.DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);
    }
}
