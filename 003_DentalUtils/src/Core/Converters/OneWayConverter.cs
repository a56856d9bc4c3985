/*
 * Base for forward-only converters; the reverse direction always yields default(TIn).
 */
namespace Dental.Utils.Core.Converters
{
    public abstract class OneWayConverter<TIn, TOut> : DataConverterBase<TIn, TOut>
    {
        public override TIn GetImpl(TOut value, object parameter)
        {
            return default (TIn);
        }
    }
}
