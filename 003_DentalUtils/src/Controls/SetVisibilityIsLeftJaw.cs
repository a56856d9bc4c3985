/*
 * Derives jaw-dependent layout values from an integer: visibility, a sign, vertical alignment,
 * margin and grid row, split at 30 or by the range 20 to 40.
 */
using System;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

using Core.Converters;

/// <summary>
/// Integer (param:"!", default false)
/// </summary>
public class SetVisibilityIsLeftJaw : OneWayConverter<int, Visibility> {

    public override Visibility SetImpl(int value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        // Values 20 through 40 inclusive are collapsed and all others are shown; "!" reverses
        // this.
        if (((value is >= 20 and <= 40) == param)) return Visibility.Collapsed;
        return Visibility.Visible;

    }

}

/// <summary>
/// Integer (param:"!", default false)
/// </summary>
public class SetCompositeTransformLowerJaw : OneWayConverter<int, double> {

    public override double SetImpl(int value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        // A value above 30 gives -1 and 30 or less gives 1; "!" swaps the signs.
        return value > 30 == param ? -1 : 1;

    }

}

/// <summary>
/// Integer (param:"!", default false)
/// </summary>
public class SetVerticalAlignmentForJaw : OneWayConverter<int, VerticalAlignment> {

    public override VerticalAlignment SetImpl(int value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        // A value below 30 goes to Bottom and 30 or more goes to Top, with "!" reversing this; so
        // 30 joins the higher values here but the lower ones in the sign test.
        if ((value < 30) != param) return VerticalAlignment.Top;
        return VerticalAlignment.Bottom;
    }

}

/// <summary>
/// Integer (param:"!", default false)
/// </summary>
public class SetMarginForJaw : OneWayConverter<int, Thickness> {

    /// <summary>
    /// The parameter is ignored: left and right are always -20, and a value below 30 sets top to
    /// -10, otherwise bottom.
    /// </summary>
    public override Thickness SetImpl(int value, object? parameter) {
        var tr1 = 0;
        var tr2 = 0;
        const int tr3 = -20;
        const int tr4 = -20;
        if (value < 30) tr1 = -10;
        else tr2 = -10;
        return new Thickness(tr4, tr1, tr3, tr2);

    }

}

/// <summary>
/// Integer (params:"!" - default true, "I" - default false)
/// </summary>
public class SetRowForJaw : OneWayConverter<int, int> {

    public override int SetImpl(int value, object? parameter) {
        //defaultBehavior = false
        var param      = parameter is string {} str && !str.Contains("!", StringComparison.OrdinalIgnoreCase);
        //isInverse = false
        var isInverse  = parameter is string {} str2 && str2.Contains("I", StringComparison.OrdinalIgnoreCase);
        // Without "I" the result is 3 for 30 or less and 0 above 30, whatever "!" says.
        var returnValue = 3;
        if (value > 30) returnValue = 0;
        // With "I", a string parameter lacking "!" gives 0, then 1 above 30; "!" or a non-string
        // parameter gives 1, then 0.
        if (isInverse) {
            //invert it
            if (param) {
                //Upper = 0, Lower = 1
                returnValue = 0;
                if (value > 30) returnValue = 1;
            }
            else {
                //Upper = 1, Lower = 0
                returnValue = 1;
                if (value > 30) returnValue = 0;
            }
        }
        return returnValue;

    }

}
