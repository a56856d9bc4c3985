/*
 * Paints true green and false red; a parameter of exactly "!" swaps the two.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class BoolToColorConverter : OneWayConverter<bool, SolidColorBrush> {
    public override SolidColorBrush SetImpl(bool value, object? parameter) => new(value == (parameter as string != "!") ? Colors.Green : Colors.Red);
}
