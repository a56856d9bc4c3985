/*
 * Counts open critical regions across the process: each instance increments a shared counter when
 * created and decrements it on Dispose, and the static Inside flag reports whether any region is
 * still open.
 */
using System.Threading;

namespace Dental.Utils.Core.Regions
{
    public class CriticalRegion : System.IDisposable
    {
        public CriticalRegion()
        {
            UpdateState(Interlocked.Increment(ref _regions));
        }

        public void Dispose()
        {
            UpdateState(Interlocked.Decrement(ref _regions));
        }

        static int _regions = 0;

        public static void UpdateState(int? value = null)
        {
            // With no argument it reads the counter atomically by adding zero.
            Inside = (value ?? Interlocked.Add(ref _regions, 0)) > 0;
        }
        public static bool Inside { get; private set; }        
    }
}
