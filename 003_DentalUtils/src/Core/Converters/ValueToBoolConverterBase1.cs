/*
 * Passes the bool through, or inverts it when the parameter is the string "!".
 */
using System;

namespace Dental.Utils.Core.Converters
{
    public class ValueToBoolConverterBase1 : OneWayConverter<bool, bool>
    {
        public override bool SetImpl(bool value, object parameter)
        {
            return value == ((parameter as string)?.Equals("!") != true);
        }
    }
}
