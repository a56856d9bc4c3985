/*
 * Turns color strings into brushes or colors through the ToColor extension, using DarkGray when
 * the string is null, and formats colors back as hex.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class StringToBrushConverterBase : OneWayConverter<string, Brush> {

    public override Brush SetImpl(string? value, object? parameter) => new SolidColorBrush(value?.ToColor() ?? Colors.DarkGray);

}

public class StringToColorConverterBase : DataConverterBase<string, Color> {

    /// <summary>
    /// Each channel becomes uppercase hex padded to two digits, so A 255, R 0, G 128 and B 10 give
    /// "#FF00800A".
    /// </summary>
    public override string GetImpl(Color value, object? parameter) {
        var alpha = value.A.ToString("X").PadLeft(2, '0');
        var red = value.R.ToString("X").PadLeft(2, '0');
        var green = value.G.ToString("X").PadLeft(2, '0');
        var blue = value.B.ToString("X").PadLeft(2, '0');
        return $"#{alpha}{red}{green}{blue}";

    }

    public override Color SetImpl(string? value, object? parameter) => value?.ToColor() ?? Colors.DarkGray;

}

public class StringToColorConverter : CompositeConverter {

    /// <summary>
    /// Groups the brush converter and the color converter in one CompositeConverter.
    /// </summary>
    public StringToColorConverter() : base(new StringToBrushConverterBase(), new StringToColorConverterBase()) { }

}
