/*
 * Abstract base for editable field models that tracks identity, display name, visibility flags, a
 * dirty flag and whether the current value is an override. Each subclass supplies
 * IsSetToOriginalDefault, which the HasOverrides setter consults on every assignment.
 */
using Dental.Utils.MVVM;
using System;

namespace Dental.Utils.WorkTypes.Xml
{
    public abstract class DentalFieldBase : PropertyChangedBase
    {
        /// <summary>
        /// Static, so one callback is shared by all fields; the last constructor that assigns it
        /// wins.
        /// </summary>
        protected static System.Action _textFieldChanged;
        private Guid _id = Guid.Empty;
        private string _shortName = string.Empty;
        private bool _hasOverrides = false;

        public Guid Id { 
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public string ShortName
        { 
            get
            {
                return _shortName;
            }
            protected set
            {
                _shortName = value;
            }
        }
        public string DisplayName
        {
            get
            {
                // For example, ShortName Shade_Guide falls back to "Shade Guide". ShortName must
                // not be null here.
                return Resources.GetStringOrDefault(ShortName, ShortName.Replace("_", " "));
            }
        }

        public bool HasOverrides { 
            get
            {
                return _hasOverrides;
            } 
            set
            {
                // Any value is replaced by false while the field matches its original default, so
                // true is kept only when there is a real difference.
                if(IsSetToOriginalDefault() == false)
                {
                    _hasOverrides = value;
                }
                else
                {
                    _hasOverrides = false;
                }
            } 
        }

        public bool IsAdvanced { get; protected set; } = false;
        public bool IsHiddenFromUser { get; protected set; } = false;
        public bool IsDirty { get; set; }

        public object OriginalDefaultValue { get; set; } = null;
        protected abstract bool IsSetToOriginalDefault();
    }
}
