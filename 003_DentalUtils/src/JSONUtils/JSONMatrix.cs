/*
 * Maps a System.Numerics.Matrix4x4 to a plain class with one settable float per entry, and back
 * again. The NumCvt extensions convert in both directions, so a matrix can be stored as JSON and
 * read back.
 */
using System.Numerics;

namespace Dental.Utils.JSONUtils
{
    /// <summary>
    /// A 4x4 matrix as JSON, one member per entry named as in System.Numerics.Matrix4x4.
    /// </summary>
    public class JSONMatrix
    {
        /// <summary>
        /// Each read builds a new JSONMatrix, so a caller can change the result without affecting
        /// later reads of Identity.
        /// </summary>
        public static JSONMatrix Identity => Matrix4x4.Identity.NumCvt();

        public float M11 { get; set; }
        public float M12 { get; set; }
        public float M13 { get; set; }
        public float M14 { get; set; }
        public float M21 { get; set; }
        public float M22 { get; set; }
        public float M23 { get; set; }
        public float M24 { get; set; }
        public float M31 { get; set; }
        public float M32 { get; set; }
        public float M33 { get; set; }
        public float M34 { get; set; }
        public float M41 { get; set; }
        public float M42 { get; set; }
        public float M43 { get; set; }
        public float M44 { get; set; }

        /// <summary>
        /// The entries are passed row by row, M11 to M44, which is the order the Matrix4x4
        /// constructor expects. Each entry lands back in the member of the same name.
        /// </summary>
        public Matrix4x4 Cvt() => new(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
    }

    public static class JSONMatrixExtensions
    {
        /// <summary>A missing matrix (null) reads as the identity.</summary>
        public static Matrix4x4 NumCvt(this JSONMatrix m) => m?.Cvt() ?? Matrix4x4.Identity;

        /// <summary>
        /// Each of the 16 entries is copied into the member of the same name, so Cvt on the result
        /// gives back an equal matrix.
        /// </summary>
        public static JSONMatrix NumCvt(this Matrix4x4 m) => new()
        {
            M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
            M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
            M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
            M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44,
        };
    }
}
