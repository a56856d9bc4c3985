/*
 * Keeps one process-wide count of open regions and recomputes the static SimpleInteractionOnly
 * flag whenever a region opens or closes.
 */
using System;
using System.Threading;
using Dental.Utils;

namespace Dental.VisLibPP.Application3D
{
    partial class D3DApp
    {
        public class LimitInteractionRegion : IDisposable
        {
            private static int _regions;

            public LimitInteractionRegion() => UpdateSuspendState(Interlocked.Increment(ref _regions));

            public void Dispose() => UpdateSuspendState(Interlocked.Decrement(ref _regions));

            public static void UpdateSuspendState(int? value = null)
            {
                // Without an argument, adding zero reads the shared count atomically.
                SimpleInteractionOnly = BusyMessage.IsShown
                    || BusyMessage.SoftLockScreen || (value ?? Interlocked.Add(ref _regions, 0)) > 0;
            }
        }
    }
}
