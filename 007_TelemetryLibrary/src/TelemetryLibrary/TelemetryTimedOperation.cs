/*
 * Pairs a monitor timing scope and a ServerAnalytics timed event with a local stopwatch, so one
 * call completes, cancels or disposes all of them. The running flag makes End and Cancel take
 * effect only once. Dispose cancels first if the operation is still running, then disposes both
 * the scope and the event. A disposed flag makes repeat Dispose calls do nothing.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
  public class TelemetryTimedOperation : ITelemetryTimedOperation
  {
    private bool _isRunning;
    private bool _isDisposed;
    private Stopwatch _watch;
    private TimingScope _timingScope;
    /// <summary>
    /// Owned by this operation after construction and disposed together with the timing scope.
    /// </summary>
    private ITimedAnalyticsEvent _timedEvent;

    internal TelemetryTimedOperation(string featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
    {
      if (string.IsNullOrEmpty(featureName))
      {
        throw new ArgumentNullException("featureName");
      }

      if (timingScope == null)
      {
        throw new ArgumentNullException("timingScope");
      }

      if (timedEvent == null)
      {
        throw new ArgumentNullException("event");
      }

      FeatureName = featureName;
      _timingScope = timingScope;
      _timedEvent = timedEvent;
      _isRunning = true;
      _watch = Stopwatch.StartNew();
    }

    public string FeatureName { get; private set; }

    public TimeSpan Elapsed
    {
      get { return _watch.Elapsed; }
    }

    public TimeSpan End()
    {
      if (_isRunning)
      {
        // Elapsed is taken before the stop and returned. A second End, or an End after Cancel,
        // returns TimeSpan.Zero.
        var elapsed = _watch.Elapsed;
        _watch.Stop();
        _isRunning = false;

        // The monitor scope is completed before the ServerAnalytics event is ended.
        _timingScope.Complete();
        _timedEvent.End();

        return elapsed;
      }
      else
      {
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
      if (_isDisposed == false)
      {
        if (_isRunning == true)
        {
          Cancel();
        }

        _timingScope.Dispose();

        _timedEvent.Dispose();
        _isDisposed = true;
      }
    }
  }
}
