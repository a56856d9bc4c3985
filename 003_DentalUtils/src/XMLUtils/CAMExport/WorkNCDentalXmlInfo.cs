/*
 * Describes the layout of a project XML file for XmlSerializer. A Project root holds a name, a
 * batch number, a machine with its clamping system, a blank with its type and reference, and a
 * Models list whose entries each name a CAD file and its CAM files. Every value is a string, blank
 * dimensions included, so number formatting is left to whoever fills the objects. Constructors
 * pre-create the nested Machine, ClampingSystem, Blank, BlankType, BlankReference and each model's
 * CAMFiles list, so these can be filled without null checks. Models is not created, and
 * XmlSerializer omits null elements, so a default Project has no Models element until one is
 * assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.CAMExport
{
    /// <summary>
    /// Root that represents the project XML file.
    /// </summary>
    [XmlRoot("Project")]
    public class WorkNCDentalXmlInfo
    {
        public WorkNCDentalXmlInfo()
        {
            Machine = new XMLMachine();
            Blank = new XMLBlank();
        }

        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("BatchNumber")]
        public string BatchNumber { get; set; }
        [XmlElement("Machine")]
        public XMLMachine Machine { get; set; }
        [XmlElement("Blank")]
        public XMLBlank Blank { get; set; }
        [XmlElement("Models")]
        public XMLModels Models { get; set; }
    }

    /// <summary>
    /// Models represent information about each model plus the referncies to the cam file
    /// that was calclauted by exocad
    /// </summary>
    [XmlType("Models")]
    public class XMLModels
    {
        public XMLModels() { }

        public XMLModels(string preservePositioning, List<XMLModel> modelList = null)
        {
            PreservePositioning = preservePositioning;
            // XmlElement on ModelsList writes each model as a Model element directly under Models,
            // with no extra wrapper. A null modelList, which is the default, or an empty one
            // writes no Model element.
            ModelsList = modelList;
        }

        /// <summary>
        /// Written as an attribute of Models; a null value omits the attribute.
        /// </summary>
        [XmlAttribute("preserve-model-positionings")]
        public string PreservePositioning { get; set; }

        /// <summary>
        /// Children of Model node
        /// </summary>
        [XmlElement("Model")]
        public List<XMLModel> ModelsList { get; set; }
    }

    /// <summary>
    /// Represents the Machine node
    /// </summary>
    public class XMLMachine
    {
        public XMLMachine()
        {
            // Pre-created so callers can set ClampingSystem.Name and BlankPosition straight after
            // construction.
            ClampingSystem = new XMLClampingSystem();
        }

        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("WorkshopMachineName")]
        public string WorkshopMachineName { get; set; }
        [XmlElement("ClampingSystem")]
        public XMLClampingSystem ClampingSystem { get; set; }
    }

    /// <summary>
    /// Representes the ClampingSystem node inside Machine
    /// </summary>
    public class XMLClampingSystem
    {
        public XMLClampingSystem() { }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("BlankPosition")]
        public string BlankPosition { get; set; }
    }

    /// <summary>
    /// Represents the Blank node
    /// </summary>
    public class XMLBlank
    {
        public XMLBlank()
        {
            // Both children are created up front, so a new blank writes BlankType and
            // BlankReference elements even when all their values are null.
            BlankType = new XMLWNCBlankType();
            BlankReference = new XMLBlankReference();
        }

        [XmlElement("BlankType")]
        public XMLWNCBlankType BlankType { get; set; }

        [XmlElement("BlankReference")]
        public XMLBlankReference BlankReference { get; set; }
    }

    /// <summary>
    /// Represntes the BlankType node inside Blank
    /// </summary>
    public class XMLWNCBlankType
    {
        public XMLWNCBlankType() { }

        /// <summary>
        /// Dimensions are string attributes on BlankType, and any left null is omitted from the
        /// element.
        /// </summary>
        [XmlAttribute(AttributeName = "height")]
        public string Height { get; set; }

        [XmlAttribute(AttributeName = "length")]
        public string Length { get; set; }

        [XmlAttribute(AttributeName = "width")]
        public string Width { get; set; }

        [XmlAttribute(AttributeName = "diameter")]
        public string Diameter { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Type")]
        public string Type { get; set; }

        [XmlElement("Material")]
        public string Material { get; set; }

        [XmlElement("ColorRef")]
        public string ColorRef { get; set; }

        [XmlElement("TranslucencyRef")]
        public string TranslucencyRef { get; set; }

        [XmlElement("NumberOfLayers")]
        public string NumberOfLayers { get; set; }
    }

    /// <summary>
    /// Represents the BlankReference node inside Blank
    /// </summary>
    public class XMLBlankReference
    {
        public XMLBlankReference() { }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("SerialNumber")]
        public string SerialNumber { get; set; }

        [XmlElement("ExpansionFactor")]
        public string ExpansionFactor { get; set; }
    }

    /// <summary>
    /// Represents the Model node
    /// </summary>
    public class XMLModel
    {
        public XMLModel()
        {
            // Created empty so CAMFile entries can be added directly. CAMFiles uses XmlArray, so
            // unlike Models it gets a CAMFiles wrapper holding CAMFile items, and an empty list
            // still writes the empty wrapper.
            CAMFiles = new List<XMLCAMFile>();
        }

        [XmlElement("CADFileName")]
        public string CADFileName { get; set; }

        [XmlElement("Type")]
        public string Type { get; set; }

        [XmlElement("Customer")]
        public string Customer { get; set; }

        [XmlElement("CustomTag")]
        public string CustomTag { get; set; }

        [XmlElement("Brivaza_OpenCap")]
        public string Brivaza_OpenCap { get; set; }

        /// <summary>
        /// Represents the CAMFiles property in model
        /// </summary>
        [XmlArray("CAMFiles")]
        [XmlArrayItem("CAMFile")]
        public List<XMLCAMFile> CAMFiles { get; set; }
    }

    /// <summary>
    /// Represents the CAMFilenode under Model
    /// </summary>
    public class XMLCAMFile
    {
        public XMLCAMFile() { }

        [XmlElement("CAMFileName")]
        public string CAMFileName { get; set; }
    }
}
