/*
 * Maps an enumerative numeric field to a Parameter whose range is pinned to the single chosen
 * value. The field's dependent fields and rule id are not carried over.
 */
namespace Dental.Utils.Core
{
    public class DefaultNumericEnumerativeDentalProjectFieldRenderer : DentalProjectFieldRendererBase<Parameter, JsonNumericEnumerativeField>
    {
        public override Parameter Render(int toothNumber, JsonNumericEnumerativeField field)
        {
            Parameter dynamicElement = new Parameter
            {
                ShortName = field.ShortName,
            };
            dynamicElement.Value = field.Value;
            // With Value 3, the Parameter gets Value, MinValue and MaxValue all set to 3, so no
            // other value fits the range.
            dynamicElement.MinValue = field.Value;
            dynamicElement.MaxValue = field.Value;

            return dynamicElement;
        }
    }
}
