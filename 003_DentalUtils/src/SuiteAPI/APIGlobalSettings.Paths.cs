namespace Dental.Utils.SuiteAPI
{
    /// <summary>
    /// Path parts of the suite API calls; APIService puts them after the server address from the
    /// brand config, as in "SuiteAPI/Branding/GetUrlMapping".
    /// </summary>
    public static class APIGlobalSettings
    {
        public const string APIRoot = "SuiteAPI";
        public const string BrandingController = "Branding";
    }
}
