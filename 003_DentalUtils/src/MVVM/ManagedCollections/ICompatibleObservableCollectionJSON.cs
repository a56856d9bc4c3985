/*
 * Uses the same array format as the plain collection converter, for
 * ICompatibleObservableCollection. Reading differs in where the work happens: tokens are converted
 * to TypeOfItems before the UI call. Only SetCountUI and SetAtUI then run through
 * AsyncTasks.RunInUI.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Dental.Utils.MVVM.ManagedCollections;

public class ICompatibleObservableCollectionJSON : JsonConverter<ICompatibleObservableCollection>
{
    public override void WriteJson(JsonWriter writer, ICompatibleObservableCollection value, JsonSerializer serializer)
    {
        var items = value.Elements;
        writer.WriteStartArray();
        foreach (var item in items)
        {
            if (item == null)
            {
                writer.WriteNull();
            }
            else
            {
                JToken.FromObject(item).WriteTo(writer);
            }
        }
        writer.WriteEndArray();
    }

    public override ICompatibleObservableCollection ReadJson(JsonReader reader, Type objectType, ICompatibleObservableCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (existingValue == null)
        {
            // Reading only fills an existing collection.
            throw new ArgumentNullException(nameof(existingValue));
        }

        // The expected format is that of a JSON array.
        if (reader.TokenType == JsonToken.StartArray)
        {
            reader.Read();
            var tokens = new List<JToken>();
            while (reader.TokenType != JsonToken.EndArray)
            {
                try
                {
                    var token = JToken.ReadFrom(reader);
                    tokens.Add(token);
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                    // A malformed element is logged and rethrown before any item is changed.
                    throw;
                }
                reader.Read();
            }

            // casts has one slot per token, indexed like the target, and a null token leaves a
            // null slot.
            var casts = new object[tokens.Count];
            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                // A conversion error here is thrown before the UI call, so the collection is not
                // resized.
                casts[i] = token?.ToObject(existingValue.TypeOfItems);
            }

            AsyncTasks.RunInUI(() =>
            {
                existingValue.SetCountUI(tokens.Count);
                for (var i = 0; i < tokens.Count; i++)
                {
                    existingValue.SetAtUI(i, casts[i]);
                }
            });
        }
        // Any other starting token returns the collection untouched.
        return existingValue;
    }
}
