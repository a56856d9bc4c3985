using System;
using System.Collections.Generic;
using Dental.Utils.Core;

namespace Dental.Utils.Caml
{
    /// <summary>
    /// DataManager persists condition fields.
    /// </summary>
    [Singleton]
    public class DataManager
    {
        #region constructors

        /// <summary>
        /// Keys are kept lower-cased, so field names are matched ignoring case.
        /// </summary>
        private readonly Dictionary<string, bool> _conditionFields = new Dictionary<string, bool>();

        private readonly Object _lock = new Object();

        /// <summary>
        /// Private, so the only instance is the nested singleton.
        /// </summary>
        private DataManager()
        {
            Reset();
        }

        #endregion

        #region properties

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                // The nested class's static constructor creates the instance on first access.
                return Nested.SingletonInstance;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        ///     Sets a condition field.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        public void SetConditionField(string field, bool value)
        {
            // All access goes through the same lock, so the dictionary can be used from several
            // threads.
            lock (_lock)
            {
                _conditionFields[field.ToLower()] = value;
            }
        }

        /// <summary>
        ///     Resets a condition field.
        /// </summary>
        /// <param name="field"></param>

        public void ResetConditionField(string field)
        {
            // A key that is not present is ignored.
            lock (_lock)
            {
                _conditionFields.Remove(field.ToLower());
            }
        }

        /// <summary>
        ///     Resets the condition fields.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _conditionFields.Clear();
            }
        }

        /// <summary>
        ///     Gets the condition value.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool GetConditionValue(string field)
        {
            lock (_lock)
            {
                // A field that was never set, or was reset, reads as false; a null field throws
                // here.
                if (!_conditionFields.TryGetValue(field.ToLower(), out var conditionFieldValue))
                {
                    conditionFieldValue = false;
                }

                return conditionFieldValue;
            }
        }

        #endregion

        private class Nested
        {
            internal static readonly DataManager SingletonInstance;

            static Nested()
            {
                SingletonInstance = new DataManager();
            }
        }
    }
}
