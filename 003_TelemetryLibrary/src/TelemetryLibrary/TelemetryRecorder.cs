/*
 * Records each event to two back ends: the EQATEC monitor and the current App Insights
 * ServerAnalytics request. The constructor sets up both, leaving ServerAnalytics disabled with a
 * request already begun and filled with client details. Start starts the monitor and enables
 * ServerAnalytics, and Stop stops the monitor and disposes the request. For App Insights, dots in
 * feature names become slashes. Exceptions are scrubbed in place first, then sent to the monitor
 * and logged as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    /// <summary>
    /// Monitors and logs telemetry for a console application.
    /// </summary>
    public class TelemetryRecorder : ITelemetryRecorder
    {
        #region Public Functions
        /// <summary>
        /// Created in the constructor and shared by all tracking methods together with the static
        /// ServerAnalytics request.
        /// </summary>
        private IAnalyticsMonitor monitor;

        public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
        {
            this.InitializeTelerikAnalytics(telerikAnalyticsKey);
            
            InitializeAppInsights(appInsightsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // True for the same fixed user and machine names that Start tags; the comparisons
            // ignore case.
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            return String.Compare(Environment.UserName, "devuser", true) == 0
                || String.Compare(Environment.MachineName, "BUILDHOST", true) == 0
                || String.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        private static void InitializeAppInsights(string appInsightsKey)
        {
            // ServerAnalytics is static, so these settings and the request begun below apply to
            // the whole process, not just this recorder.
            ServerAnalytics.CollectClientIPAddress = false;
            ServerAnalytics.Start(appInsightsKey);
            // Disabled right after Start, so nothing is sent until this recorder's Start sets
            // Enabled back to true.
            ServerAnalytics.Enabled = false;

            ServerAnalytics.BeginRequest();

            ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString;
            ServerAnalytics.CurrentRequest.ClientLanguage = Thread.CurrentThread.CurrentUICulture.EnglishName;
            // The browser field carries the executable's file name, for example "TfsExport.exe",
            // rather than a browser.
            ServerAnalytics.CurrentRequest.ClientBrowser = Path.GetFileName(Application.ExecutablePath);
            // Left blank, which matches turning off client IP collection above.
            ServerAnalytics.CurrentRequest.ClientIPAddress = string.Empty;
        }

        public void Start()
        {
            this.monitor.Start();
            ServerAnalytics.Enabled = true;

            if (String.Compare(Environment.UserName, "devuser", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsDevUser");
            }
            else
            {
                if (String.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
                {
                    monitor.TrackFeature("SpecialUsers.IsRedmond");
                }
            }
            
            if (String.Compare(Environment.MachineName, "VSALM", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsVSALM");
            }
            else if (String.Compare(Environment.MachineName, "BUILDHOST", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.SERVERTOGO");
            }
        }

        public void Stop()
        {
            this.monitor.Stop();
            // Disposes the request begun in the constructor.
            ServerAnalytics.CurrentRequest.Dispose();
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
            // For example, "TfsExport.NumberOfFilesExported" is logged to App Insights as
            // "TfsExport/NumberOfFilesExported".
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            var timeScope = this.monitor.TrackFeatureStart(featureName);
            var timedEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));
            return new TelemetryTimedOperation(featureName, timeScope, timedEvent);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            this.monitor.TrackFeatureValue(featureName, trackedValue);
            // The number travels as a "Value" property on the event, because LogEvent here takes a
            // name and a property dictionary.
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), new Dictionary<string, object>(){{"Value", trackedValue}} );
        }

        public void TrackException(Exception ex)
        {
            try
            {
                RemoveSensitiveData(ex);
            }
            catch (Exception innerEx)
            {
                monitor.TrackException(innerEx, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);
            monitor.ForceSync();
          
            // Logged after scrubbing, so the event text is the whole ToString of the exception
            // with the names already replaced in its messages.
            ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
        }

        private void RemoveSensitiveData(Exception ex)
        {
            var field = typeof(Exception)
                .GetField("_message", BindingFlags.Instance | BindingFlags.NonPublic);

            field
                .SetValue(ex, RemoveSensitiveData(ex.Message));

            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }
        }

        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            List<string> sensitiveValues = new List<string>();
            sensitiveValues.Add(Environment.MachineName);
            sensitiveValues.Add(Environment.UserName);
            sensitiveValues.Add(Environment.UserDomainName);

            var regex = "(?:" + String.Join("|", sensitiveValues.ConvertAll(Regex.Escape)) + ")";

            return Regex.Replace(textWithSensitiveData, regex, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }

        #endregion
    }
}
