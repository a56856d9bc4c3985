/*
 * Loads articulator entities from every config.xml file under the installed-packages subfolder
 * named by Type. If none of the loaded files belongs to the default data source, it auto-installs
 * one named package of that type and imports again. Loading runs once per manager, and the loaded
 * entities can then be listed by their display information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.VisLibPP.Managing;


namespace Dental.VisLib.Articulator
{
    public class ArticulatorsManager: EntityManager<Articulator>
    {
        public readonly string Library;
        public readonly string Type;
        public ArticulatorsManager(string library, string type, string defaultDataSource) : base(defaultDataSource)
        {
            this.Library = library;
            this.Type = type;
        }
        public async Task ScanData(FieldInitAsync methodAsync = null)
        {
            // The flag is set before the first await, so a second call made while a scan is still
            // running returns at once without waiting for it.
            if (IsInitialized) return;
            IsInitialized = true;
            LTSFolder installedPackagesFolder = await DataStorage.GetInstalledPackagesFolderAsync();
            if (installedPackagesFolder != null)
            {
                // A false result means no file belonged to the default data source. The package is
                // then installed and the folder scanned again, and the second result is not
                // checked.
                if (!await ImportData())
                {
                    var articulatorPackage = new List<string>() { "Artex CR Individual incisal guidance"};
                    await RemoteCacheDataService.Instance.AutoInstallPackagesAsync(articulatorPackage, Type);
                    await ImportData();
                }
            }
            // This local function uses installedPackagesFolder and methodAsync from the enclosing
            // method, and it is only called after the folder was found to be non-null.
            async Task<bool> ImportData()
            {
                var hasData = false;
                var folder = await installedPackagesFolder.TryGetFolderAsync(Type);
                if (folder != null)
                {
                    // The suffix match ignores case, so a name such as "A_Config.XML" is also
                    // loaded.
                    var files = (await folder.GetRecursiveFilesAsync()).Where(file => file.Name.ToLowerInvariant().EndsWith("config.xml")).ToList();
                    // The progress region is sized to the file count, advanced once per file and
                    // disposed when the import ends.
                    using var pd = new ProgressRegion(files.Count);
                    foreach (var file in files)
                    {
                        // Once one file matches, "|=" keeps the result true. Every file is still
                        // loaded through Get, whether or not it matches.
                        hasData |= ManagedEntity.IsEntityOf(file.Path, this.DefaultDataSource);
                        var _ = await this.Get(file.Path, methodAsync: methodAsync);
                        pd.Increment();
                    }
                }
                return hasData;
            }
        }

        /// <summary>
        /// The entries come from GetFromAllEntities, with each articulator's DisplayInformation as
        /// the value.
        /// </summary>
        public Dictionary<int, string> GetAllArticulators() => GetFromAllEntities(articulator => articulator.DisplayInformation);
    }
}
