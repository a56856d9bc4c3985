using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

using Core.Converters;
using Windows.UI;

/// <summary>
/// Base1: Color (param:"Float")
/// </summary>
public class BrightnessColorConverterBase1 : OneWayConverter<Color, Brush> {
    
    /// <summary>
    /// A missing or unparsable parameter defaults to 0.8, meaning 80% toward white.
    /// </summary>
    public override Brush SetImpl(Color value, object? parameter) => new SolidColorBrush(BrightnessColorConverterBase2.BrightenColor(value, parameter?.ToString()?.AsUIFloat()??0.8f));

}

/// <summary>
/// Base2: Color (param:"Float")
/// </summary>
public class BrightnessColorConverterBase2 : OneWayConverter<Color, Color> {
    
    public override Color SetImpl(Color value, object? parameter) => BrightenColor(value, parameter?.ToString()?.AsUIFloat()??0.8f);

    /// <summary>
    /// Positive percentages move each channel toward 255 and negative ones scale it toward 0. Alpha
    /// is kept unchanged.
    /// </summary>
    public static Color BrightenColor(Color color, float percentage) {
        float fA = color.A; //Get our current alpha value. We retain this.
        float fR = color.R; //Cast our red value. We'll process this then pack it into the final byte.
        float fG = color.G; //Cast our green value. We'll process this then pack it into the final byte.
        float fB = color.B; //Cast our blue value. We'll process this then pack it into the final byte.

        if (percentage < 0) { //If brighten is less than zero, then we darken.
            // For example, -0.25 scales the channels by 0.75, so 200 becomes 150.
            percentage = (float)1.0 + percentage;
            fR *= percentage;
            fG *= percentage;
            fB *= percentage;
        } else { //Otherwise, we lighten the color via getting the difference between the max value and the current and brightening by the amount.
            // For example, with R=100 and 0.8, the result is 155*0.8+100 = 224. Percentages above
            // 1 exceed 255 before the byte cast.
            fR = (255 - color.R) * percentage + color.R;
            fG = (255 - color.G) * percentage + color.G;
            fB = (255 - color.B) * percentage + color.B;
        }
        return Color.FromArgb((byte)fA, (byte)fR, (byte)fG, (byte)fB); //return a new color with the alpha^^^, and our new RGB values casted back to bytes.
    }

}

/// <summary>
/// Composite converter
/// </summary>
public class BrightnessColorConverter : CompositeConverter {

    public BrightnessColorConverter() : base(new BrightnessColorConverterBase1(), new BrightnessColorConverterBase2()) { }

}
