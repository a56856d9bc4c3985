/*
 * Small value helpers: vector swizzles and rounding, colour inversion, luminance and hex text,
 * tests on eDentalObject, matrix cleanup, and transforms that apply a matrix to only some
 * components of a vector. The eDentalObject tests treat the enum as a bit set, so one value can
 * pass several of them. In the partial transforms, components that are not transformed are copied
 * from the input into the result.
 */
using System;
using System.Linq;
using System.Numerics;
using Vortice.Mathematics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Dental.Utils;
using System.Diagnostics.CodeAnalysis;
using Windows.UI.Text; 

namespace Dental.VisLibPP
{
	public static partial class Extensions
	{
		/// <summary>
		/// Values with no named enum member, such as unnamed combinations, give an empty string
		/// instead of a resource lookup.
		/// </summary>
		public static string SimpleDisplayName(this eDentalObject o) => Enum.IsDefined(typeof(eDentalObject), o) ? Resources.GetString($"DentalObject_{o}") : string.Empty;

		/// <summary>
		/// Only the diffuse colour is used, and alpha is always forced to 1.
		/// </summary>
		public static Color ParseColor(this Style style, Color defaultValue)
		{
			if (style == null) return defaultValue;
			var c = style.Diffuse.Color3;
			return new Color(c.R, c.G, c.B, 1f);
		}

		public static Vector3 XYZ(this Vector4 v) => new Vector3(v.X, v.Y, v.Z);
		public static Vector2 XY(this Vector4 v) => new Vector2(v.X, v.Y);
		public static Vector2 ZW(this Vector4 v) => new Vector2(v.Z, v.W);
		public static Vector2 XY(this Vector3 v) => new Vector2(v.X, v.Y);
		public static Vector2 YZ(this Vector3 v) => new Vector2(v.Y, v.Z);
		public static Vector3 XY0(this Vector3 v) => new Vector3(v.X, v.Y, 0f);
		public static Int2 XY(this Int3 v) => new Int2(v.X, v.Y);
		/// <summary>
		/// Math.Round on double rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		public static Int3 Round(this Vector3 v) => new Int3((int)Math.Round((double)v.X), (int)Math.Round((double)v.Y), (int)Math.Round((double)v.Z));
		public static Vector2 XZ(this Vector3 v) => new Vector2(v.X, v.Z);
		public static Int2 Round(this Vector2 v) => new Int2((int)Math.Round((double)v.X), (int)Math.Round((double)v.Y));

		/// <summary>
		/// Each channel is cubed before being subtracted from 1, so this is not a linear inverse:
		/// 0.5 becomes 1 - 0.125 = 0.875.
		/// </summary>
		public static Color3 Invert(this Color3 c)
		{
			var r = 1f - c.R * c.R * c.R;
			var g = 1f - c.G * c.G * c.G;
			var b = 1f - c.B * c.B * c.B;
			return new Color3(r, g, b);
		}

		public static Color3 Gray(this Color3 c)
		{
			// Rec. 709 luma weights; pure green at 1 gives a gray of 0.7152.
			var gray = 0.2126f * c.R + 0.7152f * c.G + 0.0722f * c.B;
			return new Color3(gray, gray, gray);
		}

		public static Vector3 Gray(this Vector3 c)
		{
			var gray = 0.2126f * c.X + 0.7152f * c.Y + 0.0722f * c.Z;
			return new Vector3(gray, gray, gray);
		}

		public static Vector2 ConvertPt(this Windows.Foundation.Point p) => new Vector2((float)p.X, (float)p.Y);

		public static XMLColor Invert(this XMLColor c)
		{
			var r = 1f - c.R * c.R * c.R;
			var g = 1f - c.G * c.G * c.G;
			var b = 1f - c.B * c.B * c.B;
			return new XMLColor { R = r, G = g, B = b };
		}

		public static bool IsNull(this eDentalObject o) => o == eDentalObject.Null;
		public static bool IsNull(this eDentalObject? o) => !o.HasValue || o.Value == eDentalObject.Null;
		/// <summary>
		/// HasFlag is true when every bit of the named flag is set in the value.
		/// </summary>
		public static bool IsUpper(this eDentalObject o) => o.HasFlag(eDentalObject.Upper);
		public static bool IsLower(this eDentalObject o) => o.HasFlag(eDentalObject.Lower);
		public static bool IsLeft(this eDentalObject o) => o.HasFlag(eDentalObject.Left);
		public static bool IsRight(this eDentalObject o) => o.HasFlag(eDentalObject.Right);
		public static bool IsMesh(this eDentalObject o) => o.HasFlag(eDentalObject.Mesh);
		/// <summary>Tool objects that are meshes carry it in their name (CustomTrayMesh, UniCutMesh, ...).</summary>
		public static bool IsMesh(this eToolObject o) => o.ToString().EndsWith("Mesh");

		public static bool IsAlveolar(this eDentalObject o) =>
			o == eDentalObject.Upper_AlveolarRidge_UPolyline ||
			o == eDentalObject.Lower_AlveolarRidge_UPolyline ||
			o == eDentalObject.Upper_SuggestedAlveolarRidgeMedian_UPoint ||
			o == eDentalObject.Lower_SuggestedAlveolarRidgeMedian_UPoint ||
			o == eDentalObject.PapillaIncisiva_UPolyline;

		public static bool IsSuggestion(this eDentalObject o) =>
			o == eDentalObject.SuggestedFirstMolar_Point ||
			o == eDentalObject.SuggestedAlveolarRidgeMedian_Point ||
			o == eDentalObject.SuggestedLastMolarStop_Point ||
			o == eDentalObject.Lower_SuggestedAlveolarRidgeMedian_UPoint ||
			o == eDentalObject.LowerLeft_SuggestedFirstMolar_UPoint ||
			o == eDentalObject.LowerRight_SuggestedFirstMolar_UPoint ||
			o == eDentalObject.Upper_SuggestedAlveolarRidgeMedian_UPoint ||
			o == eDentalObject.UpperLeft_SuggestedFirstMolar_UPoint ||
			o == eDentalObject.UpperRight_SuggestedFirstMolar_UPoint ||
			o == eDentalObject.LowerLeft_SuggestedLastMolarStop_UPoint ||
			o == eDentalObject.LowerRight_SuggestedLastMolarStop_UPoint;

		public static bool IsOriginalJawMesh(this eDentalObject o) => o.HasFlag(eDentalObject.OriginalJaw_Mesh);
		public static bool IsPolyline(this eDentalObject o) => o.HasFlag(eDentalObject.Polyline);
		/// <summary>
		/// Counts both plain points and polyline points as points.
		/// </summary>
		public static bool IsPoint(this eDentalObject o) => o.HasFlag(eDentalObject.Point) || o.HasFlag(eDentalObject.PolylinePoint);

		/// <summary>
		/// Compares only bits 16–31 and the top byte (bits 56–63); any other bits, including the
		/// low 16, may differ and still match.
		/// </summary>
		public static bool HasIndexType(this eDentalObject o, eDentalObject index) =>
			((ulong)o & 0xFFFF0000UL) == ((ulong)index & 0xFFFF0000UL) &&
			((ulong)o & 0xFF00000000000000UL) == ((ulong)index & 0xFF00000000000000UL);

		public static Int3 XYZ(this Int4 v) => new Int3(v.X, v.Y, v.Z);
		public static int Dot(Int3 a, Int3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		/// <summary>
		/// The translation is set aside while the remaining matrix is orthogonalized, then written
		/// back, so the position is kept exactly.
		/// </summary>
		public static void Fix(this ref Matrix4x4 m)
		{
			var tr = m.Translation;
			m.Translation = Vector3.Zero;
			m = m.Orthogonalize();
			m.Translation = tr;
		}

		public static Matrix4x4 Absolute(this Matrix4x4 m) => new Matrix4x4(Math.Abs(m.M11), Math.Abs(m.M12), Math.Abs(m.M13), Math.Abs(m.M14), Math.Abs(m.M21), Math.Abs(m.M22), Math.Abs(m.M23), Math.Abs(m.M24), Math.Abs(m.M31), Math.Abs(m.M32), Math.Abs(m.M33), Math.Abs(m.M34), Math.Abs(m.M41), Math.Abs(m.M42), Math.Abs(m.M43), Math.Abs(m.M44));

		/// <summary>
		/// Signed maximum of all sixteen entries; for the largest magnitude, call Absolute first.
		/// </summary>
		public static float Max(this Matrix4x4 m) => Math.Max(Math.Max(Math.Max(Math.Max(m.M11, m.M12), Math.Max(m.M13, m.M14)), 
																	   Math.Max(Math.Max(m.M21, m.M22), Math.Max(m.M23, m.M24))), 
														  Math.Max(Math.Max(Math.Max(m.M31, m.M32), Math.Max(m.M33, m.M34)), 
																	Math.Max(Math.Max(m.M41, m.M42), Math.Max(m.M43, m.M44))));

		/// <summary>
		/// Vector3.Transform treats the vector as a point, so translation applies. The
		/// TransformNormal variants drop translation.
		/// </summary>
		public static void TransformCoordinate(ref Vector3 coordinate, ref Matrix4x4 transform)
		{
			var c = new Vector3(coordinate.X, coordinate.Y, coordinate.Z);
			coordinate = Vector3.Transform(c, transform);
		}
		public static void TransformNormal(ref Vector3 normal, ref Matrix4x4 transform)
		{
			var c = new Vector3(normal.X, normal.Y, normal.Z);
			normal = Vector3.TransformNormal(c, transform);
		}
		public static Vector3 TransformCoordinate(this Vector3 coordinate, ref Matrix4x4 transform)
		{
			return Vector3.Transform(coordinate, transform);
		}
		public static Vector3 TransformNormal(this Vector3 normal, ref Matrix4x4 transform)
		{
			return Vector3.TransformNormal(normal, transform);
		}

		/// <summary>
		/// Forces w to 1 so xyz is moved as a point, then restores the caller's w, which lets W
		/// carry unrelated data through the transform.
		/// </summary>
		public static void TransformCoordinate3(ref Vector4 coordinate, ref Matrix4x4 transform, out Vector4 result)
		{
			var c = coordinate;
			c.W = 1;
			result = Vector4.Transform(c, transform);
			result.W = coordinate.W;
		}
		public static void TransformCoordinate3(this Vector4 coordinate, ref Matrix4x4 transform, out Vector4 result)
		{
			var c = coordinate;
			c.W = 1;
			result = Vector4.Transform(c, transform);
			result.W = coordinate.W;
		}
		/// <summary>
		/// With w set to 0 only rotation and scale act on xyz; the original w is put back.
		/// </summary>
		public static void TransformNormal3(ref Vector4 normal, ref Matrix4x4 transform, out Vector4 result)
		{
			var c = normal;
			c.W = 0;
			result = Vector4.Transform(c, transform);
			result.W = normal.W;
		}
		/// <summary>
		/// Planar version: z is zeroed so the matrix's third row does not feed into x and y. The
		/// input's z and w are then copied back unchanged.
		/// </summary>
		public static void TransformCoordinate2(ref Vector4 coordinate, ref Matrix4x4 transform, out Vector4 result)
		{
			var c = coordinate;
			c.Z = 0; c.W = 1;
			result = Vector4.Transform(c, transform);
			result.Z = coordinate.Z; result.W = coordinate.W;
		}
		public static void TransformCoordinate2(this Vector4 coordinate, ref Matrix4x4 transform, out Vector4 result)
		{
			var c = coordinate;
			c.Z = 0; c.W = 1;
			result = Vector4.Transform(c, transform);
			result.Z = coordinate.Z; result.W = coordinate.W;
		}
		public static void TransformNormal2(ref Vector4 normal, ref Matrix4x4 transform, out Vector4 result)
		{
			var c = normal;
			c.Z = 0; c.W = 0;
			result = Vector4.Transform(c, transform);
			result.Z = normal.Z; result.W = normal.W;
		}
		/// <summary>
		/// Same planar rule for Vector3: x and y are moved as a point, and the given z is kept.
		/// </summary>
		public static void TransformCoordinate2(ref Vector3 coordinate, ref Matrix4x4 transform, out Vector3 result)
		{
			var c = coordinate;
			c.Z = 0;
			result = Vector3.Transform(c, transform);
			result.Z = coordinate.Z;
		}
		public static void TransformCoordinate2(this Vector3 coordinate, ref Matrix4x4 transform, out Vector3 result)
		{
			var c = coordinate;
			c.Z = 0;
			result = Vector3.Transform(c, transform);
			result.Z = coordinate.Z;
		}
		public static void TransformNormal2(ref Vector3 normal, ref Matrix4x4 transform, out Vector3 result)
		{
			var c = normal;
			c.Z = 0;
			result = Vector3.TransformNormal(c, transform);
			result.Z = normal.Z;
		}

		/// <summary>
		/// Largest absolute component; for example (-3, 2) gives 3.
		/// </summary>
		public static float MaxComponent(this Vector2 v) => Math.Max(Math.Abs(v.X), Math.Abs(v.Y));
		public static float MaxComponent(this Vector3 v) => Math.Max(Math.Abs(v.X), Math.Max(Math.Abs(v.Y), Math.Abs(v.Z)));
		public static float MaxComponent(this Vector4 v) => Math.Max(Math.Abs(v.X), Math.Max(Math.Abs(v.Y), Math.Max(Math.Abs(v.Z), Math.Abs(v.W))));

		/// <summary>
		/// Channels are expected in 0..1 and are truncated rather than rounded: 0.5 gives 127,
		/// written "7F".
		/// </summary>
		public static string ToHexString(this Color3 @this)
		{
			var red = ((int)(@this.R * 255)).ToString("X2");
			var green = ((int)(@this.G * 255)).ToString("X2");
			var blue = ((int)(@this.B * 255)).ToString("X2");
			return "#" + red + green + blue;
		}

		public static string ToHexString(this Color @this)
		{
			var red = @this.R.ToString("X2");
			var green = @this.G.ToString("X2");
			var blue = @this.B.ToString("X2");
			return "#" + red + green + blue;
		}

		/// <summary>
		/// Alpha comes first, giving #AARRGGBB.
		/// </summary>
		public static string ToAlphaHexString(this Color @this)
		{
			var alpha = @this.A.ToString("X2");
			var red = @this.R.ToString("X2");
			var green = @this.G.ToString("X2");
			var blue = @this.B.ToString("X2");
			return "#" + alpha + red + green + blue;
		}
	}
}
