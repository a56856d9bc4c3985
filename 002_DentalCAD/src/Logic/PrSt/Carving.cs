/*
 * Keeps a carving as a list of integer indices in a PropertyA, plus the name of a preset, for
 * Newtonsoft JSON. The Indices setter passes incoming lists into IndicesEx, and Clear resets it.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Core.Async;
using Dental.Utils.Managing;
using Dental.Utils.WorkTypes;
using Dental.Utils.WorkTypes.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using OxyPlot.Axes;
using Dental.Utils.MVVM;

namespace Dental.CAD.Logic.PrSt
{
    public class Carving
    {
        /// <summary>
        /// This property has no getter, so it only takes values in. IndicesEx and Preset are what
        /// carry the data.
        /// </summary>
        [JsonProperty]
        public List<int> Indices
        {
            set
            {
                // A null or empty list leaves IndicesEx as it was, so an empty input never
                // replaces indices already held.
                var indices = value?.ToArray() ?? [];
                if (indices.Length != 0)
                    IndicesEx.Set(indices);
            }
        }

        [JsonConstructor]
        public Carving() => IndicesEx = new PropertyA<int>(PropertyExtensions.NonNullArrayProperty<int>()) { IsExternallyStored = true };

        public Carving(IEnumerable<int> indices, string preset)
        {
            IndicesEx = new PropertyA<int>(PropertyExtensions.NonNullArrayProperty(indices)) { IsExternallyStored = true };
            Preset = preset;
        }

        [JsonProperty]
        public readonly PropertyA<int> IndicesEx;

        [JsonProperty] public string Preset;

        public void Clear() => IndicesEx.Set(null);
    }
}
