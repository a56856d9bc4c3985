/*
 * Custom tray item read from a Teethmaster root element. Its upper and lower jaw information uses
 * CUTInformationJaw, which adds label position and extents, stored as strings, to the inherited
 * occlusion matrix.
 */
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>
    ///     A custom tray library item with label information for the upper and lower jaw.
    ///   </para>
    /// </summary>
    [XmlRoot("Teethmaster")]
    public class CustomTray : BaseItem
    {
        #region Methods

        /// <inheritdoc />
        public override InformationJaw U()
        {
            // U and L hand out the typed properties as the base InformationJaw, so callers going
            // through BaseItem see only the common data.
            return InformationUpperJaw;
        }

        /// <inheritdoc />
        public override InformationJaw L()
        {
            return InformationLowerJaw;
        }

        #endregion

        #region Properties

        [XmlElement("InformationUpperJaw")]
        public CUTInformationJaw InformationUpperJaw { get; set; }

        [XmlElement("InformationLowerJaw")]
        public CUTInformationJaw InformationLowerJaw { get; set; }

        #endregion
    }

    public class CUTInformationJaw : InformationJaw
    {
        #region Properties

        /// <summary>
        /// With IsNullable set to false, a null value makes the serializer omit the element instead
        /// of writing an xsi:nil element.
        /// </summary>
        [XmlElement("LabelPosition", IsNullable = false)]
        public string LabelPosition { get; set; }

        [XmlElement("LabelXExtent", IsNullable = false)]
        public string LabelXExtent { get; set; }

        [XmlElement("LabelYExtent", IsNullable = false)]
        public string LabelYExtent { get; set; }

        #endregion
    }
}
