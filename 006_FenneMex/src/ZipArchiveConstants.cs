/*
 * Entry names the exporters look up inside each input zip archive.
 */
namespace FenneMex;

public static class ZipArchiveConstants
{

    public const string ConfigFile = "config.txt";

    public const string WorkTypeFile = "worktype.txt";

    public const string SmallPreview = "smallPreview.png";

    public const string LargePreview = "largePreview.png";

}
