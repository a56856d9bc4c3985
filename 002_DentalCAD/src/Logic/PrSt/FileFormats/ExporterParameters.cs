using System;
using System.Collections.Generic;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    /// <summary>
    /// Specifies the parameters needed to create a print file from an input model
    /// </summary>
    public class ExporterParameters
    {
        /// <summary>
        /// Holds values of any type; the type is only checked when they are read.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Stores a value for the specified key.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Retrieves the value for the specified key, cast to T.
        /// Throws if key not found or type mismatch.
        /// </summary>
        public T Get<T>(string key)
        {
            if (!_values.TryGetValue(key, out var obj))
                throw new KeyNotFoundException($"Key `{key}` not found.");

            // Uses the runtime type check, so a stored int cannot be read as long, and a stored
            // null is reported as a cast failure.
            if (obj is not T val)
                throw new InvalidCastException(
                    $"Value for key `{key}` cannot be cast to {typeof(T).Name}.");

            return val;
        }

        /// <summary>
        /// Attempts to retrieve the value for the specified key, cast to T.
        /// Returns false if the key is missing or type mismatch.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            if (_values.TryGetValue(key, out var obj) && obj is T val)
            {
                value = val;
                return true;
            }

            value = default!;
            return false;
        }
    }
}
