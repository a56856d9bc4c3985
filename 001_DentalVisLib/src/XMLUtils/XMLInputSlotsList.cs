/*
 * Root VMSlots element; each VMSlot child is read as an XMLVMInputSlots entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    [XmlRoot("VMSlots")]
    public class XMLInputSlotsList
    {
        [XmlElement("VMSlot")]
        public List<XMLVMInputSlots> ListOfVMSlots { get; set; }
    }
}
