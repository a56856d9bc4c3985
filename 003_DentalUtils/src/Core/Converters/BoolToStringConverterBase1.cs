/*
 * Turns a nullable bool into the resource string "Bool_True" or "Bool_False", treating null as
 * false.
 */
namespace Dental.Utils.Core.Converters
{
    public class BoolToStringConverterBase1 : OneWayConverter<bool?, string>
    {
        public override string SetImpl(bool? value, object parameter)
        {
            return Resources.GetString(value == null ? "Bool_" + bool.FalseString : "Bool_" + value.Value);
        }
    }
}
