/*
 * Newtonsoft converter that writes an ICompatibleCollection as a JSON array of its elements and
 * reads such an array back into an existing collection. Reading collects all element tokens first.
 * It then resizes the collection and converts and stores each token inside AsyncTasks.RunInUI.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Dental.Utils.MVVM.ManagedCollections;

public class ICompatibleCollectionJSON : JsonConverter<ICompatibleCollection>
{
    public override void WriteJson(JsonWriter writer, ICompatibleCollection value, JsonSerializer serializer)
    {
        var items = value.Elements;
        writer.WriteStartArray();
        foreach (var item in items)
        {
            if (item == null)
            {
                // A null item is written as a JSON null, so the array keeps the
                // item's position.
                writer.WriteNull();
            }
            else
            {
                JToken.FromObject(item).WriteTo(writer);
            }
        }
        writer.WriteEndArray();
    }

    public override ICompatibleCollection ReadJson(JsonReader reader, Type objectType, ICompatibleCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (existingValue == null)
        {
            // Reading only fills a collection that already exists and never creates one.
            throw new ArgumentNullException(nameof(existingValue));
        }

        // The expected format is that of a JSON array.
        if (reader.TokenType == JsonToken.StartArray)
        {
            // Steps past StartArray. Each ReadFrom consumes one element, and the Read after it
            // moves to the next element or to EndArray.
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
                    // A malformed element is logged and the exception rethrown before anything is
                    // applied to the collection.
                    RunningLog.Instance.LogException(ex);
                    throw;
                }
                reader.Read();
            }

            AsyncTasks.RunInUI(() =>
            {
                // The count is set first, and conversion to TypeOfItems happens inside this UI
                // callback.
                existingValue.SetCount(tokens.Count);
                for (var i = 0; i < tokens.Count; i++)
                {
                    AssignData(existingValue, tokens[i], i);
                }
            });
        }
        // Any token other than StartArray leaves the collection as it was.
        return existingValue;
    }

    private static void AssignData(
        ICompatibleCollection existingValue,
        JToken data, int i)
    {
        if (data == null)
        {
            existingValue.SetAt(i, null);
            return;
        }
        existingValue.SetAt(i, data.ToObject(existingValue.TypeOfItems));
    }
}
