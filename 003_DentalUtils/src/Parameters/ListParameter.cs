using Dental.Utils.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dental.Utils.Parameters
{
    public class ListParameter<T> : ValueParameter<T>
    {
        #region Private Fields

        private readonly ObservableCollection<T> _possibleValues = new ObservableCollection<T>();

        #endregion Private Fields

        #region Public Constructors

        public ListParameter(string name, T value, List<T>? possibleValues = null) : base(name, value)
        {
            //The linq: because Values is a readonly collection that cannot be set, We need to add the default enum values.

            _possibleValues.UIAddRange(possibleValues ?? Enum.GetValues(typeof(T)).Cast<T>().ToList());
        }

        public ObservableCollection<T> PossibleValues => _possibleValues;

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// A value not in the list falls back to the first entry, so the list must never be empty.
        /// </summary>
        protected override T? ValidateValue(T? val)
        {
            //If nothing assigne the current.
            if(val is null)
                return Value;

            //If out of range, return safe option from list.
            if (_possibleValues.Contains(val) == false)
                return _possibleValues[0];

            return val;
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Returns -1 when the current value is not in the list.
        /// </summary>
        public int Index()
        {
            return _possibleValues.IndexOf(Value) ;
        }
        #endregion Public Methods
    }
}
