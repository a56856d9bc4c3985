/*
 * Holds the version strings for the Fody and Costura packages as constants.
 */
#pragma warning disable 1591
#pragma warning restore 1591
internal class PackageVersions
{
    internal const string FodyVersion = "6.9.2.0";
    internal const string Costura = "6.0.0";
}
