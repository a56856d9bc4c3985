/*
 * Writes a managed observable collection as a JSON object holding a "Count" property followed by
 * "Item0", "Item1", … properties. On reading, it accepts either that object form or a plain JSON
 * array, and fills the instance it is handed rather than creating a new one. Tokens are parsed and
 * converted to the item type on the calling thread. The changes to the collection itself
 * (SetCountUI, then SetAtUI for each index) are handed to AsyncTasks.RunInUI, which keeps them on
 * the UI side in that order.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Dental.Utils.MVVM.ManagedCollections {
    public class IManagedObservableCollectionJSON : JsonConverter<IManagedObservableCollection> {
        /// <summary>
        /// Count comes before the items so the reader can size its arrays before any item arrives.
        /// For example, two items "a" and null give {"Count":2,"Item0":"a","Item1":null}.
        /// </summary>
        public override void WriteJson(JsonWriter writer, IManagedObservableCollection value, JsonSerializer serializer) {
            var list = value.Items;

            writer.WriteStartObject();

            writer.WritePropertyName("Count");
            writer.WriteValue(list.Count);

            int i = 0;
            foreach (var val in list) {
                writer.WritePropertyName("Item" + (i++)); // standardized names
                if (val == null) {
                    writer.WriteValue((string?)null);
                } else {
                    JToken.FromObject(val).WriteTo(writer);
                }
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// An existing instance is required because the values are loaded into it in place; the
        /// same instance is returned.
        /// </summary>
        public override IManagedObservableCollection ReadJson(JsonReader reader, Type objectType, IManagedObservableCollection existingValue, bool hasExistingValue, JsonSerializer serializer) {
            if (existingValue == null) throw new ArgumentNullException(nameof(existingValue));

            if (reader.TokenType == JsonToken.StartArray) {
                reader.Read(); // past StartArray

                var tokens = new List<JToken?>();
                while (reader.TokenType != JsonToken.EndArray) {
                    try {
                        JToken? token = JToken.ReadFrom(reader);
                        tokens.Add(token);
                    } catch (Exception e) {
                        RunningLog.Instance.LogException(e);
                        throw;
                    }
                    // JToken.ReadFrom stops on the last token of the element, so this Read moves
                    // to the next element or to EndArray, which ends the loop.
                    reader.Read(); // EndArray is end token
                }

                // pre-cast everything off UI
                object?[] casts = new object?[tokens.Count];
                for (int i = 0; i < tokens.Count; i++) {
                    var token = tokens[i];
                    casts[i] = token?.ToObject(existingValue.TypeOfItems);
                }

                // The count is set first so that every index from 0 to tokens.Count-1 exists
                // before SetAtUI writes to it.
                AsyncTasks.RunInUI(() => {
                    existingValue.SetCountUI(tokens.Count);
                    for (int i = 0; i < tokens.Count; i++) {
                        existingValue.SetAtUI(i, casts[i]);
                    }
                });

            } else if (reader.TokenType == JsonToken.StartObject) {
                reader.Read(); // past StartObject
                // This reads the Count value and relies on Count being the first property, which
                // is the order WriteJson uses.
                int? count = reader.ReadAsInt32();
                reader.Read(); // past first prop name

                // Prepare array of post-cast instances off UI
                object?[] casts = new object?[count!.Value];
                bool[] inPlace = new bool[count!.Value];
                bool[] wasAdded = new bool[count!.Value];
                var target = existingValue.Items;
                // Grows target to the stated count with generated instances. Each new instance is
                // stored in casts and flagged in wasAdded, so that it is written into the
                // collection later even if it is populated in place. For example, 2 existing items
                // and Count 3 add one instance at index 2.
                while (target.Count < count)  {
                    var val = existingValue.GenerateInstance();
                    casts[target.Count] = val;
                    wasAdded[target.Count] = true;
                    target.Add(val); // seed missing values
                }
                
                // stream deserialization off UI
                for (int i = 0; i < count; i++) {
                    try {
                        // Read at a property name, the token is the whole "ItemN" property, so the
                        // actual value is its First child.
                        JToken? token = JToken.ReadFrom(reader);
                        if (token == null) {
                            casts[i] = null;
                            continue;
                        }
                        var trg = target[i];
                        Type ty = existingValue.TypeOfItems;
                        // value types --> parse to cast
                        if (ty.IsValueType || trg == null) {
                            casts[i] = token.First?.ToObject(ty);
                            continue;
                        }
                        // complex types --> replace/merge off UI in-place
                        token.Children().First().Populate(trg);
                        inPlace[i] = true;
                    } catch (Exception e) {
                        // A failing item is logged and its slot cleared, and the loop goes on with
                        // the remaining items instead of aborting the read.
                        RunningLog.Instance.LogException(e);
                        target[i] = null;
                    }
                }

                // migrate once UI freed
                AsyncTasks.RunInUI(() => {
                    existingValue.SetCountUI(count!.Value);
                    for (int i = 0; i < count; i++) {
                        // A slot is written when its value was produced by conversion, or when the
                        // object was generated here. A generated object exists only in target and
                        // casts, not yet in the collection.
                        if (!inPlace[i] || wasAdded[i]) {
                            existingValue.SetAtUI(i, casts[i]);
                        }
                    }
                });
            } else throw new InvalidCastException();

            return existingValue;
        }
    }
}
