using System;
using System.Text.RegularExpressions;
using EQATEC.Analytics.Monitor;

namespace TelemetryLibrary
{
    /// <summary>
    /// Telemetry recorder implementation that uses Eqatec analytics library.
    /// See http://www.eqatec.com/analytics/ for more information. 
    /// </summary>
    public class EqatecTelemetryRecorder : ITelemetryRecorder
    {
        private IAnalyticsMonitor monitor;

        /// <summary>
        /// Constructs a telemetry recorder.
        /// </summary>
        /// <param name="telerikAnalyticsKey">Key to use when logging telemetry.</param>
        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            // The test-mode flag has to be set on the settings before the monitor is created,
            // because the settings are passed into CreateMonitor.
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            settings.TestMode = IsTestEnvironment();
            this.monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        /// <summary>
        /// Reports if the process is running under a test environment.
        /// </summary>
        /// <returns><c>true</c> if the process is running under test environment, <c>false</c> otherwise.</returns>
        private static bool IsTestEnvironment() 
        {
            // All three comparisons ignore case, and a match on any one of them puts the monitor
            // in test mode.
            return string.Compare(Environment.UserName, "TestUser", true) == 0
                    || string.Compare(Environment.MachineName, "TESTMACHINE", true) == 0
				    || string.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        /// <summary>
        /// Starts the telemetry recorder. 
        /// </summary>
        public void Start()
        {
            // The monitor is started first so that the special-user features below are recorded in
            // this session.
            this.monitor.Start();
            // The user checks and the machine checks are separate chains, so one session can
            // record up to two special-user features, one from each chain.
            if (string.Compare(Environment.UserName, "TestUser", true) == 0)
            {
                this.monitor.TrackFeature("SpecialUsers.IsTestUser");
            }
            else if (string.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
            {
                this.monitor.TrackFeature("SpecialUsers.IsRedmond");
            }
            
            if (string.Compare(Environment.MachineName, "VSALM", true) == 0)
            {
                this.monitor.TrackFeature("SpecialUsers.IsVSALM");
            }
            else if (string.Compare(Environment.MachineName, "TESTMACHINE", true) == 0)
            {
                this.monitor.TrackFeature("SpecialUsers.TESTMACHINE");
            }            
        }

        /// <summary>
        /// Stops the telemetry recorder.
        /// </summary>
        public void Stop()
        {
            this.monitor.Stop();
        }

        /// <summary>
        /// Tracks a feature usage.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        public void TrackFeatureUsage(string featureName)
        {
            this.monitor.TrackFeature(featureName);
        }

        /// <summary>
        /// Tracks a feature usage.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        /// <returns>A <see cref="ITelemetryTimedOperation"/>.</returns>
        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            TimingScope timingScope = this.monitor.TrackFeatureStart(featureName);
            return new EqatecTelemetryTimedOperation(featureName, timingScope);
        }

        /// <summary>
        /// Tracks a feature usage.
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        /// <param name="trackedValue">Value, e.g. # of work items migrated.</param>
        public void TrackValue(string featureName, long trackedValue)
        {
            this.monitor.TrackFeatureValue(featureName, trackedValue);
        }

        /// <summary>
        /// Tracks an exception, for instance: exceptions that we want to keep in our log but that don't have an impact on the performance.
        /// </summary>
        /// <param name="ex">Exception to track</param>
        public void TrackException(Exception ex)
        {
            try
            {
                // The message is rewritten in place on the caller's own exception object, so the
                // caller also sees the cleaned text afterwards.
                this.RemoveSensitiveData(ex);
            }
            catch (Exception swallowedException)
            {
                // A logging problem must not blow up outer code, so the failure is reported and swallowed.
                this.monitor.TrackException(swallowedException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            // The exception is tracked even if cleaning failed, and in that case its message still
            // holds the uncleaned text.
            this.monitor.TrackException(ex);
            // Each tracked exception asks the monitor to send its data now instead of waiting.
            this.monitor.ForceSync();
        }

        /// <summary>
        /// Removes sensitive infortmation from the exception (and all it's inner ones) being traked.
        /// </summary>
        /// <param name="ex">Exception to clean/remove sensitive data</param>
        private void RemoveSensitiveData(Exception ex)
        {
            // Message has no setter, so the private field is written through reflection. If that
            // field is not found, SetValue is called on null and throws, and TrackException
            // catches the error.
            typeof(Exception).GetField("_message", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ex, RemoveSensitiveData(ex.Message));
 
            // The recursion walks the whole InnerException chain, so every nested message is
            // cleaned too.
            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }
        }

        /// <summary>
        /// Removes sensitive infortmation from a string.
        /// </summary>
        /// <param name="textWithSensitiveData">Normally the <see cref="Exception.Message"/></param>
        /// <returns>A string without sensitive information. Normally the <see cref="Exception.Message"/></returns>
        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            System.Collections.Generic.List<String> sensitiveData = new System.Collections.Generic.List<String>();

            sensitiveData.Add(Environment.MachineName);
            sensitiveData.Add(Environment.UserName);
            sensitiveData.Add(Environment.UserDomainName);

            // For example, machine "PC1", user "bob" and domain "CORP" give the pattern
            // "(?:PC1|bob|CORP)". Every match, in any case, becomes "<value>".
            string pattern = "(?:" + string.Join("|", sensitiveData.ConvertAll(System.Text.RegularExpressions.Regex.Escape)) + ")";
            return System.Text.RegularExpressions.Regex.Replace(textWithSensitiveData, pattern, "<value>", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Converts an "internal" feature name to an Application Insight feature name since the dots in the feature name need to be converted using the '/' character.
        /// </summary>
        /// <param name="featureName">that can contains dots.</param>
        /// <returns>The feature name converted to Application Insights so the feature name hierarchy "diplays" correctly in Telemetry Viewer</returns>
        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
