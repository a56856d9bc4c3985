/*
 * Serialization container that groups configured programs by role, CAD, scanner and model creator,
 * together with the external library settings, as lists of ExternalProgramModel and
 * ExternalLibraryModel entries.
 */
using Dental.Utils.MVVM.ManagedProperties;

using Newtonsoft.Json;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Popups;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Core;
using Dental.Utils.LibraryReaders;


namespace Dental.Utils.Models;

public class ExternalPrograms
	{
	[JsonProperty]
	public List<ExternalProgramModel> CADPrograms;
	[JsonProperty]
	public List<ExternalProgramModel> ScannerPrograms;
	[JsonProperty]
	public List<ExternalProgramModel> ModelCreatorPrograms;
	[JsonProperty]
	public List<ExternalLibraryModel> ExternalLibraries;
	}
