/*
 * Sends each telemetry call to both EQATEC analytics and Application Insights. The constructor
 * sets up the EQATEC monitor, then starts Application Insights disabled with one open request.
 * Start enables it, and every tracking call logs to that CurrentRequest, with dotted feature names
 * turned into slash paths. Stop disposes the request, so tracking calls belong between
 * construction and Stop. Exceptions are scrubbed of the machine, user and domain names before
 * going to both back ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    public class TelemetryRecorder : ITelemetryRecorder
    {
        /// <summary>
        /// Created once in the constructor and shared by every tracking method.
        /// </summary>
        private IAnalyticsMonitor monitor;

        public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);

            InitializeAppInsights(appInsightsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // Test mode is switched on when IsTestEnvironment matches the current user or machine.
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            // Case-insensitive match against one user name and two machine names; any single match
            // returns true.
            return string.Compare(Environment.UserName, "Jordan", true) == 0
                || string.Compare(Environment.MachineName, "TESTSERVER", true) == 0
                || string.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        private static void InitializeAppInsights(string appInsightsKey)
        {
            // Set before Start so the setting is already in place when the service starts.
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CollectClientIPAddress = false;
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.Start(appInsightsKey);
            // Stays disabled until this recorder's Start sets Enabled to true.
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.Enabled = false;

            // Opens the single request that every later LogEvent and StartTimedEvent call uses.
            // The properties below describe this host: OS version, UI culture name, and the
            // executable's file name in place of a browser.
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.BeginRequest();
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString;
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.ClientLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName;
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.ClientBrowser = Path.GetFileName(Application.ExecutablePath);
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.ClientIPAddress = String.Empty;
        }

        public void Start()
        {
            monitor.Start();
            
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.Enabled = true;
            
            // Exclusive branches: a matching user name records only its own feature, even when the
            // domain also matches.
            if (string.Compare(Environment.UserName, "Jordan", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsJordan");
            }
            else if (string.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsRedmond");
            }

            if (string.Compare(Environment.MachineName, "VSALM", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsVSALM");
                // A machine has one name, so this and the next check cannot both match; the return
                // only ends the method early.
                return;
            }

            if (string.Compare(Environment.MachineName, "TESTSERVER", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.TESTSERVER");
            }
        }

        public void Stop()
        {
            // Ends the EQATEC session, then disposes the request opened in InitializeAppInsights.
            monitor.Stop();

            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.Dispose();
        }

        public void TrackFeatureUsage(String featureName)
        {
            monitor.TrackFeature(featureName);

            // Application Insights gets the slash form while EQATEC gets the dotted name, so
            // "File.Open" is logged there as "File/Open".
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            var eqatecTimedOperation = monitor.TrackFeatureStart(featureName);
            // One timer starts per back end here, and TelemetryTimedOperation ends or cancels both
            // together.
            var appInsightsTimedEvent = Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));

            return new TelemetryTimedOperation(featureName, eqatecTimedOperation, appInsightsTimedEvent);
        }

        public void TrackValue(String featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);

            // The value travels as a "Value" property on an event named after the feature;
            // TrackValue("Doc.Pages", 12) logs "Doc/Pages" with Value 12.
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), new Dictionary<string, object> { { "Value", trackedValue } });
        }

        public void TrackException(Exception ex)
        {
            try
            {
                // Scrubbing changes the passed exception in place, so both back ends receive the
                // redacted messages.
                RemoveSensitiveData(ex);
            }
            catch (Exception cleanupEx)
            {
                // A scrubbing failure is reported on its own, and the original exception is still
                // sent below.
                monitor.TrackException(cleanupEx, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);

            monitor.ForceSync();

            // The event name is the full ex.ToString() text: type, scrubbed messages, inner
            // exceptions and stack trace.
            Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
        }

        private void RemoveSensitiveData(Exception ex)
        {
            // Writes the private _message field by reflection, since Message has no setter; the
            // field is declared on Exception, so it is looked up there for derived types too.
            typeof(Exception).GetField("_message", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(ex, RemoveSensitiveData(ex.Message));

            // Recursion follows the InnerException chain one level per call until it reaches null.
            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }
        }

        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            List<string> sensitiveData = new List<string>();

            // With machine name PC1, "Access denied on PC1" becomes "Access denied on <value>".
            sensitiveData.Add(Environment.MachineName);
            sensitiveData.Add(Environment.UserName);
            sensitiveData.Add(Environment.UserDomainName);

            // Names are joined into one case-insensitive alternation, e.g. "(?:PC1|bob|CORP)";
            // regex metacharacters in a name are escaped, so they match literally.
            string sensitiveDataRegex = "(?:" + String.Join("|", sensitiveData.ConvertAll(System.Text.RegularExpressions.Regex.Escape)) + ")";

            // IgnoreCase makes any casing of a name match, and every occurrence is replaced.
            return System.Text.RegularExpressions.Regex.Replace(textWithSensitiveData, sensitiveDataRegex, "<value>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// "Editor.Open" becomes "Editor/Open"; only dots are changed.
        /// </summary>
        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
