/*
 * Converts a boolean field into a Dynamic tagged "bool", written as lowercase text: true becomes
 * "true", and a null value becomes an empty string.
 */
using System;

namespace Dental.Utils.Core
{
    public class DefaultBooleanDentalProjectFieldRenderer : DentalProjectFieldRendererBase<Dynamic, JsonBooleanField>
    {
        public override Dynamic Render(int toothNumber, JsonBooleanField field)
        {
            return new Dynamic
            {
                DataType = "bool",
                Name = field.ShortName,
                Value = field.Value.ToString().ToLower(),
            };
        }
    }
}
