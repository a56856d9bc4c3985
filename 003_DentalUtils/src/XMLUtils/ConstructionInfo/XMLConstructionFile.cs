using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

/// <summary>
/// One constructed file of the construction info: its name, hash, part, material, the teeth it
/// covers, its rotation and the flags of the base it stands on.
/// </summary>
public class XMLConstructionFile
{
    [XmlElement(ElementName = "Filename")]
    public string Filename { get; set; }

    [XmlElement(ElementName = "FileHashSHA1")]
    public string FileHashSHA1 { get; set; }

    [XmlElement(ElementName = "PartType")]
    public string PartType { get; set; }

    [XmlElement(ElementName = "PartName")]
    public string PartName { get; set; }

    [XmlElement(ElementName = "Material")]
    public string Material { get; set; }

    [XmlElement(ElementName = "MaterialName")]
    public string MaterialName { get; set; }

    [XmlElement(ElementName = "MaterialColor")]
    public string MaterialColor { get; set; }

    [XmlElement(ElementName = "MaterialPostfix")]
    public string MaterialPostfix { get; set; }

    [XmlArray(ElementName = "ToothNumbers")]
    [XmlArrayItem(ElementName = "int", Type = typeof(int))]
    public List<int> ToothNumbers { get; set; }

    [XmlArray(ElementName = "ThimbleToothNumbers")]
    [XmlArrayItem(ElementName = "int", Type = typeof(int))]
    public List<int> ThimbleToothNumbers { get; set; }

    [XmlElement(ElementName = "IsThimbleSubstructureDesign")]
    public bool IsThimbleSubstructureDesign { get; set; }

    [XmlElement(ElementName = "SaveTime")]
    public string SaveTime { get; set; }

    [XmlElement(ElementName = "ZRotationMatrix")]
    public XMLMatrix ZRotationMatrix { get; set; }

    [XmlElement(ElementName = "ExportInformation")]
    public string ExportInformation { get; set; }

    /// <summary>Null when the file has no height; then no element is written.</summary>
    [XmlElement(ElementName = "Height")]
    public float? Height { get; set; }

    [XmlElement(ElementName = "ProstheticBaseIsUnderBridge")]
    public bool ProstheticBaseIsUnderBridge { get; set; }

    [XmlElement(ElementName = "IsOnAdaptedProstheticBase")]
    public bool IsOnAdaptedProstheticBase { get; set; }

    [XmlElement(ElementName = "IsBDLoad")]
    public bool IsBDLoad { get; set; }

    [XmlElement(ElementName = "IsBDLoadXP")]
    public bool IsBDLoadXP { get; set; }

    [XmlElement(ElementName = "IsGenericBlank")]
    public bool IsGenericBlank { get; set; }

    [XmlElement(ElementName = "IsNotMilled")]
    public bool IsNotMilled { get; set; }

    /// <summary>
    /// Compares the file name ignoring case; null on either side counts as empty.
    /// </summary>
    public bool MatchFile(string fIn)
    {
        return (Filename ?? string.Empty).Equals(fIn ?? string.Empty, StringComparison.OrdinalIgnoreCase);
    }
}
