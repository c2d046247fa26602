/*
 * Times a feature with the stopwatch the caller passes in and nothing else, so Dispose has nothing
 * to release.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
  public class StopwatchTimedOperation : ITelemetryTimedOperation
  {
    private Stopwatch _watch;
    private string _featureName;

    internal StopwatchTimedOperation(string featureName, Stopwatch watch)
    {
      if (featureName == null)
      {
        throw new ArgumentNullException("featureName");
      }

      if (watch == null)
      {
        throw new ArgumentNullException("watch");
      }

      _featureName = featureName;
      _watch = watch;
    }

    public string FeatureName
    {
      get { return _featureName; }
    }

    public TimeSpan Elapsed
    {
      get { return _watch.Elapsed; }
    }

    /// <summary>
    /// Stopping is repeatable, so every End returns the time measured up to the first stop. After
    /// Cancel, End returns the time up to the cancel instead of zero.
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

    public void Dispose()
    {
    }
  }
}
