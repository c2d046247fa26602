/*
 * Sends usage telemetry to one EQATEC analytics monitor, which the constructor builds and stores.
 * Start and Stop bracket the monitor session. Feature, timed-feature and value calls pass straight
 * through to the monitor. Timed features are wrapped in EqatecTelemetryTimedOperation.
 * TrackException first scrubs the machine, user and domain names from the message of the exception
 * and of each inner exception, then reports it and forces a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EQATEC.Analytics.Monitor;

namespace TelemetryLibrary
{
    public class EqatecTelemetryRecorder : ITelemetryRecorder
    {
        /// <summary>
        /// Created once in the constructor and shared by every tracking method; no method replaces
        /// it afterward.
        /// </summary>
        private IAnalyticsMonitor monitor;

        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // Test mode is switched on when IsTestEnvironment matches the current user or machine,
            // so those hosts run the monitor in its test mode.
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        /// <summary>
        /// Each comparison ignores case (the true argument to string.Compare) and checks against
        /// one user name and two machine names; any single match returns true.
        /// </summary>
        private static bool IsTestEnvironment()
        {
            return string.Compare(Environment.UserName, "Jordan", true) == 0
                || string.Compare(Environment.MachineName, "TESTSERVER", true) == 0
                || string.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        public void Start()
        {
            monitor.Start();

            // The user check and the domain check are exclusive: a matching user name records only
            // its own feature, even when the domain also matches.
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
                // A machine has one name, so this match and the next one cannot both hold; the
                // return only ends the method early.
                return;
            }

            if (string.Compare(Environment.MachineName, "TESTSERVER", true) == 0)
            {
                monitor.TrackFeature("SpecialUsers.TESTSERVER");
            }
        }

        public void Stop()
        {
            monitor.Stop();
        }

        public void TrackFeatureUsage(String featureName)
        {
            monitor.TrackFeature(featureName);
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            var eqatecTimedOperation = monitor.TrackFeatureStart(featureName);

            return new EqatecTelemetryTimedOperation(featureName, eqatecTimedOperation);
        }

        public void TrackValue(String featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);
        }

        public void TrackException(Exception ex)
        {
            try
            {
                // Scrubbing changes the passed exception in place, so callers still holding it see
                // the redacted messages.
                RemoveSensitiveData(ex);
            }
            catch (Exception cleanupEx)
            {
                // If reflection fails, for example because GetField returns null, the failure is
                // reported on its own. The original exception is still sent below, with whatever
                // messages were scrubbed before the failure.
                monitor.TrackException(cleanupEx, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);

            // Asks the monitor to synchronize right after each exception report instead of leaving
            // it queued.
            monitor.ForceSync();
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

            // The three current environment names are the values treated as sensitive; with
            // machine name PC1, "Access denied on PC1" becomes "Access denied on <value>".
            sensitiveData.Add(Environment.MachineName);
            sensitiveData.Add(Environment.UserName);
            sensitiveData.Add(Environment.UserDomainName);

            // Names are joined into one case-insensitive alternation, e.g. "(?:PC1|bob|CORP)";
            // regex metacharacters in a name are escaped, so they match literally.
            string sensitiveDataRegex = "(?:" + String.Join("|", sensitiveData.ConvertAll(System.Text.RegularExpressions.Regex.Escape)) + ")";

            // IgnoreCase makes "pc1" and "PC1" both match, and every occurrence is replaced,
            // including one inside a longer word.
            return System.Text.RegularExpressions.Regex.Replace(textWithSensitiveData, sensitiveDataRegex, "<value>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Turns dotted names into slash paths, so "Editor.Open" becomes "Editor/Open".
        /// </summary>
        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
