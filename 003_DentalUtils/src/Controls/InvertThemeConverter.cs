/*
 * Returns the opposite theme for one-way binding: Light becomes Dark, while Dark and Default both
 * become Light.
 */
using Microsoft.UI.Xaml;
using System;

namespace Dental.Utils.Controls;

using Core.Converters;

[Obsolete("Inefficient coding! Must be UIProperty with autocomputation")]
public class InvertThemeConverter : OneWayConverter<ElementTheme, ElementTheme> {
    public override ElementTheme SetImpl(ElementTheme value, object? parameter)
        => value != ElementTheme.Light ? ElementTheme.Light : ElementTheme.Dark;

}
