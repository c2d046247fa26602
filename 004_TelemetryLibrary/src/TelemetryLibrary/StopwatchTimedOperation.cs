/*
 * Wraps a Stopwatch that the caller has already started, reporting elapsed time without sending it
 * anywhere.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class StopwatchTimedOperation : ITelemetryTimedOperation, IDisposable
    {
        /// <summary>
        /// Started by the caller; this class only stops and reads it.
        /// </summary>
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

            this._featureName = featureName;
            this._watch = watch;
        }

        public string FeatureName
        {
            get
            {
                return this._featureName;
            }
        }

        public TimeSpan Elapsed
        {
            get { return this._watch.Elapsed; }
        }

        /// <summary>
        /// There is no running flag, so repeated End calls keep returning the same stopped
        /// duration, and End after Cancel returns the time up to the cancel.
        /// </summary>
        public TimeSpan End()
        {
            this._watch.Stop();
            
            return this._watch.Elapsed;
        }

        public void Cancel()
        {
            this._watch.Stop();
        }

        /// <summary>
        /// Does nothing, so a Stopwatch that End or Cancel never stopped keeps running after
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
