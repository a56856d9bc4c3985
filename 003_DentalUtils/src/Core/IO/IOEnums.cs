/*
 * Storage enums for name collisions when creating or renaming items, file-change kinds, folder
 * depth, known libraries, picker start locations and view modes, and delete behaviour.
 */
using System;

namespace Dental.Utils.Core.IO
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    /// <summary>
    /// All is 7, that is Added | Changed | Removed, so it does not include Moved (8) or Renamed
    /// (16); AddedOrChanged is 1 | 2 = 3.
    /// </summary>
    [Flags]
    public enum EFileChange
    {
        NoChange = 0,
        Added = 1,
        Changed = 2,
        Removed = 4,
        Moved = 8,
        Renamed = 16,
        All = 7,
        AddedOrChanged = 3,
    }

    public enum FolderDepth
    {
        Shallow = 0,
        Deep = 1,
        /// <summary>
        /// CurrentLevel is an alias of Shallow, so both are 0 and compare equal.
        /// </summary>
        CurrentLevel = Shallow,
    }

    public enum KnownLibraryId
    {
        Music = 0,
        Pictures = 1,
        Videos = 2,
        Documents = 3,
    }

    /// <summary>
    /// Unlike CreationCollisionOption, this enum has no OpenIfExists.
    /// </summary>
    public enum NameCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
    }

    public enum PickerLocationId
    {
        DocumentsLibrary = 0,
        ComputerFolder = 1,
        Desktop = 2,
        Downloads = 3,
        HomeGroup = 4,
        MusicLibrary = 5,
        PicturesLibrary = 6,
        VideosLibrary = 7,
        Objects3D = 8,
        Unspecified = 9,
    }

    public enum PickerViewMode
    {
        List = 0,
        Thumbnail = 1,
    }

    public enum StorageDeleteOption
    {
        Default = 0,
        PermanentDelete = 1,
    }
}
