/*
 * Renders a text field as a plain Dynamic tagged "text", unless the rule collection returns a
 * special renderer for the field's RuleId. In that case the special renderer produces the result.
 */
namespace Dental.Utils.Core
{
    public class DefaultTextDentalProjectFieldRenderer : DentalProjectFieldRendererBase<Dynamic, JsonTextField>
    {
        public override Dynamic Render(int toothNumber, JsonTextField field)
        {
            //Check for special rendering in this type of field
            DentalProjectFieldRendererBase<Dynamic, JsonTextField> specialHandler = RuleCollection.GetSpecialTextRenderer(field.RuleId);

            // A null lookup means no special rule applies, so only the name and value are copied.
            if (specialHandler == null)
            {
                return new Dynamic
                {
                    DataType = "text",
                    Name = field.ShortName,
                    Value = field.Value,
                };
            }
            else
            {
                // The tooth number is passed through because special renderers such as the
                // jaw-based one choose their output by tooth.
                return specialHandler.Render(toothNumber, field);
            }
        }
    }
}
