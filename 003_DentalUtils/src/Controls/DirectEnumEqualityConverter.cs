using System;
using System.Collections.Concurrent;
using Dental.Utils.Core.Converters;
using Microsoft.UI.Xaml.Data;

namespace Dental.Utils.Controls;

/// <summary>
/// Checks an enum value against the member named by the parameter, for any enum: each enum type
/// gets its own DirectEnumEqualityConverterBase, taken from the value on the way in and from the
/// target type on the way back.
/// </summary>
public class DirectEnumEqualityConverter : IValueConverter {

    private sealed class Typed<T> : DirectEnumEqualityConverterBase<T> where T : struct { }

    private static readonly ConcurrentDictionary<Type, IValueConverter> ByType = new();

    private static IValueConverter For(Type type) =>
      ByType.GetOrAdd(type, t => (IValueConverter)Activator.CreateInstance(typeof(Typed<>).MakeGenericType(t)));

    /// <summary>
    /// A value that is no enum, null included, is never equal.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language) =>
      value is Enum ? For(value.GetType()).Convert(value, targetType, parameter, language) : false;

    /// <summary>
    /// A target that is no enum (or nullable enum) gets null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, string language) {
        var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
        return type.IsEnum ? For(type).ConvertBack(value, targetType, parameter, language) : null;
    }

}
