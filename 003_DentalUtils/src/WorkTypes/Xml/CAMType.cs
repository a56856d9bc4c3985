using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// This Class represents a CAMType. It could probably be replaced with one of the generic
    /// mappings classes.
    /// </summary>
    public class CAMType
    {
        [XmlElement(ElementName = "Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "ShortName")]
        public string ShortName { get; set; }

        /// <summary>
        /// Looked up in resources by ShortName on every read.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Resources.GetString(ShortName);
            }
        }

        public CAMType()
        {
        }
    }
}
