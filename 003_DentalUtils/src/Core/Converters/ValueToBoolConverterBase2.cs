/*
 * True for a non-empty string and false for null or empty; the parameter "!" inverts the result.
 */
using System;

namespace Dental.Utils.Core.Converters
{
    public class ValueToBoolConverterBase2 : OneWayConverter<string, bool>
    {
        public override bool SetImpl(string value, object parameter)
        {
            return !string.IsNullOrEmpty(value) == ((parameter as string)?.Equals("!") != true);
        }
    }
}
