using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// NoOp implementation of the <see cref="ITelemetryRecorder"/>.
    /// </summary>
    public class NoopTelemetryRecorder : ITelemetryRecorder
    {
        /// <summary>
        /// Starts the telemetry recorder. 
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Stops the telemetry recorder.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Tracks a feature usage.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        public void TrackFeatureUsage(string featureName)
        {
        }

        /// <summary>
        /// Tracks a feature usage.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        /// <returns>A <see cref="ITelemetryTimedOperation"/>.</returns>
        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // Only null is rejected here, while an empty name is accepted. The recorder backed by
            // the analytics library rejects both.
            if (featureName == null)
            {
                throw new System.ArgumentNullException("featureName");
            }

            // A real stopwatch is used so callers still get meaningful Elapsed and End values when
            // telemetry is turned off.
            Stopwatch watch = Stopwatch.StartNew();

            // The returned operation records nothing anywhere and only measures time.
            return new StopwatchTimedOperation(featureName, watch);
        }

        /// <summary>
        /// Tracks a feature usage.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        /// <param name="trackedValue">Value, e.g. # of work items migrated.</param>
        public void TrackValue(string featureName, long trackedValue)
        {
        }

        /// <summary>
        /// Tracks an exception, for instance: exceptions that we want to keep in our log but that don't have an impact on the performance.
        /// </summary>
        /// <param name="ex">Exception to track</param>
        public void TrackException(Exception ex)
        {
        }
    }
}
