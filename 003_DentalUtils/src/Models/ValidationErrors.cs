/*
 * Keeps one error message per field name in Errors and exposes it through an observable string
 * indexer. IsValid is true while no errors are stored.
 */
using System.Collections.Generic;

using Dental.Utils.MVVM;

namespace Dental.Utils.Models
{
    public class ValidationErrors : ViewModelBase
    {
        public string this[string fieldName]
        {
            get
            {
                if (!Errors.ContainsKey(fieldName))
                {
                    return string.Empty;
                }

                return Errors[fieldName];
            }

            set
            {
                // A null or whitespace value clears the field's error, and anything else adds or
                // replaces it. Both notifications fire on every set, even when nothing changed.
                if (Errors.ContainsKey(fieldName))
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        Errors.Remove(fieldName);
                    }
                    else
                    {
                        Errors[fieldName] = value;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(value))
                {
                    Errors.Add(fieldName, value);
                }

                RaisePropertyChanged("Item");
                RaisePropertyChanged("IsValid");
            }
        }

        public bool IsValid
        {
            get { return Errors.Count < 1; }
        }

        /// <summary>
        /// Writing to this dictionary directly skips the notifications that the indexer raises.
        /// </summary>
        public readonly Dictionary<string, string> Errors = new();
    }
}
