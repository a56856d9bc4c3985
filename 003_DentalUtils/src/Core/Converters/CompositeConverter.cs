/*
 * Chains several typed converters behind one IValueConverter and hands each call to the first
 * converter, in list order, whose types fit both the value and the binding target. A converter is
 * passed over when the value doesn't match its source type or its result type can't be assigned to
 * targetType. Null is returned when no converter fits.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.UI.Xaml.Data;

namespace Dental.Utils.Core.Converters
{
    public class CompositeConverter : IValueConverter
    {
        private static readonly Type TypeObject = typeof(Object);

        private readonly IDataConverter[] _converters;
        private readonly bool _covariant;
        private readonly bool _contravariant;

        public CompositeConverter(params IDataConverter[] converters)
        {
            _converters = converters;
            // True when the converters declare more than one distinct input type; only then must a
            // converter's input be Nullable<> to accept a null value.
            _covariant = _converters.Select(c => c.GetInputType()).Distinct().Count() > 1;
            _contravariant = _converters.Select(c => c.GetOutputType()).Distinct().Count() > 1;
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            for (var index = 0; index < _converters.Length; index++)
            {
                var converter = _converters[index];
                // A converter taking object, and the last one in the list, skip the value check,
                // so the last acts as fallback. Example: with string→bool then object→bool, the
                // value 5 skips the first, and for a bool target the second returns true.
                if (TypeObject != converter.GetInputType() && index != _converters.Length - 1)
                {
                    if (value == null)
                    {
                        // Null passes here when all inputs share one type or this input is
                        // Nullable<>; otherwise a later converter gets it.
                        if (!_covariant || converter.IsInputNullable)
                        {
                            //non-generic first and non-nullable already in statement
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (!converter.GetInputType().IsInstanceOfType(value))
                    {
                        continue;
                    }
                }
                if (targetType.IsAssignableFrom(converter.GetOutputType()))
                {
                    return converter.Convert(value, targetType, parameter, language);   
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            for (var index = 0; index < _converters.Length; index++)
            {
                var converter = _converters[index];
                // Mirror of Convert: output types decide which converter takes the value, and its
                // input type must suit targetType.
                if (TypeObject != converter.GetOutputType() && index != _converters.Length-1)
                {
                    if (value == null)
                    {
                        if (!_contravariant || converter.IsOutputNullable)
                        {
                            //non-generic first and non-nullable already in statement
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (!converter.GetOutputType().IsInstanceOfType(value))
                    {
                        continue;
                    }
                }
                if (targetType.IsAssignableFrom(converter.GetInputType()))
                {
                    return converter.ConvertBack(value, targetType, parameter, language);   
                }
            }
            return null;
        }
    }
}
