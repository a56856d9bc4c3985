using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Dental.VisLibPP.Application3D
{
    #region Rendering lock regions

    public partial class D3DApp
    {
        /// <summary>
        /// Counts nested regions per target D3DApp, so rendering resumes only when the last
        /// region of each kind on that target is disposed. Hard regions stop displaying renderings; soft regions
        /// only set the suspend-code flag.
        /// </summary>
        public class SuspendRenderingRegion : IDisposable
        {
            /// <summary>
            /// Static counter used by instances without a target D3DApp.
            /// </summary>
            private static int _regions;
            private static int _regionsHard;

            private sealed class Counts
            {
                public int Regions;
                public int RegionsHard;
            }

            private static readonly ConditionalWeakTable<D3DApp, Counts> _countsByTarget = new ConditionalWeakTable<D3DApp, Counts>();
            private readonly D3DApp _target;

            private readonly bool _hardLock;


            public SuspendRenderingRegion(D3DApp target, bool hard = false)
            {
                _hardLock = hard;
                _target = target;

                if (_hardLock)
                    UpdateSuspendStateHard(Adjust(1));
                else
                    UpdateSuspendState(Adjust(1));
            }

            private int Adjust(int delta)
            {
                if (_target is null)
                    return _hardLock ? Interlocked.Add(ref _regionsHard, delta) : Interlocked.Add(ref _regions, delta);
                var counts = _countsByTarget.GetOrCreateValue(_target);
                return _hardLock ? Interlocked.Add(ref counts.RegionsHard, delta) : Interlocked.Add(ref counts.Regions, delta);
            }

            public void Dispose()
            {
                if (_hardLock)
                    UpdateSuspendStateHard(Adjust(-1));
                else
                    UpdateSuspendState(Adjust(-1));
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
