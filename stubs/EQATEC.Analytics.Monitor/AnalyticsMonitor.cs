// Stand-in for the EQATEC analytics monitor: only the members TelemetryLibrary calls. What a real
// monitor would send to the analytics server is appended to $ANALYTICS_STANDIN_LOG (see
// AnalyticsStandInLog), one line a call.
using System;
using AnalyticsStandIn;

namespace EQATEC.Analytics.Monitor
{
    public interface IAnalyticsMonitorSettings
    {
        bool TestMode { get; set; }
    }

    public interface IAnalyticsMonitor
    {
        void Start();

        void Stop();

        void TrackFeature(string featureName);

        TimingScope TrackFeatureStart(string featureName);

        void TrackFeatureValue(string featureName, long trackedValue);

        void TrackException(Exception exception);

        void TrackException(Exception exception, string extraInfo);

        void ForceSync();
    }

    public static class AnalyticsMonitorFactory
    {
        /// <summary>
        /// The product ID is ignored here, whereas the real factory uses it in the settings it
        /// creates, to identify the product whose data the monitor sends.
        /// </summary>
        public static IAnalyticsMonitorSettings CreateSettings(string productId)
        {
            return new AnalyticsMonitorSettings();
        }

        public static IAnalyticsMonitor CreateMonitor(IAnalyticsMonitorSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            return new AnalyticsMonitor(settings);
        }
    }

    internal class AnalyticsMonitorSettings : IAnalyticsMonitorSettings
    {
        public bool TestMode { get; set; }
    }

    internal class AnalyticsMonitor : IAnalyticsMonitor
    {
        private readonly IAnalyticsMonitorSettings _settings;

        public AnalyticsMonitor(IAnalyticsMonitorSettings settings)
        {
            _settings = settings;
        }

        internal static void Send(string kind, string text)
        {
            AnalyticsStandInLog.Append("EQATEC", kind, text);
        }

        public void Start()
        {
            Send("Start", "TestMode=" + _settings.TestMode);
        }

        public void Stop()
        {
            Send("Stop", String.Empty);
        }

        public void TrackFeature(string featureName)
        {
            Send("Feature", featureName);
        }

        public TimingScope TrackFeatureStart(string featureName)
        {
            Send("FeatureStart", featureName);
            return new TimingScope(featureName);
        }

        public void TrackFeatureValue(string featureName, long trackedValue)
        {
            Send("FeatureValue", featureName + "=" + trackedValue);
        }

        public void TrackException(Exception exception)
        {
            TrackException(exception, null);
        }

        public void TrackException(Exception exception, string extraInfo)
        {
            // Each exception of the chain is sent with its type and message.
            string text = String.Empty;
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                text += (text.Length > 0 ? " --> " : String.Empty) + ex.GetType().FullName + ": " + ex.Message;
            }
            Send("Exception", extraInfo == null ? text : text + " (" + extraInfo + ")");
        }

        public void ForceSync()
        {
            Send("Sync", String.Empty);
        }
    }

    /// <summary>
    /// A timed feature; Complete or Cancel sends its end.
    /// </summary>
    public class TimingScope : IDisposable
    {
        private readonly string _featureName;

        internal TimingScope(string featureName)
        {
            _featureName = featureName;
        }

        public void Complete()
        {
            AnalyticsMonitor.Send("FeatureComplete", _featureName);
        }

        public void Cancel()
        {
            AnalyticsMonitor.Send("FeatureCancel", _featureName);
        }

        public void Dispose()
        {
        }
    }
}
