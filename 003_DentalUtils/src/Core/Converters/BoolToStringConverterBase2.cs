/*
 * Ignores its input and parameter and always returns the text "False".
 */
namespace Dental.Utils.Core.Converters
{
    public class BoolToStringConverterBase2 : OneWayConverter<object, string>
    {
        public override string SetImpl(object value, object parameter)
        {
            return bool.FalseString;
        }
    }
}
