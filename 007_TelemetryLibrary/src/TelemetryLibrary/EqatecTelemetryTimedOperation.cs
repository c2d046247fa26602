/*
 * Wraps a monitor timing scope with a local stopwatch, so callers get an elapsed time alongside
 * the scope's completion or cancellation. A single running flag makes End and Cancel take effect
 * only once. Dispose cancels a still-running operation before it disposes the scope.
 */
using EQATEC.Analytics.Monitor;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
  public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
  {
    /// <summary>
    /// True from construction until the first End or Cancel. It keeps the scope from being
    /// completed or cancelled twice.
    /// </summary>
    private bool _isRunning;
    private bool _isDisposed;
    private Stopwatch _watch;
    private TimingScope _timingScope;

    internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
    {
      if (string.IsNullOrEmpty(featureName))
      {
        throw new ArgumentNullException("featureName");
      }

      if (timingScope == null)
      {
        throw new ArgumentNullException("timingScope");
      }

      FeatureName = featureName;
      _timingScope = timingScope;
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
      if (_isRunning == true)
      {
        // Elapsed is read before the stopwatch stops and is returned. A second End, or an End
        // after Cancel, returns TimeSpan.Zero.
        var elapsed = _watch.Elapsed;
        _watch.Stop();
        _isRunning = false;
        _timingScope.Complete();

        return elapsed;
      }
      else
      {
        return TimeSpan.Zero;
      }
    }

    public void Cancel()
    {
      if (_isRunning == true)
      {
        _watch.Stop();
        _isRunning = false;
        _timingScope.Cancel();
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
        _isDisposed = true;
      }
    }
  }
}
