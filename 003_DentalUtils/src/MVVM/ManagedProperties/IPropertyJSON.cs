using System;
using System.Linq;

using Dental.Utils.Core;
using Dental.Utils.JSONUtils;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dental.Utils.MVVM.ManagedProperties
{
	/// <summary>
	/// Serialize or deserialize VALUES for of IProperty, so that during deserialization we don't need to create a new property each time.
	/// The order of properties is naturally preserved, e.g. [assuming P1-P4 are IProperty references] the JSON with:
	/// {
	///		"Prop1" : P1,
	///		"Prop2" : P2,
	///		"Prop3" : P3,
	///		"Prop4" : P4,
	/// }
	/// will serialize the universal value of each property
	/// and then deserialize it back to the relevant property.
	/// </summary>
	public class IPropertyJSON : JsonConverter<IProperty>
	{
		/// <summary>
		/// Writes null for a null value; externally stored values are written as the string key
		/// returned by the history storage, and all other values inline.
		/// </summary>
		public override void WriteJson(JsonWriter writer, IProperty value, JsonSerializer serializer)
		{
			object? u = value.Universal;
			if (u == null)
			{
				writer.WriteValue(default(string));
			}
			else if (value.IsExternallyStored)
			{
				string? l = u == null ? null : ExternalHistoryStorage.Instance.SaveData(u);
				writer.WriteValue(l);
			}
			else
			{
				JToken t = JToken.FromObject(u, serializer);
				t.WriteTo(writer);
			}
		}

		public override IProperty ReadJson(JsonReader reader, Type objectType, IProperty? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			// Values are read into an existing property instance, so a call without one cannot be
			// handled.
			if (!hasExistingValue)
			{
				throw new ArgumentNullException(nameof(existingValue));
			}

			JToken load = JToken.ReadFrom(reader);
			try
			{
				// Added to the shared serializer once, so later reads reuse the same converter.
				if (!serializer.Converters.OfType<VersionConverter>().Any()) { serializer.Converters.Add(new VersionConverter()); }

				if (existingValue!.IsExternallyStored)
				{
					// Externally stored values are read as a key string and loaded from the
					// history storage as the property's type.
					string ls = load.Value<string>()!;
					object? li = ExternalHistoryStorage.Instance.Load(existingValue.GetTypeOf(), ls);
					existingValue.Universal = li;
				}
				else
				{
					object? li = load.ToObject(existingValue.GetTypeOf(), serializer);
					existingValue.Universal = li;
				}
			}
			catch (JsonException)
			{
				// This property is broken / no longer supported, ignore it
			}

			// A JsonException leaves the earlier value in place and still returns the property, so
			// one unreadable entry does not abort the whole load.
			return existingValue;
		}
	}
}
