/*
 * Builds a Thickness from a letter code in the parameter and ignores the bound value: L, T, R and
 * B pick a side, doubled capitals give 10, one capital 5, lowercase 2.
 */
using Dental.Utils.Core.Converters;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

public class Marginizer : OneWayConverter<object, Thickness> {
    public const double Large = 5.0;
    public const double Small = 2.0;
    public override Thickness SetImpl(object? value, object? parameter) {
        // A missing, empty, or exactly "Z" or "z" parameter gives zero on all sides.
        if (parameter is not string str || string.IsNullOrEmpty(str) || string.Equals(str, "Z") ||
            string.Equals(str, "z")) {
            return new Thickness(0.0, 0.0, 0.0, 0.0);
        }

        double left = str.Contains("LL") ? Large * 2 : str.Contains("L") ? Large : str.Contains("l") ? Small : 0.0;
        double top = str.Contains("TT") ? Large * 2 : str.Contains("T") ? Large : str.Contains("t") ? Small : 0.0;
        double right = str.Contains("RR") ? Large * 2 : str.Contains("R") ? Large : str.Contains("r") ? Small : 0.0;
        double bottom = str.Contains("BB") ? Large * 2 : str.Contains("B") ? Large : str.Contains("b") ? Small : 0.0;
        // G pulls every side in by 6, so "LLtG" gives left 4, top -4, right -6, bottom -6.
        if (str.Contains("G") || str.Contains("g")) {
            left -= 6.0;
            top -= 6.0;
            right -= 6.0;
            bottom -= 6.0;
        }

        return new Thickness(left, top, right, bottom);
    }
}
