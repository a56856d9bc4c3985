/*
 * Numeric conversions: degrees to radians, matrix inversion that does not throw, JSON matrix round
 * trips, and a string hash that is the same in every run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.JSONUtils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI;
using Vortice.Mathematics;

namespace Dental.VisLibPP;

public static partial class Extensions
{
    public static float Deg2Rad(this float deg) => (float)(deg / 180f * Math.PI);

    /// <summary>
    /// A singular matrix yields the default all-zero matrix instead of throwing; a null input stays
    /// null.
    /// </summary>
    public static Matrix4x4? GetInverted(this Matrix4x4? m) => m.HasValue ? Matrix4x4.Invert(m.Value, out var inv) ? inv : default : null;
    public static Matrix4x4 GetInverted(this Matrix4x4 m) => Matrix4x4.Invert(m, out var inv) ? inv : default;

    public static Matrix4x4 Cvt(this JSONMatrix m) => new Matrix4x4(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
    public static JSONMatrix Cvt(this Matrix4x4 m) => m.NumCvt();

    /// <summary>
    /// Runs two interleaved shift-add-xor hashes, one over even-indexed characters and one over
    /// odd-indexed characters, then combines them. Unlike string.GetHashCode the result does not
    /// change between processes. Arithmetic wraps on overflow, and an empty string returns the seed
    /// combination.
    /// </summary>
    public static int GetDeterministicHashCode(this string str)
	{
        var seed = 0x15051505;
		var hash1 = seed;
		var hash2 = seed;

		for (var i = 0; i < str.Length; i += 2)
		{
			hash1 = ((hash1 << 5) + hash1) ^ str[i];

			if (i == str.Length - 1)
				break;

			hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
		}

		return hash1 + (hash2 * 1566083941);
	}
}
