/*
 * Times one feature by pairing a Stopwatch with an EQATEC TimingScope, both started at
 * construction. End completes the scope and Cancel cancels it, each only while _isRunning is set,
 * so the scope is closed at most once. Dispose cancels a still-running scope before disposing it,
 * so a using block that never calls End reports a cancellation.
 */
using EQATEC.Analytics.Monitor;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation, IDisposable
    {
        /// <summary>
        /// True from construction until the first End or Cancel; after that, both calls do nothing.
        /// </summary>
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;

        internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
        {
            // An empty name is rejected too, with ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrEmpty(featureName))
            {
                throw new ArgumentNullException("featureName");
            }

            if (timingScope == null)
            {
                throw new ArgumentNullException("timingScope");
            }

            this.FeatureName = featureName;
            this._timingScope = timingScope;
            this._isRunning = true;

            this._watch = Stopwatch.StartNew();
        }

        public string FeatureName { get; private set; }

        public TimeSpan Elapsed
        {
            get { return this._watch.Elapsed; }
        }

        public TimeSpan End()
        {
            if (this._isRunning)
            {
                // Elapsed is read before the watch stops and the scope completes, so that work is
                // not counted; a second End returns TimeSpan.Zero.
                TimeSpan elapsed = this._watch.Elapsed;

                this._watch.Stop();
                this._isRunning = false;
                this._timingScope.Complete();

                return elapsed;
            }

            return TimeSpan.Zero;
        }

        public void Cancel()
        {
            if (this._isRunning)
            {
                this._watch.Stop();
                this._isRunning = false;
                this._timingScope.Cancel();
            }
        }

        public void Dispose()
        {
            if (!this._isDisposed)
            {
                if (this._isRunning)
                {
                    this.Cancel();
                }

                // The scope is disposed even after End or Cancel, and _isDisposed makes repeated
                // Dispose calls do nothing.
                this._timingScope.Dispose();
                this._isDisposed = true;
            }
        }
    }
}
