/*
 * Declares a contract for a hash value and a helper that builds one from several values. The hash
 * starts at 17 and folds in each value's GetHashCode, counting null as 0, each time NiceHashCode
 * is read.
 */
namespace Dental.VisLibPP.Core.Algorithm
{
    public interface IHashCode
    {
        int NiceHashCode { get; }
    }
}

namespace Dental.VisLibPP.Core.Algorithm
{
    /// <summary>
    /// Builds an <see cref="IHashCode"/> over a few values, joined in order with
    /// <see cref="HashCode.JoinHashCodes"/>.
    /// </summary>
    public static class HashCodes
    {
        /// <summary>
        /// An array passed directly is stored without copying, so changing it later changes the
        /// hash.
        /// </summary>
        public static IHashCode Create(params object[] values) => new Joined(values);

        private readonly struct Joined : IHashCode
        {
            private readonly object[] _values;

            public Joined(object[] values) { _values = values; }

            public int NiceHashCode
            {
                get
                {
                    // With no values the result is the seed 17. Nothing is cached; every read
                    // walks the values again.
                    int hash = 17;
                    foreach (object value in _values)
                        hash = hash.JoinHashCodes(value?.GetHashCode() ?? 0);
                    return hash;
                }
            }
        }
    }
}
