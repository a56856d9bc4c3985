/*
 * Turns bound values into a truth test for WPF bindings and maps that test to Visibility, bool, a
 * number or a string. The single-value Convert decides truth by value type: null and unset are
 * false, nullable dates and times test HasValue, radio buttons their check state, enums compare to
 * the parameter (HasFlag for [Flags] types), bools count as themselves and strings count when
 * non-empty. A leading "!" in the string parameter inverts the result. The multi-value Convert
 * runs the single-value one on each element and stops as soon as the any-or-all outcome is known.
 * ConvertBack is not supported in either direction.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Installer
{
    public class EqualConverter : IValueConverter, IMultiValueConverter
    {
        #region Public Methods And Operators

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool equal = true;
            var p = parameter as string;
            string ps = parameter as string;

            // A parameter such as "!Text" sets negate, and trimmedParam becomes "Text" for use as
            // the returned string.
            bool negate = parameter is string && ps.StartsWith("!");
            
            string trimmedParam = p?.TrimStart('!').Trim();
            
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                equal = false;
            }
            else if (value is DateTime?)
            {
                equal = ((DateTime?)value).HasValue;
            }
            else if (value is TimeSpan?)
            {
                equal = ((TimeSpan?)value).HasValue;
            }
            else if (value is System.Windows.Controls.RadioButton)
            {
                equal = (value as System.Windows.Controls.RadioButton).IsChecked.GetValueOrDefault();
            }
            else if (value is System.Enum valueEnum && parameter is System.Enum paramEnum)
            {
                // For a [Flags] enum, value Yes|OK with parameter OK gives true; a non-flags enum
                // needs exact equality.
                equal = valueEnum.GetType().IsDefined(typeof(FlagsAttribute), false) && valueEnum != null ? valueEnum.HasFlag(paramEnum) : valueEnum.Equals(paramEnum);
            }
            else if (value is bool)
            {
                var b = (bool)value;
                equal = b;
            }
            else if (value is string valueAsString)
            {
                equal = !string.IsNullOrEmpty(valueAsString);
            }

            if (targetType == typeof(Visibility))
            {
                return equal == !negate ? Visibility.Visible : Visibility.Collapsed;
            }

            // With no parameter text and a target other than string, a bool is returned whatever
            // the target type; otherwise the trimmed parameter is returned when the test passes
            // and null when it fails.
            if (targetType == typeof(bool) || (targetType != typeof(string) && string.IsNullOrEmpty(trimmedParam)))
            {
                // just require a simple bool
                var test = equal == !negate;
                return test;
            }

            // return the string to insert as the binding value!
            return equal != !negate ? null : trimmedParam;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool equal = false;
            string ps = parameter as string ?? string.Empty;

            // Without a leading "!", negate is true, and the results below compare equal ==
            // negate, so an unprefixed parameter yields true or Visible when the test passes.
            bool negate = !ps.StartsWith("!");
            // Parameter text containing "all" requires every value to pass; otherwise one passing
            // value is enough.
            bool all = ps.ToLowerInvariant().Contains("all");

            var includeNumeric = targetType == typeof(int) || targetType == typeof(double);

            // With "enum" in the parameter and all enum values of one type, the first value is
            // tested against each following enum value, which is passed as the parameter.
            var commonEnum = ps.ToLowerInvariant().Contains("enum") && values.Where(w => w is Enum).All(w => w.GetType() == values.First().GetType()) ? values.First() : null;
            if (commonEnum != null)
            {
                foreach (var value in values.Where(w => w is Enum).Skip(1))
                {
                    equal = (bool)Convert(commonEnum, typeof(bool), value, culture);
                    if (equal && !all)
                    {
                        break;
                    }
                    if (!equal && all)    // not all are equal!
                    {
                        break;
                    }
                }
            }
            else
            {
                // For int or double targets, values of exactly that type are skipped here, because
                // they are the payload returned below rather than conditions.
                foreach (var value in includeNumeric ? values.Where(w => w?.GetType() != targetType) : values)
                {
                    equal = (bool)Convert(value, typeof(bool), null, culture);
                    if (equal && !all)
                    {
                        break;
                    }
                    if (!equal && all)    // not all are equal!
                    {
                        break;
                    }
                }
            }

            if (includeNumeric)
            {
                // For an unprefixed parameter, a failed test returns zero of the target's type,
                // and a passed test returns the first int or double among the values.
                if (equal != negate)
                {
                    if (targetType == typeof(double))
                    {
                        return 0.0;
                    }

                    return 0;
                }

                return values.Where(w => w is int || w is double).First();
            }
            else if (targetType == typeof(Visibility))
            {
                return equal == negate ? Visibility.Visible : Visibility.Collapsed;
            }

            return equal == negate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
