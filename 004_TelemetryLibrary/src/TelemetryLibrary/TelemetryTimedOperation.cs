/*
 * Times one feature for both back ends at once, holding a Stopwatch, an EQATEC TimingScope and an
 * Application Insights timed event. End completes the scope and event together, and Cancel cancels
 * them together, only while _isRunning is set, so each is closed at most once. Dispose cancels
 * them if still running, then disposes both.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class TelemetryTimedOperation : ITelemetryTimedOperation, IDisposable
    {
        /// <summary>
        /// True from construction until the first End or Cancel; after that, both calls do nothing.
        /// </summary>
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;
        private ITimedAnalyticsEvent _timedEvent;

        internal TelemetryTimedOperation(string featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
        {
            // An empty name is rejected too, with ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrEmpty(featureName))
            {
                throw new ArgumentNullException("featureName");
            }

            if (timingScope == null)
            {
                throw new ArgumentNullException("timingScope");
            }

            if (timedEvent == null)
            {
                throw new ArgumentNullException("event");
            }

            this.FeatureName = featureName;
            this._timingScope = timingScope;
                this._timedEvent = timedEvent;
                this._isRunning = true;

            this._watch = Stopwatch.StartNew();
        }

        public string FeatureName { get; private set; }

        public TimeSpan Elapsed
        {
            get { return this._watch.Elapsed; }
        }

        public TimeSpan End()
        {
            if (this._isRunning)
            {
                // Elapsed is read before stopping and closing the timers, so that work is not
                // counted; a second End returns TimeSpan.Zero.
                TimeSpan elapsed = this._watch.Elapsed;

                this._watch.Stop();
                this._isRunning = false;
                // The EQATEC scope is completed first, then the Application Insights event is
                // ended.
                this._timingScope.Complete();
                this._timedEvent.End();

                return elapsed;
            }

            return TimeSpan.Zero;
        }

        public void Cancel()
        {
            if (this._isRunning)
            {
                this._watch.Stop();
                this._isRunning = false;
                this._timingScope.Cancel();
                this._timedEvent.Cancel();
            }
        }

        public void Dispose()
        {
            if (!this._isDisposed)
            {
                if (this._isRunning)
                {
                    this.Cancel();
                }

                // Both are disposed even after End or Cancel, and _isDisposed makes repeated calls
                // do nothing.
                this._timingScope.Dispose();
                this._timedEvent.Dispose();
                this._isDisposed = true;
            }
        }
    }
}
