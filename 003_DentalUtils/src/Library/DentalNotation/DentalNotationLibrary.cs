using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.DentalNotation
{
    /// <summary>
    /// Unlike the other libraries, each entry here loads a deserialised translation table rather
    /// than text.
    /// </summary>
    [XmlRoot("Library")]
    public class DentalNotationLibrary : LibraryBase
    {

        /// <summary>
        /// Gets or sets the list of known dental notation instances
        /// </summary>
        [XmlArray(ElementName = "DentalNotationsList")]
        [XmlArrayItem(ElementName = "DentalNotation", Type = typeof(DentalNotation))]
        public List<DentalNotation>? DentalNotations { get; set; }

        /// <inheritdoc />
        public override async Task Load()
        {
            // DentalNotations must not be null here. A notation without a table, or whose table
            // file is missing, keeps Translations null even though the property is not marked
            // nullable.
            foreach (DentalNotation dn in DentalNotations!)
            {
                if (!String.IsNullOrEmpty(dn.TranslationTable))
                {
                    var file = await PathFolder.GetFileAsync(dn.TranslationTable);
                    if (file != null) dn.Translations = await DataStorage.DeserializeXMLData<DentalNotationTranslations>(file);
                }
            }
        }
    }

    /// <summary>
    /// Translations is filled only by Load and is never read from the catalogue XML.
    /// </summary>
    public class DentalNotation
    {
        /// <summary>
        /// The information displayed to the user.
        /// </summary>
        [XmlElement(ElementName = "DisplayInformation")] 
        public string? DisplayInformation { get; set; }

        /// <summary>
        /// The file containing the translation of the DentalNotation.
        /// </summary>
        [XmlElement(ElementName = "TranslationTable")]
        public string? TranslationTable { get; set; }

        [XmlIgnore] 
        public DentalNotationTranslations Translations { get; set; }
    }
    

    /// <summary>
    /// Root of the separate file named by TranslationTable.
    /// </summary>
    [XmlRoot("DentalNotationTranslation")]
    public class DentalNotationTranslations    
    {
        /// <summary>
        /// The notation of the translation.
        /// </summary>
        [XmlElement(ElementName = "DentalNotation")]
        public string? DentalNotation { get; set; }

        /// <summary>
        /// Determines wether to use a custom border for DentalNotations instead.
        /// </summary>
        [XmlElement(ElementName = "UseBorder")]
        public bool UseBorder { get; set; }

        /// <summary>
        /// Holds the list of Translations of same DentalNotation
        /// </summary>
        [XmlArray(ElementName = "Translations")]
        [XmlArrayItem(ElementName = "Translation", Type = typeof(DentalNotationTranslation))]
        public List<DentalNotationTranslation>? Translations { get; set; }
    }

    /// <summary>
    /// Key is an integer attribute, so a non-numeric key makes deserialisation fail.
    /// </summary>
    public class DentalNotationTranslation
    {
        /// <summary>
        /// Contains the key of the Translation.
        /// </summary>
        [XmlAttribute(AttributeName = "Key")]
        public int Key { get; set; }
        /// <summary>
        /// Contains the value of the Translation, used for display inside images.
        /// </summary>
        [XmlAttribute(AttributeName = "Value")]

        public string? Value { get; set; }
    }
}
