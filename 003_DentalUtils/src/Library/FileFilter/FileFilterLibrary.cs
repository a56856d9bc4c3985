/*
 * Turns a flat list of files into tagged project-file entries using serialized filter bundles.
 * Each bundle reports the files its filters match. AddBundleFilteredFiles folds those reports into
 * one record per file name, collecting every matching bundle's name as a tag. The public methods
 * then build ProjectFile objects holding name, content type, tags and a size read from the
 * matching input file. Output order follows first appearance: bundle order, then file order within
 * each bundle.
 */
using System.Xml.Serialization;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;

namespace Dental.Utils.Library.FileFilter;

[XmlRoot(ElementName = "Library")]
public class FileFilterLibrary : LibraryBase
{
    private List<FilterBundle> _filterBundles = new();

    [XmlArray("FilterBundles")]
    [XmlArrayItem("FilterBundle", Type = typeof(FilterBundle))]
    public List<FilterBundle> FilterBundles
    {
        get => _filterBundles;
        set => _filterBundles = value;
    }

    /// <summary>
    /// Example: CadData and ModelData both match "a.stl", and only CadData matches "b.dcm". The
    /// result holds a.stl tagged {CadData, ModelData} and b.dcm tagged {CadData}. Files that no
    /// bundle matches are left out.
    /// </summary>
    public async Task<List<ProjectFile>> GetFilteredFilesAsync(IReadOnlyList<LTSFile> files)
    {
        var result = new List<ProjectFile>();
        var fileFilterResult = new List<LibraryFilterResult>();

        foreach (var bundle in FilterBundles)
        {
            AddBundleFilteredFiles(fileFilterResult, bundle.GetFilteredFiles(files));
        }

        foreach (var filterResult in fileFilterResult)
        {
            var pf = new ProjectFile
            {
                Tags = filterResult.TagsAsArray
            };
            pf.FileName.Set(filterResult.FileName, false);
            pf.ContentType.Set(filterResult.ContentType, false);
            // The lookup ignores case, so a result name that differs only in case still finds its
            // file. When no file is found, or GetSizeAsync yields null, the size is 0.
            var file = files.FirstOrDefault(f => string.Equals(f.Name, pf.FileName.Value, StringComparison.OrdinalIgnoreCase));
            pf.FileSize.Set((ulong)(file != null ? (await file.GetSizeAsync() ?? 0) : 0), false);

            result.Add(pf);
        }

        return result;
    }

    /// <summary>
    /// Runs the same merge as GetFilteredFilesAsync, then appends the input files that no bundle
    /// matched, so every input file appears once.
    /// </summary>
    public async Task<List<ProjectFile>> GetUnfilteredFilesAsync(IReadOnlyList<LTSFile> files)
    {
        var result = new List<ProjectFile>();

        var fileFilterResult = new List<LibraryFilterResult>();
        // Uses the default case-sensitive comparer, and the names stored here are the LTSFile.Name
        // values tested below.
        var filteredFileNames = new HashSet<string>();

        foreach (var bundle in FilterBundles)
        {
            AddBundleFilteredFiles(fileFilterResult, bundle.GetFilteredFiles(files));
        }

        foreach (var filterResult in fileFilterResult)
        {
            var pf = new ProjectFile
            {
                Tags = filterResult.TagsAsArray
            };
            pf.FileName.Set(filterResult.FileName, false);
            pf.ContentType.Set(filterResult.ContentType, false);
            var file = files.FirstOrDefault(f => string.Equals(f.Name, pf.FileName.Value, StringComparison.OrdinalIgnoreCase));
            pf.FileSize.Set((ulong)(file != null ? (await file.GetSizeAsync() ?? 0) : 0), false);

            result.Add(pf);
            filteredFileNames.Add(pf.FileName.Value);
        }

        // Files that no bundle matched keep their own content type, with no filter fallback. They
        // get the single tag SceneFiles through TagString instead of Tags.
        foreach (var file in files)
        {
            if (!filteredFileNames.Contains(file.Name))
            {
                var projectFile = new ProjectFile();
                projectFile.FileName.Set(file.Name, false);
                projectFile.ContentType.Set(file.ContentType, false);
                projectFile.FileSize.Set((ulong)(file != null ? (await file.GetSizeAsync() ?? 0) : 0), false);
                projectFile.TagString.Set("SceneFiles", false);
                result.Add(projectFile);
            }
        }

        return result;
    }

    /// <summary>
    /// Merges one bundle's report into the running list, keyed by exact, case-sensitive file name.
    /// The first report for a name fixes its content type, and later reports only add their tag.
    /// When several filters of the same bundle match a file, it arrives several times with the same
    /// tag but still yields one entry with that tag once.
    /// </summary>
    private void AddBundleFilteredFiles(List<LibraryFilterResult> destination, List<BundleFilterResult> source)
    {
        foreach (var sourceResult in source)
        {
            if (!destination.Any(x => x.FileName == sourceResult.FileName))
            {
                var result = new LibraryFilterResult
                {
                    ContentType = sourceResult.ContentType,
                    FileName = sourceResult.FileName,
                };
                result.Tags.Add(sourceResult.Tag);
                destination.Add(result);
            }
            else
            {
                var result = destination.FirstOrDefault(x => x.FileName == sourceResult.FileName);
                if (result != null && !result.Tags.Contains(sourceResult.Tag))
                {
                    result.Tags.Add(sourceResult.Tag);
                }
            }
        }
    }
}
