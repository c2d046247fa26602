/*
 * Records application telemetry through one EQATEC analytics monitor, which the constructor
 * creates and puts in test mode for the devuser account or the SERVERTOGO and VSALM machines.
 * Start starts the monitor and tags known users and machines. The Track methods pass feature hits,
 * timed features and values to it, and Stop stops it. Each timed feature comes back as an
 * EqatecTelemetryTimedOperation that owns the monitor's timing scope. Before an exception is sent,
 * its message and the messages of its inner exceptions are rewritten in place, with the machine,
 * user and domain names shown as "<value>".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EQATEC.Analytics.Monitor;


namespace TelemetryLibrary
{
    /// <summary>
    /// Telemery logging based on the EqaTec monitor.
    /// </summary>
    public class EqatecTelemetryRecorder : ITelemetryRecorder
    {
        /// <summary>
        /// Set once by the constructor and used by every other member; no member reassigns it, so
        /// one recorder drives one monitor.
        /// </summary>
        private IAnalyticsMonitor monitor;

        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        /// <summary>
        /// True when the user is devuser or the machine is SERVERTOGO or VSALM. The third argument
        /// of String.Compare makes each match ignore case, so "DevUser" or "vsalm" also count.
        /// </summary>
        private static bool IsTestEnvironment()
        {
            return
                // the developer runs the VS Add-in in Debug mode
                String.Compare(Environment.UserName, "devuser", true) == 0 ||
                // all servers have these names
                String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0 ||
                String.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        public void Start()
        {
            monitor.Start();

            // The two user checks exclude each other, so a devuser account in that domain gets
            // only IsDevUser. The machine checks below are independent of them.
            if (String.Compare(Environment.UserName, "devuser", true) == 0)
                monitor.TrackFeature("SpecialUsers.IsDevUser");
            else if (String.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
                monitor.TrackFeature("SpecialUsers.IsRedmond");

            if (String.Compare(Environment.MachineName, "VSALM", true) == 0)
                monitor.TrackFeature("SpecialUsers.IsVSALM");
            if (String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0)
                monitor.TrackFeature("SpecialUsers.SERVERTOGO");
        }

        public void Stop()
        {
            monitor.Stop();
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            TimingScope scope = monitor.TrackFeatureStart(featureName);
            return new EqatecTelemetryTimedOperation(featureName, scope);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);
        }

        public void TrackException(Exception ex)
        {
            try
            {
                // Scrubbing comes first because it edits ex itself, so the exception tracked below
                // carries the scrubbed messages.
                RemoveSensitiveData(ex);
            }
            catch (Exception innerException)
            {
                // ignore, but if it happens track it with the original exception
                monitor.TrackException(innerException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);
            monitor.ForceSync();
        }

        private void RemoveSensitiveData(Exception ex)
        {
            // Message has no setter, so the scrubbed text is written into the base Exception's
            // private _message field by reflection. If that field can't be found or set, the
            // exception reaches the catch in TrackException. The recursion walks the
            // InnerException chain to its end.
            typeof(Exception).GetField("_message", System.Reflection.BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ex, RemoveSensitiveData(ex.Message));
            if (ex.InnerException != null)
                RemoveSensitiveData(ex.InnerException);
        }

        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            List<string> sensitiveData = new List<string>();
            sensitiveData.Add(Environment.MachineName);
            sensitiveData.Add(Environment.UserName);
            sensitiveData.Add(Environment.UserDomainName);

            // Each name is regex-escaped so that characters such as '.' or '\' match literally,
            // then all are joined into one non-capturing alternation. With machine PC1, user ann
            // and domain CORP this gives (?:PC1|ann|CORP), and "ann on pc1" becomes "<value> on
            // <value>" because matching ignores case.
            string sensitiveDataRegExp = "(?:" + String.Join("|", sensitiveData.ConvertAll(Regex.Escape)) + ")";

            return Regex.Replace(textWithSensitiveData, sensitiveDataRegExp, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
