using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls
{
    public class DoubleNullStringConverter : DataConverterBase<double?, string>
    {
        public override double? GetImpl(string value, object parameter)
        {
            // Text that does not parse, an empty field included, becomes null.
            return double.TryParse(value, out var d) ? d : null;
        }

        public override string SetImpl(double? value, object parameter)
        {
            // Null becomes an empty string.
            return value?.ToString() ?? "";
        }
    }
}
