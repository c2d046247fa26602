/*
 * Implements the recorder interface with methods that record nothing. Only
 * TrackFeatureUsageStarted does work: it returns a StopwatchTimedOperation, so callers still get
 * real elapsed times.
 */
using System;

namespace TelemetryLibrary
{
    public class NoopTelemetryRecorder : ITelemetryRecorder
    {
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void TrackFeatureUsage(String featureName)
        {
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // Null is rejected, but unlike in EqatecTelemetryTimedOperation an empty name is
            // accepted here.
            if (featureName == null)
            {
                throw new ArgumentNullException("featureName");
            }

            var watch = System.Diagnostics.Stopwatch.StartNew();

            return new StopwatchTimedOperation(featureName, watch);
        }

        public void TrackValue(String featureName, long trackedValue)
        {
        }

        public void TrackException(Exception ex)
        {
        }
    }
}
