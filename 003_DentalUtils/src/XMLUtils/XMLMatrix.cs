using System.Numerics;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils
{
    /// <summary>
    /// A 4x4 matrix written as one element per entry, _rc for row r and column c (e.g. &lt;_03&gt;).
    /// The entries are in the order of System.Numerics.Matrix4x4: _00 is M11, _03 is M14, _30 is M41.
    /// Renaming a property changes the XML.
    /// </summary>
    public class XMLMatrix
    {
        public XMLMatrix()
        {
        }

        public XMLMatrix(Matrix4x4 m)
        {
            Matrix = m;
        }

        /// <summary>The 16 entries row by row; the array must hold at least 16 values.</summary>
        public XMLMatrix(float[] m)
            : this(new Matrix4x4(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                                 m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]))
        {
        }

        public float _00 { get; set; }
        public float _01 { get; set; }
        public float _02 { get; set; }
        public float _03 { get; set; }
        public float _10 { get; set; }
        public float _11 { get; set; }
        public float _12 { get; set; }
        public float _13 { get; set; }
        public float _20 { get; set; }
        public float _21 { get; set; }
        public float _22 { get; set; }
        public float _23 { get; set; }
        public float _30 { get; set; }
        public float _31 { get; set; }
        public float _32 { get; set; }
        public float _33 { get; set; }

        [XmlIgnore]
        public Matrix4x4 Matrix
        {
            get => new(_00, _01, _02, _03, _10, _11, _12, _13, _20, _21, _22, _23, _30, _31, _32, _33);
            set
            {
                _00 = value.M11; _01 = value.M12; _02 = value.M13; _03 = value.M14;
                _10 = value.M21; _11 = value.M22; _12 = value.M23; _13 = value.M24;
                _20 = value.M31; _21 = value.M32; _22 = value.M33; _23 = value.M34;
                _30 = value.M41; _31 = value.M42; _32 = value.M43; _33 = value.M44;
            }
        }
    }
}
