/// <summary>
/// This namespace will be discontinued
/// </summary>

namespace Dental.Utils.WorkTypes.Xml
{
    using System;
    using System.Xml.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// Plain data holder for one material property; the Mandatory and RequiredForUplift setters are
    /// internal, so only code in this assembly can change them.
    /// </summary>
    public class MaterialProperty
    {
        /// <summary>
        /// Has no XmlElement attribute, so XML serialization uses the property name as the element
        /// name.
        /// </summary>
        public Guid Id { get; set; }

        [XmlElement("ShortName")] public string ShortName { get; set; }

        [XmlElement("Mandatory")] public bool Mandatory { get; internal set; }

        [XmlElement("RequiredForUplift")] public bool RequiredForUplift { get; internal set; }
    }
}
