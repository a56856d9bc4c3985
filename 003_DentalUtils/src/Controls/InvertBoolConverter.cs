using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class InvertBoolConverter : DataConverterBase<bool, bool> {
    /// <summary>
    /// Both directions flip, so a two-way binding writes back the inverse of what it shows.
    /// </summary>
    public override bool GetImpl(bool value, object? parameter) => !value;

    public override bool SetImpl(bool value, object? parameter) => !value;

}
