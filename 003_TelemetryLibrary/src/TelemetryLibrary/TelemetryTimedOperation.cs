/*
 * Times one feature on both back ends at once: an EQATEC timing scope and an App Insights timed
 * event, with a local stopwatch for Elapsed. End, Cancel and Dispose act on the scope first and
 * then on the event. The running flag ensures that only the first End or Cancel reaches either
 * back end. Dispose cancels a running operation before disposing both, and runs only once.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    public class TelemetryTimedOperation : ITelemetryTimedOperation
    {
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;
        private ITimedAnalyticsEvent _timedEvent;

        internal TelemetryTimedOperation(string featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
        {
            if (string.IsNullOrEmpty(featureName)) throw new ArgumentNullException("featureName");
            if (timingScope == null) throw new ArgumentNullException("timingScope");
            // All three arguments are required; a null or empty feature name is also rejected.
            if (timedEvent == null) throw new ArgumentNullException("event");

            this.FeatureName = featureName;

            this._timingScope = timingScope;
            this._timedEvent = timedEvent;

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
                // Captured before Stop, so the returned span is the time up to this call; later
                // End calls return zero.
                var elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;

                _timingScope.Complete();
                _timedEvent.End();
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
                _timedEvent.Cancel();
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                if (_isRunning)
                {
                    // Cancels rather than completes, so an operation that is never ended is not
                    // reported as finished.
                    Cancel();
                }

                _timingScope.Dispose();
                _timedEvent.Dispose();
                // Set only after both are disposed, so a second Dispose call does nothing.
                _isDisposed = true;
            }
        }
    }
}
