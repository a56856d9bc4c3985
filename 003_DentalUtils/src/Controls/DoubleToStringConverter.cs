/*
 * Converts between a nullable double and its string form; text that does not parse becomes 0
 * rather than null, while a null value becomes an empty string.
 */
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls
{
    public class DoubleToStringConverter : DataConverterBase<double?,string>
    {
        public override double? GetImpl(string value, object parameter)
        {
            if (double.TryParse(value, out var d))
                return d;
            else
                return 0d;
        }

        public override string SetImpl(double? value, object parameter)
        {
            return value?.ToString() ?? "";
        }
    }
}
