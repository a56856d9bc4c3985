/*
 * Keeps one shared editable teeth set and one shared teethmaster in static fields, so every tool
 * view model that asks for them works on the same loaded instances. Opening either one first
 * checks that a given folder lies under the teeth library root; if not, it shows an error and
 * returns null. Otherwise it disposes the current instance and creates and initializes a new one.
 * Opening teeth depends on the teethmaster: it fetches the default teethmaster, opening it if
 * needed, and deletes from it every tooth whose file lies outside the opened folder. The
 * GetDefault methods open lazily from the project folder, and the Close methods dispose an
 * instance and clear its field.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;

namespace Dental.CAD.ViewModels
{
    public class AllEditableToothToolViewModelBases
    {
        /// <summary>
        /// Null until opened, after CloseTeethAsync, or after OpenTeeth is called with a null path.
        /// </summary>
        private static EditableTeeth? _instanceTeeth = null;
        private static EditableTeethmaster? _instanceTeethmaster = null;

        /// <summary>
        /// A null path closes the current teethmaster and returns null. A path outside the library
        /// root returns null but leaves the current teethmaster open.
        /// </summary>
        public static async Task<EditableTeethmaster?> OpenTeethmaster(LTSFolder? path = null)
        {
            if (path != null)
            {
                LTSFolder? folderTeeth = await Teeth.GetRootLibraryFolderAsync();

                //if there is no library root folder it will return null for folderTeeth, we do not want to check for proper content in that case
                if (folderTeeth != null && !DataStorage.IsParentOf(folderTeeth, path))
                {
                    await MessageBox.ShowOkAsync(Resources.GetString("Message_ToothEditor_TeethmasterPathErrorTitle"),
                       Resources.GetString("Message_ToothEditor_TeethmasterPathError"));
                    return null;
                }
            }

            // Closing happens only after validation passes, so a rejected path does not discard
            // the open instance.
            await CloseTeethmasterAsync();

            if (path == null)
                return null;
            _instanceTeethmaster = new EditableTeethmaster(path, App.Current.D3DMain)
            {
                ComputeGingiva = true,
                ComputeShell2DBoundingLine = true
            };
            await _instanceTeethmaster.InitializeAsync();
            return _instanceTeethmaster;
        }

        /// <summary>
        /// Works like OpenTeethmaster, and in addition filters the shared teethmaster down to the
        /// teeth stored in the opened folder before the teeth set is built on it.
        /// </summary>
        public static async Task<EditableTeeth?> OpenTeeth(LTSFolder? path = null)
        {
            if (path != null)
            {
                LTSFolder? folderTeeth = await Teeth.GetRootLibraryFolderAsync();

                //if there is no library root folder it will return null for folderTeeth, we do not want to check for proper content in that case
                if (folderTeeth != null && !DataStorage.IsParentOf(folderTeeth, path))
                {
                    await MessageBox.ShowOkAsync(Resources.GetString("Message_ToothEditor_ToothPathErrorTitle"),
                       Resources.GetString("Message_ToothEditor_ToothPathError"));
                    return null;
                }
            }

            await CloseTeethAsync();

            if (path == null)
                return null;
            // This may itself open the teethmaster from the project folder. The instance it
            // returns is the shared one, so the deletions below change it for every user.
            EditableTeethmaster? teethmaster = await GetDefaultTeethmaster();
            if (teethmaster != null)
            {
                // Both paths are lowercased and normalized as folder paths so the root can be
                // removed, leaving a relative part for a case-insensitive substring match. For
                // example, a root of "c:/lib/" and a folder of "c:/lib/a/" leave "a/".
                string sPath = path.Path.ToLowerInvariant().MakeFolderPath();
                LTSFolder? rootLibraryFolder = await Teeth.GetRootLibraryFolderAsync();
                if (rootLibraryFolder != null)
                {
                    string rootLibraryString = rootLibraryFolder.Path.ToLowerInvariant().MakeFolderPath();
                    sPath = sPath.Replace(rootLibraryString, string.Empty);
                }
                // Four sides of seven teeth each give 28 positions. An empty position returns a
                // null descriptor and is skipped.
                for (int side = 1; side <= 4; ++side)
                {
                    for (int tooth = 1; tooth <= 7; ++tooth)
                    {
                        ToothDescriptor descriptor = teethmaster.Query(side, tooth);
                        if (descriptor != null)
                        {
                            if (!descriptor.FilePath.ToLowerInvariant().Contains(sPath))
                            {
                                teethmaster.Delete(side, tooth);
                            }
                        }
                    }
                }
            }
            _instanceTeeth = new EditableTeeth(path, App.Current.D3DMain, teethmaster);
            await _instanceTeeth.SetShowLJAsync(true);
            await _instanceTeeth.SetShowUJAsync(true);
            await _instanceTeeth.SetExtOverviewModeAsync(true);
            await _instanceTeeth.InitializeAsync();
            return _instanceTeeth;
        }

        /// <summary>
        /// Opens from the project folder only when no teeth set is open. It still returns null if
        /// OpenTeeth rejects that folder.
        /// </summary>
        public static async Task<EditableTeeth?> GetDefaultTeeth()
        {
            if (_instanceTeeth == null)
            {
                LTSFolder folder = DataStorage.ProjectFolder.Value;
                await OpenTeeth(folder);
            }

            return _instanceTeeth;
        }

        public static async Task<EditableTeethmaster?> GetDefaultTeethmaster()
        {
            if (_instanceTeethmaster == null)
            {
                LTSFolder? folder = DataStorage.ProjectFolder.Value;
                await OpenTeethmaster(folder);
            }
            else
            {
                // When the teethmaster is already open it is not reloaded; its visibility is
                // switched off and back on instead.
                await _instanceTeethmaster.SetVisibleAsync(false);
                await _instanceTeethmaster.SetVisibleAsync(true);
            }
            return _instanceTeethmaster;
        }

        public static async Task CloseTeethAsync()
        {
            // AwaitIfNonNull lets the null-conditional dispose be awaited when nothing is open.
            // Clearing the field afterwards makes the next GetDefaultTeeth call reopen the set.
            await (_instanceTeeth?.DisposeAsync()).AwaitIfNonNull();
            _instanceTeeth = null;
        }

        public static async Task CloseTeethmasterAsync()
        {
            await (_instanceTeethmaster?.DisposeAsync()).AwaitIfNonNull();
            _instanceTeethmaster = null;
        }
    }
}
