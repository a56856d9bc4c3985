/*
 * Maps one tooth record of a construction-info XML file for XmlSerializer: material names, implant
 * details, margin polylines, axes, transform matrices, file names with their hashes, and
 * prosthetic-base geometry. Most members are auto-properties that stay null until set, and
 * XmlSerializer leaves null members out, so only the parts a tooth actually has are written. A few
 * members change what gets written: Material and ImplantMaterial are XmlIgnore, ImplantType
 * carries a default value, and MaterialAbutment has a ShouldSerialize method. MatchFile links a
 * record to a scan file by a case-insensitive name comparison, and TypedContent pairs a string
 * with a type attribute.
 */
using Dental.Utils.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo
{
    public class XMLTooth : ToothBase, ITooth
    {
        public XMLTooth()
        {
            // Parameters starts as an empty list, so a ParametersUsed element is always written;
            // every other list stays null and is omitted until assigned.
            Parameters = new List<Parameter>();
        }

        /// <summary>
        /// XmlIgnore keeps Material and ImplantMaterial in memory only; they are neither written
        /// nor read back.
        /// </summary>
        [XmlIgnore]
        public string Material { get; set; }

        [XmlIgnore]
        public string ImplantMaterial { get; set; }

        [XmlArray(ElementName = "ParametersUsed")]
        [XmlArrayItem(ElementName = "Parameter", Type = typeof(Parameter))]
        public List<Parameter> Parameters
        {
            get;
            set;
        }
        /// <summary>
        /// With DefaultValue("None"), XmlSerializer skips the element when the value equals "None".
        /// On reading, a missing element leaves the property as it was, which is null for a new
        /// object, not "None".
        /// </summary>
        [XmlElement(ElementName = "ImplantType")]
        [DefaultValue("None")]
        public string ImplantType
        {
            get;
            set;
        }

        [XmlElement(ElementName = "MaterialAbutment")]
        public string MaterialAbutment { get; set; }

        [XmlElement(ElementName = "MaterialPostAndCore")]
        public string MaterialPostAndCore { get; set; }

        /// <summary>
        /// XmlSerializer uses this ShouldSerialize method for MaterialAbutment and drops the
        /// element when the value is null, empty or whitespace. MaterialPostAndCore has no such
        /// method, so an empty string there is still written as an empty element.
        /// </summary>
        public bool ShouldSerializeMaterialAbutment()
        {
            return !string.IsNullOrWhiteSpace(MaterialAbutment);
        }

        /// <summary>
        /// Bool and float members like this one always appear in the output, as false or 0 when
        /// unset.
        /// </summary>
        [XmlElement(ElementName = "CutbackPerformed")]
        public bool CutbackPerformed { get; set; }

        [XmlElement(ElementName = "IsConnectToMesialNeighbor")]
        public bool IsConnectToMesialNeighbor { get; set; }

        /// <summary>
        /// Margin polylines are lists of XMLVector3 points, each written as a Vec3 element inside
        /// the named wrapper.
        /// </summary>
        [XmlArray("Margin")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
        public List<XMLVector3> Margin
        {
            get;
            set;
        }


        [XmlArray("MarginOverpress")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
        public List<XMLVector3> MarginOverpress
        {
            get;
            set;
        }

        [XmlArray("MarginEmergenceProfile")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
        public List<XMLVector3> MarginEmergenceProfile { get; set; }

        #region Implant Specific
        [XmlArray("MarginImplantGeometry")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
        public List<XMLVector3> MarginImplantGeometry { get; set; }

        [XmlArray("MarginScrewOnImplantGeometry")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
        public List<XMLVector3> MarginScrewOnImplantGeometry { get; set; }

        [XmlArray("MarginScrewOnTop")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
        public List<XMLVector3> MarginScrewOnTop { get; set; }
        #endregion

        [XmlElement(ElementName = "Axis")]
        public Axis ToothAxis
        {
            get;
            set;
        }

        [XmlElement(ElementName = "AxisMesial")]
        public Axis ToothAxisMesial { get; set; }

        [XmlElement(ElementName = "AxisBuccal")]
        public Axis ToothAxisBuccal { get; set; }

        [XmlElement(ElementName = "ToothModelFilename")]
        public string ToothModelFilename
        {
            get;
            set;
        }

        /// <summary>
        /// Hashes are stored exactly as given; nothing in this class computes them or checks them
        /// against the named files.
        /// </summary>
        [XmlElement(ElementName = "ToothModelFilenameHashSHA")]
        public string ToothModelFilenameHashSHA
        {
            get;
            set;
        }

        [XmlElement(ElementName = "ToothModelMatrix")]
        public XMLMatrix ToothModelMatrix
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Center")]
        public Axis Center
        {
            get;
            set;
        }

        [XmlElement(ElementName = "ZRotationMatrix")]
        public XMLMatrix ZRotationMatrix
        {
            get;
            set;
        }

        [XmlElement(ElementName = "ToothColor")]
        public string ToothColor
        {
            get;
            set;
        }

        [XmlElement(ElementName = "ToothScanFileName")]
        public string ToothScanFileName
        {
            get;
            set;
        }

        #region ProstheticBase

        [XmlElement(ElementName = "AxisProstheticBasePocket")]
        public Axis AxisProstheticBasePocket { get; set; }

        [XmlElement(ElementName = "AxisProstheticBase")]
        public Axis AxisProstheticBase { get; set; }

        /// <summary>
        /// These prosthetic margins use Axis for their Vec3 items, so each point is written with x,
        /// y and z child elements.
        /// </summary>
        [XmlArray(ElementName = "ProstheticBasePocketMargin")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(Axis))]
        public List<Axis> ProstheticBasePocketMargin { get; set; }

        [XmlArray(ElementName = "ProstheticBaseMargin")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(Axis))]
        public List<Axis> ProstheticBaseMargin { get; set; }

        [XmlArray(ElementName = "ProstheticAlveolarMargin")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(Axis))]
        public List<Axis> ProstheticAlveolarMargin { get; set; }

        [XmlArray(ElementName = "ProstheticCoverMargin")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(Axis))]
        public List<Axis> ProstheticCoverMargin { get; set; }

        [XmlArray(ElementName = "ProstheticToothBottomMargin")]
        [XmlArrayItem(ElementName = "Vec3", Type = typeof(Axis))]
        public List<Axis> ProstheticToothBottomMargin { get; set; }

        [XmlElement(ElementName = "ProstheticToothBlankHolderAlignmentMatrix")]
        public XMLMatrix ProstheticToothBlankHolderAlignmentMatrix { get; set; }

        [XmlElement(ElementName = "ProstheticToothSetIdentifier")]
        public string ProstheticToothSetIdentifier { get; set; }

        [XmlElement(ElementName = "ProstheticToothModelFilename")]
        public string ProstheticToothModelFilename { get; set; }

        [XmlElement(ElementName = "ProstheticToothModelFileHashSHA")]
        public string ProstheticToothModelFileHashSHA { get; set; }

        [XmlElement(ElementName = "ProstheticToothSetVersion")]
        public float ProstheticToothSetVersion { get; set; }

        [XmlElement(ElementName = "ProstheticToothHasBasalAdaptions")]
        public bool ProstheticToothHasBasalAdaptions { get; set; }

        [XmlElement(ElementName = "ProstheticToothRequireMachining")]
        public bool ProstheticToothRequireMachining { get; set; }

        [XmlElement(ElementName = "FilenameImplantGeometry")]
        public string FilenameImplantGeometry { get; set; }



        #endregion
        /// <summary>
        /// SituScan and PreparationType are written as elements whose text is Content and whose
        /// type attribute is Type.
        /// </summary>
        [XmlElement(ElementName = "SituScan")]
        public TypedContent SituScan { get; set; }

        [XmlElement(ElementName = "PreparationType")]
        public TypedContent PreparationType { get; set; }

        [XmlElement(ElementName = "ImplantLibraryEntryDescriptor")]
        public string ImplantLibraryEntryDescriptor { get; set; }

        [XmlElement(ElementName = "ImplantGeometryFileHashSHA")]
        public string ImplantGeometryFileHashSHA { get; set; }

        public bool MatchFile(string fIn)
        {
            // A null on either side is treated as empty, and the comparison is ordinal and
            // case-insensitive. Example: a ToothScanFileName of "Upper.STL" matches "upper.stl",
            // and a null name matches null or "".
            return (ToothScanFileName ?? string.Empty).Equals(fIn ?? string.Empty,
                System.StringComparison.OrdinalIgnoreCase);
        }
    }

    public class TypedContent
    {
        public TypedContent() { }

        public TypedContent(string content, string type)
        {
            Content = content;
            Type = type;
        }

        /// <summary>
        /// Type becomes an attribute and Content becomes the element's text; a null Type omits the
        /// attribute.
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }
        [XmlText]
        public string Content { get; set; }
    }
}
