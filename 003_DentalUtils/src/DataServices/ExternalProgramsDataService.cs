/*
 * Builds in-memory lists of CAD, scanner and model-creator programs and external libraries from
 * the currently loaded library, then overlays user customizations read from a JSON settings file
 * in the Documents library. InitAsync runs in a fixed order: default templates, then the saved
 * settings, then the library lists, and finally the saved entries applied on top, because that
 * last step needs both the built models and the deserialized settings. Add, update and remove
 * calls change the observable collections through UI helpers and then rewrite the settings file.
 * When the resource naming the settings file is missing, nothing is read or written.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.Portal;
using Newtonsoft.Json;

namespace Dental.Utils.DataServices;

/// <summary>
/// Used to read and manage cameras, CADs and external libraries from the external programs library. 
/// This data service reads the available cameras, CADs, model creators, and external libraries from the library
/// and allows you to edit these, adding new cameras, for instance. This is serialized after the changes were made by the user
/// in a json file in the documents folder of the PC.
/// </summary>
[Singleton]
public class ExternalProgramsDataService
{
    /// <summary>
    /// A collection of all available CAD programs.
    /// </summary>
    public ObservableCollection<ExternalProgramModel> AvailableCADPrograms { get; private set; } = [];

    /// <summary>
    /// A collection of all available cameras.
    /// </summary>
    public ObservableCollection<ExternalProgramModel> AvailableScannerPrograms { get; private set; } = [];

    /// <summary>
    /// A collection of all available model creators.
    /// </summary>
    public ObservableCollection<ExternalProgramModel> AvailableModelCreatorPrograms { get; private set; } = [];

    /// <summary>
    /// A collection of all available external libraries 
    /// </summary>
    public ObservableCollection<ExternalLibraryModel> AvailableExternalLibraries { get; private set; } = [];


    /// <summary>
    /// The default CAD Template
    /// </summary>
    public string DefaultCADTemplate = null;

    /// <summary>
    /// Filled by ReadDefaultTemplates from Default.xml in the scanner library folder; stays null
    /// when no file is returned.
    /// </summary>
    public string DefaultScannerTemplate = null;

    /// <summary>
    /// Filled the same way from the model creator library folder.
    /// </summary>
    public string DefaultModelCreatorTemplate = null;

    #region singleton-pattern

    /// <summary>
    /// Private so the only instance is the one created by Nested.
    /// </summary>
    private ExternalProgramsDataService()
    {
    }

    public static ExternalProgramsDataService Instance => Nested.SingletonInstance;

    /// <summary>
    /// The runtime runs the static constructor of this nested class once, on first access to
    /// Instance, so the service is created lazily and only once.
    /// </summary>
    private class Nested
    {
        internal static readonly ExternalProgramsDataService SingletonInstance;

        static Nested()
        {
            SingletonInstance = new ExternalProgramsDataService();
        }
    }

    #endregion

    #region functions

    /// <summary>
    /// Initializes the complete data service.
    /// </summary>
    public async Task InitAsync()
    {
        RunningLog.Instance.WriteLine("Reading default templates...");
        await ReadDefaultTemplates();

        RunningLog.Instance.WriteLine("Deserializing programs...");
        // Null when the settings resource is absent, when no file exists, or when reading failed;
        // every later use of it checks for that.
        ExternalPrograms customSettings = await DeserializePrograms();;

        RunningLog.Instance.WriteLine("Setting CADs up...");
        // Each library CAD becomes a model flagged IsFromLibrary, which RemoveProgram later
        // refuses to delete. OldLaunchProcess falls back to false when the library leaves it
        // unset. The list is sorted by display name before being added.
        List<CAD> cadlibrary = Library.LibraryLoader.Current?.CadLibrary.CADList;
        await AvailableCADPrograms.UIAddRangeAsync(cadlibrary.Select(o =>
        {
            ExternalProgramModel program = new ExternalProgramModel
            {
                Id = o.Id,
                TemplateXML = o.TemplateContent,
                FileExtension = o.FileExtension
            };
            program.ProgramType.Set(EAppCategory.CAD);
            program.DisplayName.Set(o.DisplayName);
            program.IsFromLibrary.Set(true);
            program.PackageName.Set(o.PackageName);
            program.OldLaunchProcess.Set(o.OldLaunchProcess ?? false);
            return program;
        }).OrderBy(o => o.DisplayName.Value));

        RunningLog.Instance.WriteLine("Setting scanners up...");
        // Same mapping as for CADs, tagged as scanners.
        List<Scanner> scannerlibrary = Library.LibraryLoader.Current?.ScannerLibrary?.ScannerList;
        await AvailableScannerPrograms.UIAddRangeAsync(scannerlibrary.Select(o =>
        {
            ExternalProgramModel program = new ExternalProgramModel
            {
                Id = o.Id,
                TemplateXML = o.TemplateContent,
                FileExtension = o.FileExtension
            };
            program.ProgramType.Set(EAppCategory.Scanner);
            program.DisplayName.Set(o.DisplayName);
            program.IsFromLibrary.Set(true);
            program.PackageName.Set(o.PackageName);
            program.OldLaunchProcess.Set(o.OldLaunchProcess ?? false);
            return program;
        }).OrderBy(o => o.DisplayName.Value));

        RunningLog.Instance.WriteLine("Setting model creators up...");
        // Same mapping as for CADs, tagged as model creators.
        List<ModelCreator> modelCreatorLibrary = Library.LibraryLoader.Current?.ModelCreatorLibrary?.ModelCreatorList;
        await AvailableModelCreatorPrograms.UIAddRangeAsync(modelCreatorLibrary.Select(o =>
        {
            ExternalProgramModel program = new ExternalProgramModel
            {
                Id = o.Id,
                TemplateXML = o.TemplateContent,
                FileExtension = o.FileExtension
            };
            program.ProgramType.Set(EAppCategory.ModelCreator);
            program.DisplayName.Set(o.DisplayName);
            program.IsFromLibrary.Set(true);
            program.PackageName.Set(o.PackageName);
            program.OldLaunchProcess.Set(o.OldLaunchProcess ?? false);
            return program;
        }).OrderBy(o => o.DisplayName.Value));


        RunningLog.Instance.WriteLine("Setting external libraries up...");
        List<ExternalLibrary> values = Library.LibraryLoader.Current?.ExternalLibraries?.Libraries;
        // Each library is built in its own async lambda because setting the relative path is
        // awaited; the resulting tasks are awaited together before sorting.
        ExternalLibraryModel[] externalLibraries = await values.Select(async o =>
        {
            var externalLibraryModel = new ExternalLibraryModel
            {
                Id = o.Id,
                ProgramId = o.ProgramId,
                LibraryKey = o.LibraryKey,
            };

            //read the custom info
            var customLibraryInfo = customSettings?.ExternalLibraries?.FirstOrDefault(l => l.Id == o.Id);
            // The third argument is true only when the settings file holds no entry with this
            // library's Id.
            await externalLibraryModel.RelativeLibraryPath.SetAsync(o.LibraryRelativePath, false, customLibraryInfo == null);
            // The display name comes from a resource string keyed by the library's display
            // information.
            externalLibraryModel.DisplayName.Set(Resources.GetString(o.DisplayInformation));
            return externalLibraryModel;
        }).WhenAllNonNull();

        await AvailableExternalLibraries.UIAddRangeAsync(externalLibraries.OrderBy(o => o.DisplayName.Value));


        //when custom cameras and/or CADs are available, add and update!
        if (customSettings != null)
        {
            RunningLog.Instance.WriteLine("Applying defaults to CADs...");
            // ProgramType is set from the list an entry was stored in, so later add and remove
            // calls pick the matching collection.
            foreach (var cad in customSettings.CADPrograms)
            {
                cad.ProgramType.Set(EAppCategory.CAD);
                // Runs after the library lists are filled, so saved entries can be matched by Id
                // against library programs.
                await AddOrUpdateCustomSettings(cad, AvailableCADPrograms);
            }

            RunningLog.Instance.WriteLine("Applying defaults to scanners...");
            foreach (var scanner in customSettings.ScannerPrograms)
            {
                scanner.ProgramType.Set(EAppCategory.Scanner);
                await AddOrUpdateCustomSettings(scanner, AvailableScannerPrograms);
            }

            RunningLog.Instance.WriteLine("Applying defaults to model creators...");
            foreach (ExternalProgramModel modelCreator in customSettings.ModelCreatorPrograms)
            {
                modelCreator.ProgramType.Set(EAppCategory.ModelCreator);
                await AddOrUpdateCustomSettings(modelCreator, AvailableModelCreatorPrograms);
            }

            RunningLog.Instance.WriteLine("Applying defaults to external libraries...");
            // The saved ExternalLibraries list is null-checked here, unlike the three program
            // lists.
            if (customSettings.ExternalLibraries != null)
            {
                foreach (var customExternalLibrary in customSettings.ExternalLibraries)
                {
                    // Saved entries whose Id matches no library entry are skipped.
                    var library = AvailableExternalLibraries.FirstOrDefault(o => o.Id.Equals(customExternalLibrary.Id));
                    if (library != null)
                    {
                        // The internal library is used when the user chose it or when the saved
                        // path checks as Invalid. Because of the short circuit, validation runs
                        // only when UseInternalLibrary is false; for example, a saved path to a
                        // deleted folder that returns Invalid switches the library back to
                        // internal.
                        var isInternalLibrary = customExternalLibrary.UseInternalLibrary.Value || await library.LibraryValid(customExternalLibrary.LibraryPath.Value,true) == ExternalLibraryModel.ELibraryValid.Invalid;

                        // The custom path is cleared to null whenever the internal library is
                        // used.
                        library.LibraryPath.Set(isInternalLibrary ? null : customExternalLibrary.LibraryPath.Value, false, false);
                        await library.UseInternalLibrary.SetAsync(isInternalLibrary, false, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes a program and serializes this afterwards.
    /// </summary>
    public async Task RemoveProgram(ExternalProgramModel program)
    {
        // Programs supplied by the library are never removed, and nothing is written in that case.
        if (program.IsFromLibrary.Value)
        {
            return;
        }

        ExternalProgramModel toRemove = null;
        // Entries are looked up by Id within the collection for the program's category.
        switch (program.ProgramType.Value)
        {
            case EAppCategory.CAD:
                toRemove = AvailableCADPrograms.FirstOrDefault(o => o.Id.Equals(program.Id));
                await AvailableCADPrograms.UIRemoveAsync(toRemove);
                break;
            case EAppCategory.Scanner:
                toRemove = AvailableScannerPrograms.FirstOrDefault(o => o.Id.Equals(program.Id));
                await AvailableScannerPrograms.UIRemoveAsync(toRemove);
                break;
            case EAppCategory.ModelCreator:
                toRemove = AvailableModelCreatorPrograms.FirstOrDefault(o => o.Id.Equals(program.Id));
                await AvailableModelCreatorPrograms.UIRemoveAsync(toRemove);
                break;
        }


        // The settings file is rewritten after the removal.
        await SerializePrograms();
    }

    /// <summary>
    /// Adds or updates a camera or a CAD.
    /// Note that the program.ExecutablePath is assumed to be the correct path.
    /// </summary>
    public async Task<bool> AddOrUpdatePrograms(ExternalProgramModel program)
    {
        // Picks the collection used for the duplicate-name check.
        ObservableCollection<ExternalProgramModel> availablePrograms = null;
        switch (program.ProgramType.Value)
        {
            case EAppCategory.CAD:
                availablePrograms = AvailableCADPrograms;
                break;
            case EAppCategory.Scanner:
                availablePrograms = AvailableScannerPrograms;
                break;
            case EAppCategory.ModelCreator:
                availablePrograms = AvailableModelCreatorPrograms;
                break;
        }


        // Rejects a display name that another entry with a different Id already uses, ignoring
        // case; "Exocad" and "exocad" clash. Saving a program under its own current name passes
        // because its own Id is excluded. Nothing is changed or saved when false is returned.
        if (availablePrograms.Any((o) => o.Id != program.Id &&
                                            o.DisplayName.Value.Equals(program.DisplayName.Value, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        // The collection receives this new instance rather than the object passed in, so edits
        // made to the caller's object after this call do not reach the list.
        ExternalProgramModel newProgram = new ExternalProgramModel();
        program.CopyTo(newProgram);
        newProgram.IsNewProgram.Set(false);
        // Marks the stored program as one launched through its executable path.
        newProgram.IsExecutedByPath.Set(true);
        switch (newProgram.ProgramType.Value)
        {
            case EAppCategory.CAD:
                // Entries are matched by Id, so an edited program takes the place of its earlier
                // entry instead of being added twice.
                await AvailableCADPrograms.UIAddOrUpdateAsync(newProgram, (p1, p2) => p1.Id.Equals(p2.Id));
                break;
            case EAppCategory.Scanner:
                await AvailableScannerPrograms.UIAddOrUpdateAsync(newProgram, (p1, p2) => p1.Id.Equals(p2.Id));
                break;
            case EAppCategory.ModelCreator:
                await AvailableModelCreatorPrograms.UIAddOrUpdateAsync(newProgram, (p1, p2) => p1.Id.Equals(p2.Id));
                break;
        }

        // The file is written before true is returned, so a caller seeing true has the change
        // persisted.
        await SerializePrograms();

        return true;
    }

    /// <summary>
    /// Writes the current libraries to the settings file, then clears IsDirty on every external
    /// library, which marks the in-memory state as saved.
    /// </summary>
    public async Task UpdateLibraries()
    {
        await SerializePrograms();

        foreach (var original in AvailableExternalLibraries)
        {
            original.IsDirty.Set(false);
        }
    }

    #endregion

    #region serialization

    /// <summary>
    /// Writes user changes to a JSON file in the Documents library. ReplaceExisting overwrites the
    /// whole file each time, so it holds only programs whose IsDirty is set plus every external
    /// library; untouched library programs are rebuilt from the library at the next start.
    /// </summary>
    private async Task SerializePrograms()
    {
        if (!Resources.HasString("ExternalProgramsSettingsFile"))
        {
            return;
        }

        LTSFile serializationFile = await (await LTSFolder.GetLibraryAsync(KnownLibraryId.Documents))
            .CreateFileAsync(Resources.GetString("ExternalProgramsSettingsFile"), CreationCollisionOption.ReplaceExisting);

        ExternalPrograms wrapper = new ExternalPrograms
        {
            CADPrograms = AvailableCADPrograms.Where(o => o.IsDirty.Value).ToList(),
            ScannerPrograms = AvailableScannerPrograms.Where(o => o.IsDirty.Value).ToList(),
            ModelCreatorPrograms = AvailableModelCreatorPrograms.Where(o => o.IsDirty.Value).ToList(),
            ExternalLibraries = AvailableExternalLibraries.ToList()
        };

        await DataStorage.SerializeJsonDataAsync(serializationFile, wrapper);
    }


    /// <summary>
    /// Reads the saved settings, returning null when the resource is missing or no file exists. Any
    /// exception while reading is logged and also yields null, so InitAsync continues with library
    /// defaults only.
    /// </summary>
    private async Task<ExternalPrograms> DeserializePrograms()
    {
        RunningLog.Instance.WriteLine("Checking the settings...");
        if (!Resources.HasString("ExternalProgramsSettingsFile"))
        {
            return null;
        }

        try
        {
            LTSFile serializationFile;
            RunningLog.Instance.WriteLine("Acquiring the file...");
            serializationFile = await
                (await LTSFolder.GetLibraryAsync(KnownLibraryId.Documents))
                .TryGetFileAsync(Resources.GetString("ExternalProgramsSettingsFile"));

            RunningLog.Instance.WriteLine("Deserializing the file...");
            if (serializationFile == null)
            {
                return null;
            }

            return await DataStorage.DeserializeJsonData<ExternalPrograms>(serializationFile);
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
            return null;
        }
    }

    #endregion

    #region helper

    /// <summary>
    /// Adds or updates the custom settings of a program provided.
    /// </summary>
    /// <param name="customProg">the program to add or update with its custom settings</param>
    /// <param name="availablePrograms">the available programs to update or add to</param>
    private async Task AddOrUpdateCustomSettings(ExternalProgramModel customProg,
        ObservableCollection<ExternalProgramModel> availablePrograms)
    {
        //find the program
        ExternalProgramModel customSettings = availablePrograms.FirstOrDefault(o => o.Id.Equals(customProg.Id));
        // A saved program with no matching Id in the list is a user-added one: it is appended
        // unsorted and marked as launched by path.
        if (customSettings == null)
        {
            //set IsExecutedByPath to true (distinguish between the sitory path - must be this due to some folder variables - and the to add path for the executable path)
            customProg.IsExecutedByPath.Set(true);

            //adds the custom program to the available programs
            await availablePrograms.UIAddAsync(customProg);
            return;
        }

        // For a program already in the list, only ExecutablePath and Parameters are taken from the
        // saved entry; its other saved values are ignored.
        customSettings.ExecutablePath.Set(customProg.ExecutablePath.Value);
        customSettings.Parameters.Set(customProg.Parameters.Value);
    }

    /// <summary>
    /// Reads the default templates of the CADs, scanners and model creators.
    /// </summary>
    private async Task ReadDefaultTemplates()
    {
        //CAD Templates

        LTSFile templateFile = await (Library.LibraryLoader.Current?.CadLibrary.PathFolder)
            .GetFileAsync("Default.xml");
        if (templateFile != null)
        {
            DefaultCADTemplate =
                await DataStorage.ReadTextFileAsync(templateFile, true, false, UnicodeEncoding.Utf8);
        }

        //scanner templates
        templateFile = await (Library.LibraryLoader.Current?.ScannerLibrary.PathFolder)
            .GetFileAsync("Default.xml");
        if (templateFile != null)
        {
            DefaultScannerTemplate =
                await DataStorage.ReadTextFileAsync(templateFile, true, false, UnicodeEncoding.Utf8);
        }

        //model creator templates
        templateFile = await (Library.LibraryLoader.Current?.ModelCreatorLibrary.PathFolder)
            .GetFileAsync("Default.xml");
        if (templateFile != null)
        {
            DefaultModelCreatorTemplate =
                await DataStorage.ReadTextFileAsync(templateFile, true, false, UnicodeEncoding.Utf8);
        }
    }

    #endregion
}
