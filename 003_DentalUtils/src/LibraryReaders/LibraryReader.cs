/*
 * Loads library configuration XML from an installed location and merges it with every
 * configuration found in nested folders, which a library can extend through a local package cache.
 * The file holds a save counterpart and a loader that keeps the languages listed in a resource
 * file only when the app manifest declares a matching language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders.Items;
using System.Xml.Linq;
using Dental.Utils.Managing;
using Dental.Utils.Core;

namespace Dental.Utils.LibraryReaders
{
    public class LibraryReader
    {
        public static readonly Dictionary<string, string> Languages = new();

        /// <summary>
        /// Returns default, meaning null for these reference types, on any exception, so callers
        /// cannot tell a missing library apart from a failed read.
        /// </summary>
        public static async Task<T> LoadFromXmlAsync<T>(string libName, string packageName) where T : Library
        {
            try
            {
                LTSFolder installationFolder = await DataStorage.InstalledLocation.GetLTSAsync();

                // An installed optional package, when found, takes priority over the app's own
                // installation folder.
                LTSFolder packagesFolder = await OptionalPackages.GetInstalledLocationAsync(packageName);
                if (packagesFolder != null)
                {
                    installationFolder = packagesFolder;
                }

                string resourcesFoldername = "library";
                string filename = "config.xml";

                // Resolves library/<libName>/config.xml under the chosen folder; a missing
                // subfolder throws and falls into the catch.
                var data = await ReadDataFromFile<T>(
                    await (await installationFolder.GetFolderAsync(resourcesFoldername)).GetFolderAsync(libName),
                    filename);
                return data;
            }
            catch 
            {
                return default;
            }
        }

        /// <summary>
        /// Returns null when neither this folder nor any descendant contains the file.
        /// </summary>
        public static async Task<T> ReadDataFromFile<T>(LTSFolder libraryFolder, string filename)
            where T : Library
        {
            T data = null;

            if (await DataStorage.IsFilePresent(libraryFolder, filename))
            {
                try
                {
                    LTSFile dataFile = await libraryFolder.GetFileAsync(filename);
                    if (dataFile != null)
                    {
                        // LibraryFolder is XmlIgnore, so it must be assigned after
                        // deserialization.
                        data = await DataStorage.DeserializeXMLData<T>(dataFile);
                        data.LibraryFolder = libraryFolder;

                        //添加版本信息
                        var versionFile = await libraryFolder.TryGetFileAsync("version.json");
                        if (versionFile != null)
                        {
                            // version.json is first read as a header carrying a version and
                            // licensed module name; if that yields null it is reread as a bare
                            // version, and the module name is cleared.
                            var _verInfo = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile, true);
                            if (_verInfo != null)
                            {
                                data.Version = _verInfo.Version;
                                data.LicensedModuleName = _verInfo.LicensedModuleName;
                            }
                            else
                            {
                                var ver = await DataStorage.DeserializeJsonAsync<System.Version>(versionFile, true);
                                data.Version = ver;
                                data.LicensedModuleName = null;
                            }
                        }
                        if (data is ExternalApps extApps)
                        {
                            // Each CAD entry records the folder it was loaded from.
                            foreach (CAD cad in extApps.CADList)
                            {
                                cad.LibraryFolder = libraryFolder;
                            }
                        }    
                    }
                }
                catch (Exception ex)
                {
                    // A failure is only logged; subfolders are still scanned below, so their data
                    // can still be returned.
                    RunningLog.Instance.WriteLine(
                        $"{nameof(ReadDataFromFile)} throws an exception: {ex}");
                }
            }

            //// enumerate sub folders regardless if data is found in parent folder or not
            List<LTSFolder> drilldownFolders = await libraryFolder.GetFoldersAsync();
            
            //加入local cache中的文件夹
            if (data is not null && data.SupportsLocalCache)
            {
                // With SupportsLocalCache, subfolders of the same-named folder under the installed
                // packages root are scanned as well, and each of those is searched recursively
                // too.
                LTSFolder rootFolder = await DataStorage.GetInstalledPackagesFolderAsync();
                var packageFolder = await rootFolder.TryGetFolderAsync(libraryFolder.Name);
                if (packageFolder != null)
                {
                    drilldownFolders.AddRange(await packageFolder.GetFoldersAsync());
                }       
            }

            // Depth-first merge: the first non-null result becomes the base and later ones are
            // added into it. For example, if the root has no file and subfolders A and B both do,
            // A's object is returned, carrying A's folder, with B's entries added.
            foreach (LTSFolder folder in drilldownFolders)
            {
                var dataFromDrilldown = await ReadDataFromFile<T>(folder, filename);
                if (data is null && dataFromDrilldown is not null)
                {
                    data = dataFromDrilldown;
                }
                else if (data is not null && dataFromDrilldown is not null)
                {
                    data.AddLibraryEntries(dataFromDrilldown);
                }
            }

            return data;
        }

        public static async Task<bool> SaveDataIntoFile<T>(LTSFolder libraryFolder, string filename, T entity)
            where T : Library
        {
            try
            {
                // Any existing file is replaced.
                LTSFile packageFile = await libraryFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);
                if (packageFile == null)
                {
                    // false is returned both here and on any exception, which is logged.
                    return false;
                }

                await DataStorage.SerializeXMLData(packageFile, entity, UnicodeEncoding.Utf8);

                return true;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine(
                    $"{nameof(SaveDataIntoFile)} *** Failed due to:\r\n{ex}");
                return false;
            }
        }

        /// <summary>
        /// If the file is empty or has no languages root, the existing dictionary is left
        /// untouched, because the return happens before Clear.
        /// </summary>
        public static async Task ReadLanguagesAsync()
        {
            var xmlFileContent = await DataStorage.ReadTextFileAsync(Legacy.PrependIfNotRooted("AppResources/Resources/languages.xml"), false, true, UnicodeEncoding.Utf8);
            if (string.IsNullOrEmpty(xmlFileContent))
            {
                return;
            }

            var root = XDocument.Parse(xmlFileContent).Element("languages")?.Elements();
            if (root == null)
            {
                return;
            }

            Languages.Clear();

            var manifestLanguages = Windows.Globalization.ApplicationLanguages.ManifestLanguages;
            // Each child element's name becomes the key and its text the value; duplicate element
            // names make ToDictionary throw, and nothing here catches it.
            var langs = root.ToDictionary(k => k.Name.ToString(), v => v.Value);
            foreach (var lang in langs)
            {
                // A key is kept only when it is a case-insensitive prefix of a manifest language,
                // so "en" matches "en-US".
                if (manifestLanguages.All(l => !l.StartsWith(lang.Key, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                Languages.Add(lang.Key, lang.Value);
            }
        }
    }
}
