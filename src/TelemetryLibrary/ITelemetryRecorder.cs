using System;

namespace TelemetryLibrary
{
    /// <summary>
    /// Records how the tools are used: features, values, timed operations and exceptions.
    /// </summary>
    public interface ITelemetryRecorder
    {
        void Start();

        void Stop();

        void TrackFeatureUsage(string featureName);

        ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName);

        void TrackValue(string featureName, long trackedValue);

        void TrackException(Exception ex);
    }
}
