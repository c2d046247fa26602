using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// Stopwatch-based implementation of the <see cref="ITelemetryTimedOperation"/>.
    /// </summary>
    public class StopwatchTimedOperation : ITelemetryTimedOperation, IDisposable
    {
        private Stopwatch _watch;
        private string _featureName;

        /// <summary>
        /// Constructs a <see cref="StopwatchTimedOperation"/>.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        /// <param name="watch"><see cref="Stopwatch"/> instance to use for timing.</param>
        internal StopwatchTimedOperation(string featureName, Stopwatch watch)
        {
            // Only null is rejected, so an empty feature name is accepted.
            if (featureName == null)
            {
                throw new ArgumentNullException("featureName");
            }

            if (watch == null)
            {
                throw new ArgumentNullException("watch");
            }
                
            _featureName = featureName;
            // The watch is used exactly as passed in. If it was already running, the time before
            // construction counts toward Elapsed.
            _watch = watch;
        }

        /// <summary>
        /// Gets the name of the feature begin timed.
        /// </summary>
        public string FeatureName
        {
            get { return _featureName; }
        }

        /// <summary>
        /// Gets the duration of the current operation.
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return _watch.Elapsed;  }
        }

        /// <summary>
        /// Stops the timed operation.
        /// </summary>
        public TimeSpan End()
        {
            // Stopping an already stopped watch has no effect, so calling End again returns the
            // same duration.
            _watch.Stop();
            return _watch.Elapsed;
        }

        /// <summary>
        /// Cancels the timed operation without logging the trace.
        /// </summary>
        public void Cancel()
        {
            // The watch is only stopped, so Elapsed still shows the time measured until
            // cancellation.
            _watch.Stop();
        }

        /// <summary>
        /// Does nothing; there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
