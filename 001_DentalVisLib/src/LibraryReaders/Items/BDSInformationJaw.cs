/*
 * XML-serialized jaw information that adds size, bow width, tooth count, vendor identifiers, blank
 * dimensions and a second matrix to the occlusion matrix inherited from InformationJaw.
 */
using Dental.Utils.XMLUtils;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
  public class BDSInformationJaw : InformationJaw
  {
    #region Properties

    [XmlElement("Size")]
    public string Size { get; set; }

    [XmlElement("BowWide")]
    public string BowWide { get; set; }

    [XmlElement("Teeth")]
    public int Teeth { get; set; }

    [XmlElement("VendorID")]
    public string VendorID { get; set; }

    [XmlElement("ConfigurableVendorID")]
    public string ConfigurableVendorID { get; set; }


    [XmlElement("BlankHeight")]
    public float BlankHeight { get; set; }

    [XmlElement("BlankWidth")]
    public float BlankWidth { get; set; }

    [XmlElement("BlankLength")]
    public float BlankLength { get; set; }

    [XmlElement("BlankDiameter")]
    public float BlankDiameter { get; set; }

    /// <summary>
    /// Read from its own MatrixToLoads element. Unlike the inherited occlusion matrix, no
    /// constructor sets it, so it stays null when the element is absent.
    /// </summary>
    [XmlElement("MatrixToLoads")]
    public XMLMatrix MatrixToLoads { get; set; }

    #endregion
  }
}
