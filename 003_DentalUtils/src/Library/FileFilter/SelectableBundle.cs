/*
 * Wraps a filter bundle with a selection flag for the UI, and IsSelected is built with a handler
 * that invokes the optional callback. GetFilterBySelectionAsync builds a temporary
 * FileFilterLibrary from the selected bundles, or from all of them when force is set. It returns
 * that library's merged, tagged files, so the order of the bundles passed in sets the order of the
 * results.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;

namespace Dental.Utils.Library.FileFilter;

public class SelectableBundle : PropertyChangedBase
{
    public readonly UIPropertyC<FilterBundle> Bundle;

    public readonly UIPropertyS<bool> IsSelected;

    public SelectableBundle(Action selectionChangedCallback = null)
    {
        Bundle = new UIPropertyC<FilterBundle>(UID(nameof(Bundle)));
        IsSelected = new UIPropertyS<bool>(UID(nameof(IsSelected)), new UIPropertyCA<bool>((_, _) => selectionChangedCallback?.Invoke()));
    }

    public SelectableBundle(FilterBundle bundle, Action selectionChangedCallback = null) : this(selectionChangedCallback)
    {
        Bundle.Set(bundle, false);
    }

    public static async Task<List<ProjectFile>> GetFilterBySelectionAsync(IEnumerable<SelectableBundle> filterBundles, IReadOnlyList<LTSFile> files, bool force = false)
    {
        var library = new FileFilterLibrary();
        foreach (var selectableBundle in filterBundles)
        {
            if (force || selectableBundle.IsSelected.Value)
                library.FilterBundles.Add(selectableBundle.Bundle.Value);
        }

        return await library.GetFilteredFilesAsync(files);
    }
}
