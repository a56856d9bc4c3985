/*
 * Extension methods that turn strings and character spans into nullable enums, Guids, booleans and
 * numbers, returning null instead of throwing when parsing fails, and that write floats and
 * doubles back as invariant-culture text or as raw bit patterns. Number parsing uses
 * NumberStyles.Any with the invariant culture, and the float, double and culture-free decimal
 * parsers first pass the text through NormalizeFromFile so a comma decimal separator is accepted.
 * Hex float and double parsers read an integer of matching width and reinterpret its bits with
 * FromHex, the inverse of ToHex. SplitSpan walks a span once and hands each non-empty piece to a
 * callback without allocating substrings.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Dental.Utils
{
	public static class Conversions
	{
		#region Enums
		/// <summary>
		/// The match ignores case, and the result is the boxed enum value, or null when the text is
		/// blank or Enum.TryParse rejects it.
		/// </summary>
		public static object AsEnum(this string s, Type t)
		{
			return string.IsNullOrWhiteSpace(s) || !Enum.TryParse(t, s, true, out var result) ? null : result;
		}

		/// <summary>
		/// Never returns null: blank or unknown text falls back to the first entry of
		/// Enum.GetValues for T.
		/// </summary>
		public static T AsEnumFixed<T>(this string s)
		{
			var type = typeof(T);
			return !string.IsNullOrWhiteSpace(s) && Enum.TryParse(type, s, true, out var result) ? (T)result : (T)Enum.GetValues(type).GetValue(0);
		}
		#endregion

		#region Primitives

		/// <summary>
		/// Every comma becomes a dot, so "2,5" reads as 2.5, but "1,000" becomes "1.000" and reads
		/// as 1, since the comma can no longer act as a group separator. Null stays null.
		/// </summary>
		private static string NormalizeFromFile(this string s) => s?.Replace(',', '.');

		public static Guid? AsGuid(this string s)
		{
			return !Guid.TryParse(s, out var guid) ? null : guid;
		}

		/// <summary>
		/// Case-insensitive; blank or unknown text gives null rather than the default member.
		/// </summary>
		public static T? AsEnum<T>(this string s) where T : struct
		{
			return string.IsNullOrWhiteSpace(s) || !Enum.TryParse<T>(s, true, out var result) ? default(T?) : result;
		}

		/// <summary>
		/// Splits on ';', drops empty entries and entries that fail to parse, so with members Red
		/// and Blue, "Red;;Blue;Bad" gives [Red, Blue].
		/// </summary>
		public static T[] AsEnums<T>(this string s) where T : struct
		{
			return string.IsNullOrEmpty(s) ? Array.Empty<T>() : s.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(AsEnum<T>).Where(m => m.HasValue).Select(m => m.Value).ToArray();
		}

		public static bool? AsBool(this string s)
		{
			// Only "true" or "false" in any casing parse; "1" or "yes" give null.
			return bool.TryParse(s, out var result) ? result : (bool?)null;
		}

		public static byte? AsByte(this string s)
		{
			// NumberStyles.Any permits a sign, group separators and a zero fraction, so "1.0"
			// gives 1, while "1.5" or "256" give null. The integer parsers never normalize commas,
			// so AsInt reads "1,000" as 1000.
			return byte.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (byte?)null;
		}

		/// <summary>
		/// Width-named alias; it and the other width-named methods below only forward to their
		/// counterparts.
		/// </summary>
		public static byte? AsUInt8(this string s)
		{
			return s.AsByte();
		}

		public static sbyte? AsSByte(this string s)
		{
			return sbyte.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (sbyte?)null;
		}

		public static sbyte? AsInt8(this string s)
		{
			return s.AsSByte();
		}

		public static short? AsShort(this string s)
		{
			return short.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (short?)null;
		}

		public static short? AsInt16(this string s)
		{
			return s.AsShort();
		}     

		public static ushort? AsUShort(this string s)
		{
			return ushort.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (ushort?)null;
		}

		public static ushort? AsUInt16(this string s)
		{
			return s.AsUShort();
		}

		public static byte? AsHexByte(this string s)
		{
			// HexNumber accepts bare digits only: "ff" gives 255, while "0xff" or "-1" give null.
			return byte.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (byte?)null;
		}

		public static int? AsInt(this string s)
		{
			return int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
		}

		/// <summary>
		/// The span passed to these callbacks is a ref struct that lives only for the duration of
		/// the call and cannot be stored.
		/// </summary>
		public delegate void SplitSpanAction(ReadOnlySpan<char> a);
		public delegate void SplitSpanActionNum(int count, ReadOnlySpan<char> a);
		
		/// <summary>
		/// Empty pieces from leading, trailing or doubled separators are skipped: "a;;b;" calls the
		/// action with "a" and then "b".
		/// </summary>
		public static void SplitSpan(this ReadOnlySpan<char> span, char separator, SplitSpanAction a)
		{
			var pos = 0;
            for (int i = 0; i < span.Length; i++)
            {
                if (span[i] == separator)
                {
					if (pos != i) 
						a(span.Slice(pos, i-pos));

					pos = i + 1;
				}
			}

			// Emits the piece after the last separator, or the whole span when no separator
			// occurs.
			if (pos != span.Length)
				a(span.Slice(pos, span.Length - pos));
		}

		/// <summary>
		/// A null string becomes an empty span, so the action is never called.
		/// </summary>
		public static void SplitSpan(this string s, char separator, SplitSpanAction a)
		{
			SplitSpan(s.AsSpan(), separator, a);
		}

		/// <summary>
		/// The count passed to each call is the zero-based index among non-empty pieces, and the
		/// return value is their total: "a;;b" calls with (0, "a") and (1, "b") and returns 2.
		/// </summary>
		public static int SplitSpan(this ReadOnlySpan<char> span, char separator, SplitSpanActionNum a)
		{
			var pos = 0;
			var count = 0;
			for (int i = 0; i < span.Length; i++)
			{
				if (span[i] == separator)
				{
					if (pos != i)
						a(count++, span.Slice(pos, i - pos));

					pos = i + 1;
				}
			}

			if (pos != span.Length)
				a(count++, span.Slice(pos, span.Length - pos));

			return count;
		}

		public static int SplitSpan(this string s, char separator, SplitSpanActionNum a)
		{
			return SplitSpan(s.AsSpan(), separator, a);
		}

		public static int? AsInt(this ReadOnlySpan<char> s)
		{
			return int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
		}

		/// <summary>
		/// The hex text is parsed as a 32-bit integer whose bits are reinterpreted, so "3f800000"
		/// gives 1.0f.
		/// </summary>
		public static float? AsHexFloat(this ReadOnlySpan<char> s)
		{
			var x = s.AsHexInt();
			return x?.FromHex();
		}

		public static int? AsHexInt(this ReadOnlySpan<char> s)
		{
			return int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
		}

		public static uint? AsHexUInt(this ReadOnlySpan<char> s)
		{
			return uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (uint?)null;
		}

		public static int? AsInt32(this string s)
		{
			return s.AsInt();
		}

		public static int? AsHexInt(this string s)
		{
			return int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
		}

		public static uint? AsUInt(this string s)
		{
			return uint.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (uint?)null;
		}

		public static uint? AsUInt32(this string s)
		{
			return s.AsUInt();
		}

		public static uint? AsHexUInt(this string s)
		{
			return uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (uint?)null;
		}

		public static float? AsFloat(this string s)
		{
			// The comma is normalized first, so "2,5" and "2.5" both give 2.5.
			return float.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (float?)null;
		}

        public static float? AsFloat32(this string s)
        {
            return s.AsFloat();
        }

		/// <summary>
		/// Convert UI of user inputed text to float
		/// </summary>
        public static float? AsUIFloat(this string s)
		{
			// Parses exactly as AsFloat does.
			return float.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (float?)null;
		}

		public static float? AsFileFloat(this string s)
		{
			// Parses exactly as AsFloat does.
			return float.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (float?)null;
		}

		public static float? AsHexFloat(this string s)
		{
			var x = s.AsHexInt();
			return x?.FromHex();
		}

        public static double? AsDouble(this string s)
		{
			return double.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (double?)null;
		}

        public static double? AsFloat64(this string s)
        {
            return s.AsDouble();
        }

		/// <summary>
		/// Convert UI of user inputed text to double
		/// </summary>
        public static double? AsUIDouble(this string s)
		{
			return double.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (double?)null;
		}

		public static double? AsFileDouble(this string s)
		{
			return double.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (double?)null;
		}

		/// <summary>
		/// Sixteen hex digits hold the 64-bit pattern, so "3ff0000000000000" gives 1.0.
		/// </summary>
		public static double? AsHexDouble(this string s)
		{
			var x = s.AsHexLong();
			return x?.FromHex();
		}

		public static long? AsLong(this string s)
		{
			return long.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (long?)null;
		}

		public static long? AsHexLong(this string s)
		{
			return long.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (long?)null;
		}

		public static ulong? AsULong(this string s)
		{
			return ulong.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (ulong?)null;
		}

		public static ulong? AsHexULong(this string s)
		{
			return ulong.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : (ulong?)null;
		}


        public static decimal? AsDecimal(this string s)
		{
			return decimal.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (decimal?)null;
		}

		/// <summary>
		/// No comma normalization here: with a comma-decimal culture "2,5" gives 2.5, while under
		/// the invariant culture the comma is a group separator and "2,5" gives 25.
		/// </summary>
		public static decimal? AsDecimal(this string s, CultureInfo ci)
		{
			return decimal.TryParse(s, NumberStyles.Any, ci, out var value) ? value : (decimal?)null;
		}

		public static decimal? AsFileDecimal(this string s)
		{
			return decimal.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (decimal?)null;
		}

		/// <summary>
		/// Convert UI of user inputed text to decimal
		/// </summary>
        public static decimal? AsUIDecimal(this string s)
		{
			return decimal.TryParse(s?.NormalizeFromFile(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : (decimal?)null;
		}

		/// <summary>
		/// Invariant culture always writes a dot decimal separator, the form AsFileFloat reads
		/// back.
		/// </summary>
		public static string ToFileString(this float @this)
        {
			return @this.ToString(CultureInfo.InvariantCulture);
        }

		public static string ToFileString(this double @this)
		{
			return @this.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Null stays null rather than becoming an empty string.
		/// </summary>
		public static string ToFileString(this double? @this)
		{
			return @this?.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the IEEE bit pattern as an int, so 1.0f gives 0x3F800000.
		/// </summary>
		public static int ToHex(this float f)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
        }

        /// <summary>
        /// Lowercase eight digits with leading zeros; negative floats print their two's-complement
        /// pattern, so -1.0f gives "bf800000".
        /// </summary>
        public static string ToHexString(this float f)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes(f), 0).ToString("x8");
        }

        public static long ToHex(this double f)
        {
            return BitConverter.ToInt64(BitConverter.GetBytes(f), 0);
        }

        public static string ToHexString(this double f)
        {
            // Sixteen lowercase digits, so 1.0 gives "3ff0000000000000".
            return BitConverter.ToInt64(BitConverter.GetBytes(f), 0).ToString("x16");
        }

        /// <summary>
        /// Reinterprets the bits of the local copy of i through a float pointer, so
        /// 0x3F800000.FromHex() is 1.0f; requires the assembly to allow unsafe code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public static unsafe float FromHex(this int i)
            {
				var t = &i;
                var f = (float*)t;
                return *f;
            }

        /// <summary>
        /// The 64-bit counterpart: the long's bits are read back as a double, so ToHex and FromHex
        /// round-trip exactly, NaN payloads included.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public static unsafe double FromHex(this long i)
            {
                var t = &i;
                var f = (double*)t;
                return *f;
            }
        #endregion
    }
}
