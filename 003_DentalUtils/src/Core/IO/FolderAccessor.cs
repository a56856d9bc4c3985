/*
 * Wraps one StorageFolder and hands it out either as it is or converted to an LTSFolder. The
 * conversion runs on the first GetLTSAsync call, and its result is cached in _ltsFolder. Child
 * lookups go through Legacy helpers, and the LTS variants convert whatever those helpers return.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace Dental.Utils.Core.IO;

public class FolderAccessor
{
    private readonly StorageFolder _uwpFolder;
    private LTSFolder _ltsFolder;

    public FolderAccessor(StorageFolder uwpFolder)
    {
        _uwpFolder = uwpFolder;
    }

    public string Path => _uwpFolder.Path;

    public Task<StorageFolder> GetAsync()
    {
        // No I/O happens here; the folder is returned already completed.
        return Task.FromResult(_uwpFolder);
    }

    public async Task<LTSFolder> GetLTSAsync()
    {
        return _ltsFolder ?? (_ltsFolder = await LTSFolder.FromUWPAsync(_uwpFolder));
    }

    public async Task<StorageFile> TryGetFileAsync(string name)
    {
        return await Legacy.TryGetFileAsync(_uwpFolder, name);
    }

    public async Task<StorageFolder> TryGetFolderAsync(string name)
    {
        return await Legacy.TryGetFolderAsync(_uwpFolder, name);
    }

    public async Task<LTSFile> TryGetLTSFileAsync(string name)
    {
        // Unlike GetLTSAsync, nothing is cached here, so each call looks up and converts the file
        // again.
        return await LTSFile.FromUWPAsync(await Legacy.TryGetFileAsync(_uwpFolder, name));
    }

    public async Task<LTSFolder> TryGetLTSFolderAsync(string name)
    {
        return await LTSFolder.FromUWPAsync(await Legacy.TryGetFolderAsync(_uwpFolder, name));
    }
}
