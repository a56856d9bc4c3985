/*
 * Formats the bound value using the converter parameter as a composite format string; one-way
 * only.
 */
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls
{
    public class FormatValueConverter : OneWayConverter<object, string>
    {
        public override string SetImpl(object value, object parameter)
        {
            return string.Format(parameter as string, value);
        }
    }
}
