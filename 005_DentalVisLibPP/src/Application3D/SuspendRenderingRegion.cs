using System;
using System.Threading;

namespace Dental.VisLibPP.Application3D
{
    #region Rendering lock regions

    public partial class D3DApp
    {
        /// <summary>
        /// Counts nested regions across all instances, so rendering resumes only when the last
        /// region of each kind is disposed. Hard regions stop displaying renderings; soft regions
        /// only set the suspend-code flag.
        /// </summary>
        public class SuspendRenderingRegion : IDisposable
        {
            /// <summary>
            /// Static counter shared by every instance, whichever D3DApp it targets.
            /// </summary>
            private static int _regions;
            private static int _regionsHard;
            private readonly D3DApp _target;

            private readonly bool _hardLock;


            public SuspendRenderingRegion(D3DApp target, bool hard = false)
            {
                _hardLock = hard;
                _target = target;

                if (_hardLock)
                    UpdateSuspendStateHard(Interlocked.Increment(ref _regionsHard));
                else
                    UpdateSuspendState(Interlocked.Increment(ref _regions));
            }

            public void Dispose()
            {
                if (_hardLock)
                    UpdateSuspendStateHard(Interlocked.Decrement(ref _regionsHard));
                else
                    UpdateSuspendState(Interlocked.Decrement(ref _regions));
            }

            private void UpdateSuspendState(int value)
            {
                if (_target is null) return;
                _target._suspendRenderingCode = value > 0;
            }

            private void UpdateSuspendStateHard(int value)
            {
                if (_target is null) return;
                // Display resumes only at zero, and an update is requested then so the frame
                // skipped while locked gets drawn.
                _target._displayRenderings = value == 0;
                if (value == 0) _target.RequestUpdate();
            }
        }
    }

    #endregion
}
