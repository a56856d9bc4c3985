using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>
    ///     The <see cref="AxisAsymmetric" /> class reads the data that are needed to position a tooth
    ///     in accordance with the rules of the axis orientation of the respective teethmaster.
    ///   </para>
    /// </summary>
    [XmlRoot("AxisAsymmetric")]
    public class AxisAsymmetric
    {
        #region Methods

        /// <summary>
        /// Packs X, Y and Z as 4-byte ints in machine byte order, 12 bytes in all; X=1 gives 01 00
        /// 00 00 first on little-endian hardware.
        /// </summary>
        public byte[] ToArray()
        {
            var bytes = new List<byte>();
            bytes.AddRange(System.BitConverter.GetBytes(X));
            bytes.AddRange(System.BitConverter.GetBytes(Y));
            bytes.AddRange(System.BitConverter.GetBytes(Z));
            return bytes.ToArray();
        }

        #endregion

        #region Properties

        [XmlElement("x")]
        public int X { get; set; }

        [XmlElement("y")]
        public int Y { get; set; }

        [XmlElement("z")]
        public int Z { get; set; }

        #endregion
    }
}
