/*
 * Newtonsoft converter for IManagedList that writes an object with a Count property followed by
 * Item0, Item1 and so on. It reads either that object form or a plain JSON array into an existing
 * list. Array reading replaces every slot with a newly converted object. Object reading resizes
 * the list to Count and fills each slot, and an existing reference item is filled in place rather
 * than replaced.
 */
using Dental.Utils.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.MVVM.ManagedCollections;

public class IManagedListJSON : JsonConverter<IManagedList>
{
    public override void WriteJson(JsonWriter writer, IManagedList value, JsonSerializer serializer)
    {
        var items = value.Items;
        writer.WriteStartObject();
        // Example: two items, the second null, give {"Count":2,"Item0":{...},"Item1":null}.
        writer.WritePropertyName("Count");
        writer.WriteValue(items.Count);
        var i = 0;
        foreach (var item in items)
        {
            writer.WritePropertyName($"Item{i++}");
            if (item == null)
            {
                writer.WriteValue(default(string));
            }
            else
            {
                JToken.FromObject(item).WriteTo(writer);
            }
        }
        writer.WriteEndObject();
    }

    public override IManagedList ReadJson(JsonReader reader, Type objectType, IManagedList existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (existingValue == null)
        {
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
                    throw;
                }
                reader.Read();
            }

            existingValue.SetCount(tokens.Count);
            for (var i = 0; i < tokens.Count; i++)
            {
                AssignData(existingValue, tokens[i], i);
            }
        }
        else
        {
            // Object form: the first Read moves onto the Count property name and ReadAsInt32 reads
            // its value, where a missing or null value gives 0. The next Read moves onto the Item0
            // name.
            reader.Read();
            var count = reader.ReadAsInt32().GetValueOrDefault();
            reader.Read();
            existingValue.SetCount(count);
            var dst = existingValue.Items;
            for (var i = 0; i < count; i++)
            {
                try
                {
                    // Reading at a property name yields the whole property, and AssignData takes
                    // its value through First.
                    var token = JToken.ReadFrom(reader);
                    AssignData(existingValue, token, dst, i);
                }
                catch (Exception ex)
                {
                    // A failing item is logged and its slot set to null, and the loop goes on with
                    // the next index.
                    RunningLog.Instance.LogException(ex);
                    dst[i] = null;
                }
            }
        }

        return existingValue;
    }

    private static void AssignData(
        IManagedList existingValue,
        JToken data,
        List<object> dst,
        int i)
    {
        if (data == null)
        {
            dst[i] = null;
            return;
        }
        var dstItem = dst[i];
        var type = existingValue.TypeOfItems;
        // Value types and empty slots get a freshly converted object. An existing reference item
        // is passed to CleanAt and then populated from the JSON, so it keeps its identity.
        if (type.IsValueType || dst[i] == null)
        {
            existingValue.SetAt(i, data.First.ToObject(type));
        }
        else
        {
            existingValue.CleanAt(i);
            data.Children().First().Populate(dstItem);
        }
    }

    private static void AssignData(
        IManagedList existingValue,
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
