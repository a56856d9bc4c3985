/*
 * Shows a grid row at full star height for true and collapses it to zero height for false.
 */
using Microsoft.UI.Xaml;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class BoolToGridRowHeightConverter : OneWayConverter<bool, GridLength> {

    public override GridLength SetImpl(bool value, object? parameter) =>
      value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

}
