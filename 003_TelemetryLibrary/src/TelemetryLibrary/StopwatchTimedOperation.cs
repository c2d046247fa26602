/*
 * A timed operation backed only by a stopwatch that the caller has already started. It keeps no
 * running or disposed state. End can be called repeatedly and returns the same stopped time each
 * time, and Dispose does nothing.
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
            if (featureName == null) throw new ArgumentNullException("featureName");
            if (watch == null) throw new ArgumentNullException("watch");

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
        /// Once the watch is stopped, later End calls return the same value, and after Cancel, End
        /// returns the time up to the cancel.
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
