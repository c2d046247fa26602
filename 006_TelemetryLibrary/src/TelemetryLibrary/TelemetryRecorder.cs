/*
 * Sends each telemetry call to two backends: the EQATEC analytics monitor and Application Insights
 * through the static ServerAnalytics API. Construction creates the monitor and starts Application
 * Insights disabled, opening one request that carries the OS, UI language and executable name.
 * Start enables Application Insights, and Stop disposes that request. Feature, value and exception
 * calls go to the monitor under their dotted names and are logged as events on the current
 * request, with dots turned into slashes. Timed features open a scope on both sides and return a
 * TelemetryTimedOperation that closes both together. ServerAnalytics settings are static, so every
 * instance of this class shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EQATEC.Analytics.Monitor;

using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    public class TelemetryRecorder : ITelemetryRecorder
    {
        /// <summary>
        /// Set once in the constructor and read by every public method.
        /// </summary>
        IAnalyticsMonitor monitor;

        public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
            InitializeAppInsights(appInsightsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            bool isInTestMode = string.Compare(Environment.UserName, "jdoe", true) == 0 ||
                                string.Compare(Environment.MachineName, "SERVERTOGO", true) == 0 ||
                                string.Compare(Environment.MachineName,  "VSALM", true) == 0;
            return isInTestMode;
        }

        /// <summary>
        /// Turns IP collection off before starting, then disables ServerAnalytics right after
        /// Start. BeginRequest opens the request that every later LogEvent and StartTimedEvent call
        /// reaches through CurrentRequest.
        /// </summary>
        private static void InitializeAppInsights(string appInsightsKey)
        {
            ServerAnalytics.CollectClientIPAddress = false;
            ServerAnalytics.Start(appInsightsKey);
            // Stays false until this recorder's Start sets it to true.
            ServerAnalytics.Enabled = false;
            ServerAnalytics.BeginRequest();

            var versionString = Environment.OSVersion.VersionString;
            var locale = System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName;
            // The executable's file name is stored in the browser field; e.g. a process started
            // from C:\Tools\TfsStats.exe stores "TfsStats.exe". This line makes the assembly
            // depend on System.Windows.Forms.
            var exeName = System.IO.Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);

            ServerAnalytics.CurrentRequest.ClientOperatingSystem = versionString;
            ServerAnalytics.CurrentRequest.ClientLanguage = locale;
            ServerAnalytics.CurrentRequest.ClientBrowser = exeName; 
            // Sets the request's client address to an empty string, in addition to turning IP
            // collection off above.
            ServerAnalytics.CurrentRequest.ClientIPAddress = string.Empty; 

        }

        /// <summary>
        /// Start telemetry recordings
        /// </summary>
        public void Start()
        {
            monitor.Start();
            // Application Insights is enabled only after the monitor has started.
            ServerAnalytics.Enabled = true;

            // These marker features go only to the EQATEC monitor, not to Application Insights.
            // The user and domain checks exclude each other, and at most one machine marker is
            // logged.
            if (string.Compare(Environment.UserName, "jdoe", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsJdoe");
            }
            else
            {
                if (string.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
                {
                    monitor.TrackFeature("SpecialUsers.IsRedmond");
                }
            }

            if (string.Compare(Environment.MachineName, "VSALM", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsVSALM");

            }
            else if (string.Compare(Environment.MachineName, "SERVERTOGO", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.SERVERTOGO");
            }
        }

        /// <summary>
        /// Stoop telemetry recordings
        /// </summary>
        public void Stop()
        {
            monitor.Stop();
            // Ends the single request opened in the constructor; neither Stop nor Start begins a
            // new request.
            ServerAnalytics.CurrentRequest.Dispose();
        }

        /// <summary>
        /// Track a feature usage
        /// </summary>
        /// <param name="featureName">Name of the feature used</param>
        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);

            // The same feature is logged with slashes, e.g. "Editor.Save" becomes the event
            // "Editor/Save".
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
        }

        /// <summary>
        /// Opens a timing scope on the monitor and a timed event on the current request for the
        /// same feature. The returned operation ends or cancels both together.
        /// </summary>
        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // start timing Telerik Analytics
            var timingScope = monitor.TrackFeatureStart(featureName);
            // therefor Application Insights.
            ITimedAnalyticsEvent timedEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));

            return new TelemetryTimedOperation(featureName, timingScope, timedEvent);
        }


        /// <summary>
        /// Track a meassured value (e.g. number of minutes until Ok was pressed
        /// </summary>
        /// <param name="featureName">Name of the value to track</param>
        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);
            // Application Insights receives the number as a "Value" property on an event named
            // after the feature.
            var dictionary = new Dictionary<string, object>{{"Value", trackedValue}};
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), dictionary);
        }

        /// <summary>
        /// Scrubs the exception chain in place before either backend sees it. A failure while
        /// scrubbing is reported to the monitor only, and the original exception is still sent.
        /// </summary>
        public void TrackException(Exception ex)
        {

            try
            {
                RemoveSensitiveData(ex);
            }
            catch (Exception swallowedException)
            {
                monitor.TrackException(swallowedException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);

            monitor.ForceSync();

            // The whole ex.ToString(), with type, scrubbed messages and stack trace, becomes the
            // event name.
            ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
        }

        /// <summary>
        /// Recurses through InnerException, overwriting each level's private _message field through
        /// reflection. A missing field makes SetValue throw, and TrackException catches that.
        /// </summary>
        void RemoveSensitiveData(Exception ex)
        {
            // Due to bugs in Telerik's Analytics, exception messages contains file path
            // this makes the data not anonymous. Also, it prevents grouping by error.
            // This is a workaround, do refraction to fix the exception message
            var exceptionType = typeof(Exception);
            var messageField = exceptionType.GetField("_message", System.Reflection.BindingFlags.Instance |
                                                                  System.Reflection.BindingFlags.NonPublic);
            messageField.SetValue(ex, RemoveSensitiveData(ex.Message));
            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }

        }

        /// <summary>
        /// Replaces the current machine, user and domain names, ignoring case, with
        /// "&lt;value&gt;".
        /// </summary>
        string RemoveSensitiveData(string textWithSensitiveData)
        {
            var sensitiveStrings = new System.Collections.Generic.List<string>();
            sensitiveStrings.Add(Environment.MachineName);
            sensitiveStrings.Add(Environment.UserName);
            sensitiveStrings.Add(Environment.UserDomainName);

            // Each name is escaped before joining, so a dot in a name matches only a dot. For
            // example, names PC-7, bob and CORP give "(?:PC-7|bob|CORP)".
            var regExp = "(?:" + string.Join("|", sensitiveStrings.ConvertAll(System.Text.RegularExpressions.Regex.Escape)) + ")";
            return System.Text.RegularExpressions.Regex.Replace(textWithSensitiveData, regExp, "<value>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }



        /// <summary>
        /// Application Insights event names use slashes where feature names use dots, e.g. "A.B.C"
        /// becomes "A/B/C".
        /// </summary>
        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }

    }
}
