using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>
    ///     The <see cref="Point" /> class reads the data that are needed to position a tooth
    ///     in accordance with the rules of the point orientation of the respective teethmaster.
    ///   </para>
    /// </summary>
    [XmlRoot("Point")]
    public class Point
    {
        #region Methods

        /// <summary>
        ///   Create a float array with the x, y and z values
        /// </summary>
        /// <returns></returns>
        public float[] ToArray()
        {
            // Order is X, Y, Z.
            return new[] { X, Y, Z };
        }

        #endregion

        #region Properties

        [XmlElement("x")]
        public float X { get; set; }

        [XmlElement("y")]
        public float Y { get; set; }

        [XmlElement("z")]
        public float Z { get; set; }

        #endregion
    }
}
