/*
 * Times one feature usage with a local stopwatch while also holding an analytics timing scope that
 * the recorder created for the same feature. Timing starts in the constructor. Whichever of End or
 * Cancel runs first stops the stopwatch and completes or cancels the scope, and any later call
 * does nothing. Dispose cancels an operation that is still running before it disposes the scope,
 * so a using block that never calls End reports a cancellation, not a completion.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    /// <summary>
    /// An implementation of <see cref="ITelemetryTimedOperation"/> which uses Telerik's Analytics service
    /// https://analytics.telerik.com/Overview/Products
    /// 
    /// Note that support for the Equatec service was
    /// discontinued by Telerik in March 2014 with full support ending March 2015.
    /// </summary>
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
    {
        /// <summary>
        /// Set in the constructor and cleared by End or Cancel, so the scope is finished at most
        /// once.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Makes repeated Dispose calls harmless.
        /// </summary>
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;

        /// <summary>
        /// An empty or null name and a null scope are both rejected, so the fields used later are
        /// never null.
        /// </summary>
        internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
        {
            if (String.IsNullOrEmpty(featureName))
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

        public string FeatureName { get; private set; }

        /// <summary>
        /// After End or Cancel this keeps returning the stopped stopwatch's fixed value.
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                return _watch.Elapsed;
            }
        }

        /// <summary>
        /// Elapsed is read before the stopwatch stops, and only the first call returns it; a second
        /// End, or an End after Cancel, returns TimeSpan.Zero.
        /// </summary>
        public TimeSpan End()
        {
            if (_isRunning)
            {
                var elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;

                _timingScope.Complete();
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
            }
        }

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
