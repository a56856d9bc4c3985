using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

/// <summary>
/// A file sent along with the construction info, with its SHA-1 and SHA-256 hashes.
/// </summary>
public class XMLAdditionalFile
{
    [XmlElement(ElementName = "FileName")]
    public string FileName { get; set; }

    [XmlElement(ElementName = "FileHashSHA1")]
    public string FileHashSHA1 { get; set; }

    [XmlElement(ElementName = "FileHashSHA256")]
    public string FileHashSHA256 { get; set; }
}
