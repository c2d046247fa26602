using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// Does nothing, is just here not to throw exceptions in some cases when the Monitoring key is missing
    /// </summary>
    public class NoopTelemetryRecorder : ITelemetryRecorder
    {
        public void Start()
        {}

        public void Stop()
        {}

        public void TrackFeatureUsage(string featureName)
        {}

        /// <summary>
        /// Still returns a working stopwatch operation, so callers can time and dispose as usual. A
        /// null name is rejected, an empty one is accepted.
        /// </summary>
        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            if (featureName == null)
                throw new ArgumentNullException("featureName");

            Stopwatch watch = Stopwatch.StartNew();
            return new StopwatchTimedOperation(featureName, watch);
        }

        public void TrackValue(string featureName, long trackedValue)
        {}

        public void TrackException(Exception ex)
        {}
    }
}
