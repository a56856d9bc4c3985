// Stand-in for Vortice.DirectWrite (not served): the text format and layout calls the code makes.
// A plain stand-in of a renderer: nothing is drawn; a layout measures its text with a rough
// per-character width so that the callers' layout arithmetic still runs.
using System;

namespace Vortice.DirectWrite
{
    public enum FontWeight { Thin = 100, Light = 300, Normal = 400, Medium = 500, Bold = 700, Black = 900 }

    public enum FontStyle { Normal, Oblique, Italic }

    public enum FontStretch { Undefined, UltraCondensed, ExtraCondensed, Condensed, SemiCondensed, Normal, SemiExpanded, Expanded, ExtraExpanded, UltraExpanded }

    public enum TextAlignment { Leading, Trailing, Center, Justified }

    public enum ParagraphAlignment { Near, Far, Center }

    public enum WordWrapping { Wrap, NoWrap, EmergencyBreak, WholeWord, Character }

    public struct TextMetrics
    {
        public float Left;
        public float Top;
        public float Width;
        public float WidthIncludingTrailingWhitespace;
        public float Height;
        public float LayoutWidth;
        public float LayoutHeight;
        public int MaxBidiReorderingDepth;
        public int LineCount;
    }

    /// <summary>Base of the stand-in objects: they hold no native resource.</summary>
    public abstract class DWriteObject : IDisposable
    {
        public virtual void Dispose() { }
    }

    public static class DWrite
    {
        public static T DWriteCreateFactory<T>() where T : IDWriteFactory, new() => new T();
    }

    public class IDWriteFactory : DWriteObject
    {
        public IDWriteTextFormat CreateTextFormat(string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
            => new IDWriteTextFormat(fontFamilyName, fontWeight, fontStyle, fontStretch, fontSize);

        /// <summary>
        /// pixelsPerDip is ignored. A negative length throws from Substring, and a length past the
        /// end is cut to the text, so 10 on "abc" gives "abc".
        /// </summary>
        public IDWriteTextLayout CreateGdiCompatibleTextLayout(string text, int length, IDWriteTextFormat textFormat, float layoutWidth, float layoutHeight, float pixelsPerDip)
            => new IDWriteTextLayout(text.Substring(0, Math.Min(length, text.Length)), textFormat, layoutWidth, layoutHeight);
    }

    public class IDWriteTextFormat : DWriteObject
    {
        public IDWriteTextFormat(string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
        {
            FontFamilyName = fontFamilyName;
            FontWeight = fontWeight;
            FontStyle = fontStyle;
            FontStretch = fontStretch;
            FontSize = fontSize;
        }

        public string FontFamilyName { get; }
        public FontWeight FontWeight { get; }
        public FontStyle FontStyle { get; }
        public FontStretch FontStretch { get; }
        public float FontSize { get; }
        public TextAlignment TextAlignment { get; set; }
        public ParagraphAlignment ParagraphAlignment { get; set; }
        public WordWrapping WordWrapping { get; set; }
    }

    public class IDWriteTextLayout : DWriteObject
    {
        public IDWriteTextLayout(string text, IDWriteTextFormat format, float maxWidth, float maxHeight)
        {
            Text = text;
            Format = format;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public string Text { get; }
        public IDWriteTextFormat Format { get; }
        public float MaxWidth { get; }
        public float MaxHeight { get; }

        /// <summary>Rough measure: half the font size per character, 1.2 font sizes per line.</summary>
        public TextMetrics Metrics
        {
            get
            {
                // Unlike DirectWrite, lines break only at '\n', never by MaxWidth or WordWrapping,
                // and trailing spaces count, so both widths match. For example, "AB\nCDE" at size
                // 20 gives Width 30, Height 48 and LineCount 2.
                var lines = Text.Split('\n');
                float width = 0;
                foreach (var line in lines)
                    width = Math.Max(width, line.Length * Format.FontSize * 0.5f);
                return new TextMetrics
                {
                    Width = width,
                    WidthIncludingTrailingWhitespace = width,
                    Height = lines.Length * Format.FontSize * 1.2f,
                    LayoutWidth = MaxWidth,
                    LayoutHeight = MaxHeight,
                    LineCount = lines.Length
                };
            }
        }
    }
}
