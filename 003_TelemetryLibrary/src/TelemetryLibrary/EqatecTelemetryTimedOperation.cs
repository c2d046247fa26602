/*
 * Ties one EQATEC timing scope for a feature to a local stopwatch, so callers can read the elapsed
 * time while the scope runs. The first End completes the scope and returns the elapsed time, and
 * the first Cancel cancels it. After either, End returns zero and Cancel does nothing. Dispose
 * cancels an operation that is still running and then disposes the scope, only on its first call.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;

namespace TelemetryLibrary
{
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
    {
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;

        internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
        {
            // A null and an empty name both raise ArgumentNullException.
            if (string.IsNullOrEmpty(featureName)) throw new ArgumentNullException("featureName");
            if (timingScope == null) throw new ArgumentNullException("timingScope");

            this.FeatureName = featureName;

            this._timingScope = timingScope;

            this._isRunning = true;
            _watch = Stopwatch.StartNew();
        }

        public string FeatureName
        {
            get;
            private set;
        }

        public TimeSpan Elapsed
        {
            get { return _watch.Elapsed; }
        }

        public TimeSpan End()
        {
            if (_isRunning)
            {
                // Elapsed is read before Stop, so the result is the time up to this call.
                var elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;

                _timingScope.Complete();

                return elapsed;
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        public void Cancel()
        {
            if (_isRunning)
            {
                _watch.Stop();
                _isRunning = false;

                _timingScope.Cancel();
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                if (_isRunning)
                {
                    // An operation disposed without End, for example when a using block exits by
                    // exception, is cancelled rather than completed.
                    Cancel();
                }

                _timingScope.Dispose();
                _isDisposed = true;
            }
        }
    }
}
