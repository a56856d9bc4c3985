/*
 * Flips visibility with the same rule in both directions: Visible becomes Collapsed and any other
 * value becomes Visible, so converting back restores the original.
 */
using Microsoft.UI.Xaml;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class InvertVisibilityConverter : DataConverterBase<Visibility, Visibility> {
    public override Visibility GetImpl(Visibility value,object? parameter) => value != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

    public override Visibility SetImpl(Visibility value, object? parameter) => value != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

}
