/*
 * Wraps one EQATEC timing scope together with a local Stopwatch, so callers can read the elapsed
 * time themselves. End and Cancel each close the scope at most once, guarded by _isRunning.
 * Dispose cancels a still-running operation before disposing the scope, so a using block that
 * never calls End records a cancellation.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;

namespace TelemetryLibrary
{
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
    {
        /// <summary>
        /// True from construction until the first End or Cancel; it makes the later calls do
        /// nothing.
        /// </summary>
        bool _isRunning;
        bool _isDisposed;
        Stopwatch _watch;
        TimingScope _timingScope;

        internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
        {
            if (string.IsNullOrEmpty(featureName))
            {
                throw new ArgumentNullException("featureName");
            }

            if (timingScope == null)
            {
                throw new ArgumentNullException("timingScope");
            }

            this.FeatureName = featureName;
            _timingScope = timingScope;
            _isRunning = true;
            _watch = Stopwatch.StartNew();

        }

        public string FeatureName
        {
            get;
            private set;
        }

        public TimeSpan Elapsed
        {
            get
            {
                return _watch.Elapsed;
            }
        }

        /// <summary>
        /// Reads the elapsed time before stopping the watch and completes the scope only on the
        /// first call. Later calls return TimeSpan.Zero, not the earlier duration.
        /// </summary>
        public TimeSpan End()
        {
            if (_isRunning)
            {
                var end = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;
                _timingScope.Complete();

                return end;

            }

            return TimeSpan.Zero;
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


        /// <summary>
        /// After the first call, _isDisposed makes repeated calls do nothing, so the scope is
        /// disposed only once.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                if (_isRunning)
                {
                    Cancel();
                }
                _timingScope.Dispose();
                _isDisposed = true;
            }
            
        }
    }
}
