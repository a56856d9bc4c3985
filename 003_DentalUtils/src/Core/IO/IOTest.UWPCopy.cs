/*
 * Times a sequence of WinRT StorageFile.CopyAsync calls from shared source folders into empty,
 * conflicting and write-protected destination folders, held in fields of the partial IOTest class.
 * Copies that must succeed run unguarded, while the rest are wrapped in try blocks that discard
 * any exception. The order matters because later collision options act on files that earlier
 * copies left behind.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Provider;

namespace Dental.Utils.Core.IO
{
    public partial class IOTest
    {
        public async Task UWP_CopyFileTestAsync()
        {
            // Because of the using block, the measurer is disposed after the last attempt, even if
            // an unguarded copy throws.
            using (RegionTimeMeasurer measurer =
               new RegionTimeMeasurer(
               TestOutputName(nameof(UWP_CopyFileTestAsync)),
               true, false))
            {
                StorageFile sourceFile =
                   await _sourceFolder.GetFileAsync(_fileName);

                //COPY: no exceptions expected
                await sourceFile.CopyAsync(_destinationEmptyFolder);
                // These are added beside the copy that keeps the source name, so no collision
                // arises.
                await sourceFile.CopyAsync(_destinationEmptyFolder, "File2.txt");
                await sourceFile.CopyAsync(_destinationEmptyFolder, "File3");

                //COPY: exception expected
                try { await sourceFile.CopyAsync(_destinationEmptyFolder, _invalidName); }
                catch { }

                //COPY: no exceptions expected - proper naming collision options
                await sourceFile.CopyAsync(_destinationConflictFolder, _fileName, NameCollisionOption.ReplaceExisting);
                // The ReplaceExisting copy has just created _fileName here, so this call must
                // produce a second, differently named copy.
                await sourceFile.CopyAsync(_destinationConflictFolder, _fileName, NameCollisionOption.GenerateUniqueName);

                //COPY: no exceptions expected
                await sourceFile.CopyAsync(_destinationWriteProtectedFolder);
                // With no option given, CopyAsync uses FailIfExists; since it is unguarded, any
                // failure ends the whole test.
                await sourceFile.CopyAsync(_destinationWriteProtectedFolder, _fileName, NameCollisionOption.GenerateUniqueName);
                await sourceFile.CopyAsync(_destinationWriteProtectedFolder, _fileName, NameCollisionOption.ReplaceExisting);

                //COPY: exception expected
                try {
                    // The copy above has already placed _fileName here.
                    await sourceFile.CopyAsync(_destinationWriteProtectedFolder, _fileName, NameCollisionOption.FailIfExists);
                }
                catch { }

                //COPY: exception expected
                try {
                    // Fetching the file sits inside the try too, so a failed lookup is swallowed
                    // as well.
                    StorageFile protectedFile = await _sourceFolder.GetFileAsync(_protectedFileName);
                    await protectedFile.CopyAsync(_destinationEmptyFolder);
                }
                catch { }

                //COPY: exception expected
                try {
                    StorageFile noExtensionFile = await _sourceFolder.GetFileAsync(_noExtensionFileName);
                    await noExtensionFile.CopyAsync(_destinationEmptyFolder);
                }
                catch { }

                //COPY: exception expected
                try {
                    StorageFile exoticFile = await _exoticSourceFolder.GetFileAsync(_exoticFileName);
                    await exoticFile.CopyAsync(_destinationEmptyFolder);
                }
                catch { }
            }
        }

    }
}
