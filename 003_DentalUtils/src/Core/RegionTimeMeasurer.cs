/*
 * Times a code region from construction to Dispose, typically inside a using block. Each instance
 * is named with a static counter suffix. When display is set, it writes an optional start line and
 * an elapsed-time line to RunningLog.
 */
using System;
using System.Runtime.CompilerServices;
// ReSharper disable ExplicitCallerInfoArgument

namespace Dental.Utils.Core
{
    public class RegionTimeMeasurer : IDisposable
    {
        private readonly bool _display;
        private readonly bool _markStart;
        private readonly string _name;

        private static int Id = 0;
        private readonly long _start;
        private readonly DateTime _startTime;

        /// <summary>
        /// Based on wall-clock time. _start is read right after _startTime is set, so it is close
        /// to zero and differences from it equal the time since construction.
        /// </summary>
        private long ElapsedMilliseconds => (long)(DateTime.Now - _startTime).TotalMilliseconds;

        public RegionTimeMeasurer(string? name = null, bool display = false, bool markStart = false)
        {
            int thisId = Id++;
            _startTime = DateTime.Now;
            _markStart = markStart;
            _name = $"{name}::{thisId}";
            _start = ElapsedMilliseconds;
            _display = display;

            if (_display && _markStart)
            {
                RunningLog.Instance.WriteLine("{0} started", _name);
            }
        }

        public void Dispose()
        {
            if (!_display)
                return;

            long end = ElapsedMilliseconds;

            RunningLog.Instance.WriteLine("{0} took {1} msec. to complete", _name, end - _start);
        }

        /// <summary>
        /// Can be called any number of times; it reads the current elapsed time without stopping or
        /// resetting anything.
        /// </summary>
        public long Measure()
        {
            long end = ElapsedMilliseconds;

            return end - _start;
        }
    }
}
