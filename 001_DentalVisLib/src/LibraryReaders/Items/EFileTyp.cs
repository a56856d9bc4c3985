/*
 * Library item file kinds, each mapped by XmlEnum to the lowercase text used in XML serialization.
 */
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items;

public enum EFileTyp {
    [XmlEnum("null")]
    NULL,

    [XmlEnum("teethmaster")]
    Teethmaster,

    [XmlEnum("gingiva")]
    Gingiva,

    [XmlEnum("occlusal")]
    Occlusal,

    [XmlEnum("gingivaload")]
    GingivaLoad,

    [XmlEnum("shell")]
    Shell,

    [XmlEnum("load")]
    Load,

    [XmlEnum("configurablegingivaload")]
    ConfigurableGingivaLoad,
}
