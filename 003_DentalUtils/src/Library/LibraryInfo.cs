/*
 * Describes one library entry from the entry-point XML, a relative path and a key, and turns it
 * into a loaded library object. LoadLibrary resolves the path inside the given folder, then
 * GetLibrary picks the concrete library type from the key and deserializes the file as that type.
 * The result gets the file's parent folder and the key attached, so a library's own Load can later
 * resolve further files next to it. A file that is not found yields null.
 */
using System.Xml.Serialization;

namespace Dental.Utils.Library;

using Core.IO;
using ColorScheme;
using DentalNotation;
using ExternalApps;
using FileFilter;
using Dental.Utils.Library.Exocad;
using Dental.Utils.Library.GeometryMaterialMappings;
using PartType;
using WorkTypes;
using Core;

public class LibraryInfo
{
	[XmlAttribute(AttributeName = "path")]
	public string Path { get; set; }

	[XmlAttribute(AttributeName = "key")]
	public string Key { get; set; }

	/// <summary>
	/// Returns null when the file is not found under LibraryLocation; otherwise the deserialized
	/// library with PathFolder and Key set.
	/// </summary>
	public async Task<LibraryBase> LoadLibrary(LTSFolder LibraryLocation)
	{
        //Note: We always use a "\" as the path delimiter. Thats one of the reasons why we don't use the IStorageFolder.GetFileAsync function because we need the "\" as the path delimiter
        var location = this.Path.Replace("/", "\\");
        // Example: a path of "/worktypes/lib.xml" becomes "\worktypes\lib.xml" and then
        // "worktypes\lib.xml", so it is looked up relative to LibraryLocation.
        location = location.StartsWith(@"\", StringComparison.OrdinalIgnoreCase) ? location.Substring(1) : location;
        LTSFile file = await LibraryLocation.TryGetFileAsync(location);
		LibraryBase returnValue = null;
		if (file != null)
		{
			// The parent folder becomes PathFolder, which WorkTypeLibrary uses to resolve relative
			// file names during Load.
			var containingFolder = await DataStorage.TryGetParentAsync(file);
			returnValue = await GetLibrary(Key, file);
            returnValue.PathFolder = containingFolder;
			returnValue.Key = Key;
        }

		return returnValue;
	}

	/// <summary>
	/// Maps the key, matched exactly and case-sensitively, to the type used for deserialization; a
	/// key not listed leaves the result null.
	/// </summary>
	async Task<LibraryBase> GetLibrary(string key, LTSFile file)
	{
        LibraryBase returnValue = null;
        switch (key)
		{
			case "worktypes":
				returnValue = await DataStorage.DeserializeXMLData<WorkTypeLibrary>(file);
				break;

            case "dentalnotations":
                returnValue = await DataStorage.DeserializeXMLData<DentalNotationLibrary>(file);
                break;

            case "filefilters":
                returnValue = await DataStorage.DeserializeXMLData<FileFilterLibrary>(file);
                break;

            case "cad":
                returnValue = await DataStorage.DeserializeXMLData<CADLibrary>(file);
                break;

            case "scanner":
                returnValue = await DataStorage.DeserializeXMLData<ScannerLibrary>(file);
                break;

            case "modelcreator":
                returnValue = await DataStorage.DeserializeXMLData<ModelCreatorLibrary>(file);
                break;

            case "cam":
                returnValue = await DataStorage.DeserializeXMLData<CAMLibrary>(file);
                break;

            // The printer and CAD work-type keys share the WorkTypeLibrary type with "worktypes";
            // only Key tells the three apart afterwards.
            case "printerworktypes":
                returnValue = await DataStorage.DeserializeXMLData<WorkTypeLibrary>(file);
                break;

            case "cadworktypes":
                returnValue = await DataStorage.DeserializeXMLData<WorkTypeLibrary>(file);
                break;

			case "parttype":
                returnValue = await DataStorage.DeserializeXMLData<PartTypeLibrary>(file);
                break;

			case "libraries":
                returnValue = await DataStorage.DeserializeXMLData<ExternalLibraries>(file);
                break;

			case "exportcad":
                returnValue = await DataStorage.DeserializeXMLData<ExportCADLibrary>(file);
                break;

			case "colorschemes":
                returnValue = await DataStorage.DeserializeXMLData<ColorSchemeLibrary>(file);
                break;

			case "exocad":
                returnValue = await DataStorage.DeserializeXMLData<ExocadLibrary>(file);
                break;

			case "mappings":
                returnValue = await DataStorage.DeserializeXMLData<GeometryMaterialMappingLibrary>(file);
                break;

			case "custom":
                returnValue = await DataStorage.DeserializeXMLData<CustomSoftwareLibrary>(file);
                break;
        }

        return returnValue;
    }
}
