/*
 * XML entry linking a tool id to a list of Match elements, which sit inside a Matches wrapper.
 */
using Dental.Utils;
using Dental.Utils.Core;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    [XmlRoot("VMInputSlots")]
    public class XMLVMInputSlots
    {
        public XMLVMInputSlots()
        {
            Id = "Null";
            Matches = new List<XMLMatch>();
        }

        [XmlElement("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Converts Id to ETools; when AsEnum gives no value, GetValueOrDefault returns
        /// default(ETools).
        /// </summary>
        public ETools ID => Id.AsEnum<ETools>().GetValueOrDefault();

        [XmlArray("Matches")]
        [XmlArrayItem(ElementName = "Match")]
        public List<XMLMatch> Matches { get; set; }
    }
}
