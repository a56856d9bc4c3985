/*
 * One merged entry per file name, where the HashSet keeps each bundle tag only once.
 */
namespace Dental.Utils.Library.FileFilter;

public class LibraryFilterResult
{
    public string FileName { get; set; }

    public string ContentType { get; set; }

    public HashSet<string> Tags { get; set; } = new();

    public string[] TagsAsArray => Tags?.ToArray();
}
