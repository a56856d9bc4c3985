/*
 * Launches external applications for a project and writes CAM start files. Each launch first
 * completes a template for the project. If the file extension is "dal", the completed text goes to
 * AppLauncher.StartAsync as AppInfo XML. Otherwise StartFileGeneration.CreateStartfile produces a
 * start file, which is opened by association or, when a package name is set, activated through
 * StoreActivator. Results come back as PortalResult values with a localized warning on failure.
 * WriteBalticCAMFileAsync loads a CAM template as XML, has CAMStartFileUpdateTemplate patch it per
 * CAM id, and saves it to the project folder, reporting through a LaunchResult.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.Portal;
using System;
using System.Threading.Tasks;
using Windows.Networking.Proximity;
using System.Xml;
using System.Linq;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.External
{
	public static class ExternalAppLauncher
	{
		#region Methods
		/// <summary>
		/// Passes the dental project file and work type through unchanged; the scanner and model
		/// creator variants pass null for both.
		/// </summary>
		public static async Task<PortalResult<LTSFile>> LaunchDefaultCAD(ExternalProgramModel cad, ProjectFile projectFile, LTSFile dentalProjectFile, string language, string worktype)
		{
			return await LaunchApplication(cad, projectFile, dentalProjectFile, language, worktype);
		}

        /// <summary>
        /// Unlike LaunchApplication, this uses cam.TemplateContent directly, never asks for an
        /// executable path and never goes through StoreActivator; the dental project file and work
        /// type are passed as null.
        /// </summary>
        public static async Task<PortalResult<LTSFile>> LaunchDefaultCAM(Library.ExternalApps.CAM cam, ProjectFile projectFile, string language)
        {
            if (cam.FileExtension.Equals("dal", StringComparison.OrdinalIgnoreCase))
            {
                // The completed template text is handed to AppLauncher as AppInfo XML; a false
                // result becomes ClientError with the launch-failed warning.
                var success = await AppLauncher.StartAsync(await cam.TemplateContent.CompleteTemplate(projectFile, null, language, null, false));

                return new PortalResult<LTSFile>
                {
                    ServerResult = success ? EResult.Success : EResult.ClientError,
                    Message = success ? null : Resources.GetString("WarningApplicationLaunchFailed")
                };
            }
            else
            {
                var result = await StartFileGeneration.CreateStartfile(cam.TemplateContent, cam.FileExtension, projectFile, null, language, null);
                if (result.Success)
                {
                    // Only a successfully created start file is launched; if creation failed, the
                    // result from CreateStartfile is returned with its own state and message.
                    result.ServerResult = await result.Data.LaunchAsync() ? EResult.Success : EResult.ClientError;
                    // Success reflects the ServerResult set on the line above, so the message is
                    // cleared after a successful launch and set to the warning otherwise.
                    result.Message = result.Success ? null : Resources.GetString("WarningApplicationLaunchFailed");
                }

                return result;
            }
        }
        
        /// <summary>
        /// Patches a parsed CAM template in place according to the CAM id and returns whether the
        /// caller may save it. An id without a case passes through untouched and returns true. On
        /// failure this sets result.Message, but only the missing-files branch also clears
        /// result.Success.
        /// </summary>
        private static async Task<bool> CAMStartFileUpdateTemplate(Library.ExternalApps.CAM cam, Core.IO.LTSFolder projectFolder, string projectName, System.Xml.XmlDocument doc, LaunchResult result)
        {
            StringComparison comparer = StringComparison.InvariantCultureIgnoreCase;
            if (doc == null)
                return false;

            // Guid.ToString yields lower-case hex, so upper-casing the id is what lets it match
            // these upper-case literals.
            switch (cam.Id.ToString().ToUpper())
            {
                case "DFC68149-444F-4731-B57B-BC2C7BD47AF2":
                    {
                        try
                        {
                            // Takes the .hdpp files in the project folder and, ignoring case, the
                            // first whose name contains "upperjaw" or "lowerjaw"; either file may
                            // be absent, but not both.
                            var hdpps = (await projectFolder.GetFilesAsync()).Where(f => f.Extension.Equals(".hdpp", comparer)).ToArray();
                            var upperUerJawHdppFile = hdpps
                                .FirstOrDefault(f => f.Name.Contains("upperjaw", comparer));
                            var lowerUerJawHdppFile = hdpps
                                .FirstOrDefault(f => f.Name.Contains("lowerjaw", comparer));

                            if(upperUerJawHdppFile == null && lowerUerJawHdppFile == null)
                            {
                                result.Success = false;
                                result.Message = Resources.GetString("WarningCAMHdppFilesMissing");
                                return false;
                            }

                            HyperDentXmlInfo upperUerJawHdpp = null;
                            HyperDentXmlInfo lowerUerJawHdpp = null;
                            if (upperUerJawHdppFile != null)
                            {
                                upperUerJawHdpp = await DataStorage.DeserializeXMLData<HyperDentXmlInfo>(upperUerJawHdppFile);
                            }
                            if (lowerUerJawHdppFile != null)
                            {
                                lowerUerJawHdpp = await DataStorage.DeserializeXMLData<HyperDentXmlInfo>(lowerUerJawHdppFile);
                            }

                            // Swaps the extension to name the model file, e.g.
                            // "case_lowerjaw.hdpp" becomes "case_lowerjaw.stl"; for a missing jaw
                            // the empty string is never used.
                            var upperfile = upperUerJawHdppFile?.Name.Replace(".hdpp", ".stl", comparer) ?? String.Empty;
                            var lowerfile = lowerUerJawHdppFile?.Name.Replace(".hdpp", ".stl", comparer) ?? String.Empty;

                            // A node with placeholder type '#LOAD_LJ#' is filled from the
                            // lower-jaw data. Its type becomes the blank type read from the .hdpp.
                            // Its name child gets the .stl name minus the last four characters
                            // (e.g. "case_lowerjaw"), and its file child gets the full .stl name.
                            var loadLJNode = doc.SelectSingleNode("//blank[@type='#LOAD_LJ#']");
                            if (loadLJNode != null)
                            {
                                if (lowerUerJawHdppFile != null)
                                {
                                    (loadLJNode as XmlElement).SetAttribute("type", lowerUerJawHdpp.Partdata.BlankType.blanktypeText);
                                    loadLJNode.SelectSingleNode(".//name").InnerText = lowerfile.Remove(lowerfile.Length - 4);
                                    loadLJNode.SelectSingleNode(".//file").InnerText = lowerfile;
                                }
                                else
                                {
                                    // Without a lower-jaw file the placeholder node is dropped
                                    // from the document entirely.
                                    loadLJNode.ParentNode.RemoveChild(loadLJNode);
                                }
                            }

                            // Same handling for the '#LOAD_UJ#' node, using the upper-jaw file.
                            var loadUJNode = doc.SelectSingleNode("//blank[@type='#LOAD_UJ#']");
                            if (loadUJNode != null)
                            {
                                if (upperUerJawHdppFile != null)
                                {
                                    (loadUJNode as XmlElement).SetAttribute("type", upperUerJawHdpp.Partdata.BlankType.blanktypeText);
                                    loadUJNode.SelectSingleNode(".//name").InnerText = upperfile.Remove(upperfile.Length - 4);
                                    loadUJNode.SelectSingleNode(".//file").InnerText = upperfile;
                                }
                                else
                                {
                                    loadUJNode.ParentNode.RemoveChild(loadUJNode);
                                }
                            }
                        }
                        catch
                        {
                            // Failures while listing the folder, deserializing .hdpp data or
                            // finding the name and file child nodes all land here; the caller
                            // treats false as failure.
                            result.Message = Resources.GetString("WarningCAMStartFileCreationFailed");
                            return false;
                        }

                        return true;
                    }

                case "EF00A955-2EB2-4DC5-9C6A-E97A9AC3A70F": // Baltic
                    {
                        // Each node is optional and skipped if absent. Origin gets the localized
                        // display name, ProjectID a new GUID on every call, and DentalProject the
                        // project name.
                        var originNode = doc.SelectSingleNode("//Origin");
                        if (originNode != null)
                            originNode.InnerText = Resources.GetString("DisplayName");

                        var projectIDNode = doc.SelectSingleNode("//ProjectID");
                        if (projectIDNode != null)
                            projectIDNode.InnerText = Guid.NewGuid().ToString();

                        var dentalProjectNode = doc.SelectSingleNode("//DentalProject");
                        if (dentalProjectNode != null)
                            dentalProjectNode.InnerText = projectName;

                        return true;
                    }

                default:
                    {
                        return true;
                    }
            }
        }

        /// <summary>
        /// Writes the CAM start file, named projectName plus the CAM's extension, into
        /// projectFolder, replacing any existing file. On success result.Content holds the written
        /// file. On failure result.Message carries a localized warning or the exception's message.
        /// </summary>
        public static async Task WriteBalticCAMFileAsync(Library.ExternalApps.CAM cam, Core.IO.LTSFolder projectFolder, string projectName, LaunchResult result)
        {
            if (projectFolder == null) {
                result.Success = false;
                result.Message = Resources.GetString("WarningCAMStartFileCreationFailed");
                return;
            }

			Core.IO.LTSFile newfile;
            try
            {
                var content = cam.TemplateContent;
                if (content != null)
                {
					var doc = new System.Xml.XmlDocument();
					// LoadXml throws on malformed template text; the catch below returns that
					// exception's message in result.
					doc.LoadXml(content);

                    // CAMStartFileUpdateTemplate has already set any failure message when it
                    // returns false.
                    if (!await CAMStartFileUpdateTemplate(cam, projectFolder, projectName, doc, result))
                    {
                        result.Success = false;
                        return;
                    }

					newfile = await projectFolder.CreateFileAsync(projectName + "." + cam.FileExtension, CreationCollisionOption.ReplaceExisting);
					if(newfile != null)
					{
						// The patched document is serialized through OuterXml and written as
						// UTF-8.
						await DataStorage.WriteFileAsync(newfile, doc.OuterXml, UnicodeEncoding.Utf8);
						result.Content = newfile;
						result.Success = true;
						return;
					}
				}
                else {
                    result.Success = false;
                    result.Message = Resources.GetString("WarningCAMStartFileCreationFailed");
                    return;
				}
			}
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = ex.Message;
			}
		}

		public static async Task<PortalResult<LTSFile>> LaunchDefaultScanner(ExternalProgramModel scanner, ProjectFile projectFile, string language)
		{
			return await LaunchApplication(scanner, projectFile, null, language, null);
		}

		public static async Task<PortalResult<LTSFile>> LaunchDefaultModelCreator(ExternalProgramModel modelCreator, ProjectFile projectFile, string language)
		{
			return await LaunchApplication(modelCreator, projectFile, null, language, null);
		}

		public static async Task<PortalResult<LTSFile>> LaunchApplication(ExternalProgramModel application, ProjectFile projectFile, LTSFile dentalProjectFile, string language, string worktype)
		{
			// An application run by executable path but with no path set first asks the user to
			// pick an .exe. The chosen path is stored and the program libraries are updated before
			// launching continues.
			if (string.IsNullOrWhiteSpace(application.ExecutablePath.Value) && application.IsExecutedByPath.Value)
			{
				string message = Resources.GetString("SelectExecutable", application.DisplayName.Value);

				if (await MessageBox.ShowOkCancelWithTitleAsync(message, ContentDialogButton.Primary, new DialogID(1)) == EDialogResult.Ok)
				{
					string pickerButton = Resources.GetString("SelectExecutableButton");
					var callerId = new DialogID(0);
					var file = await DataStorage.PickFileAsync(callerId, pickerButton, new string[] { ".exe" }, PickerViewMode.List, PickerLocationId.DocumentsLibrary, "FilePicker", true);
					if (file != null)
					{
						application.ExecutablePath.Set(file.Path, false, true, true);
						await ExternalProgramsDataService.Instance.UpdateLibraries();
					}
					else
					{
						// Cancelling the picker, like declining the dialog, ends with Success and
						// nothing launched, so no warning is shown.
						return new PortalResult<LTSFile>()
						{
							ServerResult = EResult.Success
						};
					}
				}
				else
				{
					return new PortalResult<LTSFile>()
					{
						ServerResult = EResult.Success
					};
				}
			}

			// From here both routes match LaunchDefaultCAM, except that FinalTemplate is used and
			// the dental project file and work type are passed on.
			if (application.FileExtension.Equals("dal", StringComparison.OrdinalIgnoreCase))
			{
				var success = await AppLauncher.StartAsync(await application.FinalTemplate.CompleteTemplate(projectFile, dentalProjectFile, language, worktype, false));

				return new PortalResult<LTSFile>
				{
					ServerResult = success ? EResult.Success : EResult.ClientError,
					Message = success ? null : Resources.GetString("WarningApplicationLaunchFailed")
				};
			}
            else
            {
                var result = await StartFileGeneration.CreateStartfile(application.FinalTemplate, application.FileExtension, projectFile, dentalProjectFile, language, worktype);

                if (result.Success)
                {
                    // With a package name, the start file is activated through StoreActivator with
                    // the verb "Open"; without one, it is opened by its default file association.
                    if (!string.IsNullOrEmpty(application.PackageName.Value))
                    {
                        // If the package is not installed, the start file is still opened by
                        // association, and a failure is reported as not installed rather than as a
                        // launch failure.
                        if (!await StoreActivator.Instance.IsInstalledAsync(application.PackageName.Value))
                        {
                            result.ServerResult = await result.Data.LaunchAsync() ? EResult.Success : EResult.ClientError;
                            result.Message = result.Success ? null : Resources.GetString("WarningApplicationNotInstalled");
                            return result;
                        }

                        // OldLaunchProcess selects ActivateOverForFileMethodAsync instead of
                        // ActivateAsync; both receive the same package, file and verb.
                        if (application.OldLaunchProcess.Value)
                            result.ServerResult = await StoreActivator.Instance.ActivateOverForFileMethodAsync(application.PackageName.Value, result.Data, "Open") ? EResult.Success : EResult.ClientError;
                        else
                            result.ServerResult = await StoreActivator.Instance.ActivateAsync(application.PackageName.Value, result.Data, "Open") ? EResult.Success : EResult.ClientError;
                    }
                    else
                        result.ServerResult = await result.Data.LaunchAsync() ? EResult.Success : EResult.ClientError;

                    result.Message = result.Success ? null : Resources.GetString("WarningApplicationLaunchFailed");
                }

                return result;
            }
		}

		/// <summary>
		/// Launches raw content with no template. "dal" content goes straight to AppLauncher; any
		/// other extension is written to a temporary file and opened by association. A null
		/// extension throws inside the try and ends as ClientError.
		/// </summary>
		public static async Task<PortalResult> LaunchApplication(string fileExtension, string fileContent = "")
		{
			var result = new PortalResult();

			try
			{
				if (fileExtension.Equals("dal", StringComparison.OrdinalIgnoreCase))
				{
					var success = await AppLauncher.StartAsync(fileContent);

					result.ServerResult = success ? EResult.Success : EResult.ClientError;
					result.Message = result.Success ? null : Resources.GetString("WarningApplicationLaunchFailed");

					return result;
				}
				else
				{
					// The file is always "launch." plus the extension in the temporary folder,
					// replaced on each call; "stl" gives launch.stl, so each call overwrites the
					// previous content.
					Core.IO.LTSFile file = await (await DataStorage.TemporaryFolder.GetLTSAsync()).CreateFileAsync("launch." + fileExtension, CreationCollisionOption.ReplaceExisting);
					await DataStorage.WriteFileAsync(file, fileContent, UnicodeEncoding.Utf8);
					
					result.ServerResult = await file.LaunchAsync() ? EResult.Success : EResult.ClientError;
				}
			}
			catch
			{
				// An exception from file creation, writing or launching is reported as
				// ClientError.
				result.ServerResult = EResult.ClientError;
			}

			// Sets the message for the non-dal path and after exceptions; the dal path has already
			// returned with its own message.
			result.Message = result.Success ? null : Resources.GetString("WarningApplicationLaunchFailed");

			return result;
		}
		#endregion
	}

    /// <summary>
    /// Mutable result that WriteBalticCAMFileAsync and CAMStartFileUpdateTemplate fill in; Content
    /// stays null unless the start file was written.
    /// </summary>
    public class LaunchResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public LTSFile Content { get; set; } = null;
    }
}
