using System.Threading;

namespace Dental.Utils.Core.Async
{
    /// <summary>
    /// Primitive synchronization object
    /// </summary>
    public class DoOnceLock
    {
        /// <summary>
        /// Returns true on the first call to this property, false afterwards
        /// </summary>
        public bool Once => Interlocked.Exchange(ref _once, ValueOnce) == ValueNotRunYet;

        /// <summary>
        /// Any value other than ValueOnce works here, as long as the two constants differ.
        /// </summary>
        private const int ValueNotRunYet = 0;
        private const int ValueOnce = 1;

        /// <summary>
        /// Starts at 0 so that exactly one caller, the first to swap in 1, sees the old value 0;
        /// every later caller sees 1.
        /// </summary>
        private int _once = ValueNotRunYet;
    }
}
