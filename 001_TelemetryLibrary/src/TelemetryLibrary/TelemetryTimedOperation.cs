/*
 * Times one feature operation and reports it to two backends at once: the analytics TimingScope
 * and an ITimedAnalyticsEvent, both created by the recorder. End, Cancel and Dispose each act on
 * the scope first and the timed event second. The _isRunning flag lets End or Cancel reach the
 * backends at most once; a later End returns TimeSpan.Zero. Dispose cancels a still-running
 * operation before disposing both objects, and repeat calls are ignored.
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
	public class TelemetryTimedOperation : ITelemetryTimedOperation
	{
		/// <summary>
		/// Set in the constructor, cleared by the first End or Cancel.
		/// </summary>
		private Boolean _isRunning;
		private Boolean _isDisposed;
		private Stopwatch _watch;
		private TimingScope _timingScope;
		private ITimedAnalyticsEvent _timedEvent;

		internal TelemetryTimedOperation(String featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
		{
			// An empty name is rejected as well as null.
			if (String.IsNullOrEmpty(featureName)) { throw new ArgumentNullException("featureName"); }
			if (timingScope == null) { throw new ArgumentNullException("timingScope"); }
			if (timedEvent == null) { throw new ArgumentNullException("event"); }

			FeatureName = featureName;
			_timingScope = timingScope;
			_timedEvent = timedEvent;

			_isRunning = true;
			_watch = Stopwatch.StartNew();
		}

		public String FeatureName { get; private set; }

		public TimeSpan Elapsed { get { return _watch.Elapsed; } }

		public TimeSpan End()
		{
			if (_isRunning)
			{
				// Captured before the backends are notified, so their work is not counted in the
				// returned span.
				var elapsed = _watch.Elapsed;
				_watch.Stop();
				_isRunning = false;
				_timingScope.Complete();
				_timedEvent.End();
				return elapsed;
			}
			else
			{
				// Repeat End calls report zero instead of the original duration.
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
				_timedEvent.Cancel();
			}
		}

		public void Dispose()
		{
			if (!_isDisposed)
			{
				if (_isRunning)
				{
					// Never-ended operations count as cancelled in both backends.
					Cancel();
				}
				_timingScope.Dispose();
				_timedEvent.Dispose();
				_isDisposed = true;
			}
		}
	}
}
