/*
 * Translates the FontStyle enum to Windows.UI.Text.FontStyle; Oblique and Italic map directly and
 * every other value becomes Normal.
 */
using Dental.Utils.Core.Converters;
using UWPFontStyle = Windows.UI.Text.FontStyle;

namespace Dental.Utils.Controls;

public class FontStyleConverter : OneWayConverter<FontStyle, UWPFontStyle> {

    public override UWPFontStyle SetImpl(FontStyle value, object? parameter) => value switch {
      FontStyle.Oblique => UWPFontStyle.Oblique,
      FontStyle.Italic  => UWPFontStyle.Italic,
      _                 => UWPFontStyle.Normal
    };

}
