/*
 * Checks that the `_lazy*` folder objects report the same number of files and folders as the
 * matching Windows.Storage folders, using plain listing, name filters, and shallow and deep
 * queries. Each check fetches a reference collection and the lazy result, then compares their
 * `Count`. A mismatch throws an `Exception`, which ends the run at that check. One check against
 * `_lazyDestinationConflictFolder` expects the counts to differ. The whole sequence runs inside a
 * `RegionTimeMeasurer` using block.
 */
namespace Dental.Utils.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Windows.Storage;

    public partial class IOTest
    {
        /// <summary>
        /// Checks run strictly in order and the first failure throws, so a later comparison only
        /// runs once every earlier one has passed. The method completes normally only when all
        /// checks hold.
        /// </summary>
        private async Task Joined_GetFilesFoldersTestAsync()
        {
            // The measurer is disposed when the using block exits, whether the checks pass or one
            // of them throws.
            using (var rtm = new RegionTimeMeasurer(TestOutputName(nameof(Joined_GetFilesFoldersTestAsync)), true, false))
            {
                // Baseline comparison: an unfiltered listing of the source folder must match an
                // unfiltered listing of its lazy counterpart.
                var files = await this._sourceFolder.GetFilesAsync();
                var actual = await this._lazySourceFolder.GetFilesAsync();
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }
                
                // The reference list is fetched again and compared with the conflict folder. This
                // check fails when the counts are equal, so it relies on the source and conflict
                // folders holding different numbers of files.
                files = await this._sourceFolder.GetFilesAsync();
                actual = await this._lazyDestinationConflictFolder.GetFilesAsync();

                if (files.Count == actual.Count)
                {
                    throw new Exception("The number of found files should not be equal.");
                }

                // For name filters, the reference comes from `Legacy.GetFilesAsync` rather than a
                // `StorageFolder` method. The same string is passed to the lazy overload.
                files = await Legacy.GetFilesAsync(this._sourceFolder, "file");
                actual = await this._lazySourceFolder.GetFilesAsync("file");
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                files = await Legacy.GetFilesAsync(this._sourceFolder, this._exoticFileName);
                actual = await this._lazySourceFolder.GetFilesAsync(this._exoticFileName);
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                // Only equal counts are required with `_invalidName`, so both sides returning zero
                // files passes.
                files = await Legacy.GetFilesAsync(this._sourceFolder, this._invalidName);
                actual = await this._lazySourceFolder.GetFilesAsync(this._invalidName);
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                // The shallow reference is built from a platform file query with a `"*"` filter.
                // `FolderDepth.Shallow` is converted with `Cvt` before it is assigned to the query
                // options.
                var queryOptions =
                    new Windows.Storage.Search.QueryOptions(
                        Windows.Storage.Search.CommonFileQuery.OrderBySearchRank,
                        new List<string>() { "*" });
                
                queryOptions.FolderDepth = FolderDepth.Shallow.Cvt();
                files = await this._sourceFolder.CreateFileQueryWithOptions(queryOptions).GetFilesAsync();
                actual = await this._lazySourceFolder.GetFilesAsync(FolderDepth.Shallow);
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                queryOptions =
                    new Windows.Storage.Search.QueryOptions(
                        Windows.Storage.Search.CommonFileQuery.OrderBySearchRank,
                        new List<string>() { ".txt" });
                
                // With deep depth and a `".txt"` filter, both counts include matching files in
                // subfolders, not just the top level.
                queryOptions.FolderDepth = FolderDepth.Deep.Cvt();
                files = await this._sourceFolder.CreateFileQueryWithOptions(queryOptions).GetFilesAsync();
                actual = await this._lazySourceFolder.GetFilesAsync(FolderDepth.Deep, ".txt");
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                try
                {
                    queryOptions =
                        new Windows.Storage.Search.QueryOptions(
                            Windows.Storage.Search.CommonFileQuery.OrderBySearchRank,
                            new List<string>() { this._exoticFileName });
                    
                    queryOptions.FolderDepth = FolderDepth.Deep.Cvt();
                    files = await this._sourceFolder.CreateFileQueryWithOptions(queryOptions).GetFilesAsync();
                }
                catch { }
                
                actual = await this._lazySourceFolder.GetFilesAsync(FolderDepth.Deep, this._exoticFileName);
                // The exotic folder and its lazy counterpart are each listed without a filter and
                // must agree on the count.
                files = await this._exoticSourceFolder.GetFilesAsync();
                actual = await this._lazyExoticSourceFolder.GetFilesAsync();
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                // The empty destination folder is compared the same way, and matching counts of
                // zero pass.
                files = await this._destinationEmptyFolder.GetFilesAsync();
                actual = await this._lazyDestinationEmptyFolder.GetFilesAsync();
                
                if (files.Count != actual.Count)
                {
                    throw new Exception("The number of found files is not equal.");                    
                }

                // Folder checks mirror the file checks, comparing `GetFoldersAsync` on the source
                // folder and on its lazy counterpart.
                var folders = await this._sourceFolder.GetFoldersAsync();
                var actalFolders = await this._lazySourceFolder.GetFoldersAsync();
                    
                if (folders.Count != actalFolders.Count)
                {
                    throw new Exception("The number of found folders is not equal.");
                }
                
                // The empty destination folder's subfolder counts must match as well.
                folders = await this._destinationEmptyFolder.GetFoldersAsync();
                actalFolders = await this._lazyDestinationEmptyFolder.GetFoldersAsync();
                    
                if (folders.Count != actalFolders.Count)
                {
                    throw new Exception("The number of found folders is not equal.");
                }

                // The shallow folder query reuses the same options shape as the shallow file
                // query: search-rank order, a `"*"` filter, and converted depth.
                queryOptions =
                    new Windows.Storage.Search.QueryOptions(
                        Windows.Storage.Search.CommonFileQuery.OrderBySearchRank,
                        new List<string>() { "*" });
                
                queryOptions.FolderDepth = FolderDepth.Shallow.Cvt();
                folders = await this._sourceFolder.CreateFolderQueryWithOptions(queryOptions).GetFoldersAsync();
                actalFolders = await this._lazySourceFolder.GetFoldersAsync(FolderDepth.Shallow);
                    
                if (folders.Count != actalFolders.Count)
                {
                    throw new Exception("The number of found folders is not equal.");
                }

                // The wildcard folder search has no reference collection. It fails only when the
                // lazy query returns no folders at all.
                actalFolders = await this._lazySourceFolder.GetFoldersAsync("*tected*");
                
                if (!actalFolders.Any())
                {
                    throw new Exception("The number of found folders is not equal.");
                }

                files = null;
                folders = null;
            }
        }
    }
}
