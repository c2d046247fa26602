/*
 * Sends the same telemetry both to an EQATEC analytics monitor and to Application Insights through
 * its static ServerAnalytics object. The constructor creates the monitor and starts Application
 * Insights disabled, opening one request whose CurrentRequest carries every later event. Start
 * starts the monitor and enables Application Insights; Stop stops the monitor and disposes the
 * request. Each Track method calls the monitor first and then logs on CurrentRequest, with dots in
 * the feature name turned into slashes. Because ServerAnalytics is static, its settings and
 * request are shared by every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    /// <summary>
    /// Logs to both EqaTec monitor and AppInsights
    /// </summary>
    public class TelemetryRecorder : ITelemetryRecorder
    {
        private IAnalyticsMonitor monitor;

        public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
            InitializeAppInsights(appInsightsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            return
                // the developer runs the VS Add-in in Debug mode
                String.Compare(Environment.UserName, "devuser", true) == 0 ||
                // all servers have these names
                String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0 ||
                String.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        private static void InitializeAppInsights(string appInsightsKey)
        {
            // Set before Start so the client address is not collected; the IP field of the request
            // is also cleared further down.
            ServerAnalytics.CollectClientIPAddress = false;

            ServerAnalytics.Start(appInsightsKey);

            // enabled in Start()
            ServerAnalytics.Enabled = false;

            // Check https://github.com/Microsoft/ApplicationInsights-ServerCore-Windows
            ServerAnalytics.BeginRequest();
            
            // set common data. Zero idea what "request" is, but let's call it client
            ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString;
            // The English name of the UI culture, such as "English (United States)", fills the
            // language field.
            ServerAnalytics.CurrentRequest.ClientLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName;
            // Only the file name of the running executable is kept, so a path ending in \tool.exe
            // gives "tool.exe" and the folder path, with any user name in it, is not sent.
            ServerAnalytics.CurrentRequest.ClientBrowser = System.IO.Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);
            ServerAnalytics.CurrentRequest.ClientIPAddress = string.Empty;
        }

        public void Start()
        {
            monitor.Start();

            ServerAnalytics.Enabled = true;
            // The special-user features below go to the monitor only, never to Application
            // Insights. The user checks exclude each other, while the machine checks are
            // independent.
            if (String.Compare(Environment.UserName, "devuser", true) == 0)
                monitor.TrackFeature("SpecialUsers.IsDevUser");
            else if (String.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
                monitor.TrackFeature("SpecialUsers.IsRedmond");
            
            if (String.Compare(Environment.MachineName, "VSALM", true) == 0)
                monitor.TrackFeature("SpecialUsers.IsVSALM");
            if(String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0)
                monitor.TrackFeature("SpecialUsers.SERVERTOGO");
        }

        public void Stop()
        {
            monitor.Stop();

            // perform one extra call since CurrentRequest returns null after calling Flush() and we have no opportunity to avoid it.
            ServerAnalytics.CurrentRequest.Dispose();
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);

            // Application Insights event names use slashes, so "Editor.Open" is logged as
            // "Editor/Open".
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            TimingScope scope = monitor.TrackFeatureStart(featureName);

            // Both timers start here. TelemetryTimedOperation then ends, cancels or disposes them
            // together.
            ITimedAnalyticsEvent timedEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));

            return new TelemetryTimedOperation(featureName, scope, timedEvent);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);

            // The number travels as a "Value" property on an event named after the feature.
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), new Dictionary<string, object>()
            {
                { "Value", trackedValue }
            });
        }

        public void TrackException(Exception ex)
        {
            try
            {
                // Done first because it edits ex in place, so the monitor receives the scrubbed
                // messages.
                RemoveSensitiveData(ex);
            }
            catch (Exception innerException)
            {
                // ignore, but if it happens track it with the original exception
                monitor.TrackException(innerException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);
            monitor.ForceSync();

            // The whole ToString text of the exception, with its type, message and stack trace,
            // becomes the name of the Application Insights event.
            ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
        }

        private void RemoveSensitiveData(Exception ex)
        {
            // Message is read-only, so the text goes into the base Exception's private _message
            // field by reflection. A failure here lands in the catch of TrackException, which
            // reports it to the monitor alone. The recursion covers the whole InnerException
            // chain.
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

            // The escaped names are joined into one alternation that ignores case. With user ann
            // and machine PC1, "ann@PC1" becomes "<value>@<value>".
            string sensitiveDataRegExp = "(?:" + String.Join("|", sensitiveData.ConvertAll(Regex.Escape)) + ")";

            return Regex.Replace(textWithSensitiveData, sensitiveDataRegExp, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            // Only '.' is replaced, so a name without dots is logged unchanged.
            return featureName.Replace('.', '/');
        }
    }
}
