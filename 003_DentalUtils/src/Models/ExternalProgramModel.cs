using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Library;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Newtonsoft.Json;

namespace Dental.Utils.Models
{
    /// <summary>
    /// View model for one external program. Only Id, DisplayName, ExecutablePath and Parameters are
    /// serialized; everything else is rebuilt from the template and library state after loading.
    /// </summary>
    public class ExternalProgramModel : PropertyChangedBase
    {


        /// <summary>
        /// The category of the program.
        /// </summary>
        [JsonIgnore]
        public UIPropertyS<EAppCategory> ProgramType;

        /// <summary>
        /// The unique id of an instance of this class (optional for simple instances serving for serialization).
        /// </summary>
        [JsonProperty]
        public Guid Id;

        /// <summary>
        /// The XML template of the external program.
        /// </summary>
        [JsonIgnore]
        private string _templateXML;

        /// <summary>
        /// A display name, can be configured freely by the user.
        /// </summary>
        [JsonProperty]
        public readonly UIPropertyC<string> DisplayName;

        /// <summary>
        /// The absolute path to the executable
        /// </summary>
        [JsonProperty]
        public readonly UIPropertyC<string> ExecutablePath;

        /// <summary>
        /// Parameters used to launch the program
        /// </summary>
        [JsonProperty]
        public readonly UIPropertyC<string> Parameters;

        /// <summary>
        /// The absolute path to the executable in the default template.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyC<string> DefaultExecutablePath;

        /// <summary>
        /// Parameters used in the default template.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyC<string> DefaultParameters;

        /// <summary>
        /// The file extension associated with the program.
        /// </summary>
        [JsonIgnore]
        public string FileExtension;

        /// <summary>
        /// Name of a MSIX package
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyC<string> PackageName;

        /// <summary>
        /// True if the program uses the old launch process, false otherwise.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyS<bool> OldLaunchProcess;

        /// <summary>
        /// Returns <c>true</c> if instance has a package name specified.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyS<bool> HasPackageName;

        /// <summary>
        /// A new (unsaved) external program.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyS<bool> IsNewProgram;

        /// <summary>
        /// Whether this program is part of the default library or user defined.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyS<bool> IsFromLibrary;

        [JsonIgnore]
        public readonly UIPropertyS<bool> IsExecutedByPath;

        [JsonIgnore]
        public readonly UIPropertyS<bool> IsDirty;

        private readonly Action _afterUpdate;


        /// <summary>
        /// A command to select the program executable
        /// </summary>
        [JsonIgnore]
        public IRelayCommand SelectProgramCommand { get; }


        /// <summary>
        /// A command to remove the program
        /// </summary>
        [JsonIgnore]
        public IRelayCommand RemoveProgramCommand { get; }


        /// <summary>
        /// A command to reset the program to the defaults
        /// </summary>
        [JsonIgnore]
        public IRelayCommand ResetToDefaultsCommand { get; }

        /// <summary>
        /// A command to update the program
        /// </summary>
        [JsonIgnore]
        public IRelayCommand UpdateProgramCommand { get; }


        /// <summary>
        /// Non-informative constructor for serialization purpose.
        /// </summary>
        [JsonConstructor]
        public ExternalProgramModel() : this(null)
        {
        }


        /// <summary>
        /// Default constructor for <see cref="ExternalProgramModel"/> with an action that is invoked whenever the instance has been updated.
        /// </summary>
        /// <param name="afterUpdate">The action.</param>
        public ExternalProgramModel(Action afterUpdate)
        {
            _afterUpdate = afterUpdate;
            FileExtension = "dal";

            DisplayName = new UIPropertyC<string>(UID(), new UIPropertyCA<string>(
                    (enforce, self) =>
                    {
                        // Renaming can change whether an update is allowed, because user-defined
                        // programs need a non-blank display name.
                        UpdateProgramCommand.RaiseCanExecuteChanged();
                    }));


            // Decides whether the user has diverged from the template. The path is compared
            // case-insensitively and the parameters case-sensitively; null and empty count as
            // equal on both sides.
            bool ComputeIsDirty(string executablePath, string parameters, string defaultExecutablePath, string defaultParameters)
            {
                if (!String.Equals(executablePath??"", defaultExecutablePath??"", StringComparison.OrdinalIgnoreCase))
                    return true;
                
                return !String.Equals(parameters??"", defaultParameters??"");
            }

            ExecutablePath = new UIPropertyC<string>(UID());
            Parameters = new UIPropertyC<string>(UID());
            ProgramType = new UIPropertyS<EAppCategory>(UID());
            IsNewProgram = new UIPropertyS<bool>(UID());
            IsFromLibrary = new UIPropertyS<bool>(UID());
            IsExecutedByPath = new UIPropertyS<bool>(UID());
            DefaultExecutablePath = new UIPropertyC<string>(UID());
            DefaultParameters = new UIPropertyC<string>(UID());
            // IsDirty recomputes whenever any of the four inputs changes. It is marked uncopyable
            // so a copy keeps its own computed value rather than a stale one.
            IsDirty = new UIPropertyS<bool>(UID(), UIAutoCompute.Get<bool, string, string, string, string>(ExecutablePath, Parameters, DefaultExecutablePath, DefaultParameters, ComputeIsDirty))
                { Uncopyable = true };

            SelectProgramCommand = new AsyncRelayCommand(RCCA(nameof(SelectProgramCommand)), null, SelectProgramImplAsync);
            // Programs from the library can only be reset, never removed. User-defined programs
            // can only be removed, never reset.
            RemoveProgramCommand = new AsyncRelayCommand(RCCA(nameof(RemoveProgramCommand)), new(() => !IsFromLibrary.Value), RemoveProgramImplAsync);
            ResetToDefaultsCommand = new AsyncRelayCommand(RCCA(nameof(ResetToDefaultsCommand)), new(() => IsFromLibrary.Value), ResetToDefaultsImplAsync);

            // Library programs keep their name from the library, so only user-defined ones need a
            // display name. Every program needs an executable path.
            UpdateProgramCommand = new AsyncRelayCommand(RCCA(nameof(UpdateProgramCommand)), new(() =>
                    (IsFromLibrary.Value || !String.IsNullOrWhiteSpace(DisplayName.Value)) &&
                    !String.IsNullOrWhiteSpace(ExecutablePath.Value)), UpdateProgramImplAsync);

            PackageName = new UIPropertyC<string>(UID());
            HasPackageName = new UIPropertyS<bool>(UID(), UIAutoCompute.Get<bool, string>(PackageName, a => !String.IsNullOrWhiteSpace(a)));
            OldLaunchProcess = new UIPropertyS<bool>(UID());
        }


        private async Task SelectProgramImplAsync()
        {
            var path = await DataStorage.PickFileAsync(new DialogID(), null, new[] { ".exe" },
                PickerViewMode.List, PickerLocationId.DocumentsLibrary, $"FilePicker");

            // A null result means the picker was cancelled, and the current path stays unchanged.
            if (path != null)
            {
                ExecutablePath.Set(path.Path);
                // ExecutablePath is not wired to the command, so availability is refreshed by hand
                // after the change.
                UpdateProgramCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task ResetToDefaultsImplAsync()
        {
            var message = Resources.GetString("Question_ResetExternalProgram", DisplayName.Value, DefaultExecutablePath.Value, DefaultParameters.Value);

            if (EDialogResult.Yes == await MessageBox.ShowYesNoWithTitleAsync(message))
            {
                ExecutablePath.Set(DefaultExecutablePath.Value);
                Parameters.Set(DefaultParameters.Value);
            }
        }


        /// <summary>
        /// Updates the displayed program (freshly created or existing one) in the data base.
        /// </summary>
        /// <returns>Task for the update.</returns>
        private async Task UpdateProgramImplAsync()
        {
            // in case of an existing program, fetch the old path before it is changed through the update
            string oldExePath = ProgramType.Value == EAppCategory.CAD
                ? ExternalProgramsDataService.Instance.AvailableCADPrograms.FirstOrDefault(o => o.Id == Id)?.ExecutablePath.Value
                : null;

            // A false result means another program already holds this name. The update stops here,
            // so _afterUpdate is not invoked.
            if (!await ExternalProgramsDataService.Instance.AddOrUpdatePrograms(this))
            {
                await MessageBox.ShowOkWithTitleAsync(Resources.GetString("ExternalProgramExistsAlready", DisplayName.Value));
                return;
            }

            // if program path has changed
            if (oldExePath != null &&
                !oldExePath.Equals(ExecutablePath.Value, StringComparison.OrdinalIgnoreCase))
            {
                oldExePath = Environment.ExpandEnvironmentVariables(oldExePath);
                var library = ExternalProgramsDataService.Instance.AvailableExternalLibraries.FirstOrDefault(o => o.ProgramId == Id);
                if (library != null)
                {
                    // Despite its name, this holds the directory of the new executable. The
                    // library's relative path is resolved against it.
                    var oldProgramDirectory = Legacy.GetDirectoryName(
                        Environment.ExpandEnvironmentVariables(ExecutablePath.Value));

                    var newLibPath = Legacy.GetFullPath(Legacy.CombinePaths(oldProgramDirectory, library.RelativeLibraryPath.Value));

                    // The library is only offered for relocation if it would be usable at the new
                    // location.
                    if ((await library.LibraryValid(newLibPath, false)) != ExternalLibraryModel.ELibraryValid.Invalid)
                    {
                        var oldLibPath = Legacy.GetFullPath(Legacy.CombinePaths(Legacy.GetDirectoryName(oldExePath),
                            library.RelativeLibraryPath.Value));

                        // The library is only moved if it currently sits exactly where the old
                        // executable implied. A library the user placed elsewhere is left alone.
                        bool moveLib = oldLibPath.Equals(library.LibraryPath.Value, StringComparison.OrdinalIgnoreCase);
                        
                        if (moveLib)
                            moveLib = await MessageBox.ShowYesNoWithTitleAsync(
                                Resources.GetString("AskRelocateLibrary", library.DisplayName.Value, oldLibPath, newLibPath)) == EDialogResult.Yes;

                        if (moveLib)
                        {
                            library.LibraryPath.Set(newLibPath);
                            await ExternalProgramsDataService.Instance.UpdateLibraries();

                            await MessageBox.ShowOkWithTitleAsync(Resources.GetString("RelocateLibrarySucceeded", library.DisplayName.Value, newLibPath));
                        }
                    }
                }
            }

            // Runs only after a successful add or update, whether or not the library was moved.
            _afterUpdate?.Invoke();
        }
        


        /// <summary>
        /// Handles the removal of an external programs from the list.
        /// </summary>
        /// <returns>Enumerator</returns>
        private async Task RemoveProgramImplAsync()
        {
            var message = Resources.GetString("Question_RemoveExternalProgram", DisplayName.Value);

            if (EDialogResult.Yes == await MessageBox.ShowYesNoWithTitleAsync(message))
            {
                await ExternalProgramsDataService.Instance.RemoveProgram(this);
                _afterUpdate?.Invoke();
            }
        }

        /// <summary>
        /// Indicates whether a program supports a specific work type (triggers or HierarchyItem).
        /// </summary>
        public bool SupportsWorkType(string workType)
        {
            // Programs other than CAD never support work types.
            if (ProgramType.Value != EAppCategory.CAD) return false;

            var cad = LibraryLoader.Current.CadLibrary?.CADList?.FirstOrDefault(o => o.Id == Id);
            // A CAD program that is missing from the loaded library, or a library that is not
            // loaded, counts as supporting every work type.
            return cad == null || cad.SupportsWorkType(workType);
        }

        /// <summary>
        /// Indicates whether a program is triggered by a specific work type.
        /// </summary>
        public bool TriggeredByWorkType(string workType)
        {
            if (ProgramType.Value != EAppCategory.CAD) return false;

            var cad = LibraryLoader.Current.CadLibrary?.CADList?.FirstOrDefault(o => o.Id == Id);
            // As in SupportsWorkType, a CAD program not found in the library is treated as
            // triggered by any work type.
            return cad == null || cad.TriggeredByWorkType(workType);
        }

        /// <summary>
        /// Hook method for copying the content of this instance to another instance of type <see cref="IPropertyChanged"/>.
        /// </summary>
        /// <param name="dst">The destination instance.</param>
        /// <returns><c>true</c> is successful, <c>false</c> otherwise.</returns>
        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            var success = base.CopyFieldsTo(dst);

            if (dst is ExternalProgramModel model)
            {
                model.Id = Id;
                // These are plain fields rather than managed properties, so the base copy does not
                // carry them and they are copied here.
                model._templateXML = _templateXML;
                model.FileExtension = FileExtension;

                // Reports success whenever the destination is this type, even if the base copy
                // failed.
                success = true;
            }

            return success;
        }

        /// <summary>
        /// XML template (either one from the library or a user-specified one).
        /// </summary>
        [JsonIgnore]
        public string TemplateXML
        {
            get => _templateXML;
            set
            {
                _templateXML = value;

                string path = null;
                string parameters = null;
                var isExecutedByPath = false;

                if (_templateXML != null)
                {
                    // Reads only the first Entry under Root/Executables. Malformed XML makes
                    // XDocument.Parse throw, and in that case no property below is updated.
                    var root = XDocument.Parse(_templateXML)?.Element("Root");
                    var entry = root?.Element("Executables")?.Element("Entry");
                    path = entry?.Element("Path")?.Value;
                    // An Entry without a Path element marks the program as not executed by path.
                    isExecutedByPath = entry?.Element("Path") != null;
                    parameters = entry?.Element("Params")?.Value;
                }

                // Setting a template overwrites any user edits, and makes current and default
                // values equal, so IsDirty becomes false.
                ExecutablePath.Set(path);
                DefaultExecutablePath.Set(path);
                Parameters.Set(parameters);
                DefaultParameters.Set(parameters);
                IsExecutedByPath.Set(isExecutedByPath);
            }
        }

        /// <summary>
        /// The launch template to use. When nothing has been edited, the stored template is
        /// returned unchanged. Otherwise, the base template has its Executables content replaced by
        /// a single Entry holding the current path and parameters.
        /// </summary>
        [JsonIgnore]
        public string FinalTemplate
        {
            get
            {
                string xml = null;

                if (IsDirty.Value)
                {
                    // User-defined programs have no template of their own, so the default template
                    // for their category is used as the base.
                    xml = IsFromLibrary.Value ? _templateXML : GetDefaultTemplate();

                    if (!String.IsNullOrWhiteSpace(xml))
                    {
                        var doc = XDocument.Parse(xml);
                        var root = doc?.Element("Root");

                        if (root != null)
                        {
                            var entry = new XElement("Entry");
                            entry.Add(new XElement("Path", ExecutablePath.Value));
                            entry.Add(new XElement("Params", Parameters.Value));

                            var executables = root?.Element("Executables");
                            if (executables == null)
                            {
                                executables = new XElement("Executables");
                                root.Add(executables);
                            }

                            // ReplaceAll drops every existing entry, so a template with several
                            // executables ends up with only the edited one.
                            executables.ReplaceAll(entry);
                            xml = doc?.ToString();
                        }
                    }
                }
                else
                {
                    xml = _templateXML;
                }
                
                return xml;
            }
        }


        /// <summary>
        /// Returns null for categories other than CAD, Scanner and ModelCreator.
        /// </summary>
        private string GetDefaultTemplate()
        {
            string template = null;
            var instance = ExternalProgramsDataService.Instance;

            switch (ProgramType.Value)
            {
                case EAppCategory.CAD:
                    template = instance.DefaultCADTemplate;
				    break;
                case EAppCategory.Scanner:
                    template = instance.DefaultScannerTemplate;
                    break;
                case EAppCategory.ModelCreator:
                    template = instance.DefaultModelCreatorTemplate;
                    break;
            }

            return template;
        }

        /// <summary>
        /// Treats programs as equal when their display names match without regard to case, using
        /// invariant culture. Null names are equal to each other.
        /// </summary>
        public class NameEqualityComparer : IEqualityComparer<ExternalProgramModel>
        {
            #region IEqualityComparer<ExternalProgramModel> Member

            /// <summary>
            /// Implements equal operation for <see cref="ExternalProgramModel"/> type.
            /// </summary>
            /// <param name="a">An ExternalProgram instance.</param>
            /// <param name="b">An ExternalProgram instance to compare to <paramref name="a"/>.</param>
            /// <returns><c>true</c> if a and b are equal.</returns>
            public bool Equals(ExternalProgramModel a, ExternalProgramModel b)
            {
                return String.Equals(a?.DisplayName.Value, b?.DisplayName.Value, StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// Computes the hash value of a <see cref="ExternalProgramModel"/> instance.
            /// </summary>
            /// <param name="instance">An ExternalProgram instance.</param>
            /// <returns>The hash value of <paramref name="instance"/>.</returns>
            public int GetHashCode(ExternalProgramModel instance)
            {
                // Null names hash like the empty string. This keeps them consistent with Equals,
                // because null and empty names hash the same way. An instance that is itself null
                // throws here.
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(instance.DisplayName.Value ?? String.Empty);
            }

            #endregion
        }
    }
}
