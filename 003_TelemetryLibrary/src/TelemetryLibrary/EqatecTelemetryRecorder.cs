/*
 * Sends usage telemetry to an EQATEC analytics monitor that the constructor builds from the given
 * key. Test mode is switched on for one fixed user name and two fixed machine names. Start starts
 * the monitor and records marker features for those same environments, and Stop stops it. Feature,
 * value and timed-feature calls go straight to the monitor; timed features come back wrapped in an
 * EqatecTelemetryTimedOperation. Exceptions first have the machine, user and domain names removed
 * from their messages in place, and are then sent and synced at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using EQATEC.Analytics.Monitor;

namespace TelemetryLibrary
{
    /// <summary>
    /// Monitors and logs telemetry for a console application using EQATEC.
    /// </summary>
    public class EqatecTelemetryRecorder : ITelemetryRecorder
    {
        #region Public Functions
        /// <summary>
        /// Assigned once by the constructor and used by every tracking method; Start and Stop
        /// control its lifetime.
        /// </summary>
        private IAnalyticsMonitor monitor;

        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {
            this.InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // All three comparisons ignore case (the third argument of String.Compare is true), so
            // "DevUser" or "buildhost" also turn test mode on.
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            return String.Compare(Environment.UserName, "devuser", true) == 0
                || String.Compare(Environment.MachineName, "BUILDHOST", true) == 0
                || String.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        public void Start()
        {
            this.monitor.Start();

            // The user test and the machine test are independent, so a matching user on a matching
            // machine records two marker features. The domain test only runs when the user name
            // did not match.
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
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            var timeScope = this.monitor.TrackFeatureStart(featureName);
            
            // The returned operation keeps the monitor's timing scope and starts its own stopwatch
            // for Elapsed and End.
            return new EqatecTelemetryTimedOperation(featureName, timeScope);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            this.monitor.TrackFeatureValue(featureName, trackedValue);
        }

        public void TrackException(Exception ex)
        {
            try
            {
                // Scrubbing runs before tracking so the sent message already has names replaced.
                // If scrubbing throws, that failure is reported with a note, and the original
                // exception is still sent below.
                RemoveSensitiveData(ex);
            }
            catch (Exception innerEx)
            {
                monitor.TrackException(innerEx, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);
            // Asks the monitor to send pending data now rather than waiting for its next sync.
            monitor.ForceSync();
        }

        private void RemoveSensitiveData(Exception ex)
        {
            // Reads the private message field declared on Exception. Each exception in the
            // InnerException chain is handled in turn, so the recursion depth equals the chain
            // length.
            var field = typeof(Exception)
                .GetField("_message", BindingFlags.Instance | BindingFlags.NonPublic);

            // Modifies the caught exception in place, so callers see the scrubbed message
            // afterwards. The field is declared on Exception, so derived types find it too.
            field
                .SetValue(ex, RemoveSensitiveData(ex.Message));

            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }
        }

        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            // The list of names is rebuilt on each call from the current environment.
            List<string> sensitiveValues = new List<string>();
            sensitiveValues.Add(Environment.MachineName);
            sensitiveValues.Add(Environment.UserName);
            sensitiveValues.Add(Environment.UserDomainName);

            // The names are escaped and joined as a regex alternation, e.g. machine "PC1" and
            // user "bob" give "(?:PC1|bob|...)", replaced case-insensitively with "<value>".
            var regex = "(?:" + String.Join("|", sensitiveValues.ConvertAll(Regex.Escape)) + ")";

            // Replaces every case-insensitive occurrence anywhere in the text, including inside
            // longer words.
            return Regex.Replace(textWithSensitiveData, regex, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }

        #endregion
    }
}
