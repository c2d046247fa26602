using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// A no-operation implementation of <see cref="ITelemetryRecorder"/>.
    /// This is used for users that opt out of the tools telemetry program,
    /// and for product group users that should not report any telemetry.
    /// </summary>
    public class NoopTelemetryRecorder : ITelemetryRecorder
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
            // An empty name is accepted here, unlike the Eqatec recorder.
            if (featureName == null)
            {
                throw new ArgumentNullException("featureName");
            }

            var watch = Stopwatch.StartNew();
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
