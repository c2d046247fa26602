/*
 * Discards every tracking call but still returns working stopwatch timers, so callers can time
 * operations without any analytics backend.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
	public class NoopTelemetryRecorder : ITelemetryRecorder
	{
		public void Start() { }

		public void Stop() { }

		public void TrackFeatureUsage(string featureName) { }

		public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
		{
			// Only null is rejected; an empty name is accepted here.
			if (featureName == null) { throw new ArgumentNullException("featureName"); }
			var watch = Stopwatch.StartNew();
			return new StopwatchTimedOperation(featureName, watch);
		}

		public void TrackValue(string featureName, Int64 trackedValue) { }

		public void TrackException(Exception ex) { }
	}
}
