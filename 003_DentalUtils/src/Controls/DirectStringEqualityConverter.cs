/*
 * Shows an element only when the bound string equals the parameter, ignoring case under the
 * current culture, and maps visibility back to that parameter string.
 */
using System;
using Microsoft.UI.Xaml;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

/// <summary>
/// Base1: String (only)
/// </summary>
public class DirectStringEqualityConverterBase1 : DataConverterBase<string, Visibility> {

    public override Visibility SetImpl(string? value, object? parameter) =>
      value is null || parameter is null || !string.Equals(value, parameter as string, StringComparison.CurrentCultureIgnoreCase)
        ? Visibility.Collapsed
        : Visibility.Visible;

    /// <summary>
    /// Converting back yields the parameter only when the state is Visible and the parameter is a
    /// string; otherwise it yields "undefined".
    /// </summary>
    public override string GetImpl(Visibility value, object? parameter) =>
      parameter is null ? "undefined" : (value == Visibility.Visible && parameter is string res) ? res : "undefined";

}

/// <summary>
/// Composite converter
/// </summary>
public class DirectStringEqualityConverter : CompositeConverter {

    public DirectStringEqualityConverter() : base(new DirectStringEqualityConverterBase1(), AllConverters.DSEC) { }

}
