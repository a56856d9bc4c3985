using System.Xml.Serialization;

namespace Utils.Logic.BrandManagement
{
    /// <summary>
    /// Maps one work type family name to the machine type used for it by default, read from XML
    /// attributes.
    /// </summary>
    public class XMLMachineTypeMapping
    {
        /// <summary>
        /// The work type for which the default machine needs to be mapped
        /// </summary>
        [XmlAttribute("worktypeFamilyName")]
        public string WorktypeFamilyName { get; set; }

        /// <summary>
        /// The machine to which the worktype from above should be mapped
        /// </summary>
        [XmlAttribute("defaultMachineType")]
        public string DefaultMachineType { get; set; }
    }
}
