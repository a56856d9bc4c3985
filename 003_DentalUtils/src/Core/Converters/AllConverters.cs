/*
 * Creates one instance of each converter type when the class is first initialized and exposes it
 * through a public static field. Bindings and code can then reuse a single converter object
 * instead of constructing their own. The fields aren't readonly, so assigning one at run time
 * changes what every later reader of that field gets.
 */
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Data;

namespace Dental.Utils.Core.Converters
{
    public static class AllConverters
    {
        public static ResourceConverterBase1 RC1 = new ResourceConverterBase1();
        public static ResourceConverterBase2 RC2 = new ResourceConverterBase2();
        public static DoubleToStringConverter DTSC = new DoubleToStringConverter();
        public static BoolToStringConverterBase1 BTSC1 = new BoolToStringConverterBase1();
        public static BoolToStringConverterBase2 BTSC2 = new BoolToStringConverterBase2();
        public static FormatValueConverter FVC = new FormatValueConverter();
        public static DirectStringEqualityConverterBase DSEC = new DirectStringEqualityConverterBase();
        public static NullifyStringConverter NSC = new NullifyStringConverter();
        public static ValueToBoolConverterBase1 VTBC1 = new ValueToBoolConverterBase1();
        public static ValueToBoolConverterBase2 VTBC2 = new ValueToBoolConverterBase2();
        public static ValueToBoolConverterBase3 VTBC3 = new ValueToBoolConverterBase3();
    }
}
