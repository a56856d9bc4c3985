/*
 * Parameter limited to a list of allowed values and always exposed to the UI; without an explicit
 * list it is filled with every value of the enum T.
 */
using Dental.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dental.VisLib.Articulator
{
	public class ArticulatorListParameter<T> : ArticulatorValueParameter<T>
	{
		readonly ObservableCollection<T> _possibleValues = new ObservableCollection<T>();
		public ObservableCollection<T> PossibleValues => _possibleValues;

		public ArticulatorListParameter(string name, T value, EArticulatorParameterCategory category, List<T> possibleValues = null, int order = int.MaxValue)
			: base(name, value, category, string.Empty, order)
		{
			// When possibleValues is null, T must be an enum type, because GetEnumValues throws
			// otherwise.
			_possibleValues.UIAddRange(
				possibleValues ?? (typeof(T).GetEnumValues() as IEnumerable).Cast<T>().ToList());
			ExposeToUI = true;
		}

		protected override T ValidateValue(T val)
		{
			// Null keeps the current value, and a value outside the list falls back to its first
			// entry, so the list must not be empty.
			if (val == null)
				return base.Value;

			if (!_possibleValues.Contains(val))
				return _possibleValues[0];

			return (T)val;
		}
	}
}
