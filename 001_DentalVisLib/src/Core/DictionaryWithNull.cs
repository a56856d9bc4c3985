/*
 * Maps keys to values like a Dictionary, but also accepts a null key, whose value is kept in a
 * separate slot marked by a flag.
 */
namespace Dental.VisLib.Core
{
    public class DictionaryWithNull<TKey, TValue> where TKey : class
    {
        private readonly Dictionary<TKey, TValue> _dictionary = [];
        private bool _hasNullValue;
        private TValue? _nullValue;

        public TValue? this[TKey? key]
        {
            // A null key that was never set throws IndexOutOfRangeException. A missing non-null
            // key throws whatever the inner Dictionary throws.
            get => key == null ? _hasNullValue ? _nullValue : throw new IndexOutOfRangeException("key") : _dictionary[key];

            set
            {
                if (key == null)
                {
                    _nullValue = value;
                    _hasNullValue = true;
                    return;
                }

                _dictionary[key] = value!;
            }
        }

        public bool ContainsKey(TKey? key)
        {
            return key == null ? _hasNullValue : _dictionary.ContainsKey(key);
        }
    }
}
