using System;

namespace TelemetryLibrary
{
    /// <summary>
    /// A feature being timed; End reports it as completed, Cancel and Dispose (while running) as
    /// cancelled.
    /// </summary>
    public interface ITelemetryTimedOperation : IDisposable
    {
        string FeatureName { get; }

        TimeSpan Elapsed { get; }

        TimeSpan End();

        void Cancel();
    }
}
