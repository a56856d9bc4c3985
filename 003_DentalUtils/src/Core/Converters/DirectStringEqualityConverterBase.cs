/*
 * Forward gives true only when value and parameter are non-null strings equal ignoring case. In
 * reverse, true returns the parameter string, and anything else returns "undefined".
 */
using System;

namespace Dental.Utils.Core.Converters
{
    public class DirectStringEqualityConverterBase : DataConverterBase<string, bool>
    {
        public override bool SetImpl(string value, object parameter)
        {
            return value != null && parameter != null && string.Equals(value, parameter as string, StringComparison.CurrentCultureIgnoreCase);
        }

        public override string GetImpl(bool value, object parameter)
        {
            return parameter == null
                       ? "undefined"
                       : value
                             ? parameter as string ?? "undefined"
                             : "undefined";
        }
    }
}
