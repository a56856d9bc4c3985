/*
 * Calls CallAsync over and over on a fire-and-forget loop while Enabled is true, waiting Delay
 * before each call. Enabling installs a new CancellationTokenSource in _token and starts the loop.
 * Disabling swaps the source out and cancels it. Changing Delay while enabled restarts the loop
 * through Reset, so the new wait counts from that moment. If CallAsync throws, the exception is
 * logged and ends the loop, which then marks the timer disabled.
 */
namespace Dental.Utils.Core
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class TaskTimerBase
    {
        private bool _enabled;
        private CancellationTokenSource _token;
        private TimeSpan _delay;

        protected TaskTimerBase(TimeSpan delay)
        {
            this._delay = delay;
        }

        public bool Enabled
        {
            get => this._enabled;
            set
            {
                if (this._enabled == value)
                {
                    return;
                }

                if (value)
                {
                    this.StartTask();
                }
                else
                {
                    this.CancelTask();
                }
            }
        }

        public TimeSpan Delay
        {
            get => this._delay;
            set
            {
                if (this._delay == value)
                {
                    return;
                }

                this._delay = value;
                if (!this._enabled)
                {
                    return;
                }

                this.Reset();
            }
        }

        protected abstract Task CallAsync();

        /// <summary>
        /// async void, so nothing awaits this loop; every exit goes through the outer catch,
        /// including cancellation of the delay.
        /// </summary>
        private async void CoreNoWait(CancellationToken ct)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(this._delay, ct);
                    try
                    {
                        await this.CallAsync();
                    }
                    catch (Exception exc)
                    {
                        RunningLog.Instance.LogException(exc);
                        throw;
                    }

                    // A cancel that arrives during CallAsync ends the loop here, before another
                    // delay starts.
                    ct.ThrowIfCancellationRequested();
                }
            }
            catch (Exception)
            {
                // A loop that ends while its own source is still installed releases it and
                // reports itself disabled, so a later enable starts a new loop.
                var cts = this._token;
                // A canceled loop finds _token already cleared or replaced and leaves _enabled
                // alone. Only a loop still owning the installed source, as after a CallAsync
                // failure, clears it.
                if (cts != null && cts.Token == ct
                    && Interlocked.CompareExchange(ref this._token, null, cts) == cts)
                {
                    this._enabled = false;
                }
            }
        }

        private void StartTask()
        {
            var cts = new CancellationTokenSource();
            var ct = cts.Token;

            // A source is installed only if none is present. If one already is, no second loop
            // starts, but _enabled is still set.
            if (Interlocked.CompareExchange(ref this._token, cts, null) == null)
            {
                this.CoreNoWait(ct);
            }

            this._enabled = true;
        }

        private void CancelTask()
        {
            var ct = Interlocked.Exchange(ref this._token, null);
            ct?.Cancel();

            this._enabled = false;
        }

        /// <summary>
        /// Cancel-then-start means the first call after a reset comes one full Delay later.
        /// </summary>
        public void Reset()
        {
            if (!this._enabled)
            {
                return;
            }

            this.CancelTask();
            this.StartTask();
        }
    }
}
