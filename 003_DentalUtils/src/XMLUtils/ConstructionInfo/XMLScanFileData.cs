/*
 * Records one scan file as XML elements: its name, hash, loader, transformation matrix, part type
 * and the tooth numbers it belongs to, each tooth number written as an int item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

public class XMLScanFileData
{
    #region public properties

    [XmlElement(ElementName = "FileName")]
    public string FileName { get; set; }

    [XmlElement(ElementName = "FileHash")]
    public string FileHash { get; set; }

    [XmlElement(ElementName = "LoadedBy")]
    public string LoadedBy { get; set; }

    [XmlElement(ElementName = "TransformationMatrix")]
    public XMLMatrix TransformationMatrix { get; set; }

    [XmlElement(ElementName = "PartType")]
    public string PartType { get; set; }

    [XmlArray(ElementName = "ToothNumbers")]
    [XmlArrayItem(ElementName = "int", Type = typeof(int))]
    public List<int> ToothNumbers { get; set; }

    #endregion

    /// <summary>
    /// Compares names case-insensitively with ordinal rules, treating null on either side as empty;
    /// so two nulls match, and "Scan.STL" matches "scan.stl".
    /// </summary>
    public bool MatchFile(string fIn)
    {
        var name = FileName ?? string.Empty;
        var other = fIn ?? string.Empty;

        return name.Equals(other, StringComparison.OrdinalIgnoreCase);
    }
}
