/*
 * Work-type library that, after deserialization, reads each listed configuration file and keeps
 * the parsed results in LoadedConfigurations.
 */
using Dental.Utils.WorkTypes.Json;
using System.Xml.Serialization;

namespace Dental.Utils.Library.WorkTypes;

using Core.IO;

[XmlRoot(ElementName = "Library")]
public class WorkTypeLibrary : LibraryBase
{
	#region public interface

	[XmlArray(ElementName = "Configurations")]
	[XmlArrayItem(ElementName = "Configuration")]
	public List<WorkTypeConfiguration> Configurations = new List<WorkTypeConfiguration>();

	[XmlIgnore]
	public List<Configuration> LoadedConfigurations => _loadedConfigurations;

	/// <summary>
	/// Rooted file names are opened directly; relative ones are resolved in PathFolder, so
	/// PathFolder must be set first. Missing files and configurations without data are skipped
	/// silently.
	/// </summary>
	public override async Task Load()
	{
		foreach (WorkTypeConfiguration config in Configurations)
		{
			// Trimming removes whitespace around the element text.
			string fileName = config.FileName.Trim();
			LTSFile file;
			if (Legacy.IsPathRooted(fileName))
			{
				file = await LTSFile.TryGetFileFromPathAsync(fileName);
			}
			else
			{
				file = await PathFolder.TryGetFileAsync(fileName);
			}

			if (file != null)
			{
				var configHolder = await Configuration.LoadFromFileAsync(file);
				var currentConfig = configHolder.Data;
				if (currentConfig != null)
				{
					LoadedConfigurations.Add(currentConfig);
				}
			}
		}
    }

    #endregion

    #region nonpublic implementation

    [XmlIgnore]
    private readonly List<Configuration> _loadedConfigurations = new List<Configuration>();
    #endregion
}
