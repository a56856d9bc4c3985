/*
 * Passes a bound value through as a string only when it is a non-empty string, and turns anything
 * else, including an empty string or a non-string, into null.
 */
using Dental.Utils.Core.Converters;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls
{
    public class NullifyStringConverter : OneWayConverter<object, string>
    {
        public override string SetImpl(object value, object parameter)
        {
            var str = value as string;
            if (str == null) return null;
            if (!string.IsNullOrEmpty(str)) return str;


            return null;
        }


    }
}
