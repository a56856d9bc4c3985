/*
 * Copies a numeric field into a Parameter one to one, carrying over its nullable value, bounds and
 * step size. The tooth number is not used.
 */
namespace Dental.Utils.Core
{
    public class DefaultNumericDentalProjectFieldRenderer : DentalProjectFieldRendererBase<Parameter, JsonNumericField>
    {
        public override Parameter Render(int toothNumber, JsonNumericField field)
        {
            return new Parameter
            {
                ShortName = field.ShortName,
                Value = field.Value,
                MinValue = field.MinValue,
                MaxValue = field.MaxValue,
                StepSize = field.StepSize,
            };
        }
    }
}
