namespace Dental.Utils.JSONUtils
{
    /// <summary>Reads and writes System.Version values as "major.minor.build.revision" strings.</summary>
    public class VersionConverter : Newtonsoft.Json.Converters.VersionConverter
    {
    }
}
