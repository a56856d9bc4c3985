/*
 * Converts a material property into a Dynamic tagged "mp", passing the property's short name and
 * string value through unchanged. The tooth number is not used.
 */
namespace Dental.Utils.Core
{
    public class DefaultPropertiesDentalProjectFieldRenderer : DentalProjectFieldRendererBase<Dynamic, JsonMaterialProperty>
    {
        public override Dynamic Render(int toothNumber, JsonMaterialProperty property)
        {
            return new Dynamic
            {
                DataType = "mp",
                Name = property.ShortName,
                Value = property.Value,
            };
        }
    }
}
