/*
 * True for any non-null value and false for null; the parameter "!" inverts the result.
 */
using System;

namespace Dental.Utils.Core.Converters
{
    public class ValueToBoolConverterBase3 : OneWayConverter<object, bool>
    {
        public override bool SetImpl(object value, object parameter)
        {
            return (value != null) == ((parameter as string)?.Equals("!") != true);
        }
    }
}
