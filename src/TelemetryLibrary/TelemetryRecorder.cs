using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry;
using Microsoft.ApplicationInsights.Telemetry.Services;

namespace TelemetryLibrary
{
    /// <summary>
    /// An implementation of <see cref="ITelemetryRecorder"/> which uses both
    /// Telerik's Analytics service https://analytics.telerik.com/Overview/Products
    /// And Application Insights https://msdn.microsoft.com/en-us/library/dn178529%28v=vs.100%29.aspx
    /// 
    /// Note that support for Telerik's service (EQATEC) 
    /// was discontinued by Telerik in March 2014 with full support ending March 2015.
    /// </summary>
    public class TelemetryRecorder : ITelemetryRecorder
    {
        private IAnalyticsMonitor monitor;        
        
        /// <summary>
        /// Both services are set up here, but nothing is recorded until Start is called.
        /// </summary>
        public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
            InitializeAppInsights(appInsightsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // Marks data from the named development user or machines as test data.
            settings.TestMode = IsTestEnvironment();

            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);            
        }

        private static bool IsTestEnvironment()
        {
            return String.Compare(Environment.UserName, "devuser", ignoreCase: true) == 0
                || String.Compare(Environment.MachineName, "DEVSERVER", ignoreCase: true) == 0
                || String.Compare(Environment.MachineName, "COLOHOST", ignoreCase: true) == 0;
        }

        /// <summary>
        /// Starts the Application Insights session disabled, so the request set up here is not
        /// reported before Start.
        /// </summary>
        private static void InitializeAppInsights(string appInsightsKey)
        {
            // Set before Start so the client IP address is never collected, and cleared on the
            // request as well.
            ServerAnalytics.CollectClientIPAddress = false;
            ServerAnalytics.Start(appInsightsKey);

            ServerAnalytics.Enabled = false;

            ServerAnalytics.BeginRequest();

            ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString; // e.g. Microsoft Windows NT 5.1.2600 Service Pack 3
            ServerAnalytics.CurrentRequest.ClientLanguage = Thread.CurrentThread.CurrentUICulture.EnglishName; // e.g. En-US
            // The executable file name is stored in the browser field to tell the tools apart.
            ServerAnalytics.CurrentRequest.ClientBrowser = Path.GetFileName(Application.ExecutablePath); // e.g. WorkItemChangeset.exe            
            ServerAnalytics.CurrentRequest.ClientIPAddress = String.Empty;
        }

        /// <summary>
        /// Application Insights is enabled here, after its request was prepared during
        /// construction.
        /// </summary>
        public void Start()
        {
            monitor.Start();
            ServerAnalytics.Enabled = true;

            // The user and domain checks form one else-if chain, so a developer on the domain gets
            // only the developer tag.
            if (String.Compare(Environment.UserName, "devuser", ignoreCase: true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsDeveloper");
            }
            else if (String.Compare(Environment.UserDomainName, "CORPDOMAIN", ignoreCase: true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsRedmond");
            }

            // A shared co-location server machine, so we would like to call it out.
            if (String.Compare(Environment.MachineName, "COLOHOST", ignoreCase: true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.IsVSALM");
            }
            // A test server.
            else if (String.Compare(Environment.MachineName, "DEVSERVER", ignoreCase: true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.SERVERTOGO");
            }                        
        }

        public void Stop()
        {
            monitor.Stop();

            // Disposing the current request ends the Application Insights session; Start is not
            // meant to be called again afterwards.
            ServerAnalytics.CurrentRequest.Dispose();
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);

            // follows the naming convention for app insights
            // http://visualstudio.uservoice.com/forums/121579-visual-studio-ide/suggestions/6401830-telemetry-naming-guidance
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // Both services time the same feature; the returned operation ends or cancels both
            // together.
            TimingScope timingScope = monitor.TrackFeatureStart(featureName);
            
            // follows the naming convention for app insights
            // http://visualstudio.uservoice.com/forums/121579-visual-studio-ide/suggestions/6401830-telemetry-naming-guidance            
            ITimedAnalyticsEvent timedEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));
            return new TelemetryTimedOperation(featureName, timingScope, timedEvent);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);

            // Application Insights gets the number as an event property named "Value".
            Dictionary<string, object> telemetry = new Dictionary<string, object>();
            telemetry.Add("Value", trackedValue);

            // follows the naming convention for app insights
            // http://visualstudio.uservoice.com/forums/121579-visual-studio-ide/suggestions/6401830-telemetry-naming-guidance
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), telemetry);
        }

        /// <summary>
        /// Scrubbing runs before either service sees the exception; if it fails, the exception is
        /// still sent unscrubbed.
        /// </summary>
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
            // Sends immediately so the report is not lost if the process ends after the exception.
            monitor.ForceSync();

            // ToString includes the scrubbed message and the stack trace, and is logged as the
            // event name.
            ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());            
        }

        /// <summary>
        /// Tries to remove well known sensitive data from an excepton's messages and its inner exceptions recursively
        /// 
        /// Warning: using private reflection for that purpose here!
        /// </summary>
        private void RemoveSensitiveData(Exception ex)
        {
            // Writes the private message field because Message has no setter; the field is declared
            // on Exception itself, so it is looked up there and not on the derived type.
            typeof(Exception)
                .GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(ex, RemoveSensitiveData(ex.Message));
            
            // Recurses down the inner-exception chain, so every nested message is scrubbed as
            // well.
            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }
        }

        /// <summary>
        /// Replaces machine name, user name and domain name in the given input text, by the word "value"
        /// </summary>
        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            // The names are escaped before they are joined into the pattern, so regex
            // metacharacters in them match literally.
            List<string> namesToRemove = new List<string>();
            namesToRemove.Add(Environment.MachineName);
            namesToRemove.Add(Environment.UserName);
            namesToRemove.Add(Environment.UserDomainName);
            
            // e.g. (?:MACHINE01|someuser|DOMAIN)
            string removalPattern = @"(?:" + String.Join("|", namesToRemove.ConvertAll(Regex.Escape)) + ")";

            // Case-insensitive, e.g. "MACHINE01" also replaces "machine01" in the message.
            return Regex.Replace(textWithSensitiveData, removalPattern, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
