/*
 * Implements the recorder with no output. Every tracking call does nothing, and timed features run
 * only a local stopwatch, so callers can still read elapsed times.
 */
using System;
using System.Diagnostics;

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

    public void TrackFeatureUsage(string featureName)
    {
    }

    public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
    {
      // Only null is rejected here; an empty feature name is accepted.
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
