/*
 * Timed operation backed only by the Stopwatch the caller passes in, usually already running, with
 * no analytics call behind it.
 */
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
	public class StopwatchTimedOperation : ITelemetryTimedOperation
	{
		private Stopwatch _watch;
		private String _featureName;

		internal StopwatchTimedOperation(String featureName, Stopwatch watch)
		{
			if (featureName == null) { throw new ArgumentNullException("featureName"); }
			if (watch == null) { throw new ArgumentNullException("watch"); }

			_featureName = featureName;
			_watch = watch;
		}

		public String FeatureName
		{
			get { return _featureName; }
		}

		public TimeSpan Elapsed
		{
			get { return _watch.Elapsed; }
		}

		/// <summary>
		/// No running flag, so a second End or End after Cancel returns the same stopped time, not
		/// zero.
		/// </summary>
		public TimeSpan End()
		{
			_watch.Stop();
			return _watch.Elapsed;
		}

		public void Cancel()
		{
			_watch.Stop();
		}

		/// <summary>
		/// Holds nothing that needs releasing.
		/// </summary>
		public void Dispose() { }
	}
}
