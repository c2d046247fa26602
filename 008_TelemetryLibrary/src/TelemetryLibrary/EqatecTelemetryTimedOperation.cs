using System;
using System.Diagnostics;
using Eqatec = EQATEC;

namespace TelemetryLibrary
{
    /// <summary>
    /// Defines an Eqatect implementation of a timed operation.
    /// </summary>
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation, IDisposable
    {
        bool _isRunning;
        bool _isDisposed;
        Stopwatch _watch;
        Eqatec.Analytics.Monitor.TimingScope _timingScope;

        /// <summary>
        /// Initializes a new instance of the <see cref="EqatecTelemetryTimedOperation"/> class.
        /// </summary>
        /// <param name="featureName">Name of the feature to track</param>
        /// <param name="timingScope">Reference to the actual <see cref="Eqatec.Analytics.Monitor.TimingScope"/>.</param>
        internal EqatecTelemetryTimedOperation(string featureName, Eqatec.Analytics.Monitor.TimingScope timingScope)
        {
            // An empty name is rejected as well as a null one, even though the exception type
            // names only null.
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
            // The stopwatch starts only after both arguments pass validation.
            _watch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Gets the operagion to track.
        /// </summary>
        public string FeatureName { get; private set; }

        /// <summary>
        /// Gets the duration of the current operation.
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return _watch.Elapsed; }
        }

        /// <summary>
        /// Stops the timed operation.
        /// </summary>
        public TimeSpan End()
        {
            // The elapsed time is read before the watch stops. When the operation is not running,
            // End returns zero and leaves the scope untouched.
            if (_isRunning)
            {
                TimeSpan elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;
                this._timingScope.Complete();
                return elapsed;
            }

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Cancels the timed operation without logging the trace.
        /// </summary>
        public void Cancel()
        {
            if (_isRunning)
            {
                _watch.Stop();
                _isRunning = false;
                // Cancelling the scope discards it, so no timing is reported for this feature.
                _timingScope.Cancel();
            }
        }

        /// <summary>
        /// Cancels the timed operation, if still running, and disposes the timing scope.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                // A still-running operation is cancelled before the scope is disposed, so
                // disposing without calling End reports nothing.
                if (_isRunning)
                {
                    this.Cancel();
                }

                _timingScope.Dispose();
                _isDisposed = true;
            }
        }
    }
}
