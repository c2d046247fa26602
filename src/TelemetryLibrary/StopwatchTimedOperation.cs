using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    /// <summary>
    /// An implementation of <see cref="ITelemetryTimedOperation"/> which uses .NET's <see cref="Stopwatch"/> class.
    /// This is used for users that opt out of the tools telemetry program,
    /// and for product group users that should not report any telemetry.
    /// </summary>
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
            get 
            { 
                return _featureName; 
            }
        }

        public TimeSpan Elapsed
        {
            get
            {
                return _watch.Elapsed;
            }
        }

        /// <summary>
        /// Unlike the telemetry variants, repeated calls return the same stopped elapsed value
        /// instead of zero.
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
        /// Owns nothing to release; the stopwatch needs no disposal.
        /// </summary>
        public void Dispose()
        {            
        }
    }
}
