/*
 * Starts an external program described by an XML string. StartAsync deserializes the XML into
 * AppInfo_V1 and walks its executable entries in order. For each entry, GeneratePathParam builds a
 * path and a parameter string, filling placeholders from the document's own fields and expanding
 * environment variables, and LaunchAsync passes them to DataStorage.CreateProcessAsync. The first
 * entry that launches ends the search with true. Malformed XML, no entries or any exception yields
 * false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using System.Xml;

namespace Dental.Utils.External
{
    public static class AppLauncher
    {
        public static async Task<bool> StartAsync(string appInfoXml)
        {
            try
            {
                AppInfo_V1 appInfo_V1 = Read_AppInfo_V1(appInfoXml);

                if (appInfo_V1?.Executables?.Entries?.Any() ?? false)
                {
                    for (int i = 0; i < appInfo_V1.Executables.Entries.Count; i++)
                    {
                        string[] pathParam = GeneratePathParam(appInfo_V1, i);
                        // A null result skips to the next entry. An exception from any entry (for
                        // example a null Path inside GeneratePathParam) leaves the loop through
                        // the catch below, so no later entries are tried.
                        if (pathParam != null && await LaunchAsync(pathParam[0], pathParam[1]))
                            return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        private static async Task<bool> LaunchAsync(string path, string param)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                // The literal path "wscript" passes without the File.Exists check; every other
                // path must name an existing file.
                if (System.IO.File.Exists(path) || path == "wscript")
                {
                    var task = await DataStorage.CreateProcessAsync(path, param);
                    return task.Result;
                }
            }

            return false;
        }

        private static AppInfo_V1 Read_AppInfo_V1(string appInfoXml)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(appInfoXml))
                {
                    using (StringReader reader = new StringReader(appInfoXml))
                    {
                        System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(AppInfo_V1));
                        // An empty or whitespace string, or XML that does not deserialize, makes
                        // this method return null, which StartAsync treats as having no entries.
                        return (AppInfo_V1)xml.Deserialize(reader);
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private static string[] GeneratePathParam(AppInfo_V1 appInfo, int pos)
        {
            if (appInfo == null || pos < 0 || pos >= appInfo.Executables.Entries.Count)
                return null;

            string[] result = new string[2];
            result[0] = appInfo.Executables.Entries[pos].Path;
            result[1] = appInfo.Executables.Entries[pos].Params == null ? "" : appInfo.Executables.Entries[pos].Params;

            // Placeholders are replaced before environment expansion, so a field value containing
            // a variable such as %TEMP% is expanded too. For example, Path
            // "%APPINFO_WORKDIR%\run.exe" with WorkDir "C:\w" becomes "C:\w\run.exe".
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].Replace("%APPINFO_WORKDIR%", appInfo.WorkDir);
                result[i] = result[i].Replace("%APPINFO_DENTALPROJECT%", appInfo.DentalProject);
                result[i] = result[i].Replace("%APPINFO_LANGUAGE%", appInfo.Language);
                result[i] = result[i].Replace("%APPINFO_LANGUAGENAME%", appInfo.LanguageName);
                result[i] = result[i].Replace("%APPINFO_SCANNER%", appInfo.Scanner);
                result[i] = result[i].Replace("%APPINFO_IMPLANTPLANNINGINFO%", appInfo.ImplantPlanningInfoPath);
                result[i] = Environment.ExpandEnvironmentVariables(result[i]);
            }

            return result;
        }
    }
}
