/*
 * Times one feature operation with a local Stopwatch alongside the analytics TimingScope handed in
 * by the recorder. End completes the scope and returns the elapsed time, and Cancel cancels it.
 * After either one, End returns TimeSpan.Zero and Cancel does nothing, so the scope is closed at
 * most once. Dispose cancels an operation still running, then disposes the scope, and ignores
 * repeat calls.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Diagnostics;
using System.Threading;

namespace TelemetryLibrary
{
	/// <summary>
	/// A wrapper around EQATEC.Analytics.Monitor.IAnalyticsMonitor.TrackFeatureStart() 
	/// that tracks the number of milliseconds an operation takes to finish
	/// </summary>
	/// <example>
	/// var operation = recorder.TrackFeatureUsageStarted("FeatureName")
	/// .. do stuff ..
	/// if(hadException)
	/// { operation.Cancel(); }
	/// else
	/// { operation.End(); }
	/// </example>
	public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
	{
		/// <summary>
		/// True from construction until the first End or Cancel.
		/// </summary>
		private Boolean _isRunning;
		private Boolean _isDisposed;
		private Stopwatch _watch;
		private TimingScope _timingScope;

		internal EqatecTelemetryTimedOperation(String featureName, TimingScope timingScope)
		{
			// An empty name is rejected as well as null.
			if (String.IsNullOrEmpty(featureName)) { throw new ArgumentNullException("featureName"); }
			if (timingScope == null) { throw new ArgumentNullException("timingScope"); }

			FeatureName = featureName;
			_timingScope = timingScope;

			_isRunning = true;
			_watch = Stopwatch.StartNew();
		}

		public String FeatureName { get; private set; }

		public TimeSpan Elapsed { get { return _watch.Elapsed; } }

		public TimeSpan End()
		{
			if (_isRunning)
			{
				// Read before Stop so the returned span and the frozen Elapsed value agree.
				var elapsed = _watch.Elapsed;
				_watch.Stop();
				_isRunning = false;
				_timingScope.Complete();
				return elapsed;
			}
			else
			{
				// A second End, or End after Cancel, reports zero rather than the time already
				// measured.
				return TimeSpan.Zero;
			}
		}

		public void Cancel()
		{
			if (_isRunning)
			{
				_watch.Stop();
				_isRunning = false;
				_timingScope.Cancel();
			}
		}

		public void Dispose()
		{
			if (!_isDisposed)
			{
				if (_isRunning)
				{
					// An operation disposed without End is reported to the scope as cancelled, not
					// completed.
					Cancel();
				}
				_timingScope.Dispose();
				_isDisposed = true;
			}
		}
	}
}
