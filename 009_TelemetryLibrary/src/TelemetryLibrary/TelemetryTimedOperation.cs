/*
 * Times one feature use with a Stopwatch and mirrors it to two reports: the EQATEC monitor's
 * TimingScope and an Application Insights timed event, both created by
 * TelemetryRecorder.TrackFeatureUsageStarted. End completes both and Cancel cancels both, but only
 * on the first call, guarded by _isRunning; any later End returns TimeSpan.Zero. Dispose cancels
 * whatever is still running and then disposes both objects, once only, guarded by _isDisposed.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;


namespace TelemetryLibrary
{
    /// <summary>
    /// TimedOperation goes to both EqaTec's monitor and AppInsights
    /// </summary>
    public class TelemetryTimedOperation : ITelemetryTimedOperation
    {
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;
        private ITimedAnalyticsEvent _timedEvent;

        internal TelemetryTimedOperation(string featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
        {
            // An empty name is refused as well as a null one, both with ArgumentNullException.
            if (String.IsNullOrEmpty(featureName))
                throw new ArgumentNullException("featureName");

            if (timingScope == null)
                throw new ArgumentNullException("timingScope");

            if (timedEvent == null)
                throw new ArgumentNullException("event");

            FeatureName = featureName;

            _timingScope = timingScope;
            _timedEvent = timedEvent;
            _isRunning = true;
            _watch = Stopwatch.StartNew();
        }

        public string FeatureName { get; private set; }

        public TimeSpan Elapsed
        {
            get
            {
                return _watch.Elapsed;
            }
        }

        public TimeSpan End()
        {
            if (_isRunning)
            {
                // Taken before the watch stops. A second call skips this block and returns zero,
                // so only the first End reports a duration.
                var elapsed = _watch.Elapsed;
                _watch.Stop();
                _timingScope.Complete();

                _timedEvent.End();
                _isRunning = false;

                return elapsed;
            }

            return TimeSpan.Zero;
        }

        public void Cancel()
        {
            if (_isRunning)
            {
                _watch.Stop();
                _timingScope.Cancel();

                // Cancelling keeps both reports consistent: neither the scope nor the event is
                // counted as completed.
                _timedEvent.Cancel();
                _isRunning = false;
            }
        }

        public void Dispose()
        {
            if(!_isDisposed)
            {
                // A using block left without End is therefore counted as cancelled in both
                // reports, not completed.
                if (_isRunning)
                    Cancel();

                _timingScope.Dispose();
                _timedEvent.Dispose();
                _isDisposed = true;
            }
        }
    }
}
