/*
 * Converts a bool to Bold or Normal font weight and back; a parameter of exactly "!" inverts both
 * directions.
 */
using System;
using Windows.UI.Text;
using Microsoft.UI.Text;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class BoolToFontWeightConverter : DataConverterBase<bool, FontWeight> {

    /// <summary>
    /// Only the numeric Weight is compared with Bold, so any other weight reads back as not bold.
    /// </summary>
    public override bool GetImpl(FontWeight value, object? parameter) =>
      !string.Equals(parameter as string, "!") == (value.Weight == FontWeights.Bold.Weight);

    public override FontWeight SetImpl(bool value, object? parameter) =>
      string.Equals(parameter as string, "!") == value ? FontWeights.Normal : FontWeights.Bold;

}
