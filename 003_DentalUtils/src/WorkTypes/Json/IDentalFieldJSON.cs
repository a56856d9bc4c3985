/*
 * Converts IDentalField values to and from a flat JSON object of six properties. The reader is
 * positional: it expects exactly the property order that WriteJson emits. The TextType string
 * chooses which concrete field class is created.
 */
using System;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class IDentalFieldJSON : JsonConverter<IDentalField>
{
    /// <summary>
    /// Always creates a new instance. A non-null existingValue is rejected, so the serializer must
    /// not try to populate an existing field.
    /// </summary>
    public override IDentalField ReadJson(JsonReader reader, Type objectType, IDentalField existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (existingValue != null)
        {
            throw new ArgumentNullException(nameof(existingValue));
        }

        // Each Read steps onto the next property name, and the ReadAsString that follows returns
        // that property's value. Names are never checked, so the values must arrive in the order
        // Id, GroupShortName, ShortName, TextDomain, TextType, TextValue. An Id that does not
        // convert becomes Guid.Empty, and a missing string becomes empty.
        reader.Read();
        var id = Conversions.AsGuid(reader.ReadAsString()) ?? Guid.Empty;
        reader.Read();
        var groupName = reader.ReadAsString() ?? string.Empty;
        reader.Read();
        var shortName = reader.ReadAsString() ?? string.Empty;
        reader.Read();
        var textDomain = reader.ReadAsString() ?? string.Empty;
        reader.Read();
        var textType = reader.ReadAsString() ?? string.Empty;
        reader.Read();
        var textValue = reader.ReadAsString() ?? string.Empty;
        // Moves past the last value onto the object's end token, so the serializer resumes after
        // this object.
        reader.Read();
        
        // Unknown TextType strings throw ArgumentException rather than producing a partial field.
        return textType switch
        {
            "BooleanField" => new DentalBooleanField() {Id = id, ShortName = shortName, GroupShortName = groupName, TextDomain = textDomain, TextValue = textValue},
            "NullableBooleanField" => new DentalNullableBooleanField() {Id = id, ShortName = shortName, GroupShortName = groupName, TextDomain = textDomain, TextValue = textValue},
            "TextField" => new DentalTextField() {Id = id, ShortName = shortName, GroupShortName = groupName, TextDomain = textDomain, TextValue = textValue},
            "NumericField" => new DentalNumericField() {Id = id, ShortName = shortName, GroupShortName = groupName, TextDomain = textDomain, TextValue = textValue},
            "ProfileField" => new DentalProfileField() {Id = id, ShortName = shortName, GroupShortName = groupName, TextDomain = textDomain, TextValue = textValue},
            _ => throw new ArgumentException(),
        };
    }

    public override void WriteJson(JsonWriter writer, IDentalField value, JsonSerializer serializer)
    {
        writer.WriteStartObject();

        // The write order here must stay in step with the positional reads in ReadJson, or loading
        // a saved file assigns values to the wrong properties.
        writer.WritePropertyName(nameof(IDentalField.Id));
        writer.WriteValue(value.Id);
        
        writer.WritePropertyName(nameof(IDentalField.GroupShortName));
        writer.WriteValue(value.GroupShortName);

        writer.WritePropertyName(nameof(IDentalField.ShortName));
        writer.WriteValue(value.ShortName);
        
        writer.WritePropertyName(nameof(IDentalField.TextDomain));
        writer.WriteValue(value.TextDomain);
        
        writer.WritePropertyName(nameof(IDentalField.TextType));
        writer.WriteValue(value.TextType);

        writer.WritePropertyName(nameof(IDentalField.TextValue));
        writer.WriteValue(value.TextValue);
        
        writer.WriteEndObject();
    }
}
