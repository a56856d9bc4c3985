/*
 * A named, XML-serialized group of filters used to classify files. GetFilteredFiles reports each
 * file-filter match tagged with the bundle's Name, and FileFilterLibrary merges those reports
 * across bundles. The other methods say whether any filter matches files in a folder or list, and
 * when a matched file last changed. The XML properties read and write the UI properties, so the
 * serializer and bindings share one value.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Library.FileFilter;

public class FilterBundle : PropertyChangedBase
{
    [XmlIgnore]
    public readonly UIPropertyC<string> Name;

    [XmlIgnore]
    public readonly UIPropertyS<bool> IsFixed;

    [XmlIgnore]
    public readonly UIPropertyC<string> DisplayName;

    public FilterBundle()
    {
        IsFixed = new UIPropertyS<bool>(UID(nameof(IsFixed)));
        Name = new UIPropertyC<string>(UID(nameof(Name)), new UIPropertyCA<string>(defaultValue: string.Empty));
        // DisplayName recomputes from Name by looking up the resource key "FilterBundle_" plus the
        // name.
        DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)), 
            UIAutoCompute.Get<string, string>(Name, (name) => Resources.GetString("FilterBundle_" + name)));
    }

    private readonly ObservableCollection<Filter> _filters = new();

    [XmlArray("Filters")]
    [XmlArrayItem(ElementName = "Filter", Type = typeof(Filter))]
    public ObservableCollection<Filter> Filters
    {
        get => _filters;
        // Hands the incoming items to SyncCollection on the existing collection instead of
        // replacing it, so the readonly field keeps one instance.
        set => _filters.SyncCollection(value);
    }

    [XmlAttribute("name")]
    public string NameXML
    {
        get => Name.Value;
        set => Name.Set(value, false);
    }

    [XmlAttribute("isFixed")]
    public bool IsFixedXML
    {
        get => IsFixed.Value;
        set => IsFixed.Set(value, false);
    }

    /// <summary>
    /// Emits one result per matching file-filter pair, so a file matched by two filters appears
    /// twice, and the caller merges the duplicates. When condition is given, it limits which
    /// filters are tried; it is applied lazily on each pass over the files.
    /// </summary>
    public List<BundleFilterResult> GetFilteredFiles(IReadOnlyList<LTSFile> files, Func<Filter, bool> condition = null)
    {
        var result = new List<BundleFilterResult>();

        var filters = condition == null ? Filters : Filters.Where(o => condition(o));
        if (filters == null) return result;

        foreach (var file in files)
        {
            foreach (var filter in filters)
            {
                if (!filter.Matches(file)) continue;

                // A non-empty content type on the file wins. Otherwise the filter's ContentType
                // fills in, which defaults to "not available".
                var rr = new BundleFilterResult()
                {
                    FileName = file.Name,
                    ContentType = string.IsNullOrEmpty(file.ContentType) ? filter.ContentType : file.ContentType,
                    File = file
                };
                rr.Tag = Name.Value;
                result.Add(rr);
            }
        }

        return result;
    }

    /// <summary>
    /// True when any filter matches any file in the folder, counting only project-status-relevant
    /// filters when that flag is set. Every filter is checked, with no early exit.
    /// </summary>
    public async Task<bool> HasExistingFiles(LTSFolder folder, bool relevantForProjectStatus = false)
    {
        var files = await folder.GetFilesAsync();
        var result = false;
        foreach (var filter in Filters)
        {
            result |= (!relevantForProjectStatus || filter.IsRelevantForProjectStatus) && files.Any(filter.Matches);
        }

        return result;
    }

    /// <summary>
    /// Unlike the folder overload, this always counts only filters marked relevant for project
    /// status.
    /// </summary>
    public bool HasExistingFiles(IReadOnlyList<LTSFile> collection)
    {
        var result = false;
        foreach (var filter in Filters.Where(filter => filter.IsRelevantForProjectStatus))
        {
            result |= collection.Any(o => filter.Matches(o));
        }

        return result;
    }

    /// <summary>
    /// Returns the latest local-time stamp among files matched by the filters considered. With no
    /// match it returns 1 January 1970 unchanged.
    /// </summary>
    public async Task<DateTime> GetLatestChangedDateBasedOnFiles(LTSFolder folder, bool relevantForProjectStatus = false)
    {
        var files = await folder.GetFilesAsync();
        DateTime mostRecentDateTime = new DateTime(1970, 1, 1);
        foreach (var filter in Filters)
        {
            if (relevantForProjectStatus && !filter.IsRelevantForProjectStatus) continue;

            foreach (var ltsFile in files.Where((o) => filter.Matches(o)))
            {
                if (DateTime.Compare(ltsFile.UtcDateTime.LocalDateTime, mostRecentDateTime) > 0)
                {
                    mostRecentDateTime = ltsFile.UtcDateTime.LocalDateTime;
                }
            }
        }

        return mostRecentDateTime;
    }
}
