/*
 * Watches one file in a folder and rebuilds whatever depends on it through two callbacks the
 * caller supplies. StartAsync records the file's timestamp and subscribes to a shallow query over
 * the folder, filtered by the file's extension. It then calls the create callback with false for
 * the first build. On each reported change the timestamp is read again, and only if it differs
 * does the cleanup callback run, followed by create with true.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage.Search;

namespace Dental.Utils.Core.IO
{
    public class FileChangeWatcher
    {
        private Func<Task> _cleanupTask;
        private Func<bool, Task> _createTask;
        private string _fileName;
        private DateTimeOffset? _fileDateTime;
        private LTSFolder _folder;
        private string _extension;

        public async Task StartAsync(LTSFolder folder, string fileName, Func<Task> cleanupTask, Func<bool, Task> createTask)
        {
            _folder = folder;
            _fileName = fileName;
            _cleanupTask = cleanupTask;
            _createTask = createTask;
            // Keeps the last dot and everything after it, so "a.b.json" gives ".json"; the name
            // must contain a dot.
            _extension = _fileName[_fileName.LastIndexOf(".", StringComparison.Ordinal)..];

            LTSFile f = await _folder.GetFileAsync(_fileName);

            _fileDateTime = f.UtcDateTime;

            Task queueTask = null;
            CreateOldQueue(ref queueTask);
            // Awaited so the subscription exists before the first build runs.
            await queueTask;

            RunningLog.Instance.WriteLineIgnore("FileChangeWatcher *** The following file can be reloaded to match the changed content");
            RunningLog.Instance.WriteLineIgnore(f.Path);

            await (_createTask?.Invoke(false) ?? Task.CompletedTask);
        }

        private void CreateOldQueue(ref Task t)
        {
            t = Task.Run(async () =>
            {
                var queryOptions = new QueryOptions();
                queryOptions.FileTypeFilter.Add(_extension);
                queryOptions.FolderDepth = FolderDepth.Shallow.Cvt();

                var folder = await _folder.ToUWPAsync();

                StorageFileQueryResult queryResult = folder.CreateFileQueryWithOptions(queryOptions);

                // The query is run once before subscribing, as ContentsChanged is raised only for
                // a query whose results have been requested.
                await queryResult.GetFilesAsync();

                queryResult.ContentsChanged += Query_ContentsChangedNoWait;
            });
        }

        private async Task Query_ContentsChangedAsync()
        {
            DateTimeOffset dt = (await _folder.GetFileAsync(_fileName)).UtcDateTime;

            // Any file with the same extension can raise the event, so unrelated changes stop
            // here; a differing time, whether earlier or later, still triggers a reload.
            if (_fileDateTime != null && dt == _fileDateTime)
                return;

            _fileDateTime = dt;

            await ReloadAsync();
        }

        public async Task ReloadAsync()
        {
            await (_cleanupTask?.Invoke() ?? Task.CompletedTask);
            await (_createTask?.Invoke(true) ?? Task.CompletedTask);
        }

        private async void Query_ContentsChangedNoWait(Windows.Storage.Search.IStorageQueryResultBase sender, object args)
        {
            await Query_ContentsChangedAsync();
        }
    }
}
