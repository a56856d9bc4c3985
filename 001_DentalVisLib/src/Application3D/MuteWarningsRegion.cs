/*
 * Keeps a process-wide, thread-safe count of open regions, and Muted stays true while at least one
 * created region has not been disposed.
 */
using System;
using System.Threading;

namespace Dental.VisLib.Application3D {

    public class MuteWarningsRegion : IDisposable {

        private static int _regions;

        public static bool Muted { get; private set; }

        public MuteWarningsRegion() {
            UpdateState(Interlocked.Increment(ref _regions));
        }

        public void Dispose() {
            UpdateState(Interlocked.Decrement(ref _regions));
        }

        private void UpdateState(int value) {
            // With two regions open, disposing one leaves a count of 1, so Muted stays true until
            // the second is disposed.
            Muted = value > 0;
        }


    }
}
