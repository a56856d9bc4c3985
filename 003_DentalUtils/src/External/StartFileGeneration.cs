/*
 * Builds start files for external programs from text templates by replacing #…# placeholders with
 * project paths, language, notation, credentials and jaw data. CreateStartfile validates its
 * inputs and finds the dental project file when none is given. It then has CompleteTemplate fill
 * in the template and writes the result next to the project. CompleteTemplate and
 * CompleteTemplateBasicInformationAsync share the language and credential replacements, and
 * GetDentalProjectFile searches the project folder tree. Errors in CreateStartfile, including
 * those thrown by CompleteTemplate, come back as a ClientError result carrying the exception
 * message.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Documents;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Resources = Dental.Utils.Resources;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.External
{
    public static class StartFileGeneration
    {
        /// <summary>
        /// Returns Success with the written file, or ClientError with a localized or exception
        /// message. Exceptions raised inside are turned into such a result.
        /// </summary>
        public static async Task<PortalResult<LTSFile>> CreateStartfile(string template, string fileExtension, ProjectFile projectFile, LTSFile dentalProjectFile, string language, string? worktype = null)
        {
            try
            {
                if (string.IsNullOrEmpty(template))
                {
                    return new PortalResult<LTSFile>
                    {
                        ServerResult = EResult.ClientError,
                        Message = Resources.GetString("WarningTemplateMissing")
                    };
                }

                // Need project file for folder
                if (projectFile == null)
                {
                    return new PortalResult<LTSFile>
                    {
                        ServerResult = EResult.ClientError,
                        Message = Resources.GetString("WarningProjectFileMissing")
                    };
                }
                // A file supplied by the caller is used as given. Otherwise the project folder is
                // searched, and that search may still yield null.
                dentalProjectFile ??= await GetDentalProjectFile(projectFile!);

                // Only TRX start files may go without a dental project file. The comparison
                // ignores case, so "trx" and "TRX" both match.
                if (fileExtension.ToLowerInvariant() != EAppMode.TRX.ToString().ToLowerInvariant() && dentalProjectFile == null)
                {
                    return new PortalResult<LTSFile>
                    {
                        ServerResult = EResult.ClientError,
                        Message = Resources.GetString("WarningProjectFileMissing")
                    };
                }

                var projectFolder = projectFile.LazyFolder.Value;

                // A "dsp" extension, in any letter case, makes CompleteTemplate use the on-disk
                // spelling of the project file path.
                var template2 = await CompleteTemplate(template, projectFile, dentalProjectFile, language, worktype, fileExtension.Equals("dsp", StringComparison.OrdinalIgnoreCase));
                // The start file is named after the project's file name for writing plus the
                // extension, for example "Case1.dsp", and placed in the project folder.
                var startFilePath = Legacy.CombinePaths(projectFolder.Path, projectFile.GetFileNameForWriting() + "." + fileExtension);
                await DataStorage.WriteFileAsync(startFilePath, template2, UnicodeEncoding.Utf8);

                // The file is reopened from its path so the result refers to the file just
                // written.
                var resultDentalProjectFile = await LTSFile.GetFileFromPathAsync(startFilePath);
                return new PortalResult<LTSFile>
                {
                    ServerResult = EResult.Success,
                    Message = null,
                    Data = resultDentalProjectFile
                };
            }
            catch (Exception ex)
            {
                return new PortalResult<LTSFile>
                {
                    ServerResult = EResult.ClientError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Search order is a file named after the internal project name, then one named after the
        /// folder, then the first file whose extension matches exactly, then one matching while
        /// ignoring case. Name matches are case-sensitive. Returns null when nothing matches or the
        /// folder listing is null.
        /// </summary>
        private static async Task<LTSFile> GetDentalProjectFile(ProjectFile projectFile)
        {
            var projectFolder = projectFile.LazyFolder.Value;

            // Most likely: internal project name
            var mostLikelyName1 = projectFile.InternalProjectName.Value + Constants.DENTAL_PROJECT_FILEEXTENSION;
            // Second likely: Windows project name
            var mostLikelyName2 = projectFolder.DisplayName + Constants.DENTAL_PROJECT_FILEEXTENSION;

            var recursiveFiles = await projectFolder.GetRecursiveFilesAsync();
            if (recursiveFiles?.Where(f => f.Name.Equals(mostLikelyName1))?.Count() > 0)
            {
                return recursiveFiles.First(f => f.Name.Equals(mostLikelyName1));
            }
            if (recursiveFiles?.Where(f => f.Name.Equals(mostLikelyName2))?.Count() > 0)
            {
                return recursiveFiles.First(f => f.Name.Equals(mostLikelyName2));
            }

            var resultDentalProjectFile = recursiveFiles?.FirstOrDefault(f => string.Equals(f.Extension, Constants.DENTAL_PROJECT_FILEEXTENSION, StringComparison.Ordinal))
                ?? recursiveFiles?.FirstOrDefault(f => string.Equals(f.Extension, Constants.DENTAL_PROJECT_FILEEXTENSION, StringComparison.OrdinalIgnoreCase));

            return resultDentalProjectFile;
        }

        /// <summary>
        /// Uses the stored notation setting, or "FDI" when that setting is unset or blank.
        /// </summary>
        private static string DentalNotation
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SettingsStoreBase.DentalNotation) ?
                    SettingsStoreBase.DentalNotation! :
                    "FDI";
            }
        }

        /// <summary>
        /// Fills only the language, notation and credential placeholders, for templates that are
        /// not tied to a project. Example: "de-DE" gives #Lang# "de", #Language# "de-de" and
        /// #LanguageName# "German".
        /// </summary>
        public static async Task<string> CompleteTemplateBasicInformationAsync(string template, string language)
        {
            var ret = template;
            language = language.ToLower();
            var langShort = language.Split('-')[0];
            var langLong = language;
            var langName = GetLanguageName(language);

            ret = ret.Replace("#Lang#", langShort)
                .Replace("#Language#", langLong)
                .Replace("#LanguageName#", langName)
                .Replace("#DentalNotation#", DentalNotation);

            var localCacheUserAccount = await UserAccount.Instance.UserTokenCache.GetAsync();

            var encryptedPassword = string.Empty;
            var encryptedLogin = string.Empty;

            // Encrypted credentials are inserted only when both login and password are cached.
            // Otherwise #userID# and #Password# stay in the text unchanged.
            if (localCacheUserAccount != null && (localCacheUserAccount.UserPassword.Value != null) && (localCacheUserAccount.UserLogin.Value != null))
            {
                encryptedPassword = SymmetricEncryption.Instance.EncryptString(localCacheUserAccount.UserPassword.Value);
                encryptedLogin = SymmetricEncryption.Instance.EncryptString(localCacheUserAccount.UserLogin.Value);
                ret = ret.Replace("#userID#", encryptedLogin)
                    .Replace("#Password#", encryptedPassword);
            }

            return ret;
        }

        /// <summary>
        /// Sets the text of every element whose name contains "params", in any letter case, to
        /// param, replacing any child content. Blank input returns an empty string. The result is
        /// reformatted by XDocument and carries no XML declaration.
        /// </summary>
        public static  string ReplaceTemplateExecutablesEntryParams(string template, string param)
        {
            if (string.IsNullOrWhiteSpace(template))
            {
                return string.Empty;
            }
            var document = XDocument.Parse(template);
            var executableElements = document.Descendants().Where(e => e.Name.ToString().ToLower().Contains("params"));
            foreach (var element in executableElements)
            {
                element.Value = param;
            }

            return document.ToString();
        }

        /// <summary>
        /// Extension method used by CreateStartfile. It throws when the jaw placeholders are
        /// present but the needed .hdpp files are missing. String.Replace with a null value removes
        /// the placeholder, so a missing file turns into empty text.
        /// </summary>
        public static async Task<string> CompleteTemplate(this string template, ProjectFile projectFile, LTSFile dentalProjectFile, string language, string? worktype = null, bool caseSensitivePath = false)
        {
            var ret = template;
            language = language.ToLower();
            var langShort = language.Split('-')[0];
            var langLong = language;
            var langName = GetLanguageName(language);

            var dPF = dentalProjectFile ?? await GetDentalProjectFile(projectFile);
            LTSFile? implantPlanningInfoFile = null;

            var path = dPF?.Path;

            // Errors while looking up the on-disk name are logged, and the path already known is
            // kept.
            if (caseSensitivePath)
            {
                try
                {
                    if (dPF != null)
                        path = await dPF.GetActualNameAsync();
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                }
            }

            var projectFolder = projectFile.LazyFolder.Value;
            // A sibling with the planning-info extension whose display name contains the internal
            // project name is preferred; otherwise any file with that extension is taken. Both
            // comparisons ignore case.
            if (projectFolder != null && template.Contains("#ImplantPlanningInfoFile#"))
            {
                var siblings = await projectFile.GetAssociatedFilesSnapshotAsync();
                implantPlanningInfoFile = siblings.FirstOrDefault(f => f.Path.EndsWith(Constants.IMPLANTPLANNING_INFO_FILEEXTENSION, StringComparison.InvariantCultureIgnoreCase)
                && f.DisplayName.Contains(projectFile.InternalProjectName.Value, StringComparison.InvariantCultureIgnoreCase));

                if (implantPlanningInfoFile == null)
                {
                    // Take first found file with that type
                    implantPlanningInfoFile = siblings.FirstOrDefault(f => f.Path.EndsWith(Constants.IMPLANTPLANNING_INFO_FILEEXTENSION, StringComparison.InvariantCultureIgnoreCase));
                }
            }

            // #WorkDir# gets a trailing backslash. #ProjectID# must be replaced before #ProjectID:
            // for ID 42, the other order would turn "#ProjectID#" into "42#".
            ret = ret.Replace("#WorkDir#", projectFolder.Path + "\\")
                .Replace("#DentalProject#", path)
                .Replace("#DentalProjectFile#", dPF?.Name)
                .Replace("#Lang#", langShort)
                .Replace("#Language#", langLong)
                .Replace("#LanguageName#", langName)
                .Replace("#DentalNotation#", DentalNotation)
                .Replace("#ProjectID#", projectFile.Id.Value.ToString())
                .Replace("#ProjectID", projectFile.Id.Value.ToString())
                .Replace("#ImplantPlanningInfoFile#", implantPlanningInfoFile?.Path);

            var localCacheUserAccount = await UserAccount.Instance.UserTokenCache.GetAsync();

            var encryptedPassword = string.Empty;
            var encryptedLogin = string.Empty;

            if (localCacheUserAccount != null && (localCacheUserAccount.UserPassword.Value != null) && (localCacheUserAccount.UserLogin.Value != null))
            {
                encryptedPassword = SymmetricEncryption.Instance.EncryptString(localCacheUserAccount.UserPassword.Value);
                encryptedLogin = SymmetricEncryption.Instance.EncryptString(localCacheUserAccount.UserLogin.Value);
                ret = ret.Replace("#userID#", encryptedLogin)
                    .Replace("#Password#", encryptedPassword);
            }

            // Without a work type, the #WorkType# placeholder stays in the text.
            if (worktype != null)
            {
                ret = ret.Replace("#WorkType#", worktype);
            }


            // Features --------------

            if (ret.Contains("#LOAD_UJ#") || ret.Contains("#LOAD_LJ#"))
            {
                // Only files in the project folder with the .hdpp file type count, and at least
                // two are needed.
                var projectFiles = (await projectFolder.GetFilesAsync()).Where(f => f.FileType == ".hdpp");

                if (projectFiles.Count() >= 2)
                {
                    // Jaw files are told apart by "upperjaw" and "lowerjaw" in their names,
                    // matched case-sensitively; the first match of each is used.
                    var upperJawHdppFile = projectFiles.FirstOrDefault(f => f.Name.Contains("upperjaw"));
                    var lowerJawHdppFile = projectFiles.FirstOrDefault(f => f.Name.Contains("lowerjaw"));
                    
                    if (upperJawHdppFile != null && lowerJawHdppFile != null)
                    {
                        var upperJawHdpp = await DataStorage.DeserializeXMLData<HyperDentXmlInfo>(upperJawHdppFile);
                        var lowerJawHdpp = await DataStorage.DeserializeXMLData<HyperDentXmlInfo>(lowerJawHdppFile);

                        // STL names are the .hdpp names with the extension swapped, and the _NAME
                        // forms drop the last four characters. So "case_upperjaw.hdpp" gives
                        // "case_upperjaw.stl" and "case_upperjaw".
                        var upperJawSTL = upperJawHdppFile.Name.Replace(".hdpp", ".stl");
                        var lowerJawSTL = lowerJawHdppFile.Name.Replace(".hdpp", ".stl");

                        ret = ret.Replace("#LOAD_UJ#", upperJawHdpp.Partdata.BlankType.blanktypeText)
                                    .Replace("#STL_UJ#", upperJawSTL)
                                    .Replace("#STL_UJ_NAME#", upperJawSTL.Remove(upperJawSTL.Length - 4))
                                    .Replace("#LOAD_LJ#", lowerJawHdpp.Partdata.BlankType.blanktypeText)
                                    .Replace("#STL_LJ#", lowerJawSTL)
                                    .Replace("#STL_LJ_NAME#", lowerJawSTL.Remove(lowerJawSTL.Length - 4));
                    }
                    else
                    {
                        // CreateStartfile catches this exception and returns its message as a
                        // ClientError.
                        throw new Exception(Resources.GetString("WarningHdppFilesMissing"));
                    }
                }
                else
                {
                    throw new Exception(Resources.GetString("WarningHdppFilesMissing"));
                }
            }

            return ret;
        }

        /// <summary>
        /// Chooses the name from the first two characters, so the input needs at least two. Codes
        /// not listed, such as "nl", map to "English".
        /// </summary>
        static string GetLanguageName(string language)
        {
            switch (language.Substring(0, 2))
            {
                case "zh":
                    return "Chinese_simplified";
                case "cs":
                    return "Czech";
                case "fr":
                    return "French";
                case "de":
                    return "German";
                case "it":
                    return "Italian";
                case "ja":
                    return "Japanese";
                case "pl":
                    return "Polish";
                case "ru":
                    return "Russian";
                case "es":
                    return "Spanish";
                default:
                    return "English";
            }
        }
    }
}
