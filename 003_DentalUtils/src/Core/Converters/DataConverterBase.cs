/*
 * Adapts a typed converter to the untyped IValueConverter calls. A subclass supplies SetImpl for
 * TIn to TOut and GetImpl for the reverse. The class also reports both types and whether each is
 * Nullable<>, which CompositeConverter uses to choose among converters.
 */
using System;
using System.Reflection;
using Microsoft.UI.Xaml.Data;

namespace Dental.Utils.Core.Converters
{
    public abstract class DataConverterBase<TIn, TOut> : IDataConverter, IValueConverter
    {
        public abstract TIn GetImpl(TOut value, object parameter);
        public abstract TOut SetImpl(TIn value, object parameter);
        public bool IsInputNullable { get; }
        public bool IsOutputNullable { get; }

        protected DataConverterBase()
        {
            // True only for Nullable<> value types such as bool?; reference types like string give
            // false.
            IsInputNullable = (typeof(TIn).GetTypeInfo().IsGenericType && typeof(TIn).GetGenericTypeDefinition() == typeof(Nullable<>));
            IsOutputNullable = (typeof(TOut).GetTypeInfo().IsGenericType && typeof(TOut).GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A target that can't hold TOut gets default(TOut), e.g. false for bool; a value that
            // isn't a TIn, including null, reaches SetImpl as default(TIn).
            return !targetType.IsAssignableFrom(GetOutputType())
                ? default(TOut)
                : value is TIn
                    ? SetImpl((TIn)value, parameter)
                    : SetImpl(default(TIn), parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return !targetType.IsAssignableFrom(GetInputType())
                ? default(TIn)
                : value is TOut
                    ? GetImpl((TOut) value, parameter)
                    : GetImpl(default(TOut), parameter);
        }

        public Type GetInputType()
        {
            return typeof(TIn);
        }

        public Type GetOutputType()
        {
            return typeof(TOut);
        }
    }
}
