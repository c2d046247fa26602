using System;
using System.Collections.Generic;
using EQATEC.Analytics.Monitor;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TelemetryLibrary
{
    /// <summary>
    /// An implementation of <see cref="ITelemetryRecorder"/> which uses Telerik's Analytics service
    /// https://analytics.telerik.com/Overview/Products
    /// 
    /// Note that support for the Equatec service was
    /// discontinued by Telerik in March 2014 with full support ending March 2015.
    /// </summary>
    public class EqatecTelemetryRecorder : ITelemetryRecorder
    {
        /// <summary>
        /// Created in the constructor, so every public member assumes initialization succeeded.
        /// </summary>
        private IAnalyticsMonitor monitor;

        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {            
            InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // Marks data from the named development user or machines as test data.
            settings.TestMode = IsTestEnvironment();

            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);            
        }

        /// <summary>
        /// Names are compared case-insensitively, so "DEVUSER" on "devserver" also counts as test.
        /// </summary>
        private static bool IsTestEnvironment()
        {
            return String.Compare(Environment.UserName, "devuser", ignoreCase: true) == 0
                || String.Compare(Environment.MachineName, "DEVSERVER", ignoreCase: true) == 0
                || String.Compare(Environment.MachineName, "COLOHOST", ignoreCase: true) == 0;
        }

        /// <summary>
        /// The monitor must be started before the special-user features are tracked.
        /// </summary>
        public void Start()
        {
            monitor.Start();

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
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            TimingScope timingScope = monitor.TrackFeatureStart(featureName);
            return new EqatecTelemetryTimedOperation(featureName, timingScope);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);            
        }

        /// <summary>
        /// Scrubbing runs before the exception is sent; if it fails, the failure is reported and
        /// the exception is still sent unscrubbed.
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
        }

        /// <summary>
        /// Tries to remove well known sensitive data from an excepton's messages and its inner exceptions recursively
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

        /// <summary>
        /// Turns dotted names into slash paths, e.g. "SpecialUsers.IsDeveloper" becomes
        /// "SpecialUsers/IsDeveloper".
        /// </summary>
        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
