/*
 * Implements the recorder interface by discarding every call. Timed tracking still returns a
 * working StopwatchTimedOperation, so callers can measure and read durations while no data is sent
 * anywhere.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class NoopTelemetryRecorder : TelemetryLibrary.ITelemetryRecorder
    {
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void TrackFeatureUsage(string featureName)
        {
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // Rejects a null name but accepts an empty string, which the EQATEC timed operation
            // would reject.
            if (featureName == null)
            {
                throw new ArgumentNullException("featureName");
            }

            // create no-op watch
            Stopwatch watch = Stopwatch.StartNew();

            return new StopwatchTimedOperation(featureName, watch);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
        }

        public void TrackException(Exception ex)
        {

        }
    }
}
