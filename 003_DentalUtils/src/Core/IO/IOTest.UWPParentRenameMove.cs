/*
 * Exercises parent lookup, rename and move on StorageFolder and StorageFile objects taken from the
 * class's path and folder fields, each test timed inside a RegionTimeMeasurer region named through
 * TestOutputName. Calls expected to fail sit in empty catch blocks so the test carries on; any
 * other failure propagates and ends the test.
 */
using Windows.Storage;

namespace Dental.Utils.Core.IO
{
    public partial class IOTest
    {
        public async Task UWP_ParentTestAsync()
        {
            using (RegionTimeMeasurer rtm = new(TestOutputName("UWP_ParentTestAsync")))
            {
                StorageFolder cDrive = await StorageFolder.GetFolderFromPathAsync(_cDrive);
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(_testSourceRootFolderPath);
                // The result for the drive root is discarded, so it passes whether or not the root
                // has a parent.
                _ = await cDrive.GetParentAsync() == null;
                if (await folder.GetParentAsync() == null) throw new Exception("Parent not reached.");
                // The `is not { } p` pattern checks for null and binds the file's parent, so that
                // folder's own parent can be checked next.
                if (await (await _exoticSourceFolder.GetFileAsync(_exoticFileName)).GetParentAsync() is not { } p) throw new Exception("Parent not reached.");
                if (await p.GetParentAsync() is not { }) throw new Exception("Parent not reached.");
            }
        }


        public async Task UWP_RenameTestAsync()
        {
            using (RegionTimeMeasurer rtm = new(TestOutputName("UWP_RenameTestAsync")))
            {
                StorageFolder cDrive = await StorageFolder.GetFolderFromPathAsync(_cDrive);
                StorageFolder folder = cDrive;

                // Renaming the drive root is expected to throw, so both attempts swallow their
                // exceptions.
                try { await folder.RenameAsync(_exoticFileName); } catch { }
                try { await folder.RenameAsync("X"); } catch { }
                await _exoticSourceFolder.RenameAsync(_exoticFileName);
                await (await _exoticSourceFolder.GetFileAsync(_exoticFileName)).RenameAsync(_fileName);
                // GenerateUniqueName lets the rename succeed under an altered name if the target
                // is taken, whereas ReplaceExisting on the next line replaces the existing item.
                await _destinationEmptyFolder.RenameAsync(_destinationWriteProtectedFolderName, Windows.Storage.NameCollisionOption.GenerateUniqueName);
                await _destinationWriteProtectedFolder.RenameAsync(_destinationConflictFolderName, Windows.Storage.NameCollisionOption.ReplaceExisting);

                // An invalid name must throw; the exception is swallowed.
                try { await _exoticSourceFolder.RenameAsync(_invalidName); } catch { }
            }
        }

        public async Task UWP_MoveFileTestAsync()
        {
            using (RegionTimeMeasurer rtm = new(TestOutputName("UWP_MoveFileTestAsync")))
            {
                await (await _sourceFolder.GetFileAsync(_fileName)).MoveAsync(_destinationEmptyFolder);
                await (await _sourceFolder.GetFileAsync(_noExtensionFileName)).MoveAsync(_destinationConflictFolder, _noExtensionFileName, Windows.Storage.NameCollisionOption.ReplaceExisting);
                StorageFile file = await _sourceFolder.GetFileAsync(_protectedFileName);

                // A move of the protected file may throw, and that outcome is ignored.
                try { await file.MoveAsync(_destinationWriteProtectedFolder); } catch { }

                // FailIfExists makes this move throw if the target name already exists in the
                // destination folder.
                await (await _exoticSourceFolder.GetFileAsync(_exoticFileName)).MoveAsync(_destinationWriteProtectedFolder, _noExtensionFileName, Windows.Storage.NameCollisionOption.FailIfExists);
            }
        }
    }

}
