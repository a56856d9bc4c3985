/*
 * Converts bools, strings, ints and other objects to Visibility by testing each for a truthy state
 * and comparing it with an expected state. A parameter containing "!" expects false instead of
 * true. "N" and "S" flags, checked case-insensitively, change how null and empty values count. The
 * four base converters are handed to one CompositeConverter.
 */
using System;
using Microsoft.UI.Xaml;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

/// <summary>
/// Base1: Boolean (param:"!", default false)
/// </summary>
public class SetVisibilityConverterBase1 : DataConverterBase<bool, Visibility> {

    public override bool GetImpl(Visibility value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        return value == Visibility.Visible == param;
    }

    public override Visibility SetImpl(bool value, object? parameter) {
        var           strP        = parameter as string;
        var           param       = parameter is not string str || !str.Contains("!");
        bool isNullCheck = strP?.Contains("N", StringComparison.OrdinalIgnoreCase) ?? false;
        // With both "N" and "!", false is also collapsed, so true and false both give Collapsed.
        if (isNullCheck && !param && !value) return Visibility.Collapsed;
        if (value != param) return Visibility.Collapsed;
        return Visibility.Visible;

    }

}

/// <summary>
/// Base2: String (ignoreparam: "S", param:"!", isNullCheck:"N", default false)
/// </summary>
public class SetVisibilityConverterBase2 : OneWayConverter<string, Visibility> {

    public override Visibility SetImpl(string? value, object? parameter) {
        var param = parameter is not string str || !str.Contains("!");
        var           strP        = parameter as string;
        var ignoreParam = strP?.Contains("S", StringComparison.OrdinalIgnoreCase) ?? false;
        var isNullCheck = strP?.Contains("N", StringComparison.OrdinalIgnoreCase) ?? false;
        // By default an empty string counts as false, just like null.
        var          bValue      = !string.IsNullOrEmpty(value);
        // The "N" flag treats only null as false, so an empty string counts as true, and it skips
        // the null guard further down.
        if (isNullCheck) {
            bValue = value is not null;
            ignoreParam = true;
        }
        if (ignoreParam) {
            if (bValue != param) return Visibility.Collapsed;
            return Visibility.Visible;
        }
        // Without "S" or "N", a null string is collapsed even when "!" expects false, while an
        // empty string with "!" is Visible.
        if (bValue != param || value is null) return Visibility.Collapsed;
        return Visibility.Visible;

    }

}

/// <summary>
/// Base3: Integer (param:"!", default false)
/// </summary>
public class SetVisibilityConverterBase3 : OneWayConverter<int, Visibility> {

    public override Visibility SetImpl(int value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        // Nonzero counts as true: with no parameter 5 shows and 0 hides, and with "!" only 0
        // shows.
        if ((value != 0) != param) return Visibility.Collapsed;
        return Visibility.Visible;

    }

}

/// <summary>
/// Base4: Object (ignoreparam: "S", param:"!", isNullCheck:"N", default false)
/// </summary>
public class SetVisibilityConverterBase4 : OneWayConverter<object, Visibility> {

    public override Visibility SetImpl(object? value, object? parameter) {
        var param = parameter is not string str || !str.Contains("!");
        var           strP        = parameter as string;
        var ignoreParam = strP?.Contains("S", StringComparison.OrdinalIgnoreCase) ?? false;
        var isNullCheck = strP?.Contains("N", StringComparison.OrdinalIgnoreCase) ?? false;
        var          bValue      = value is not null;
        // With "S" or "N", a null object under "!" is Visible.
        if (ignoreParam | isNullCheck) {
            if (bValue != param) return Visibility.Collapsed;
            return Visibility.Visible;
        }
        // Without those flags a null is always Collapsed, so "!" alone collapses every value.
        if (bValue != param || value is null) return Visibility.Collapsed;
        return Visibility.Visible;

    }

}

/// <summary>
/// Composite converter
/// </summary>
public class SetVisibilityConverter : CompositeConverter {

    public SetVisibilityConverter() : base(
      new SetVisibilityConverterBase1(),
      new SetVisibilityConverterBase2(),
      new SetVisibilityConverterBase3(),
      new SetVisibilityConverterBase4()) { }

}
