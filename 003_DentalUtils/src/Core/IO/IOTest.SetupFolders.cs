/*
 * Builds a fixture tree of folders and files under a given path for the IO tests. It makes two
 * source trees with nearly the same layout, a destination whose items share names with source
 * items, a destination holding read-only files, and an empty destination. Destination files mostly
 * hold "New content" and source files "Old content", so a test can tell from a file's text which
 * side survived a move or copy. The five top-level folders are kept in fields of the partial class
 * for later test steps.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;

namespace Dental.Utils.Core.IO
{
    /// <summary>
    /// Class for running test code in the VS debugger. Create code to run tests in Test(). You do not have to use the class, we have it for convenience only.
    /// </summary>
    public partial class IOTest
    {
        private async Task SetupTestFolders(string location, bool eraseData)
        {
            // Any failure, including a missing root path or a name that already exists, is
            // swallowed by the empty catch below, so setup can stop partway without notice.
            try
            {
                StorageFolder rootFolder = await StorageFolder.GetFolderFromPathAsync(location);
                if (rootFolder == null)
                    return;
                // This deletes the root folder itself, not only its contents, and skips the
                // recycle bin.
                if (eraseData)
                    await rootFolder.DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);
                // The single-argument CreateFolderAsync and CreateFileAsync fail when the name
                // already exists, so running again without erasing stops at the first existing
                // item.
                _destinationConflictFolder = await rootFolder.CreateFolderAsync(_destinationConflictFolderName);
                _destinationEmptyFolder = await rootFolder.CreateFolderAsync(_destinationEmptyFolderName);
                _destinationWriteProtectedFolder = await rootFolder.CreateFolderAsync(_destinationWriteProtectedFolderName);
                _sourceFolder = await rootFolder.CreateFolderAsync(_sourceFolderName);
                _sourceForDirectEditFolder = await rootFolder.CreateFolderAsync(_sourceForDirectEditFolderName);
                // Gives the conflict destination a subfolder and files with the same names as
                // those made under the source folder, so moving or copying source items meets
                // existing targets.
                StorageFolder destinationConflictFolder = await _destinationConflictFolder.CreateFolderAsync(_folderToMove);
                StorageFile destinationFile = await destinationConflictFolder.CreateFileAsync(_fileName);
                await FileIO.WriteTextAsync(destinationFile, "New content");
                destinationFile = await _destinationConflictFolder.CreateFileAsync(_fileName);
                await FileIO.WriteTextAsync(destinationFile, "New content");
                // Unlike the other destination files, this one holds "Old content", the same text
                // as its source counterpart.
                destinationFile = await _destinationConflictFolder.CreateFileAsync(_noExtensionFileName);
                await FileIO.WriteTextAsync(destinationFile, "Old content");
                // The write-protected destination repeats the source's protected folder and file
                // names so operations hit read-only targets.
                StorageFolder destinationWPFolder = await _destinationWriteProtectedFolder.CreateFolderAsync(_folderToMoveWriteProtected);
                StorageFile destinationWPFile = await destinationWPFolder.CreateFileAsync(_protectedFileName);
                await FileIO.WriteTextAsync(destinationWPFile, "New content");
                destinationWPFile = await _destinationWriteProtectedFolder.CreateFileAsync(_protectedFileName);
                await FileIO.WriteTextAsync(destinationWPFile, "New content");
                // The text is written before the "r" attribute is set, because a read-only file
                // can no longer be written.
                await IOFuncMapImplementation.Instance.SetFileAttributesAsync(destinationWPFile.Path, "r");
                // An empty folder with the copy name; the discard shows that only its existence
                // matters.
                _ = await _sourceFolder.CreateFolderAsync(_FolderToCopy);
                StorageFile sourceFile = await (await _sourceFolder.CreateFolderAsync(_folderToMove)).CreateFileAsync(_fileName);
                await FileIO.WriteTextAsync(sourceFile, "Old content");
                StorageFile sourceFileWP = await (await _sourceFolder.CreateFolderAsync(_folderToMoveWriteProtected)).CreateFileAsync(_protectedFileName);
                await FileIO.WriteTextAsync(sourceFileWP, "Old content");
                await IOFuncMapImplementation.Instance.SetFileAttributesAsync(sourceFileWP.Path, "r");
                // The folder and file with the exotic names give tests paths with unusual names.
                StorageFolder exoticSourceFolder = await _sourceFolder.CreateFolderAsync(_exoticSourceFolderName);
                StorageFile exoticFile = await exoticSourceFolder.CreateFileAsync(_exoticFileName);
                await FileIO.WriteTextAsync(exoticFile, "Old content");
                StorageFile sourceFileWpM = await _sourceFolder.CreateFileAsync(_protectedFileName);
                await FileIO.WriteTextAsync(sourceFileWpM, "Old content");
                await IOFuncMapImplementation.Instance.SetFileAttributesAsync(sourceFileWpM.Path, "r");
                StorageFile sourceFileM = await _sourceFolder.CreateFileAsync(_fileName);
                await FileIO.WriteTextAsync(sourceFileM, "Old content");
                StorageFile sourceFileNoE = await _sourceFolder.CreateFileAsync(_noExtensionFileName);
                await FileIO.WriteTextAsync(sourceFileNoE, "Old content");
                // Repeats the source layout for tests that edit items in place, so the main source
                // tree stays as it was.
                _ = await _sourceForDirectEditFolder.CreateFolderAsync(_FolderToCopy);
                // This file is left empty, while its match in the source tree holds "Old content".
                await (await _sourceForDirectEditFolder.CreateFolderAsync(_folderToMove)).CreateFileAsync(_fileName);
                StorageFile sourceFileWP2 = await (await _sourceForDirectEditFolder.CreateFolderAsync(_folderToMoveWriteProtected)).CreateFileAsync(_protectedFileName);
                await FileIO.WriteTextAsync(sourceFileWP2, "Old content");
                await IOFuncMapImplementation.Instance.SetFileAttributesAsync(sourceFileWP2.Path, "r");
                StorageFolder exoticDirectEditFolder = await _sourceForDirectEditFolder.CreateFolderAsync(_exoticSourceFolderName);
                StorageFile exoticDirectEditFile = await exoticDirectEditFolder.CreateFileAsync(_exoticFileName);
                await FileIO.WriteTextAsync(exoticDirectEditFile, "Old content");
                // The variable is reused for three top-level files, and only the first is marked
                // read-only.
                StorageFile sourceForDirectEditFile = await _sourceForDirectEditFolder.CreateFileAsync(_protectedFileName);
                await FileIO.WriteTextAsync(sourceForDirectEditFile, "Old content");
                await IOFuncMapImplementation.Instance.SetFileAttributesAsync(sourceForDirectEditFile.Path, "r");
                sourceForDirectEditFile = await _sourceForDirectEditFolder.CreateFileAsync(_fileName);
                await FileIO.WriteTextAsync(sourceForDirectEditFile, "Old content");
                sourceForDirectEditFile = await _sourceForDirectEditFolder.CreateFileAsync(_noExtensionFileName);
                await FileIO.WriteTextAsync(sourceForDirectEditFile, "Old content");
            }
            catch { }
        }
    }
}
