using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Input.Inking.Analysis;
using static System.Net.Mime.MediaTypeNames;
using System.Net.NetworkInformation;
using System.IO;
using Windows.Foundation;
using Windows.UI.Composition;
using FileAttributes = System.IO.FileAttributes;



namespace Dental.Utils.Core.IO;

/// <summary>
/// A class to test the IO wrapper methods.
/// </summary>
public partial class IOTest      //class to run tests. The methods are divided into "Tests" and "Setups", done so for profiling. 
                         //We want to run the tests several times and have a (uniform) starting point for every run. This is what the setup methods are for.
{
    /// <summary>
    /// Default test root. The public constructor always overwrites it with the caller's path, so
    /// this value only holds for instances made through the private constructor.
    /// </summary>
    private string _testSourceRootFolderPath = @"c:\Test\";         //The path to the folder were we run our tests. 
    private bool _allowTestOutsideTestFolder;
    private string _cDrive = @"c:\";
    private LTSFolder _rootFolder;
    private StorageFolder _methodDependentSubFolder;
    private string _UWPMethodFolder = "UWP";
    private string _LTSMethodFolder = "LTS";
    private StorageFolder _sourceFolder;
    private StorageFolder _exoticSourceFolder;
    private string _sourceFolderName = "Source";
    private string _sourceForDirectEditFolderName = "Source for Direct Edit";
    private StorageFolder _folderCopy;
    private StorageFolder _folderMove;
    private StorageFolder _folderMoveWriteProtected;

    private StorageFolder _sourceForDirectEditFolder;

    private StorageFolder _destinationEmptyFolder;
    private StorageFolder _destinationConflictFolder;
    private StorageFolder _destinationWriteProtectedFolder;

    private string _destinationEmptyFolderName = "DestinationEmpty";
    private string _destinationConflictFolderName = "DestinationConflict";
    private string _destinationWriteProtectedFolderName = "DestinationWriteProtected";
    private string _invalidName = @"?* . / \ [";
    private string _FolderToCopy = "FolderToCopy";
    private string _folderToMove = "FolderToMove";
    private string _folderToMoveWriteProtected = "FolderToMoveWriteProtected";


    private string _fileName = "file1.txt";
    private string _protectedFileName = "file1WriteProtected.txt";
    private string _exoticSourceFolderName = "世代永承昌";
    private string _exoticFileName = "™ لوحة المفاتيح العربية.txt";
    private string _noExtensionFileName = "file1";

    private LTSFolder _lazyRootFolder;
    private LTSFolder _lazyMethodDependentSubFolder;
    private LTSFolder _lazySourceFolder;
    private LTSFolder _lazyExoticSourceFolder;
    private LTSFolder _lazyFolderCopy;
    private LTSFolder _lazyFolderMove;
    private LTSFolder _lazyFolderMoveWriteProtected;

    private LTSFolder _lazySourceForDirectEditFolder;

    private LTSFolder _lazyDestinationEmptyFolder;
    private LTSFolder _lazyDestinationConflictFolder;
    private LTSFolder _lazyDestinationWriteProtectedFolder;

    /// <summary>
    /// Kept private so a test run can't be built without naming its root folder explicitly.
    /// </summary>
    private IOTest()
    {
    }

    /// <summary>
    /// Constructs an IOTest instance.
    /// </summary>
    /// <param name="testFolderPath">The path to the root folder where IO tests will be run.</param>
    /// <param name="allowGenerateFoldersOutsideTestFolder">For testing only. Allows creation o folder outside of test folder.</param>
    public IOTest(string testFolderPath, bool allowGenerateFoldersOutsideTestFolder = false)
    {
        _testSourceRootFolderPath = testFolderPath;
        _allowTestOutsideTestFolder = allowGenerateFoldersOutsideTestFolder;
    }

    /// <summary>
    /// Runs all LTS test methods.
    /// </summary>
    public async Task RunAllTestsAsync()
    {

        // Each test calls SetupDataAsync with its own name, so it rebuilds its own folder under
        // "UWP" and "LTS". Tests therefore don't depend on what an earlier test left behind, and
        // their order can change. Exceptions swallowed inside a test don't reach this method.
        // CreateTestAsync and ParentTestAsync have no catch, so an exception from either stops
        // every test after it.
        await CopyTestAsync();
        await InvalidAccessTestAsync();
        await MoveTestAsync();
        await DeleteTestAsync();
        await CreateTestAsync();
        await ParentTestAsync();
        await RenameTestAsync();
        await TryGetTestAsync();
        await GetFilesFoldersTestAsync();
        await AttributesTestAsync();
    }

    /// <summary>
    /// Builds a fresh copy of the test tree at root\UWP\TestName or root\LTS\TestName. It runs
    /// outside the timing region of the Setup methods, so data creation never counts toward the
    /// measured lookup time.
    /// </summary>
    private async Task SetupDataAsync(string TestName, bool isUWP)
    {
        // The root is resolved again on every call, because the setup methods reassign
        // _rootFolder.
        _rootFolder = await LTSFolder.GetFolderFromPathAsync(_testSourceRootFolderPath);
        LTSFolder TestSubFolder = await _rootFolder.CreateFolderAsync(isUWP ? _UWPMethodFolder : _LTSMethodFolder, CreationCollisionOption.OpenIfExists);

        //Erase any test folder with the same name if it exists
        if (await TestSubFolder.TryGetFolderAsync(TestName) != null)
        {
            // Removes the previous run's folder, so every run starts from the same starting point
            // rather than from what an earlier copy, move or delete left.
            await TestSubFolder.DeleteFolderAsync(TestName);
        }

        // The folder was just deleted, so OpenIfExists creates it here. The option only matters if
        // the delete above was skipped.
        TestSubFolder = await TestSubFolder.CreateFolderAsync(TestName, CreationCollisionOption.OpenIfExists);
        await CreateTestDataFromScratchAsync(TestSubFolder.Path, true);

    }


    /// <summary>
    /// Builds the two trees drawn below inside location. With eraseData true, every top-level item
    /// in location is deleted first. Folders are deleted as whole items, so their contents go with
    /// them.
    /// </summary>
    private async Task CreateTestDataFromScratchAsync(string location, bool eraseData)
    {
        StorageFolder root = await LTSFolder.StorageFolderFromPath(location);


        if (eraseData)                    //if this flag is on we empty the destination before creating the desired structure and content.
        {
            IReadOnlyList<IStorageItem> entries = await root.GetItemsAsync();

            foreach (IStorageItem item in entries)
            {
                // Files and folders are deleted through different calls only because the folder
                // branch needs the cast.
                if (item is StorageFile)
                {
                    await item.DeleteAsync();
                }
                else
                {
                    await ((StorageFolder)item).DeleteAsync();
                }

            }
        }

        // First, creates a hierarchy as illustrated below:
        /*
        SourceFolders
        ├─➨ Source
        │   ├─➨ cases
        │   ├─➨ profiles
        │   ├─➨ file1.txt
        │   ├─➨ file1WriteProtected.txt
        │   ├─➨ file1
        │   ├─➨ FolderToCopy
        │   ├─➨ FolderToMove
        │   └─➨ FolderToMoveWriteProtected
        └─➨ Source for Direct Edit
        ├─➨ file1.txt
        ├─➨ file1WriteProtected.txt
        ├─➨ file1
        └─➨ Destination Empty
        ├─➨ file1.txt
        ├─➨ file1WriteProtected.txt
        ├─➨ file1
        │
        └─➨ Destination Conflict
            ├─➨ file1.txt
            ├─➨ file1WriteProtected.txt
            ├─➨ file1
        */
        StorageFolder SourceFolders = await root.CreateFolderAsync("SourceFolders", Windows.Storage.CreationCollisionOption.ReplaceExisting);
        {

            // This "Source" folder is held in _sourceForDirectEditFolder for now. SetupUWPAsync
            // later points that field at "Source for Direct Edit" under the test folder.
            _sourceForDirectEditFolder = await SourceFolders.CreateFolderAsync(_sourceFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
            {
                StorageFolder casesFolder = await _sourceForDirectEditFolder.CreateFolderAsync(@"cases");
                StorageFolder profilesFolder = await _sourceForDirectEditFolder.CreateFolderAsync(@"profiles");
                await _sourceForDirectEditFolder.CreateFileAsync(_fileName);
                StorageFile protectedFile = await _sourceForDirectEditFolder.CreateFileAsync(_protectedFileName);
                FileAttributes attributes = File.GetAttributes(protectedFile.Path);
                await _sourceForDirectEditFolder.CreateFileAsync(_noExtensionFileName);
                await _sourceForDirectEditFolder.CreateFolderAsync(_FolderToCopy);
                await _sourceForDirectEditFolder.CreateFolderAsync(_folderToMove);
                StorageFolder folderToMoveWriteProtected = await _sourceForDirectEditFolder.CreateFolderAsync(_folderToMoveWriteProtected);
                // The read-only flag is set only after the folder exists, and it replaces all
                // other attributes rather than adding to them.
                File.SetAttributes(folderToMoveWriteProtected.Path, FileAttributes.ReadOnly);
            }


            _destinationEmptyFolder = await SourceFolders.CreateFolderAsync(_destinationEmptyFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
            {
                StorageFile protectedFile;
                FileAttributes attributes;
                await _destinationEmptyFolder.CreateFileAsync("file1.txt");
                protectedFile = await _destinationEmptyFolder.CreateFileAsync(_protectedFileName);
                attributes = File.GetAttributes(protectedFile.Path);
                await _destinationEmptyFolder.CreateFileAsync(_noExtensionFileName);

                // The conflict and write-protected destinations are siblings of "DestinationEmpty"
                // even though they are created inside its block. Each gets the same three files,
                // so later copies with the same names collide.
                _destinationConflictFolder = await SourceFolders.CreateFolderAsync(_destinationConflictFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                await _destinationConflictFolder.CreateFileAsync("file1.txt");
                protectedFile = await _destinationConflictFolder.CreateFileAsync(_protectedFileName);
                attributes = File.GetAttributes(protectedFile.Path);
                await _destinationConflictFolder.CreateFileAsync(_noExtensionFileName);

                _destinationWriteProtectedFolder = await SourceFolders.CreateFolderAsync(_destinationWriteProtectedFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                await _destinationWriteProtectedFolder.CreateFileAsync("file1.txt");
                protectedFile = await _destinationWriteProtectedFolder.CreateFileAsync(_protectedFileName);
                attributes = File.GetAttributes(protectedFile.Path);
                await _destinationWriteProtectedFolder.CreateFileAsync(_noExtensionFileName);
                // The ReadOnly bit is ORed into the existing attributes so the directory flag is
                // kept. It is set only after the three files are created, so creating them doesn't
                // run into the protection.
                File.SetAttributes(_destinationWriteProtectedFolder.Path, File.GetAttributes(_destinationWriteProtectedFolder.Path) | FileAttributes.ReadOnly);
                attributes = File.GetAttributes(_destinationWriteProtectedFolder.Path);
                // The recursive flag extends the read-only marking from the folder to the files
                // just created inside it.
                await _destinationWriteProtectedFolder.SetReadOnlyAsync(true, recursive: true);
            }
        }

        // Then, it nests the same hierarchy within "MethodDependentSubFolders" and it adds some elements with exotic naming (non-ASCII characters).
        /*
        MethodDependentSubFolders
        ├─➨ Source
        │   ├─➨ cases
        │   ├─➨ #Cases
        │   ├─➨ profiles
        │   ├─➨ file1.txt
        │   ├─➨ file1WriteProtected.txt
        │   ├─➨ file1
        │   ├─➨ FolderToCopy
        │   ├─➨ FolderToMove
        │   ├─➨ FolderToMoveWriteProtected
        │   └─➨ 世代永承昌
        │       └─➨ ™ لوحة المفاتيح العربية.txt
        └─➨ Source for Direct Edit
        ├─➨ file1.txt
        ├─➨ file1WriteProtected.txt
        ├─➨ file1
        └─➨ Destination Empty
        ├─➨ file1.txt
        ├─➨ file1WriteProtected.txt
        ├─➨ file1
        │
        └─➨ Destination Conflict
            ├─➨ file1.txt
            ├─➨ file1WriteProtected.txt
            ├─➨ file1
        */
        {
            // ReplaceExisting throws away any earlier "MethodDependentSubFolders", so this tree is
            // rebuilt in full on each call.
            _methodDependentSubFolder = await root.CreateFolderAsync("MethodDependentSubFolders", Windows.Storage.CreationCollisionOption.ReplaceExisting);
            // Used both as a folder name and as a file name inside that folder, to exercise
            // characters from many scripts plus symbols; characters not allowed in names are stripped.
            string LiteralString = string.Concat(@"©ải £õ§ÏÏä©ĺĺĺ þå®Ì®Ì™ Þçě%?$* falló ñ文 字化 축하합니다 世代永承昌 Борс～(°Д°)～щ(´Д`щ)олг \\?\".Split(Path.GetInvalidFileNameChars())).Trim();

            {
                StorageFolder methodDepSourceFolder = await _methodDependentSubFolder.CreateFolderAsync(_sourceFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                await methodDepSourceFolder.CreateFolderAsync(@"cases");
                // The interpolation yields the folder name "#Cases", next to "cases", to test a
                // leading symbol on a name that is otherwise a case variant.
                await methodDepSourceFolder.CreateFolderAsync($@"#{@"Cases"}");
                await methodDepSourceFolder.CreateFolderAsync(@"profiles");
                await methodDepSourceFolder.CreateFolderAsync(@"Кейсы");
                await methodDepSourceFolder.CreateFileAsync("file1.txt");
                StorageFile protectedFile = await methodDepSourceFolder.CreateFileAsync(_protectedFileName);
                FileAttributes attributes = File.GetAttributes(protectedFile.Path);
                await methodDepSourceFolder.CreateFileAsync(_noExtensionFileName);
                await methodDepSourceFolder.CreateFolderAsync(_FolderToCopy);
                await methodDepSourceFolder.CreateFolderAsync(_folderToMove);
                StorageFolder folderToMoveWriteProtected = await methodDepSourceFolder.CreateFolderAsync(_folderToMoveWriteProtected);
                // Same order as in the first tree: the folder is created first and only then made
                // read-only.
                File.SetAttributes(folderToMoveWriteProtected.Path, FileAttributes.ReadOnly);

                // Holds the only exotic file in the source tree. The setup methods look it up by
                // _exoticSourceFolderName.
                StorageFolder exoticSourceFolder = await methodDepSourceFolder.CreateFolderAsync(_exoticSourceFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                StorageFile exoticFile = await exoticSourceFolder.CreateFileAsync(_exoticFileName, Windows.Storage.CreationCollisionOption.ReplaceExisting);

                StorageFolder literalStringSourceFolder = await methodDepSourceFolder.CreateFolderAsync(LiteralString, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                // The file inside has exactly the same name as its parent folder.
                StorageFile literalStringFile = await literalStringSourceFolder.CreateFileAsync(LiteralString, Windows.Storage.CreationCollisionOption.ReplaceExisting);

                StorageFolder methodDepDestinationEmptyFolder = await _methodDependentSubFolder.CreateFolderAsync(_destinationEmptyFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                await methodDepDestinationEmptyFolder.CreateFileAsync("file1.txt");
                protectedFile = await methodDepDestinationEmptyFolder.CreateFileAsync(_protectedFileName);
                attributes = File.GetAttributes(protectedFile.Path);
                await methodDepDestinationEmptyFolder.CreateFileAsync(_noExtensionFileName);

                StorageFolder methodDepDestinationConflictFolder = await _methodDependentSubFolder.CreateFolderAsync(_destinationConflictFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                await methodDepDestinationConflictFolder.CreateFileAsync("file1.txt");
                protectedFile = await methodDepDestinationConflictFolder.CreateFileAsync(_protectedFileName);
                attributes = File.GetAttributes(protectedFile.Path);
                await methodDepDestinationConflictFolder.CreateFileAsync(_noExtensionFileName);
                // Pre-places the exotic file name in the conflict destination, so moving or
                // copying the exotic file there collides.
                await methodDepDestinationConflictFolder.CreateFileAsync(_exoticFileName);
                // A file named like the folder FolderToMove, so a folder arriving here under that
                // name collides with a file rather than with a folder.
                await methodDepDestinationConflictFolder.CreateFileAsync(_folderToMove);

                StorageFolder methodDepDestinationWriteProtectedFolder = await _methodDependentSubFolder.CreateFolderAsync(_destinationWriteProtectedFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                await methodDepDestinationWriteProtectedFolder.CreateFileAsync("file1.txt");
                protectedFile = await methodDepDestinationWriteProtectedFolder.CreateFileAsync(_protectedFileName);
                attributes = File.GetAttributes(protectedFile.Path);
                await methodDepDestinationWriteProtectedFolder.CreateFileAsync(_noExtensionFileName);
                // As in the first tree, the ReadOnly bit is added only after the contents exist,
                // then applied recursively.
                File.SetAttributes(methodDepDestinationWriteProtectedFolder.Path, File.GetAttributes(methodDepDestinationWriteProtectedFolder.Path) | FileAttributes.ReadOnly);
                attributes = File.GetAttributes(methodDepDestinationWriteProtectedFolder.Path);
                await methodDepDestinationWriteProtectedFolder.SetReadOnlyAsync(true, recursive: true);

                StorageFolder methodDepSourceForDirEditFolder = await _methodDependentSubFolder.CreateFolderAsync(_sourceForDirectEditFolderName, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                {
                    StorageFile file = await methodDepSourceForDirEditFolder.CreateFileAsync("input.txt");
                    // Copies through the wrapper, then renames the copy to "input3", which has no
                    // extension. This gives the direct-edit folder one file with and one without
                    // an extension.
                    StorageFile file2 = await LTSFile.CopyAsync(file, methodDepSourceForDirEditFolder, "input 2.txt", NameCollisionOption.ReplaceExisting);
                    StorageFile file3 = await LTSFile.RenameAsync(file2, "input3");
                    StorageFolder manyFiles = await methodDepSourceForDirEditFolder.CreateFolderAsync("many", Windows.Storage.CreationCollisionOption.ReplaceExisting);
                    // Creates 100 files, input_m_0.txt to input_m_99.txt, for listing operations
                    // over a larger folder.
                    for (int i = 0; i < 100; i++)
                    {
                        await manyFiles.CreateFileAsync($"input_m_{i}.txt", Windows.Storage.CreationCollisionOption.ReplaceExisting);
                    }
                    StorageFolder manyFolder = await methodDepSourceForDirEditFolder.CreateFolderAsync("lots", Windows.Storage.CreationCollisionOption.ReplaceExisting);
                    int levelMax = 4;

                    // Local recursive builder. Each call creates two folders, folder_{level}_0 and
                    // folder_{level}_1, and descends into both while level is at most levelMax.
                    void setSubfFolders(StorageFolder folder, int level)
                    {

                        for (int i = 0; i < 2; i++)
                        {
                            // The awaiter is blocked on synchronously because the local function
                            // isn't async. The tree is therefore finished before the enclosing
                            // method continues.
                            StorageFolder nested_folder = folder.CreateFolderAsync($"folder_{level}_{i}", Windows.Storage.CreationCollisionOption.ReplaceExisting).GetAwaiter().GetResult();
                            if (level <= levelMax)
                            {
                                setSubfFolders(nested_folder, level + 1);
                            }
                        }
                    }
                    //Creates 62 nested and separate folders.
                    setSubfFolders(manyFolder, 1);
                }
            }
        }
    }

    /// <summary>
    /// Deletes every top-level item in folderPath. Read-only marks are cleared first, so protected
    /// items don't block the delete.
    /// </summary>
    public async Task PerformanceTestAsync(string folderPath)
    {

        StorageFolder folder = await LTSFolder.StorageFolderFromPath(folderPath);
        IReadOnlyList<IStorageItem> entries = await folder.GetItemsAsync();

        foreach (IStorageItem item in entries)
        {
            if (item is StorageFile)
            {
                // Before each file delete, read-only is cleared over the whole test root, but only
                // when a setup has already set _rootFolder.
                if (_rootFolder != null)
                {
                    await _rootFolder.SetReadOnlyAsync(false, recursive: true);
                }
                    await item.DeleteAsync();
            }
            else
            {
                FileAttributes attributes = File.GetAttributes(item.Path);
                // A folder's read-only mark is removed recursively before the delete, so protected
                // children don't block it.
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    await item.SetReadOnlyAsync(false, recursive: true);

                }
                await ((StorageFolder)item).DeleteAsync();
            }

        }
    }


    //UWP methods.
    /// <summary>
    /// Create test data, in the sense of setting up a blueprint for tests to run under with predictable results. In the UWP structure.
    /// </summary>
    public async Task SetupUWPAsync(string TestName)
    {
        // Builds the data first, outside the timing region. The timed block below only measures
        // resolving the existing folders through StorageFolder.
        await SetupDataAsync(TestName, true);
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(SetupUWPAsync))}", true))
        {

            _rootFolder = await LTSFolder.GetFolderFromPathAsync(_testSourceRootFolderPath);
            // _methodDependentSubFolder is first the "UWP" folder, then the folder named after
            // the test, then its "MethodDependentSubFolders". Every later lookup is relative to that folder.
            _methodDependentSubFolder = await _rootFolder.Get_StorageFolderAsync(_UWPMethodFolder);
            _methodDependentSubFolder = await _methodDependentSubFolder.Get_StorageFolderAsync(TestName);
            _methodDependentSubFolder = await _methodDependentSubFolder.Get_StorageFolderAsync("MethodDependentSubFolders");
            _sourceFolder = await _methodDependentSubFolder.Get_StorageFolderAsync(_sourceFolderName);
            // The exotic folder sits inside "Source", not at the test folder's top level.
            _exoticSourceFolder = await _sourceFolder.Get_StorageFolderAsync(_exoticSourceFolderName);
            _folderMove = await _sourceFolder.Get_StorageFolderAsync(_folderToMove);
            _folderMoveWriteProtected = await _sourceFolder.Get_StorageFolderAsync(_folderToMoveWriteProtected);

            _sourceForDirectEditFolder = await _methodDependentSubFolder.Get_StorageFolderAsync(_sourceForDirectEditFolderName);

            _destinationEmptyFolder = await _methodDependentSubFolder.Get_StorageFolderAsync(_destinationEmptyFolderName);
            _destinationConflictFolder = await _methodDependentSubFolder.Get_StorageFolderAsync(_destinationConflictFolderName);
            _destinationWriteProtectedFolder = await _methodDependentSubFolder.Get_StorageFolderAsync(_destinationWriteProtectedFolderName);
        }
    }

    /// <summary>
    /// Create test data, in the sense of setting up a blueprint for tests to run under with predictable results. In my own structure.
    /// </summary>
    public async Task SetupLTSAsync(string TestName)
    {
        await SetupDataAsync(TestName, false);
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(SetupLTSAsync))}", true, false))
        {
            _lazyRootFolder = await LTSFolder.GetFolderFromPathAsync(_testSourceRootFolderPath);
            // Same lookup chain as the UWP setup, through the LTS wrapper, filling the _lazy
            // fields used by every LTS_ test.
            _lazyMethodDependentSubFolder = await _lazyRootFolder.GetFolderAsync(_LTSMethodFolder);
            _lazyMethodDependentSubFolder = await _lazyMethodDependentSubFolder.GetFolderAsync(TestName);
            _lazyMethodDependentSubFolder = await _lazyMethodDependentSubFolder.GetFolderAsync("MethodDependentSubFolders");
            _lazySourceFolder = await _lazyMethodDependentSubFolder.GetFolderAsync(_sourceFolderName);
            _lazyExoticSourceFolder = await _lazySourceFolder.GetFolderAsync(_exoticSourceFolderName);
            _lazyFolderCopy = await _lazySourceFolder.GetFolderAsync(_FolderToCopy);
            _lazyFolderMove = await _lazySourceFolder.GetFolderAsync(_folderToMove);
            _lazyFolderMoveWriteProtected = await _lazySourceFolder.GetFolderAsync(_folderToMoveWriteProtected);


            _lazySourceForDirectEditFolder = await _lazyMethodDependentSubFolder.GetFolderAsync(_sourceForDirectEditFolderName);

            _lazyDestinationEmptyFolder = await _lazyMethodDependentSubFolder.GetFolderAsync(_destinationEmptyFolderName);
            _lazyDestinationConflictFolder = await _lazyMethodDependentSubFolder.GetFolderAsync(_destinationConflictFolderName);
            _lazyDestinationWriteProtectedFolder = await _lazyMethodDependentSubFolder.GetFolderAsync(_destinationWriteProtectedFolderName);
        }
    }

    /// <summary>
    /// Disrupts normal flow of execution by forcibly trying to create objects that do not pass the MSFT naming convention.
    /// </summary>
    public async Task InvalidAccessTestAsync()
    {
        // Any exception from setup or either run is swallowed, so the remaining tests in
        // RunAllTestsAsync still run.
        try
        {
            await SetupUWPAsync(nameof(InvalidAccessTestAsync));           //Setup for UWP methods
            await UWP_InvalidAccessTestAsync();                            //UWP version
            await SetupLTSAsync(nameof(InvalidAccessTestAsync));           //Setup for LTS methods
            await LTS_InvalidAccessTestAsync();                            //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// Disrupts normal flow of execution by forcibly trying to create objects that do not pass the MSFT naming convention, in the UWP structure.
    /// </summary>
    public async Task UWP_InvalidAccessTestAsync()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(UWP_InvalidAccessTestAsync))}", true))
        {
            try
            {
                // _invalidName holds characters not allowed in names, so a failure here is
                // expected. The catch keeps the timing region going, and the time spent on the
                // failure is measured too.
                await _methodDependentSubFolder.GetFileAsync(_invalidName);
            }
            catch
            {

            }

            try
            {
                await _methodDependentSubFolder.GetFolderAsync(_invalidName);
            }
            catch
            {

            }


        }
    }
    /// <summary>
    /// Disrupts normal flow of execution by forcibly trying to create objects that do not pass the MSFT naming convention, different structure.
    /// </summary>
    public async Task LTS_InvalidAccessTestAsync()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_InvalidAccessTestAsync))}", true, false))
        {
            try
            {
                // Same invalid-name lookups as the UWP version, so the two timings cover equal
                // work.
                await _lazyMethodDependentSubFolder.GetFileAsync(_invalidName);
            }
            catch
            {

            }

            try
            {
                await _lazyMethodDependentSubFolder.GetFolderAsync(_invalidName);
            }
            catch
            {

            }

        }
    }

    /// <summary>
    /// Forces copy of several files and folders to their destinations, in both UWP and LTS structures.
    /// </summary>
    public async Task CopyTestAsync()
    {
        try
        {
            await SetupUWPAsync(nameof(CopyTestAsync));           //Setup for UWP methods
            await UWP_CopyFileTestAsync();                               //UWP version
            await SetupLTSAsync(nameof(CopyTestAsync));           //Setup for LTS methods
            await LTS_CopyFileTestASync();                               //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// Forces copy of several files and folders to their destinations, in UWP structure.
    /// </summary>
    private async Task UWP_CopyFileTestAsync()
    {
        // The timing region covers every copy below, including the expected failures.
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(UWP_CopyFileTestAsync))}", true))
        {
            StorageFile file = await _sourceFolder.Get_StorageFileAsync(_fileName);
            // Without a new name the copy keeps "file1.txt". "DestinationEmpty" already has a
            // file1.txt from setup, so the copy replaces it.
            await file.CopyAsync(_destinationEmptyFolder, _fileName, Windows.Storage.NameCollisionOption.ReplaceExisting);
            await file.CopyAsync(_destinationEmptyFolder, "File2.txt");
            // Copies under a name without an extension.
            await file.CopyAsync(_destinationEmptyFolder, "File3");

            try
            {
                // Invalid target name. A failure here is expected and is swallowed.
                await file.CopyAsync(_destinationEmptyFolder, _invalidName);
            }
            catch
            {

            }

            //Conflict scenarios
            await file.CopyAsync(_destinationConflictFolder, _fileName, Windows.Storage.NameCollisionOption.ReplaceExisting);
            // file1.txt is in the destination after the ReplaceExisting copy, so this copy has to
            // get a generated unique name.
            await file.CopyAsync(_destinationConflictFolder, _fileName, Windows.Storage.NameCollisionOption.GenerateUniqueName);

            //Writeprotected scenarios
            await file.CopyAsync(_destinationWriteProtectedFolder);
            // The target folder and its files are read-only. These copies check how a protected
            // destination behaves under each collision option.
            await file.CopyAsync(_destinationWriteProtectedFolder, _fileName, Windows.Storage.NameCollisionOption.GenerateUniqueName);
            await file.CopyAsync(_destinationWriteProtectedFolder, _fileName, Windows.Storage.NameCollisionOption.ReplaceExisting);
            try
            {
                // file1.txt exists in the destination, so FailIfExists is expected to throw. The
                // try keeps the rest of the run going.
                await file.CopyAsync(_destinationWriteProtectedFolder, _fileName, Windows.Storage.NameCollisionOption.FailIfExists);

            }
            catch
            {

            }

            //Write-protected file scenarios
            file = await _sourceFolder.Get_StorageFileAsync(_protectedFileName);
            // The source file keeps its read-only status. This copy checks that a protected source
            // can still be copied.
            await file.CopyAsync(_destinationEmptyFolder, _protectedFileName, Windows.Storage.NameCollisionOption.ReplaceExisting);

            //No extension name scenario
            file = await _sourceFolder.Get_StorageFileAsync(_noExtensionFileName);
            await file.CopyAsync(_destinationEmptyFolder, _noExtensionFileName, Windows.Storage.NameCollisionOption.ReplaceExisting);

            //Exotic name scenarios.
            file = await _exoticSourceFolder.Get_StorageFileAsync(_exoticFileName);
            // The non-Latin file sits in the nested exotic folder, so it is resolved from there.
            await file.CopyAsync(_destinationEmptyFolder);

        }
    }

    /// <summary>
    /// Forces copy of several files and folders to their destinations, in LTS structure.
    /// </summary>
    private async Task LTS_CopyFileTestASync()
    {
        // Mirrors UWP_CopyFileTestAsync step by step against the _lazy folders, so the two timings
        // compare equal operations.
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_CopyFileTestASync))}", true, false))
        {
            LTSFile file = await _lazySourceFolder.GetFileAsync(_fileName);

            await file.CopyAsync(_lazyDestinationEmptyFolder, NameCollisionOption.ReplaceExisting);
            await file.CopyAsync(_lazyDestinationEmptyFolder, "File2.txt");
            await file.CopyAsync(_lazyDestinationEmptyFolder, "File3");

            try
            {
                await file.CopyAsync(_lazyDestinationEmptyFolder, _invalidName);

            }
            catch
            {

            }

            //Conflict scenarios
            await file.CopyAsync(_lazyDestinationConflictFolder, _fileName, NameCollisionOption.ReplaceExisting);
            await file.CopyAsync(_lazyDestinationConflictFolder, _fileName, NameCollisionOption.GenerateUniqueName);


            //Writeprotected scenarios
            await file.CopyAsync(_lazyDestinationWriteProtectedFolder);
            await file.CopyAsync(_lazyDestinationWriteProtectedFolder, _fileName, NameCollisionOption.GenerateUniqueName);
            await file.CopyAsync(_lazyDestinationWriteProtectedFolder, _fileName, NameCollisionOption.ReplaceExisting);
            try
            {
                await file.CopyAsync(_lazyDestinationWriteProtectedFolder, _fileName, NameCollisionOption.FailIfExists);
            }
            catch
            {

            }

            //Write-protected file scenarios
            file = await _lazySourceFolder.GetFileAsync(_protectedFileName);
            // Same protected-source copy as in the UWP version.
            await file.CopyAsync(_lazyDestinationEmptyFolder, NameCollisionOption.ReplaceExisting);

            //No extension name scenario
            file = await _lazySourceFolder.GetFileAsync(_noExtensionFileName);
            await file.CopyAsync(_lazyDestinationEmptyFolder, NameCollisionOption.ReplaceExisting);

            //Exotic name scenarios.
            file = await _lazyExoticSourceFolder.GetFileAsync(_exoticFileName);
            await file.CopyAsync(_lazyDestinationEmptyFolder);
        }
    }

    /// <summary>
    /// Forces move of several files and folders to their destinations, in both UWP and LTS structures.
    /// </summary>
    public async Task MoveTestAsync()
    {
        // Only the LTS move test is shown here. Any exception, including expected collisions, is
        // swallowed.
        try
        {
            await SetupUWPAsync(nameof(MoveTestAsync));           //Setup for UWP methods
            await UWP_MoveFileTestAsync();                               //UWP version
            await SetupLTSAsync(nameof(MoveTestAsync));           //Setup for LTS methods
            await LTS_MoveFileTestAsync();       //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// Forces move of several files and folders to their destinations, in LTS structure.
    /// </summary>
    private async Task LTS_MoveFileTestAsync()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_MoveFileTestAsync))}", true, false))
        {
            LTSFile file = await _lazySourceFolder.GetFileAsync(_fileName);

            // After this move, "Source" no longer has file1.txt. No later step in this method uses
            // it.
            await file.MoveAsync(_lazyDestinationEmptyFolder);

            //Conflict scenarios AND File name
            file = await _lazySourceFolder.GetFileAsync(_noExtensionFileName);

            // "DestinationConflict" already has file1, so ReplaceExisting overwrites it.
            await file.MoveAsync(_lazyDestinationConflictFolder, _noExtensionFileName, NameCollisionOption.ReplaceExisting);

            //Writeprotected scenarios
            file = await _lazySourceFolder.GetFileAsync(_protectedFileName);
            try
            {
                // The destination is read-only, so a failure is allowed here.
                await file.MoveAsync(_lazyDestinationWriteProtectedFolder);
            }
            catch
            {

            }

            //Exotic name scenarios.
            file = await _lazyExoticSourceFolder.GetFileAsync(_exoticFileName);
            // Moves the exotic file under the name file1. Setup already put file1 in this
            // destination, and it is not wrapped in a try. An exception leaves the timing region
            // and is swallowed by MoveTestAsync.
            await file.MoveAsync(_lazyDestinationWriteProtectedFolder, _noExtensionFileName, NameCollisionOption.FailIfExists);

        }
    }

    /// <summary>
    /// Forces deletion of several files and folders, in both UWP and LTS structures.
    /// </summary>
    public async Task DeleteTestAsync()
    {
        try
        {
            await SetupUWPAsync(nameof(DeleteTestAsync));           //Setup for UWP methods
            await UWP_DeleteFileFolderTestAsync();                               //UWP version
            await SetupLTSAsync(nameof(DeleteTestAsync));           //Setup for LTS methods
            await LTS_DeleteFileFolderTestAsync();       //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// Forces deletion of several files and folders, in LTS structure.
    /// </summary>
    private async Task LTS_DeleteFileFolderTestAsync()
    {
        // Deletes files of each kind and then whole folders, including the write-protected one.
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_DeleteFileFolderTestAsync))}", true, false))
        {
            LTSFile file = await _lazySourceFolder.GetFileAsync(_fileName);
            await file.DeleteAsync();

            file = await _lazySourceFolder.GetFileAsync(_protectedFileName);
            await file.DeleteAsync();

            file = await _lazySourceFolder.GetFileAsync(_noExtensionFileName);
            // Deletes with PermanentDelete. The other files use the default option.
            await file.DeleteAsync(StorageDeleteOption.PermanentDelete);

            file = await _lazyExoticSourceFolder.GetFileAsync(_exoticFileName);
            await file.DeleteAsync();

            // A read-only folder from setup, deleted as a whole.
            await _lazyFolderMoveWriteProtected.DeleteAsync();
            await _lazyDestinationEmptyFolder.DeleteAsync();
            // Removes the conflict folder and all its pre-placed files.
            await _lazyDestinationConflictFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
        }
    }

    /// <summary>
    /// Forces creation of several files and folders, in both UWP and LTS structures.
    /// </summary>
    public async Task CreateTestAsync()
    {
        // No try here, so an exception from setup or either run reaches RunAllTestsAsync and stops
        // the tests after it.
        await SetupUWPAsync(nameof(CreateTestAsync));           //Setup for UWP methods
        await UWP_CreateTestAsync();                               //UWP version
        await SetupLTSAsync(nameof(CreateTestAsync));           //Setup for LTS methods
        await LTS_CreateTestAsync();       //LTS version
    }

    /// <summary>
    /// Forces creation of several files and folders, in LTS structure.
    /// </summary>
    private async Task LTS_CreateTestAsync()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_CreateTestAsync))}", true, false))
        {
            // Writing at the drive root happens only when the constructor allowed it.
            if (_allowTestOutsideTestFolder)
            {
                LTSFolder forbiddenFolder = await LTSFolder.GetFolderFromPathAsync(_cDrive);

                try
                {
                    // Creating a file at the drive root may be refused, so the failure is
                    // swallowed. The folder creation below isn't wrapped.
                    await forbiddenFolder.CreateFileAsync(_fileName, CreationCollisionOption.ReplaceExisting);
                }
                catch
                {

                }

                await forbiddenFolder.CreateFolderAsync(_exoticSourceFolderName, CreationCollisionOption.ReplaceExisting);
            }

            // The exotic folder name is new inside FolderToMove, so no collision happens here.
            await _lazyFolderMove.CreateFolderAsync(_exoticSourceFolderName);
            await _lazySourceFolder.CreateFileAsync(_exoticFileName);

            try
            {
                // FolderToMove already exists from setup, so this call with the default option is
                // wrapped.
                await _lazySourceFolder.CreateFolderAsync(_folderToMove);
            }
            catch
            {

            }

            // Runs every collision option against the same existing name: a unique copy, the
            // existing folder opened, a replacement, and last FailIfExists, which is expected to
            // throw.
            await _lazySourceFolder.CreateFolderAsync(_folderToMove, CreationCollisionOption.GenerateUniqueName);
            await _lazySourceFolder.CreateFolderAsync(_folderToMove, CreationCollisionOption.OpenIfExists);
            await _lazySourceFolder.CreateFolderAsync(_folderToMove, CreationCollisionOption.ReplaceExisting);
            try
            {
                await _lazySourceFolder.CreateFolderAsync(_folderToMove, CreationCollisionOption.FailIfExists);
            }
            catch
            {

            }

            try
            {
                // file1.txt exists, so this default-option create is wrapped.
                await _lazySourceFolder.CreateFileAsync(_fileName);
            }
            catch
            {

            }

            // Same sequence of collision options as for the folder, applied to an existing file.
            await _lazySourceFolder.CreateFileAsync(_fileName, CreationCollisionOption.GenerateUniqueName);
            await _lazySourceFolder.CreateFileAsync(_fileName, CreationCollisionOption.ReplaceExisting);
            await _lazySourceFolder.CreateFileAsync(_fileName, CreationCollisionOption.OpenIfExists);
            try
            {
                await _lazySourceFolder.CreateFileAsync(_fileName, CreationCollisionOption.FailIfExists);
            }
            catch
            {

            }

            try
            {
                // The protected file exists, so FailIfExists is expected to throw.
                await _lazySourceFolder.CreateFileAsync(_protectedFileName, CreationCollisionOption.FailIfExists);
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// GetParent test, both UWP and LTS structures.
    /// </summary>
    public async Task ParentTestAsync()
    {

        // Not wrapped in a try. A missing parent makes the checks below throw, and that ends
        // RunAllTestsAsync.
        await SetupUWPAsync(nameof(ParentTestAsync));                // Setup for UWP methods
        await UWP_ParentTestAsync();                                 // UWP version
        await SetupLTSAsync(nameof(ParentTestAsync));                // Setup for LTS methods
        await LTS_ParentTestAsync();                                 // LTS version

    }

    /// <summary>
    /// GetParent test, LTS structure.
    /// </summary>
    private async Task LTS_ParentTestAsync()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_ParentTestAsync))}", true, false))
        {
            // The drive root has no parent, so asking for one is wrapped. The test root below must
            // have one, and a null there is treated as a failure.
            LTSFolder rootFolder = await LTSFolder.GetFolderFromPathAsync(_cDrive);
            LTSFolder testFolder = await LTSFolder.GetFolderFromPathAsync(_testSourceRootFolderPath);

            try
            {
                await rootFolder.GetParentAsync();
            }
            catch
            {

            }

            if (await testFolder.GetParentAsync() == null)
            {
                throw new Exception("Parent not reached.");
            }


            // The exotic file's parent is the exotic folder. That folder's parent, "Source", must
            // also be reachable.
            LTSFolder secondRunSubFolder = await (await _lazyExoticSourceFolder.GetFileAsync(_exoticFileName)).GetParentAsync();

            if (secondRunSubFolder == null)
            {
                throw new Exception("Parent not reached.");
            }

            if (await secondRunSubFolder.GetParentAsync() == null)
            {
                throw new Exception("Parent not reached.");
            }
        }
    }

    /// <summary>
    /// RenameTest, both UWP and LTS.
    /// </summary>
    public async Task RenameTestAsync()
    {
        // Rename results are not checked. Only exceptions mark a failure, and they are swallowed
        // here.
        try
        {
            await SetupUWPAsync(nameof(RenameTestAsync));           //Setup for UWP methods
            await UWP_RenameTestAsync();                               //UWP version
            await SetupLTSAsync(nameof(RenameTestAsync));           //Setup for LTS methods
            await LTS_RenameTestAsync();       //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// RenameTest, LTS version.
    /// </summary>
    private async Task LTS_RenameTestAsync()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_RenameTestAsync))}", true, false))
        {
            // Renaming the drive root is expected to fail both times. The tries keep the run
            // going.
            LTSFolder rootFolder = await LTSFolder.GetFolderFromPathAsync(_cDrive);

            try
            {
                await rootFolder.RenameAsync(_exoticFileName);
            }
            catch
            {

            }

            try
            {
                await rootFolder.RenameAsync("X");
            }
            catch
            {

            }

            // The field is reassigned to the returned folder so the following lookups go through
            // the renamed handle. The folder now carries the same name as the file inside it.
            _lazyExoticSourceFolder = await _lazyExoticSourceFolder.RenameAsync(_exoticFileName);

            LTSFile file = await _lazyExoticSourceFolder.GetFileAsync(_exoticFileName);

            // The file is renamed to file1.txt. It is the only file in its folder, so nothing
            // collides.
            await file.RenameAsync(_fileName);

            //Conflict scenarios AND File name

            await _lazyDestinationEmptyFolder.RenameAsync(_destinationWriteProtectedFolderName, NameCollisionOption.GenerateUniqueName);

            //Writeprotected scenarios
            await _lazyDestinationWriteProtectedFolder.RenameAsync(_destinationConflictFolderName, NameCollisionOption.ReplaceExisting);

            //Exotic name scenarios.
            try
            {
                // Invalid characters in the new name. A failure is swallowed.
                await _lazyExoticSourceFolder.RenameAsync(_invalidName);

            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// TryGetTest, both UWP and LTS structures.
    /// </summary>
    public async Task TryGetTestAsync()
    {
        try
        {
            await SetupUWPAsync(nameof(TryGetTestAsync));           //Setup for UWP methods
            await UWP_TryGetTestAsync();                               //UWP version
            await SetupLTSAsync(nameof(TryGetTestAsync));           //Setup for LTS methods
            await LTS_TryGetTestAsync();       //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// TryGetTest, UWP version.
    /// </summary>
    private async Task UWP_TryGetTestAsync()
    {
        // TryGet helpers must return null for missing or wrong-kind items instead of throwing. A
        // wrong result throws at once and ends the rest of this run.
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(UWP_TryGetTestAsync))}", true, false))
        {
            //Test TryGetFolder for existing folders.
            StorageFolder check = await Legacy.TryGetFolderAsync(_sourceFolder, _folderToMove);
            if (check == null)
            {
                throw new Exception("Folder not reached.");
            }

            StorageFolder check2 = await Legacy.TryGetFolderAsync(_sourceFolder, _exoticSourceFolderName);
            if (check2 == null)
            {
                throw new Exception("Folder not reached.");
            }

            //Check for non-present folder
            check2 = await Legacy.TryGetFolderAsync(_sourceFolder, "X");
            if (check2 != null)
            {
                throw new Exception("Folder should not be reached.");
            }

            //Check for non-present folder
            check2 = await Legacy.TryGetFolderAsync(_sourceFolder, _exoticFileName);
            // The exotic file name exists only as a file, inside the exotic folder, so no folder
            // of that name can be found in "Source".
            if (check2 != null)
            {
                throw new Exception("Folder should not be reached.");
            }

            //Check for non-present folder
            try
            {
                // Wrapped because the invalid name may make the helper throw rather than return
                // null.
                check2 = await Legacy.TryGetFolderAsync(_sourceFolder, _invalidName);
                if (check2 != null)
                {
                    throw new Exception("Folder should not be reached.");
                }
            }
            catch
            {

            }


            //Test TryGetFolder for existing files.
            StorageFile check3 = await Legacy.TryGetFileAsync(_sourceFolder, _fileName);
            if (check3 == null)
            {
                throw new Exception("File not reached.");
            }

            StorageFile check4 = await Legacy.TryGetFileAsync(_exoticSourceFolder, _exoticFileName);
            if (check4 == null)
            {
                throw new Exception("File not reached.");
            }

            //Check for non-present file
            try
            {
                check4 = await Legacy.TryGetFileAsync(_exoticSourceFolder, _invalidName);
                if (check4 != null)
                {
                    throw new Exception("File should not be reached.");
                }
            }
            catch
            {

            }

            //Check for non-present file
            check4 = await Legacy.TryGetFileAsync(_sourceFolder, "X");
            // "X" exists neither as a file nor as a folder.
            if (check4 != null)
            {
                throw new Exception("File should not be reached.");
            }
        }
    }

    /// <summary>
    /// TryGetTest, LTS structure.
    /// </summary>
    private async Task LTS_TryGetTestAsync()
    {
        // Same checks as the UWP version through the wrapper. Here the invalid-name lookups are
        // not wrapped, so they must return null without throwing.
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_TryGetTestAsync))}", true, false))
        {
            //Test TryGetFolder for existing folders.
            LTSFolder check = await _lazySourceFolder.TryGetFolderAsync(_folderToMove);
            if (check == null)
            {
                throw new Exception("Folder not reached.");
            }

            LTSFolder check2 = await _lazySourceFolder.TryGetFolderAsync(_exoticSourceFolderName);
            if (check2 == null)
            {
                throw new Exception("Folder not reached.");
            }

            //Check for non-present folder
            check2 = await _lazySourceFolder.TryGetFolderAsync("X");
            if (check2 != null)
            {
                throw new Exception("Folder should not be reached.");
            }

            //Check for non-present folder
            check2 = await _lazySourceFolder.TryGetFolderAsync(_exoticFileName);
            if (check2 != null)
            {
                throw new Exception("Folder should not be reached.");
            }

            //Check for non-present folder
            check2 = await _lazySourceFolder.TryGetFolderAsync(_invalidName);
            if (check2 != null)
            {
                throw new Exception("Folder should not be reached.");
            }


            //Test TryGetFolder for existing files.
            LTSFile check3 = await _lazySourceFolder.TryGetFileAsync(_fileName);
            if (check3 == null)
            {
                throw new Exception("File not reached.");
            }

            LTSFile check4 = await _lazyExoticSourceFolder.TryGetFileAsync(_exoticFileName);
            if (check4 == null)
            {
                throw new Exception("File not reached.");
            }

            //Check for non-present file
            check4 = await _lazyExoticSourceFolder.TryGetFileAsync(_invalidName);
            if (check4 != null)
            {
                throw new Exception("File should not be reached.");
            }

            //Check for non-present file
            check4 = await _lazySourceFolder.TryGetFileAsync("X");
            if (check4 != null)
            {
                throw new Exception("File should not be reached.");
            }
        }

    }

    /// <summary>
    /// Tests GetFiles and GetFolders method outputs, in both UWP and LTS structures.
    /// </summary>
    public async Task GetFilesFoldersTestAsync()
    {
        try
        {
            // Both setups run before the joined test, because it reads the UWP and the LTS fields
            // together.
            await SetupUWPAsync(nameof(GetFilesFoldersTestAsync));           //Setup for UWP methods
            await SetupLTSAsync(nameof(GetFilesFoldersTestAsync));           //Setup for LTS methods
            await Joined_GetFilesFoldersTestAsync();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Tests the accessibility, read-only and write-proetected status of several files and folders. In both UWP and LTS structures.
    /// </summary>
    public async Task AttributesTestAsync()
    {
        try
        {
            // Both trees have to exist, because the joined test compares the two results directly.
            await SetupUWPAsync(nameof(AttributesTestAsync));           //Setup for UWP methods
            await SetupLTSAsync(nameof(AttributesTestAsync));           //Setup for LTS methods
            await Joined_AttributesTestAsync();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Tests the accessibility, read-only and write-proetected status of several files and folders. In both UWP and LTS structures.
    /// </summary>
    private async Task Joined_AttributesTestAsync()
    {
        // Reads the same items through the StorageFolder helpers and through the wrapper, to
        // compare their attribute strings.
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(Joined_AttributesTestAsync))}", true, false))
        {
            //Folder test.
            string resFolderUWP = await Legacy.GetFolderAttributesAsync(_sourceFolder, _FolderToCopy);
            string resFolderLTS = await _lazySourceFolder.GetFolderAttributesAsync(_FolderToCopy);

            if (!resFolderLTS.Contains(resFolderUWP))
            {
                throw new Exception("Incorrect attribute detection.");
            }

            //Write-protected folder test.
            resFolderUWP = await Legacy.GetFolderAttributesAsync(_methodDependentSubFolder, _destinationWriteProtectedFolderName);
            resFolderLTS = await _lazyMethodDependentSubFolder.GetFolderAttributesAsync(_destinationWriteProtectedFolderName);
            // The two attribute strings must be exactly equal, or the test fails.
            if (resFolderUWP != resFolderLTS)
            {
                throw new Exception("Incorrect attribute detection.");
            }

            //WriteProtected file test.
            resFolderUWP = await Legacy.GetFileAttributesAsync(_destinationWriteProtectedFolder, _protectedFileName);
            resFolderLTS = await _lazyDestinationWriteProtectedFolder.GetFileAttributesAsync(_protectedFileName);

            if (!resFolderLTS.Contains(resFolderUWP))
            {
                throw new Exception("Incorrect attribute detection.");
            }

            //No extension file test.
            resFolderUWP = await Legacy.GetFileAttributesAsync(_sourceFolder, _noExtensionFileName);
            resFolderLTS = await _lazySourceFolder.GetFileAttributesAsync(_noExtensionFileName);

            if (!resFolderLTS.Contains(resFolderUWP))
            {
                throw new Exception("Incorrect attribute detection.");
            }

            //Exotic folder name test.
            resFolderUWP = await Legacy.GetFileAttributesAsync(_exoticSourceFolder, _exoticFileName);
            resFolderLTS = await _lazyExoticSourceFolder.GetFileAttributesAsync(_exoticFileName);

            if (!resFolderLTS.Contains(resFolderUWP))
            {
                throw new Exception("Incorrect attribute detection.");
            }

            //Testing false positives
            try
            {
                //Folder reached as a file.
                if (await Legacy.GetFileAttributesAsync(_exoticSourceFolder, _exoticSourceFolderName) == null)
                {
                    throw new Exception("Incorrect attribute detection.");
                }
            }
            catch
            {

            }

            try
            {

                // Asks for a folder name as if it were a file. The surrounding catch swallows both
                // an exception from the call and the thrown mismatch.
                if (await _lazyExoticSourceFolder.GetFileAttributesAsync(_exoticSourceFolderName) == null)
                {
                    throw new Exception("Incorrect attribute detection.");
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// A template for additional tests. Both UWP and LTS.
    /// </summary>
    public async Task templateTestAsync()
    {
        // A copy-me skeleton: setup for each side, then a timed empty body.
        try
        {
            await SetupUWPAsync(nameof(templateTestAsync));           //Setup for UWP methods
            // The template bodies are synchronous, so they are called without await.
            UWP_templateTest();                               //UWP version
            await SetupLTSAsync(nameof(templateTestAsync));           //Setup for LTS methods
            LTS_templateTest();                               //LTS version
        }
        catch
        {

        }
    }

    /// <summary>
    /// A template for additional tests. In UWP structure.
    /// </summary>
    private void UWP_templateTest()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(UWP_templateTest))}", true, false))
        {

        }
    }

    /// <summary>
    /// A template for additional tests. In LTS structure.
    /// </summary>
    private void LTS_templateTest()
    {
        using (new RegionTimeMeasurer($"{TestOutputName(nameof(LTS_templateTest))}", true, false))
        {

        }
    }

    /// <summary>
    /// Helper method to properly format profilers names.
    /// </summary>
    /// <param name="name">The test's name; without one, the name of the calling test.</param>
    private string TestOutputName([System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        // A fixed prefix on every timing label, so the report lines of these tests can be grouped.
        return $" ~~~ IO Test Performance report: {name}";
    }
}

/// <summary>
/// The Windows.Storage steps the UWP half of the IO test takes: sub-items by name, and the
/// read-only mark set or cleared on an item and, with recursive, on everything inside it.
/// </summary>
internal static class IOTestStorageExtensions
{
    public static async Task<StorageFolder> Get_StorageFolderAsync(this LTSFolder folder, string name)
        => await (await folder.FolderAsync).GetFolderAsync(name);

    public static async Task<StorageFolder> Get_StorageFolderAsync(this StorageFolder folder, string name)
        => await folder.GetFolderAsync(name);

    public static async Task<StorageFile> Get_StorageFileAsync(this StorageFolder folder, string name)
        => await folder.GetFileAsync(name);

    public static Task SetReadOnlyAsync(this IStorageItem item, bool readOnly, bool recursive = false)
        => SetReadOnlyAsync(item.Path, readOnly, recursive);

    public static Task SetReadOnlyAsync(this LTSFolder folder, bool readOnly, bool recursive = false)
        => SetReadOnlyAsync(folder.Path, readOnly, recursive);

    private static Task SetReadOnlyAsync(string path, bool readOnly, bool recursive) => Task.Run(() =>
    {
        void Mark(string p)
        {
            var attributes = File.GetAttributes(p);
            File.SetAttributes(p, readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
        }

        Mark(path);
        if (recursive && Directory.Exists(path))
        {
            foreach (var entry in Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories))
                Mark(entry);
        }
    });
}
