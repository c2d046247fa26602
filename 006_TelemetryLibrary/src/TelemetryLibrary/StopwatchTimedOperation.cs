/*
 * Timed operation backed only by a caller-supplied Stopwatch, with no backend to notify. End stops
 * the watch and returns its elapsed time, Cancel only stops it, and Dispose does nothing.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class StopwatchTimedOperation : ITelemetryTimedOperation
    {
        Stopwatch _watch;

        string _featureName;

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
        /// Has no running flag, so a second End returns the same stopped elapsed time, where the
        /// EQATEC-backed operations return zero.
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
        /// Holds nothing to release; if neither End nor Cancel was called, the stopwatch keeps
        /// running.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
