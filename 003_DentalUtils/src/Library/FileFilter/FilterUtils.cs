using Dental.Utils.Core;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.FileFilter;

/// <summary>
/// Picks the thumbnail for a project: the default thumbnail file first, then a generated isometric
/// screenshot.
/// </summary>
public class FilterUtils
{
    public static readonly string Thumbnail = Constants.DEFAULT_THUMBNAIL_FILE;

    public static bool HasThumbnail(List<LTSFile> files)
    {
        // Matches on the end of the path ignoring case, so the file may sit in any subfolder.
        if (files.Any(file => file.Path.EndsWith(Thumbnail, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        var lastModifiedCadOrModelFile = GetFileForThumbnailGeneration(files);
        if (lastModifiedCadOrModelFile == null) return false;
        // The expected screenshot name is built from the display name of the newest screenshot
        // source.
        var thumbnailFileName = Resources.GetString("ScreenshotIsometrical", lastModifiedCadOrModelFile.DisplayName);
        return files.Any(file => file.Path.EndsWith(thumbnailFileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Order: exact default thumbnail name, then any name containing the exocad screenshot text,
    /// then the isometric screenshot of the chosen source file; null if none.
    /// </summary>
    public static LTSFile GetThumbnailStream(IReadOnlyList<LTSFile> files)
    {
        var result = files.FirstOrDefault(f => f.Name.Equals(Thumbnail, StringComparison.OrdinalIgnoreCase));
        if (result != null)
        {
            return result;
        }

        result = files.FirstOrDefault(f => f.Name.Contains(Resources.GetString("ScreenshotExocad", ""), StringComparison.OrdinalIgnoreCase));
        if (result != null)
        {
            return result;
        }

        var lastModifiedCadOrModelFile = ChooseFileForThumbnail(files);

        if (lastModifiedCadOrModelFile == null) return null;
        var thumbnailFileName = Resources.GetString("ScreenshotIsometrical", lastModifiedCadOrModelFile.DisplayName);
        // Here names are compared exactly, unlike HasThumbnail, which matches path endings.
        return files.FirstOrDefault(f => f.Name.Equals(thumbnailFileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    ///  This Method extract the last Modified File from the IEnumerable based on the DateTime and DisplayName property.
    /// </summary>
    /// <param name="files">The IEnumerable containing the files.</param>
    /// <returns>The Last Modified file from the IEnumerable.</returns>
    private static LTSFile GetLastModifiedFile(IEnumerable<LTSFile> files)
    {
        if (files == null)
            return null;

        // Newest file wins; a tie on time goes to the alphabetically first display name.
        return files?.OrderByDescending(x => x.UtcDateTime).ThenBy(x => x.DisplayName).FirstOrDefault();
    }

    /// <summary>
    /// This Method filter cad files and then return the last modified file from given list of LTSFiles.
    /// </summary>
    /// <param name="files">List of files to extract latest cadFile.</param>
    /// <returns>LTSFile</returns>
    public static LTSFile GetFileForThumbnailGeneration(List<LTSFile> files)
    {
        var library = LibraryLoader.Current.FileFilterLibrary;
        var cadFilterBundle = library.FilterBundles.FirstOrDefault(f => f.Name.Value.Equals("CadData", StringComparison.OrdinalIgnoreCase));

        // With no "CadData" bundle, model data is never tried either.
        if (cadFilterBundle == null)
            return null;
        
        var lastModifiedCadFile = GetLastModifiedFile(files.Where(file => cadFilterBundle.Filters.Any(f => f.Matches(file) && f.CreateScreenshots)));
        if (lastModifiedCadFile != null)
            return lastModifiedCadFile;

        var modelFilterBundle = library.FilterBundles.FirstOrDefault(f => f.Name.Value.Equals("ModelData", StringComparison.OrdinalIgnoreCase));
        if (modelFilterBundle == null)
            return null;

        return GetLastModifiedFile(files.Where(file => modelFilterBundle.Filters.Any(f => f.Matches(file) && f.CreateScreenshots)));
    }

    /// <summary>
    /// This Method filter cad files and then return the last modified file from given list of LTSFiles.
    /// </summary>
    /// <param name="files">List of files to extract latest cadFile.</param>
    /// <returns>LTSFile</returns>
    public static LTSFile ChooseFileForThumbnail(IReadOnlyList<LTSFile> files)
    {
        var library = LibraryLoader.Current.FileFilterLibrary;
        var cadFilterBundle = library.FilterBundles.FirstOrDefault(f => f.Name.Value.Equals("CadData", StringComparison.OrdinalIgnoreCase));

        if (cadFilterBundle == null)
            return null;
        
        var lastModifiedCadFile = GetLastModifiedFile(files.Where(file => cadFilterBundle.Filters.Any(f => f.Matches(file) && f.CreateScreenshots)));
        if (lastModifiedCadFile != null)
            return lastModifiedCadFile;

        var modelFilterBundle = library.FilterBundles.FirstOrDefault(f => f.Name.Value.Equals("ModelData", StringComparison.OrdinalIgnoreCase));
        if (modelFilterBundle == null)
            return null;

        return GetLastModifiedFile(files.Where(file => modelFilterBundle.Filters.Any(f => f.Matches(file) && f.CreateScreenshots)));
    }
}
