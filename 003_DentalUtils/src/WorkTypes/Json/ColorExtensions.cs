using System;
using System.Globalization;

namespace Dental.Utils.WorkTypes.Json
{
    internal static class ColorExtensions
    {
        /// <summary>
        /// Inverts a grey colour given as "#RRGGBB" or "#AARRGGBB" (dark grey becomes light grey for
        /// the dark theme), keeping its alpha. A coloured or unreadable value is returned unchanged.
        /// </summary>
        public static string InvertGrayscaleHexColor(this string color)
        {
            if (string.IsNullOrEmpty(color) || color[0] != '#' || (color.Length != 7 && color.Length != 9)
                || !uint.TryParse(color.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return color;
            }

            var alpha = color.Length == 9 ? color.Substring(1, 2) : string.Empty;
            byte r = (byte)(value >> 16), g = (byte)(value >> 8), b = (byte)value;
            if (r != g || g != b)
            {
                return color;
            }

            var inverted = (byte)(255 - r);
            return $"#{alpha}{inverted:X2}{inverted:X2}{inverted:X2}";
        }
    }
}
