/*
 * Json.NET converter that writes a parameter as its neutral string value. On reading, it restores
 * that string into an already existing parameter instance through Restore and does not create a
 * new one.
 */
using Dental.Utils.Core;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Parameters
{
    public class IValueParameterJSON : JsonConverter<IValueParameter>
    {
        #region Public Methods
        public override IValueParameter ReadJson(JsonReader reader, Type objectType, IValueParameter? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The converter cannot construct a parameter, so it needs an existing instance to
            // restore into.
            if (!hasExistingValue)
                throw new ArgumentNullException("existingValue");

            // Only a string token or a null token passes; a null is handed to Restore unchanged.
            if ((reader.ValueType != typeof(string)) && (reader.Value is not null))
                throw new ArrayTypeMismatchException();

            existingValue.Restore((string?)reader.Value);
            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, IValueParameter? value, JsonSerializer serializer)
        {
            writer.WriteValue(value.NeutralStringValue);
        }
        #endregion
    }
}
