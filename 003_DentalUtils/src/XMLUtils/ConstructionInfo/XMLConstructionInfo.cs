/*
 * Maps a construction-info XML document onto serializable properties, and also edits such
 * documents directly as XDocuments. AddTreatment picks a tooth number, then either builds a new
 * XMLTooth from the treatment's work type, implant info, numeric, text and boolean fields and
 * material properties, or hands the treatment to a tooth already in Teeth. The static helpers load
 * and save the XDocument as UTF-8 text. They also add and remove ConstructionFile entries with
 * their Tooth nodes under /ConstuctionInfo, keep ConstructionFileCount in step, and update part
 * type, file name, hash and tooth colour in place. The licence state given to the constructor is
 * kept for the run but never serialized.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.WorkTypes.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

[XmlRoot(ElementName = "ConstuctionInfo")]
public partial class XMLConstructionInfo : ExocadTreatment
{
    /// <summary>
    /// Prefix that ProductName must start with, followed by " - ", for both IsManagerCreated
    /// overloads to return true.
    /// </summary>
    private const string PogramName_DraraLix_Connect = "DraraLix Connect";

    #region constructors

#pragma warning disable IDE2006 // Wrong Naming Style
    // needed for xml
    public XMLConstructionInfo() : this(default, 0)
    {
    }
#pragma warning restore IDE2006 // Wrong Naming Style

    /// <summary>
    /// Keeps the licence state the program runs under while it fills the file; neither is written
    /// to the XML.
    /// </summary>
    public XMLConstructionInfo(ELicense appLicense, int gracePeriodRemainingDays)
    {
        AppLicense = appLicense;
        GracePeriodRemainingDays = gracePeriodRemainingDays;
    }

    #endregion

    #region public properties

    /// <summary>
    /// AddTreatment and AddNewTooth search and append to this list without creating it, so it must
    /// be set before they run.
    /// </summary>
    [XmlArray(ElementName = "Teeth")]
    [XmlArrayItem(ElementName = "Tooth", Type = typeof(XMLTooth))]
    public List<XMLTooth> Teeth { get; set; }

    [XmlArray(ElementName = "Jaws")]
    [XmlArrayItem(ElementName = "Jaw", Type = typeof(XMLJaw))]
    public List<XMLJaw> Jaws { get; set; }

    [XmlElement(ElementName = "MatrixToScanDataFiles")]
    public XMLMatrix MatrixToScanDataFiles { get; set; }

    [XmlElement(ElementName = "StaticInfo")]
    public string StaticInfo { get; set; }

    [XmlElement("ProductName")]
    public string ProductName { get; set; }

    [XmlElement("EngineBuildString")]
    public string EngineBuildString { get; set; }

    [XmlElement("SaveTime")]
    public string SaveTime { get; set; }

    [XmlElement("EngineBuild")]
    public uint EngineBuild { get; set; }

    [XmlArray("EngineBuildHistory")]
    [XmlArrayItem(ElementName = "EngineBuildHistoryToken", Type = typeof(string))]
    public List<string> EngineBuildHistory { get; set; }

    [XmlElement("ProjectName")]
    public string ProjectName { get; set; }

    [XmlElement("ProjectDir")]
    public string ProjectDir { get; set; }

    [XmlElement("WorkParamsSHA")]
    public string WorkParamsSHA { get; set; }

    [XmlElement("ProjectGUID")]
    public string ProjectGUID { get; set; }

    [XmlElement("DesignGUID")]
    public string DesignGUID { get; set; }

    [XmlArray("ScanFiles")]
    [XmlArrayItem(ElementName = "ScanFile", Type = typeof(XMLScanFileData))]
    public List<XMLScanFileData> ScanFiles { get; set; }

    [XmlElement("PatientId")]
    public int PatientId { get; set; }

    [XmlElement("PatientName")]
    public string PatientName { get; set; }

    /// <summary>
    /// XmlSerializer finds this method by its ShouldSerialize name pattern, so PatientName is left
    /// out of the XML when it is null, empty or whitespace.
    /// </summary>
    public bool ShouldSerializePatientName()
    {
        return !string.IsNullOrWhiteSpace(PatientName);
    }

    [XmlElement("PracticeId")]
    public int PracticeId { get; set; }

    [XmlArray("ConstructionFileList")]
    [XmlArrayItem(ElementName = "ConstructionFile", Type = typeof(XMLConstructionFile))]
    public List<XMLConstructionFile> ConstructionFile { get; set; }

    /// <summary>
    /// AppendSocket and DeleteSocket change the matching element by one directly in an XDocument;
    /// they do not touch this property.
    /// </summary>
    [XmlElement("ConstructionFileCount")]
    public int ConstructionFileCount { get; set; }

    [XmlArray("AdditionalFileList")]
    [XmlArrayItem(ElementName = "AdditionalFile", Type = typeof(XMLAdditionalFile))]
    public List<XMLAdditionalFile> AdditionalFiles {  get; set; }

    [XmlElement("ConstructionInfoFileHash")]
    public ConstructionInfoFileHash ConstructionInfoFileHash { get; set; }

    [XmlArray("PartDataList")]
    [XmlArrayItem(ElementName = "PartData", Type = typeof(XMLPartData))]
    public List<XMLPartData> PartDataList { get; set; }

	[XmlElement("Creator")]
	public XMLCreator Creator { get; set; }

    [XmlElement("Notes")]
    public string Notes { get; set; }

    /// <summary>
    /// Not serialized; UtcDateTime reads its timestamp, so it must be set before that call.
    /// </summary>
    [XmlIgnore]
    public LTSFile File { get; set; }

    [XmlIgnore]
    public ELicense AppLicense { get; }

    [XmlIgnore]
    public int GracePeriodRemainingDays { get; }

	[XmlArray(ElementName = "OrderAddonList")]
	[XmlArrayItem(ElementName = "OrderAddon", Type = typeof(XMLOrderAddon))]
	[DefaultValue((string)null)]
	public List<XMLOrderAddon> OrderAddonList { get; set; }

    #endregion

    public override void AddTreatment(JsonWorkObject workObject, JsonTreatment treatment, WorkTypes.Json.Configuration workTypeConfiguration, bool isMultiDie = false, int shiftedTooth = 0)
    {
        int toothNumber;

        // A positive shiftedTooth overrides the work object's own number; e.g. Number 21 with
        // shiftedTooth 0 gives 21, and with shiftedTooth 22 gives 22.
        toothNumber = shiftedTooth > 0
            ? shiftedTooth
            : workObject.Number;

        // The first tooth with that number decides between a new entry and merging into it, which
        // keeps tooth numbers from repeating in Teeth when teeth are added through this method.
        XMLTooth tooth = Teeth.FirstOrDefault(x => x.ToothNumber == toothNumber);

        if (tooth is null)
        {
            AddNewTooth(toothNumber, treatment, workObject.IsConnectorSet, workTypeConfiguration, workObject?.ImplantInfo);
            return;
        }

        AddTreatmentToExistingTooth(tooth, treatment, workTypeConfiguration, true, workObject?.ImplantInfo);
    }

    /// <summary>
    /// Fills a new tooth in a fixed order: implant or reconstruction data, nested work types,
    /// numeric parameters, text and boolean dynamics, then material properties. It is appended to
    /// Teeth only at the end, once complete.
    /// </summary>
    protected void AddNewTooth(int toothNumber, JsonTreatment treatment, bool isConnectorSet, WorkTypes.Json.Configuration workTypeConfiguration, JsonImplantInfo implantInfo = null)
    {
        XMLTooth newTooth = new XMLTooth
        {
            ToothNumber = toothNumber,
            IsConnectToMesialNeighbor = isConnectorSet
        };

        // Implant-based work types that are not nested store their short names as implant type and
        // abutment material; every other work type becomes a ReconstructionType, with nested
        // naming stripped by ExtractShortNameFromNestedWorktypesNaming.
        if (treatment.WorkType.IsImplantBased && !treatment.WorkType.IsNestedWorktype)
        {
            newTooth.ImplantType = treatment.WorkType.ShortName;
            newTooth.MaterialAbutment = treatment.Material.ShortName;

            // implant manufacturer, type and subtype labels
            if (!string.IsNullOrWhiteSpace(implantInfo?.Geometry))
            {
                Dynamic geometryd = new Dynamic { Name = "FilenameImplantGeometry", Value = implantInfo?.Geometry };
                newTooth.AddDynamic(geometryd);

                // The library descriptor is added only when geometry, library and type are all
                // non-blank; subtype is optional. For example library L, type T and subtype S give
                // "L : T : S", and without a subtype "L : T".
                if (!string.IsNullOrWhiteSpace(implantInfo?.Library))
                {
                    if (!string.IsNullOrWhiteSpace(implantInfo?.Type))
                    {
                        Dynamic ld = new Dynamic
                        {
                            Name = "ImplantLibraryEntryDescriptor",
                            Value = implantInfo?.Library + " : " + implantInfo?.Type
                        };

                        if (!string.IsNullOrWhiteSpace(implantInfo?.Subtype))
                        {
                            ld.Value += " : " + implantInfo?.Subtype;
                        }

                        newTooth.AddDynamic(ld);
                    }
                }
            }
        }
        else
        {
            newTooth.ReconstructionType = ExtractShortNameFromNestedWorktypesNaming(treatment.WorkType.ShortName);
        }

        // Nesting is looked up in the configuration's work type list by short name, using the
        // first match, rather than read from the treatment's own work type.
        bool isAppliedToNestedWith = workTypeConfiguration.GetWorkTypes()
            .FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName)
            .IsNestedWorktype;

        if (isAppliedToNestedWith)
        {
            // nested worktypes
            AddNestedImplantBasedWorktype(newTooth, treatment, workTypeConfiguration, implantInfo);
        }

        // adding parameters
        newTooth.Parameters = [];
        
        // add configured exo parameters
        DefaultNumericDentalProjectFieldRenderer exoParamsNumericRenderer = new();

        // Numeric fields become Parameters entries; the text and boolean fields below become
        // dynamics. All are rendered against the new tooth's number.
        foreach (JsonNumericField paramdn in treatment.NumericFields)
        {
            newTooth.Parameters.Add(exoParamsNumericRenderer.Render(newTooth.ToothNumber, paramdn));
        }

        // add configured dynamic fields
        DefaultTextDentalProjectFieldRenderer exoParamsTextRenderer = new();

        foreach (JsonTextField paramdn in treatment.TextFields)
        {
            newTooth.AddDynamic(exoParamsTextRenderer.Render(newTooth.ToothNumber, paramdn));
        }
        
        DefaultBooleanDentalProjectFieldRenderer exoParamsBooleanRenderer = new();

        foreach (JsonBooleanField paramdn in treatment.BooleanFields)
        {
            newTooth.AddDynamic(exoParamsBooleanRenderer.Render(newTooth.ToothNumber, paramdn));
        }
        
        // adding material properties
        DefaultPropertiesDentalProjectFieldRenderer propertiesRenderer = new();
        string notdefined = Constants.MATERIALPROPERTY_NOTDEFINED_PLACEHOLDER;

        foreach (JsonMaterialProperty materialProperty in treatment.Material.MaterialProperties )
        {
            // Properties still set to the not-defined placeholder are skipped, so they produce
            // neither a colour nor a dynamic.
            if (materialProperty.Value == notdefined)
            {
                continue;
            }

            if (materialProperty.ShortName == "Color")
            {
                // The Color property fills ToothColor instead of becoming a dynamic; a value of
                // "---" is stored as an empty string.
                newTooth.ToothColor = materialProperty.Value.Equals("---") ? string.Empty : materialProperty.Value;
            }
            else
            {
                newTooth.AddDynamic(propertiesRenderer.Render(newTooth.ToothNumber, materialProperty));
            }
        }

        Teeth.Add(newTooth);
    }

    #region static XML instructions

    public static async Task<XDocument> LoadConstructionInfoXDocumentAsync(LTSFile file)
    {
        // Reads the whole file as UTF-8 text and parses it in one step; malformed XML makes
        // XDocument.Parse throw an XmlException to the caller.
        string xmlstr = await DataStorage.ReadTextFileAsync(file, true, false, UnicodeEncoding.Utf8);
        XDocument doc = XDocument.Parse(xmlstr);

        return doc;
    }

    public static Task SaveConstructionInfoXDocumentAsync(XDocument doc, LTSFile file)
    {
        // Prevent double round-trip conversions by directly converting the XDocument to a string
        // and writing the string content to the file.
        return DataStorage.WriteFileAsync(file, doc.ToString(), UnicodeEncoding.Utf8);
    }

    public DateTime UtcDateTime()
    {
        // Requires File to be set.
        return File.UtcDateTime.UtcDateTime;
    }

    /// <summary>
    /// Adds a Tooth node for each given tooth whose Number is not yet in doc, then appends one
    /// ConstructionFile that lists all the given tooth numbers, and returns it. The Teeth and
    /// ConstructionFileList elements must already exist under /ConstuctionInfo.
    /// </summary>
    public static XElement AppendSocket(XDocument doc, List<XMLTooth> teeth, string material, string parttype, bool isImplantBased)
    {
        // add teeth
        XElement teethNode = ((XNode)doc).XPathSelectElement("/ConstuctionInfo/Teeth");

        foreach (XMLTooth teeth1 in teeth)
        {
            XMLTooth item = teeth1;

            // Teeth already listed keep their existing node untouched and only missing ones are
            // written, so a tooth shared by several files appears once.
            if (((XNode)doc).XPathSelectElement("/ConstuctionInfo/Teeth/Tooth[Number='" + item.ToothNumber + "']") == null)
            {
                XElement newTooth = new XElement("Tooth");
                teethNode.Add(newTooth);
                XElement newToothNumber = new XElement("Number", $"{item.ToothNumber}");
                newTooth.Add(newToothNumber);

                if (!string.IsNullOrWhiteSpace(item.ToothColor))
                {
                    XElement newToothColor = new XElement("ToothColor", item.ToothColor);
                    newTooth.Add(newToothColor);
                }

                if (!string.IsNullOrWhiteSpace(item.ReconstructionType))
                {
                    // The reconstruction type has its nested naming stripped again before it is
                    // written.
                    XElement newReconstructionType = new XElement("ReconstructionType", ExtractShortNameFromNestedWorktypesNaming(item.ReconstructionType));
                    newTooth.Add(newReconstructionType);
                }

                XElement newBool = new("IsConnectToMesialNeighbor",
                    item.IsConnectToMesialNeighbor ? "true" : "false");

                newTooth.Add(newBool);
                // A null implant type is written as "None" rather than left out.
                XElement newImpType = new XElement("ImplantType", item.ImplantType ?? "None");
                newTooth.Add(newImpType);

                // Only the MaterialAbutment and MaterialPostAndCore dynamics are copied, each as
                // an element named after the dynamic. The block runs only when Others is set.
                if (item.Others is not null)
                {
                    Dynamic columnMa = item.Dynamics.FirstOrDefault((Dynamic o) => o.Name.Equals("MaterialAbutment"));

                    if (columnMa is not null)
                    {
                        newTooth.Add(new XElement(columnMa.Name, columnMa.Value));
                    }

                    Dynamic columnMpc = item.Dynamics.FirstOrDefault((Dynamic o) => o.Name.Equals("MaterialPostAndCore"));

                    if (columnMpc is not null)
                    {
                        newTooth.Add(new XElement(columnMpc.Name, columnMpc.Value));
                    }
                }
            }
        }

        XElement fileList = ((XNode)doc).XPathSelectElement("/ConstuctionInfo/ConstructionFileList");
        XElement newFile = new XElement("ConstructionFile");
        fileList.Add(newFile);

        if (!string.IsNullOrWhiteSpace(material))
        {
            XElement newMaterial = new XElement("Material", material);
            newFile.Add(newMaterial);
        }

        // MaterialPostfix "Abutment" is written only for implant-based parts that also have a
        // material.
        if (!string.IsNullOrWhiteSpace(material) & isImplantBased)
        {
            XElement newMaterialPostfix = new XElement("MaterialPostfix", "Abutment");
            newFile.Add(newMaterialPostfix);
        }

        if (!string.IsNullOrWhiteSpace(parttype))
        {
            XElement newMaterialPostfix = new XElement("PartType", parttype);
            newFile.Add(newMaterialPostfix);
        }

        XElement newToothNumbers = new XElement("ToothNumbers");

        // ToothNumbers lists every given tooth, including those whose Tooth node already existed.
        foreach (XMLTooth item2 in teeth)
        {
            XElement newToothNumber = new XElement("int", $"{item2.ToothNumber}");
            newToothNumbers.Add(newToothNumber);
        }

        newFile.Add(newToothNumbers);
        XElement countNode = ((XNode)doc).XPathSelectElement("/ConstuctionInfo/ConstructionFileCount");

        if (countNode is not null)
        {
            // A null result from Conversions.AsInt counts as zero, so the element then reads 1. If
            // the count element is absent, nothing is counted.
            int newCount = Conversions.AsInt(countNode.Value).GetValueOrDefault() + 1;
            countNode.Value = $"{newCount}";
        }

        return newFile;
    }

    /// <summary>
    /// Removes a ConstructionFile node and the Tooth nodes that only it referenced, then lowers
    /// ConstructionFileCount by one. It returns true in every case.
    /// </summary>
    public static bool DeleteSocket(XDocument doc, XElement fileNode)
    {
        // The tooth numbers are copied into a list before anything is removed from the document.
        foreach (string toothNr in from x in fileNode.XPathSelectElements("ToothNumbers/int").ToList()
                                   select x.Value)
        {
            // A tooth still named by another ConstructionFile keeps its Tooth node; e.g. with
            // files A {11,12} and B {12}, deleting A removes Tooth 11 only.
            if (!ToothExistsInConstructionFileList(doc, toothNr, fileNode))
            {
                XElement? toRemove = ((XNode)doc).XPathSelectElement("/ConstuctionInfo/Teeth/Tooth[Number='" + toothNr + "']");

                if (toRemove is not null)
                {
                    toRemove.Remove();
                }
            }
        }

        // The file node is removed only after the tooth checks; ToothExistsInConstructionFileList
        // skips it by reference while it is still attached.
        fileNode.Remove();

        XElement countNode = ((XNode)doc).XPathSelectElement("/ConstuctionInfo/ConstructionFileCount");

        if (countNode is not null)
        {
            // A null result from Conversions.AsInt counts as zero before the decrement.
            int newCount = Conversions.AsInt(countNode.Value).GetValueOrDefault() - 1;
            countNode.Value = $"{newCount}";
        }

        return true;
    }

    /// <summary>
    /// Returns whether anything changed: false when PartType already equals partType; otherwise it
    /// creates the element if missing, sets it and returns true.
    /// </summary>
    public static bool UpdatePartType(XDocument doc, XElement fileNode, string partType)
    {
        XElement ptNode = ((XNode)fileNode).XPathSelectElement("PartType");

        if ((ptNode is not null) && (ptNode.Value == partType))
        {
            return false;
        }
        else
        {
            if (ptNode is null)
            {
                ptNode = new XElement("PartType");
                fileNode.Add(ptNode);
            }

            ptNode.Value = partType;
        }

        return true;
    }

    /// <summary>
    /// When Filename already matches, it returns false and writes nothing, so the hash is left as
    /// it was. Otherwise it sets Filename and FileHashSHA1, creating either element if missing, and
    /// returns true.
    /// </summary>
    public static bool UpdateFileName(XDocument doc, XElement fileNode, string fileName, string fileHash)
    {
        XElement fileNameNode = ((XNode)fileNode).XPathSelectElement("Filename");

        if ((fileNameNode is not null) && (fileNameNode.Value == fileName))
        {
            return false;
        }
        else
        {
            if (fileNameNode is null)
            {
                fileNameNode = new XElement("Filename");
                fileNode.Add(fileNameNode);
            }

            fileNameNode.Value = fileName;
        }

        XElement fileHashNode = ((XNode)fileNode).XPathSelectElement("FileHashSHA1");

        if (fileHashNode is null)
        {
            fileHashNode = new XElement("FileHashSHA1");
            fileNode.Add(fileHashNode);
        }

        fileHashNode.Value = fileHash;

        return true;
    }

    /// <summary>
    /// Creates ToothColor under the given tooth node when absent, then overwrites its value.
    /// </summary>
    public static void UpdateColorInfo(XDocument doc, XElement toothNode, string newColor)
    {
        XElement colorInfo = ((XNode)toothNode).XPathSelectElement("ToothColor");

        if (colorInfo is null)
        {
            colorInfo = new XElement("ToothColor");
            toothNode.Add(colorInfo);
        }

        colorInfo.Value = newColor;
    }

    /// <summary>
    /// Skips ignoreFileNode by reference comparison. The tooth number must equal the text of an int
    /// element exactly, so "011" would not match "11".
    /// </summary>
    private static bool ToothExistsInConstructionFileList(XDocument doc, string toothNr, XElement ignoreFileNode)
    {
        foreach (XElement file in ((XNode)doc).XPathSelectElements("/ConstuctionInfo/ConstructionFileList/ConstructionFile"))
        {
            if (file != ignoreFileNode)
            {
                if (file.XPathSelectElement("ToothNumbers/int[text()='" + toothNr + "']") is not null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first Tooth whose Number parses to toothNumber, or null if there is none. A
    /// missing or non-numeric Number is treated as -1.
    /// </summary>
    public static XElement FindToothFileNode(XDocument doc, int toothNumber)
    {
        XElement toothInfoNode = null;

        foreach (XElement tooth in ((XNode)doc).XPathSelectElements("/ConstuctionInfo/Teeth/Tooth"))
        {
            XElement numberNode = tooth.XPathSelectElement("Number");

            if (Conversions.AsInt(numberNode?.Value).GetValueOrDefault(-1) != toothNumber)
            {
                continue;
            }

            toothInfoNode = tooth;

            break;
        }

        return toothInfoNode;
    }

    /// <summary>
    /// Get the product name from the root node of the main .constr file
    /// </summary>
    /// <param name="doc">The XDocument of the main .constr file</param>
    public static string GetProductName(XDocument doc)
    {
        // Returns null when the document has no ProductName element under the root.
        XElement nameNode = ((XNode)doc).XPathSelectElement("/ConstuctionInfo/ProductName");

        return nameNode?.Value;
    }

    /// <summary>
    /// Determines whether the project was created by DraraLix Connect
    /// </summary>
    /// <param name="doc">The XDocument of the main .constr file</param>
    public static bool IsManagerCreated(XDocument doc)
    {
        string productName = GetProductName(doc);

        // A missing product name, or the bare program name without the " - " separator, gives
        // false.
        return productName?.StartsWith($"{PogramName_DraraLix_Connect} - ") ?? false;
    }
    /// <summary>
    /// Determines whether the project was created by DraraLix Connect
    /// </summary>
    public bool IsManagerCreated()
    {
        // Same test as the static overload, but on the deserialized ProductName rather than on an
        // XDocument.
        return ProductName?.StartsWith($"{PogramName_DraraLix_Connect} - ") ?? false;
    }

    #endregion
}

/// <summary>
/// Carries the construction info file's SHA-1 and SHA-256 digests as text in the Sha1 and Sha256
/// elements.
/// </summary>
[XmlRoot(ElementName = "ConstructionInfoFileHash")]
public class ConstructionInfoFileHash
{
    [XmlElement("Sha1")]
    public string Sha1 { get; set; }

    [XmlElement("Sha256")]
    public string Sha256 { get; set; }
}
