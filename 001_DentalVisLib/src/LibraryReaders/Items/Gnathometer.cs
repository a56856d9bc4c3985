using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>
    ///     A gnathometer library item with information for the upper and lower jaw.
    ///   </para>
    /// </summary>
    [XmlRoot("Teethmaster")]
    public class Gnathometer : BaseItem
    {
        #region Methods

        /// <inheritdoc />
        public override InformationJaw U()
        {
            // Gnathometers use the plain jaw type with no extra fields.
            return InformationUpperJaw;
        }

        /// <inheritdoc />
        public override InformationJaw L()
        {
            return InformationLowerJaw;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Deserialized through the base type, so only the occlusion matrix is read.
        /// </summary>
        [XmlElement("InformationUpperJaw")]
        public InformationJaw InformationUpperJaw { get; set; }

        [XmlElement("InformationLowerJaw")]
        public InformationJaw InformationLowerJaw { get; set; }

        #endregion
    }
}
