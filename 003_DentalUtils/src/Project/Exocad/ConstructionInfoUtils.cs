/*
 * Builds construction-info or model-info XML from a project and its construction files, and writes
 * it into the project folder. It also turns a loaded construction info back into a new project
 * record and patches missing materials in a saved file. ExportConstructionInfo picks one of the
 * two converters and then creates and serializes the output file.
 * ConstructionInfo_PrepareForConversion copies materials and bridge links onto the tooth entries.
 * Both converters refuse multi-die projects and report any exception through the returned result
 * rather than throwing.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.ColorScheme;
using Dental.Utils.Portal;
using Dental.Utils.Project.Exocad;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.XMLUtils;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.Project.Exocad
{
    public class ConstructionInfoUtils
    {
        /// <summary>
        /// Returns the conversion result together with the written file. If the file cannot be
        /// created or serialized, the file is null while the result can still report success.
        /// Because creation uses FailIfExists, an existing file with the same name counts as such a
        /// failure.
        /// </summary>
        public static async Task<Tuple<PortalResult<XMLConstructionInfo>, LTSFile>> ExportConstructionInfo(ProjectFile project, Configuration workTypeConfiguration, IEnumerable<IConstructionFileInfo> cfi = null, bool isModelInfo = false)
        {
            LTSFile constructionInfoFile = null;

            PortalResult<XMLConstructionInfo> result = new PortalResult<XMLConstructionInfo>();


            if (!isModelInfo)
                result = ConvertToConstructionInfo(project, workTypeConfiguration, cfi);
            else
                result = ConvertToModelInfo(project, workTypeConfiguration, cfi);

            if (result.Success)
            {
                try
                {
                    // The file name is the internal project name when it has one, otherwise a name
                    // derived from the creation time. The extension depends on whether
                    // construction or model info is being written.
                    if (!isModelInfo)
                        constructionInfoFile = await project.LazyFolder.Value.CreateFileAsync((project?.InternalProjectName.Value ?? project.GetInternalFileName(project.Created.Value.Value)) + Constants.CONSTRUCTION_INFO_FILEEXTENSION, CreationCollisionOption.FailIfExists);
                    else
                        constructionInfoFile = await project.LazyFolder.Value.CreateFileAsync((project?.InternalProjectName.Value ?? project.GetInternalFileName(project.Created.Value.Value)) + Constants.MODEL_INFO_FILEEXTENSION, CreationCollisionOption.FailIfExists);

                    await DataStorage.SerializeXMLData<XMLConstructionInfo>(constructionInfoFile, result.Data);
                }
                catch
                {
                    constructionInfoFile = null;
                }
            }

            return Tuple.Create(result, constructionInfoFile);
        }

        /// <summary>
        /// For each construction file, writes its material onto every matching tooth in ci.Teeth;
        /// tooth numbers with no tooth entry are skipped. An "Abutment" postfix sets the implant
        /// material instead and never marks a connection.
        /// </summary>
        public static void ConstructionInfo_PrepareForConversion(XMLConstructionInfo ci)
        {
            foreach (var cf in ci.ConstructionFile)
            {
                foreach (var toothNumber in cf.ToothNumbers)
                {
                    var toothObj = ci.Teeth.FirstOrDefault(o => o.ToothNumber == toothNumber);

                    if (toothObj != null)
                    {
                        if (string.Equals(cf.MaterialPostfix, "Abutment", StringComparison.OrdinalIgnoreCase))
                        {
                            toothObj.ImplantMaterial = cf.Material;
                        }
                        else
                        {
                            toothObj.Material = cf.Material;

                            // The bridge anchor is the last listed tooth for numbers below 20 or
                            // above 40, and the first otherwise. For [14,15,16], 16 is the anchor,
                            // so 14 and 15 are marked as connected to the mesial neighbour. For
                            // [24,25,26], 24 is the anchor, so 25 and 26 are marked.
                            var firstToothInBridge = toothNumber < 20 || toothNumber > 40 ? cf.ToothNumbers.Last() : cf.ToothNumbers.First();

                            if (cf.ToothNumbers.Count > 1 && firstToothInBridge != toothNumber)
                            {
                                toothObj.IsConnectToMesialNeighbor = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a project record from a construction info and its file, filling only the id,
        /// source, names, description, archive flag, dates and work-type id.
        /// </summary>
        public static ProjectFile ConstructionInfo_CreateManager360Project(
            XMLConstructionInfo ci,
            LTSFile cif,
            Configuration wtd,
            bool isArchived,
            Dental.Utils.Project.ZALNOTORManager.Projects dbProject = null,
            Dental.Utils.Models.PrivateContact contact = null,
            bool setModifiedDateToNow = false,
            bool preserveId = false,
            Guid? projectID = null,
            EProjectSource source = EProjectSource.Undefined)
        {
            // SaveTime must be exactly twelve digits (year, month, day, hour, minute); any other
            // form makes ParseExact throw, and nothing here catches it.
            DateTime createdDateTime = DateTime.ParseExact(ci.SaveTime, "yyyyMMddHHmm", CultureInfo.InvariantCulture);

            ProjectFile projectFile = new ProjectFile();

            // Id precedence is an explicit projectID first, then the design GUID when preserveId
            // is set and it parses to a non-empty GUID, and otherwise a fresh GUID.
            if (projectID != null)
                projectFile.Id.Set((Guid)projectID);
            else if (preserveId && Guid.TryParse(ci.DesignGUID, out var designGuid) && designGuid != Guid.Empty)
                projectFile.Id.Set(designGuid);
            else
                projectFile.Id.Set(Guid.NewGuid());

            projectFile.ProjectSource.Set(source);

            projectFile.InternalProjectName.Set(cif.DisplayName);
            // For the ThreeShape_3ox source the display name comes from the patient name,
            // otherwise from the project name; either falls back to the file's display name when
            // null.
            projectFile.Name.Set(source == EProjectSource.ThreeShape_3ox ? ci.PatientName ?? cif.DisplayName : ci.ProjectName ?? cif.DisplayName);
            projectFile.Description.Set(ci.Notes);
            // Requesting a modified date of now also forces the project to be unarchived.
            projectFile.Archived.Set(isArchived && !setModifiedDateToNow);
            projectFile.Created.Set(createdDateTime);
            // Otherwise the modified date is the file's UTC timestamp converted to local time.
            projectFile.Modified.Set(setModifiedDateToNow? DateTime.Now : cif.UtcDateTime.LocalDateTime);

            projectFile.WorkTypeDefinition.Set(wtd.Id);

            return projectFile;
        }

        /// <summary>
        /// Builds a model info with one "HealthyTooth" entry per distinct work-object number,
        /// ignoring treatments, plus one construction-file entry per supplied file info.
        /// </summary>
        public static PortalResult<XMLConstructionInfo> ConvertToModelInfo(ProjectFile project, Configuration workTypeConfiguration, IEnumerable<IConstructionFileInfo> cfi)
        {
            PortalResult<XMLConstructionInfo> result = new PortalResult<XMLConstructionInfo>();
            // Multi-die projects get the fresh result back with no data and no status set.
            if (project.IsMultiDie.Value)
                return result;

            try
            {
                XMLConstructionInfo constructionInfo = new XMLConstructionInfo();


                constructionInfo.Teeth = new List<XMLTooth>();
                constructionInfo.ConstructionFile = new List<XMLConstructionFile>();


                foreach (var wo in project.WorkObjects)
                {
                    foreach(JsonWorkObject workObject in wo.Load())
                    {
                        // A number that appears in several work objects is added only once.
                        if(!constructionInfo.Teeth.Any(o=>o.ToothNumber == workObject.Number))
                        {
                            XMLTooth toothInfo = new XMLTooth();
                            toothInfo.ToothNumber = workObject.Number;
                            toothInfo.ReconstructionType = "HealthyTooth";
                            constructionInfo.Teeth.Add(toothInfo);
                        }
                    }
                }

                if (cfi != null)
                { 
                    foreach (var fi in cfi)
                    {
                        XMLConstructionFile cf = new XMLConstructionFile();
                        cf.Filename = fi.FileName.Value;
                        cf.PartType = fi.PartType.Value;
                        cf.Material = fi.SelectedMaterial.Value.ShortName;
                        if(!string.IsNullOrEmpty(fi.SelectedMaterialColor.Value))
                            cf.MaterialColor = fi.SelectedMaterialColor.Value;
                        cf.ToothNumbers = new List<int>(fi.ToothList);
                        cf.Height = null;
                        constructionInfo.ConstructionFile.Add(cf);
                    }
                }

                result.Data = constructionInfo;
                result.ServerResult = EResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception becomes a ClientError result with null data and the exception
                // message, and is logged.
                result.ServerResult = EResult.ClientError;
                result.Data = null;
                result.Message = ex.Message;
                RunningLog.Instance.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Like ConvertToModelInfo, but the tooth list comes from the project's treatments, and
        /// thimble substructure files are flagged.
        /// </summary>
        public static PortalResult<XMLConstructionInfo> ConvertToConstructionInfo(ProjectFile project, Configuration workTypeConfiguration, IEnumerable<IConstructionFileInfo> cfi)
        {
            PortalResult<XMLConstructionInfo> result = new PortalResult<XMLConstructionInfo>();
            if (project.IsMultiDie.Value)
                return result;

            try
            {
                XMLConstructionInfo constructionInfo = new XMLConstructionInfo();

                constructionInfo.Teeth = new List<XMLTooth>();
                constructionInfo.ConstructionFile = new List<XMLConstructionFile>();

                // The empty option together with a predicate that accepts everything lets every
                // treatment take part in the tooth list.
                TreatmentUtils.ConvertToToothList(constructionInfo, project, workTypeConfiguration, string.Empty, (x,y) => true);

                if (cfi != null)
                {
                    foreach (var fi in cfi)
                    {
                        XMLConstructionFile cf = new XMLConstructionFile();

                        cf.Filename = fi.FileName.Value;
                        cf.PartType = fi.PartType.Value;
                        cf.Material = fi.SelectedMaterial.Value.ShortName;
                        if (!string.IsNullOrEmpty(fi.SelectedMaterialColor.Value))
                            cf.MaterialColor = fi.SelectedMaterialColor.Value;

                        cf.ToothNumbers = new List<int>(fi.ToothList);
                        cf.Height = null;

                        if(fi.IsThimbleSubStructure.Value)
                        {
                            // ThimbleToothNumbers refers to the same list object as ToothNumbers,
                            // so a later change to one shows in the other.
                            cf.ThimbleToothNumbers = cf.ToothNumbers;
                            cf.IsThimbleSubstructureDesign = true;
                        }

                        constructionInfo.ConstructionFile.Add(cf);
                    }
                }

                result.Data = constructionInfo;
                result.ServerResult = EResult.Success;
            }
            catch (Exception ex)
            {
                result.ServerResult = EResult.ClientError;
                result.Data = null;
                result.Message = ex.Message;
                RunningLog.Instance.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Overview support is refused for multi-die projects, for projects with the Is3ShapeCase
        /// flag, and for any project that has a treatment with one of the three listed work-type
        /// short names.
        /// </summary>
        public static bool IsSupportedInConstructionInfoOverview(ProjectFile proj)
        {
            if (proj.IsMultiDie.Value)
                return false;

            if (proj.Is3ShapeCase.Value)
                return false;

            // Only the first short name is matched ignoring case; the other two must match
            // exactly.
            if (proj.WorkObjects.Any(a => a.Treatments.Any(t => string.Equals(t.WorkType.ShortName, "ZanProstheticTooth", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(t.WorkType.ShortName, "ProstheticToothZAn") ||
            string.Equals(t.WorkType.ShortName, "BDSProstheticTooth"))))
                return false;
            
            return true;
        }

        /// <summary>
        /// Fills in the material for construction-file nodes of the given part type where the
        /// Material element is absent or empty. Existing non-empty materials are left untouched.
        /// </summary>
        public static async Task UpdateMissingMaterialInfoAsync(LTSFile constructionInfoFile, string partType, string materialShortName)
        {
            try
            {
                // A null file or an empty part type or material makes the call a no-op.
                if (constructionInfoFile == null || string.IsNullOrEmpty(partType) || string.IsNullOrEmpty(materialShortName))
                    return;

                XDocument doc = await XMLConstructionInfo.LoadConstructionInfoXDocumentAsync(constructionInfoFile);
                bool updated = false;

                // The matching nodes are materialized with ToList before the loop adds child
                // elements to them. A node matches when any PartType child equals partType
                // exactly.
                var nodes = doc.XPathSelectElements("/ConstuctionInfo/ConstructionFileList/ConstructionFile")
                    .Where(o => o.Elements("PartType").Any(p => p.Value == partType))
                    .ToList();
                foreach (var constructionFile in nodes)
                {
                    var materialNode = constructionFile.XPathSelectElement("Material");

                    if (materialNode == null)
                    {
                        constructionFile.Add(new XElement("Material", materialShortName));
                        updated = true;
                    }
                    else if (string.IsNullOrEmpty(materialNode.Value))
                    {
                        materialNode.Value = materialShortName;
                        updated = true;
                    }
                }

                // The file is rewritten only when at least one node was changed.
                if (updated)
                {
                    await XMLConstructionInfo.SaveConstructionInfoXDocumentAsync(doc, constructionInfoFile);
                }
            }
            catch (Exception e)
            {
                // Load, parse and save errors are logged and swallowed, so callers get no signal
                // of failure.
                RunningLog.Instance.LogException(e);
            }
        }
    }
}
