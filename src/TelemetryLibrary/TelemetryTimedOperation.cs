/*
 * Times one feature usage against two analytics back ends at once: a timing scope and a timed
 * event, both started by the recorder before this object is built, plus a local stopwatch. The
 * object is running from construction on, and the first End or Cancel finishes both back ends in
 * the same order, scope first and event second. Later calls do nothing. Dispose cancels a running
 * operation first, then disposes both handles, so leaving a using block without End reports the
 * operation as cancelled in both places.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// An implementation of <see cref="ITelemetryTimedOperation"/> which uses both
    /// Telerik's Analytics service https://analytics.telerik.com/Overview/Products
    /// And Application Insights https://msdn.microsoft.com/en-us/library/dn178529%28v=vs.100%29.aspx
    /// 
    /// Note that support for Telerik's service (EQATEC) 
    /// was discontinued by Telerik in March 2014 with full support ending March 2015.
    /// </summary>
    public class TelemetryTimedOperation : ITelemetryTimedOperation
    {
        /// <summary>
        /// Guards End and Cancel so that neither back end is completed or cancelled twice, or
        /// completed after being cancelled.
        /// </summary>
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;
        private ITimedAnalyticsEvent _timedEvent;
        
        /// <summary>
        /// All three arguments are checked before any field is set, so a failed construction leaves
        /// no timing running.
        /// </summary>
        internal TelemetryTimedOperation(string featureName, 
            TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
        {
            if (String.IsNullOrEmpty(featureName))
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

        /// <summary>
        /// Example: End after 2.5 seconds returns 2.5 seconds and completes both the scope and the
        /// event. A second call returns TimeSpan.Zero and leaves both untouched.
        /// </summary>
        public TimeSpan End()
        {
            if (_isRunning)
            {
                var elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;

                _timingScope.Complete();
                _timedEvent.End();
                return elapsed;                
            }

            // already stopped
            return TimeSpan.Zero;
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

        /// <summary>
        /// Cancel runs only while the operation is still running, so an ended operation is disposed
        /// without being reported as cancelled.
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
                _timedEvent.Dispose();
                _isDisposed = true;
            }
        }                
    }
}
