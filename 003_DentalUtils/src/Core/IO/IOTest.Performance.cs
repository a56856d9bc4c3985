/*
 * Times pairs of equivalent folder operations, first through LTSFolder and then through the WinRT
 * StorageFolder API, with each one wrapped in a RegionTimeMeasurer so its duration is recorded
 * under a labelled name. A second routine prepares test data and then walks a fixed folder path
 * under the test source root to fill the shared folder fields that later tests use.
 */
using Dental.Utils.Core.IO;
using System;
using System.Collections.Generic;
using System.Runtime.Intrinsics;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Composition;
using WinRT;
using FolderDepth = Dental.Utils.Core.IO.FolderDepth;

namespace Dental.Utils.Core.IO
{
    public partial class IOTest
    {
        private async Task PerformanceTest1(string folderPath)
        {
            LTSFolder folder = await LTSFolder.GetFolderFromPathAsync(folderPath);
            // This is a deep enumeration through LTSFolder; the UWP query below uses the same
            // depth, converted with Extensions.Cvt, and a "*" filter so both scan the same tree.
            using (var measurer = new RegionTimeMeasurer(TestOutputName("LTS Performance Test 1"), true, false))
                await folder.GetFilesAsync(FolderDepth.Deep);
            StorageFolder folder2 = await StorageFolder.GetFolderFromPathAsync(folderPath);
            using (var measurer = new RegionTimeMeasurer(TestOutputName("UWP Performance Test 1"), true, false))
                await folder2.CreateFileQueryWithOptions(new Windows.Storage.Search.QueryOptions(Windows.Storage.Search.CommonFileQuery.OrderBySearchRank, new List<string> { "*" }) { FolderDepth = Extensions.Cvt(FolderDepth.Deep) }).GetFilesAsync();

            // Each loop makes 1000 lookups, for the names 0.nothing through 999.nothing, so the
            // timing reflects repeated per-name lookup cost.
            using(var measurer = new RegionTimeMeasurer(TestOutputName("LTS Performance Test 2"), true, false))
            for (int i = 0; i < 1000; i++)
                await folder.TryGetFileAsync(i.ToString() + ".nothing");

            using (var measurer = new RegionTimeMeasurer(TestOutputName("LTS Performance Test 2"), true, false))
            for (int i = 0; i < 1000; i++)
                await Legacy.TryGetFileAsync(folder2, i.ToString() + ".nothing");

            return;
        }

        private async Task SetupUWPAsync(string TestName)
        {
            await SetupDataAsync(TestName, true);
            // Only the folder navigation is timed, because SetupDataAsync runs before the measured
            // region starts.
            using (new RegionTimeMeasurer(TestOutputName("SetupUWPAsync"), true, false))
            {
                // The path goes from the root to _UWPMethodFolder, then TestName, then
                // MethodDependentSubFolders; each step reassigns the same field, so the steps must
                // run in this order.
                _methodDependentSubFolder = await (await StorageFolder.GetFolderFromPathAsync(_testSourceRootFolderPath)).GetFolderAsync(_UWPMethodFolder);
                _methodDependentSubFolder = await _methodDependentSubFolder.GetFolderAsync(TestName);
                _methodDependentSubFolder = await _methodDependentSubFolder.GetFolderAsync("MethodDependentSubFolders");
                _sourceFolder = await _methodDependentSubFolder.GetFolderAsync(_sourceFolderName);
                // These subfolders are looked up inside _sourceFolder, so _sourceFolder must be
                // resolved first.
                _exoticSourceFolder = await _sourceFolder.GetFolderAsync(_exoticSourceFolderName);
                _folderCopy = await _sourceFolder.GetFolderAsync(_FolderToCopy);
                _folderMove = await _sourceFolder.GetFolderAsync(_folderToMove);
                _folderMoveWriteProtected = await _sourceFolder.GetFolderAsync(_folderToMoveWriteProtected);
                _sourceForDirectEditFolder = await _methodDependentSubFolder.GetFolderAsync(_sourceForDirectEditFolderName);
                _destinationEmptyFolder = await _methodDependentSubFolder.GetFolderAsync(_destinationEmptyFolderName);
                _destinationConflictFolder = await _methodDependentSubFolder.GetFolderAsync(_destinationConflictFolderName);
                _destinationWriteProtectedFolder = await _methodDependentSubFolder.GetFolderAsync(_destinationWriteProtectedFolderName);
            }
        }

    }

}
