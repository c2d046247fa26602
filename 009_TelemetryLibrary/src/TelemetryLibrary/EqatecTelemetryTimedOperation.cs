/*
 * Times one feature use in two ways at once: a Stopwatch for the caller and the monitor's
 * TimingScope for the report. The _isRunning flag lets only the first End or Cancel act on the
 * scope; after that, End returns TimeSpan.Zero and Cancel does nothing. Dispose cancels a scope
 * that is still running, so a using block left without End reports a cancellation, and _isDisposed
 * makes sure the scope is disposed only once.
 */
using System;
using System.Diagnostics;
using EQATEC.Analytics.Monitor;


namespace TelemetryLibrary
{
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
    {
        private bool _isRunning;
        private bool _isDisposed;
        private Stopwatch _watch;
        private TimingScope _timingScope;

        internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
        {
            if (String.IsNullOrEmpty(featureName))
                throw new ArgumentNullException("featureName");

            if (timingScope == null)
                throw new ArgumentNullException("timingScope");

            FeatureName = featureName;

            _timingScope = timingScope;
            _isRunning = true;
            _watch = Stopwatch.StartNew();
        }

        public string FeatureName { get; private set; }

        public TimeSpan Elapsed
        {
            get
            {
                return _watch.Elapsed;
            }
        }

        public TimeSpan End()
        {
            if (_isRunning)
            {
                // Elapsed is read before the watch stops. After Stop, the Elapsed property keeps
                // returning the frozen time.
                var elapsed = _watch.Elapsed;
                _watch.Stop();
                _timingScope.Complete();
                _isRunning = false;
                return elapsed;
            }

            return TimeSpan.Zero;
        }

        public void Cancel()
        {
            if (_isRunning)
            {
                _watch.Stop();
                _timingScope.Cancel();
                _isRunning = false;
            }
        }

        public void Dispose()
        {
            if(!_isDisposed)
            {
                if (_isRunning)
                    Cancel();

                _timingScope.Dispose();
                _isDisposed = true;
            }
        }
    }
}
