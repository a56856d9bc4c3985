using System.Xml.Serialization;

namespace Dental.Utils.Library.Exocad
{
    /// <summary>
    /// Config, DongleTypes and Modules are all optional, and any that are absent stay null.
    /// </summary>
    [XmlRoot("Library")]
    public class ExocadLibrary : LibraryBase
    {
        /// <summary>
        /// Holds the information needed for setting up Config.
        /// </summary>
        [XmlElement(ElementName = "Config")] 
        public Config? Config { get; set; }
        
        /// <summary>
        /// Contains the List of all known types of Exocad dongles.
        /// </summary>
        [XmlArray(ElementName = "DongleTypes")]
        [XmlArrayItem(ElementName = "Type", Type = typeof(DongleType))]
        public List<DongleType>? DongleTypes { get; set; }

        /// <summary>
        /// Contains the List of all known Exocad modules.
        /// </summary>
        [XmlArray(ElementName = "ModuleList")]
        [XmlArrayItem(ElementName = "Module", Type = typeof(Module))]
        public List<Module>? Modules { get; set; }
    }

    /// <summary>
    /// Class holding the information needed for setting up Config.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Contains the temporary path for a Settings.xml file.
        /// The information of the loaded file will be written to a Settings.xml of Exocad Versions >= 3.0, or to DstConfig.xml of Version < 3.0
        /// </summary>
        [XmlElement(ElementName = "SettingsXml")]
        public string? SettingsXml { get; set; }
        
        /// <summary>
        /// Contains the temporary path for a WorkPrameters.xml file.
        /// The information of the loaded file will be written to a WorkParameters.xml of Exocad Versions >= 3.0, or to WorkParamsConfig.xml of Version < 3.0
        /// </summary>
        [XmlElement(ElementName = "WorkParamsXml")]
        public string? WorkParamsXml { get; set; }
    }

    /// <summary>
    /// Class representing a Type of Exocad Dongle.
    /// Containing only attributes, no elements.
    /// </summary>
    public class DongleType
    {
        /// <summary>
        /// Contains the Id of the Dongle Type
        /// </summary>
        [XmlAttribute(AttributeName = "ID")] 
        public int ID { get; set; }
        
        /// <summary>
        /// Contains the Name of the Dongle Type
        /// </summary>
        [XmlAttribute(AttributeName = "Application")] 
        public string? Application { get; set; }
        
        /// <summary>
        /// Contains the Color of the Dongle Type
        /// </summary>
        [XmlAttribute(AttributeName = "Color")] 
        public string? Color { get; set; }
    }

    /// <summary>
    /// A Class representing an Exocad module.
    /// </summary>
    public class Module
    {
        /// <summary>
        /// Contains the Id of the module.
        /// </summary>
        [XmlAttribute(AttributeName = "ID")]
        public int ModuleID { get; set; }
        
        /// <summary>
        /// Contains a list of Titles of the Module, registered to Brands.
        /// </summary>
        [XmlElement(ElementName = "Title")]
        public List<BrandTitle> Titles { get; set; }
        
        
        /// <summary>
        /// Gets the title of the module for a given brand.
        /// If either a title for a brand is registered or a general title for all brands.
        /// </summary>
        /// <param name="brandID">The Brand to search for</param>
        /// <returns>The title specified for the given Brand</returns>
        public string GetBrandTitle(Guid brandID)
        {
            // An exact brand match comes first. Failing that, the entry with Guid.Empty acts as
            // the title for all brands, and with neither the result is empty. Titles must not be
            // null; a module without Title elements deserialises to an empty list.
            var title = Titles.FirstOrDefault(t => t.BrandID == brandID)?.Title;
            if (title is null)
            {
                title = Titles.FirstOrDefault(t => t.BrandID == Guid.Empty)?.Title;
            }

            return title ?? string.Empty;
        }
    }

    /// <summary>
    /// Class representing a Title that is registered to a specific brand that can be specified by BrandID.
    /// </summary>
    public class BrandTitle
    {
        /// <summary>
        /// Holds the BrandID to which the Title should be assigned
        /// </summary>
        [XmlAttribute(AttributeName = "BrandID")]
        public Guid BrandID { get; set; }
        
        /// <summary>
        /// Holds the title that should be assigned to the given BrandID
        /// </summary>
        [XmlText]
        public string Title { get; set; }
    }
}
