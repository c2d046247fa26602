/*
 * Implements the recorder interface without sending anything: every call returns without effect,
 * except that TrackFeatureUsageStarted still returns a working StopwatchTimedOperation. That lets
 * callers time work and read Elapsed the same way they would with a real recorder.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// Monitors and logs telemetry for a console application.
    /// </summary>
    public class NoopTelemetryRecorder : ITelemetryRecorder
    {
        #region Public Functions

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
            // Only this method checks its argument, and only for null; an empty name is accepted.
            if (featureName == null) throw new ArgumentNullException("featureName");

            var watch = Stopwatch.StartNew();

            return new StopwatchTimedOperation(featureName, watch);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
        }

        public void TrackException(Exception ex)
        {
        }
        #endregion
    }
}
