/*
 * Builds the process-wide set of libraries from entry-point XML files and exposes each one through
 * a typed accessor. Initialize loads the application's own entry file, then the entry file of each
 * installed optional package, merging all loaded libraries into one list before publishing it as
 * Current and initializing the dental notation data service. Each entry file is deserialized into
 * a LibraryLoader whose LibraryInfos name the libraries; LoadLibrariesFileContent loads each
 * relative to that file's folder and calls its Load. A library appears only if its file loaded
 * without error.
 */
using CommunityToolkit.WinUI;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.ColorScheme;
using Dental.Utils.Library.DentalNotation;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Library.Exocad;
using Dental.Utils.Library.FileFilter;
using Dental.Utils.Library.GeometryMaterialMappings;
using Dental.Utils.Library.PartType;
using Dental.Utils.Library.WorkTypes;
using Dental.Utils.LibraryReaders;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.Library;

[XmlRoot(ElementName = "library-root")]
public class LibraryLoader
{
    #region public interface

    /// <summary>
    /// Filled by XML deserialization of the entry file; each entry supplies the path and key of one
    /// library.
    /// </summary>
    [XmlArray(ElementName = "libraries")]
    [XmlArrayItem(ElementName = "library-info")]
    public List<LibraryInfo> LibraryInfos = new List<LibraryInfo>();

    /// <summary>
    /// Set by Initialize: null when the application's entry file is missing, otherwise the merged
    /// loader.
    /// </summary>
    static public LibraryLoader Current { private set; get; }

    List<LibraryBase> Libraries => _libraries;

    /// <summary>
    /// Each accessor returns the first library whose Key matches exactly and that has the expected
    /// type, or null. Because the main entry file's libraries are added first, they win over an
    /// optional package's library with the same key.
    /// </summary>
    public DentalNotationLibrary DentalNotationLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "dentalnotations") as DentalNotationLibrary;

    public WorkTypeLibrary WorkTypeLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "worktypes") as WorkTypeLibrary;

    public WorkTypeLibrary CADWorkTypeLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "cadworktypes") as WorkTypeLibrary;

    public WorkTypeLibrary PrinterWorktypeLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "printerworktypes") as WorkTypeLibrary;

    public FileFilterLibrary FileFilterLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "filefilters") as FileFilterLibrary;

    public ExternalApps.CADLibrary CadLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "cad") as ExternalApps.CADLibrary;

    public ScannerLibrary ScannerLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "scanner") as ExternalApps.ScannerLibrary;

    public ModelCreatorLibrary ModelCreatorLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "modelcreator") as ExternalApps.ModelCreatorLibrary;

    public CAMLibrary CamLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "cam") as ExternalApps.CAMLibrary;

    public PartTypeLibrary PartTypeLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "parttype") as PartTypeLibrary;

    public ExternalLibraries ExternalLibraries =>
        _libraries.FirstOrDefault(x => x.Key == "libraries") as ExternalLibraries;

    public ExportCADLibrary ExportCADLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "exportcad") as ExportCADLibrary;

    public ColorSchemeLibrary ColorSchemeLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "colorschemes") as ColorSchemeLibrary;

    public ExocadLibrary ExocadLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "exocad") as ExocadLibrary;

    public CustomSoftwareLibrary CustomSoftwareLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "custom") as CustomSoftwareLibrary;

    public GeometryMaterialMappingLibrary GeometryMaterialMappingLibrary =>
        _libraries.FirstOrDefault(x => x.Key == "mappings") as GeometryMaterialMappingLibrary;

    public string GetExternalProgramStartFileTemplate(string libraryKey, string fileExtension)
    {
        // A blank key or extension returns an empty string, as does finding no external app with a
        // template for that extension.
        string result = string.Empty;
        if (string.IsNullOrWhiteSpace(libraryKey) || string.IsNullOrWhiteSpace(fileExtension))
        {
            return result;
        }

        ExternalAppBase? external = null;

        // The key is lowercased here, unlike the exact keys the accessors use. If the matching
        // library was never loaded, its accessor returns null and the result stays empty.
        switch (libraryKey.ToLower())
        {
            case "cad":
                // The extension comparison ignores case, so ".STL" and ".stl" match the same
                // entry; the first matching app with a template wins.
                external = CadLibrary?.CADList.FirstOrDefault(x => x.HasTemplate && string.Equals(x.FileExtension, fileExtension, StringComparison.CurrentCultureIgnoreCase));
                break;

            case "cam":
                external = CamLibrary?.Cams(true).FirstOrDefault(x => x.HasTemplate && string.Equals(x.FileExtension, fileExtension, StringComparison.CurrentCultureIgnoreCase));
                break;

            case "scanner":
                external = ScannerLibrary?.ScannerList.FirstOrDefault(x => x.HasTemplate && string.Equals(x.FileExtension, fileExtension, StringComparison.CurrentCultureIgnoreCase));
                break;

            case "modelcreator":
                external = ModelCreatorLibrary?.ModelCreatorList.FirstOrDefault(x => x.HasTemplate && string.Equals(x.FileExtension, fileExtension, StringComparison.CurrentCultureIgnoreCase));
                break;
        }

        if (external != null)
        {
            result = external.TemplateContent;
        }

	    return result;
    }

    /// <summary>
    /// Returns null and clears Current when the entry file is absent from the application's library
    /// location; otherwise returns the merged loader after setting Current.
    /// </summary>
    static public async Task<LibraryLoader?> Initialize()
    {
        string url = Constants.LIBRARY_URL_BASE + "/" + Constants.LIBRARIES_ENTRY_POINT_FILE;
        var uri = new Uri(url);
        if (!await DataStorage.IsFilePresent(uri))
        {
            Current = null;
            return null;
        }

        var mainLibrary = await LoadLibrariesFileContent(await LTSFile.GetFileFromApplicationUriAsync(uri));

        // Check for optional packages which containing libraries
        IReadOnlyList<OptionalPackages.OurPackage>? packages = await OptionalPackages.GetCachedPackagesAsync();
        if (packages != null)
        {
            // Only optional packages are searched; each must hold a libraries folder with its own
            // entry file.
            foreach (var package in packages.Where(p => p.IsOptional))
            {
                LTSFile librariesFile = null;
                // A package whose folder lookup throws is logged and skipped, and the remaining
                // packages still load.
                try
                {
                    LTSFolder installedLocation = await package.InstalledLocation.GetFolderAsync(Constants.LIBRARIES_FOLDER);
                    librariesFile = await installedLocation.TryGetFileAsync(Constants.LIBRARIES_ENTRY_POINT_FILE);
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }

                if (librariesFile != null)
                {
                    LibraryLoader? optionalLibrary = await LoadLibrariesFileContent(librariesFile);
                    if (optionalLibrary != null)
                    {
                        // The package's libraries are appended after the main ones, keeping the
                        // main libraries first for the key lookups.
                        mainLibrary.Libraries.AddRange(optionalLibrary.Libraries);
                    }
                }
                librariesFile = null;
            }
        }

        // Current is published before the dental notation data service initializes.
        Current = mainLibrary;

        RunningLog.Instance.WriteLine($"Initializing dental notation DS...");
        DataServices.DentalNotationDataService.Instance.Init();

		return mainLibrary;
	}

    /// <summary>
    /// Deserializes an entry file into a new loader, then loads each listed library from the file's
    /// folder. A library that throws while loading is logged and left out, so one bad entry does
    /// not stop the rest; a null file returns null.
    /// </summary>
    private static async Task<LibraryLoader?> LoadLibrariesFileContent(LTSFile? file)
    {
        LibraryLoader? returnValue = null;
        if (file != null)
        {
            returnValue = await DataStorage.DeserializeXMLData<LibraryLoader>(file);
            foreach (var info in returnValue.LibraryInfos)
            {
                try
                {
                    LibraryInfo info1 = info;
                    LTSFolder? containingFolder = await DataStorage.TryGetParentAsync(file);
                    LibraryBase? lib = await info1.LoadLibrary(containingFolder);
                    if (lib != null)
                    {
                        // Load runs after LoadLibrary has set PathFolder and Key, which overrides
                        // rely on to find their extra files.
                        await lib.Load();
                        returnValue.Libraries.Add(lib);
                    }
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
            }
        }

        return returnValue;
    }

    #endregion

    #region nonpublic implementation

    /// <summary>
    /// Private, so XML deserialization leaves it empty; only loaded libraries are added to it.
    /// </summary>
    private List<LibraryBase> _libraries = new List<LibraryBase>();

    #endregion
}
