/*
 * Ties an EQATEC timing scope and an Application Insights timed event to one local Stopwatch. End
 * completes both, Cancel cancels both, and Dispose cancels them if they are still running, then
 * disposes both. _isRunning lets End and Cancel act only once, and _isDisposed does the same for
 * Dispose.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    public class TelemetryTimedOperation : ITelemetryTimedOperation
    {
        bool _isRunning;
        bool _isDisposed;
        Stopwatch _watch;
        TimingScope _timingScope;
        ITimedAnalyticsEvent _timedEvent;

        /// <summary>
        /// All three arguments are required, and an empty feature name is rejected just like a null
        /// one.
        /// </summary>
        internal TelemetryTimedOperation(string featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
        {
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
            _timingScope = timingScope;
            _timedEvent = timedEvent;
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
        /// The stopwatch is read before either backend is closed, so the returned time excludes the
        /// Complete and End calls. Any call after the first returns TimeSpan.Zero.
        /// </summary>
        public TimeSpan End()
        {
            if (_isRunning)
            {
                var end = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;
                _timingScope.Complete();
                _timedEvent.End();

                return end;

            }

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Stops the watch too, so Elapsed stays frozen at the moment of cancellation.
        /// </summary>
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
        /// A using block around the operation cancels both backends unless End ran first; later
        /// calls do nothing.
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
