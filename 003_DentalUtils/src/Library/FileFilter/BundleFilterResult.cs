/*
 * Carries one file matched by one filter of a bundle, tagged with that bundle's name.
 */
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.FileFilter;

public class BundleFilterResult
{
    public string FileName { get; set; }

    public string ContentType { get; set; }

    public string Tag { get; set; }

    public LTSFile File { get; set; }
}
