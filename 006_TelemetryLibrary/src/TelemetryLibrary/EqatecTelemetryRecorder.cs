/*
 * Records application telemetry through the EQATEC analytics monitor. The constructor builds one
 * monitor from the given key and puts it in test mode when the current user or machine matches one
 * of a few hard-coded names. Every tracking method then forwards to that shared monitor. Start
 * also logs marker features for some of those users, domains and machines. Timed tracking returns
 * an EqatecTelemetryTimedOperation that owns the monitor's timing scope. Exceptions have the
 * machine, user and domain names rewritten out of their messages by reflection, then are recorded
 * and synced at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EQATEC.Analytics.Monitor;

namespace TelemetryLibrary
{
    public class EqatecTelemetryRecorder : TelemetryLibrary.ITelemetryRecorder
    {
        /// <summary>
        /// Set once by InitializeTelerikAnalytics in the constructor; every public method reads it.
        /// </summary>
        IAnalyticsMonitor monitor;

        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // Test mode is decided once, when the monitor is created, so later changes to the
            // environment do not affect it.
            settings.TestMode = IsTestEnvironment();
            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            // Each comparison ignores case (third argument true), so a lower-case machine name
            // also matches, and any one of the three matches is enough.
            bool isInTestMode = string.Compare(Environment.UserName, "jdoe", true) == 0 ||
                                string.Compare(Environment.MachineName, "SERVERTOGO", true) == 0 ||
                                string.Compare(Environment.MachineName,  "VSALM", true) == 0;
            return isInTestMode;
        }

        /// <summary>
        /// Start telemetry recordings
        /// </summary>
        public void Start()
        {
            monitor.Start();

            // The user and domain checks exclude each other: a matching user name skips the domain
            // check, so at most one of those two markers is logged. The machine checks that follow
            // are independent of them and also log at most one marker.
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
        }

        /// <summary>
        /// Track a feature usage
        /// </summary>
        /// <param name="featureName">Name of the feature used</param>
        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
        }

        /// <summary>
        /// Starts a timed feature on the monitor and wraps the returned scope. The scope is closed
        /// only through the returned operation's End, Cancel or Dispose.
        /// </summary>
        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // start timing
            var timingScope = monitor.TrackFeatureStart(featureName);

            // The operation's constructor rejects a null or empty feature name, but only after the
            // monitor has already started timing that feature.
            return new EqatecTelemetryTimedOperation(featureName, timingScope);
        }


        /// <summary>
        /// Track a meassured value (e.g. number of minutes until Ok was pressed
        /// </summary>
        /// <param name="featureName">Name of the value to track</param>
        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);
        }

        /// <summary>
        /// The exception and its inner chain are rewritten in place, so the caller's object keeps
        /// the scrubbed messages. If scrubbing throws, that failure is recorded as a separate
        /// exception, and the original is still sent, unscrubbed or partly scrubbed.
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

            // Asks the monitor to send its pending data now, right after the exception is
            // recorded.
            monitor.ForceSync();
        }

        /// <summary>
        /// Recurses down the InnerException chain, outermost first, and overwrites each exception's
        /// private _message field with scrubbed text. If GetField finds no such field it returns
        /// null, SetValue then throws, and TrackException catches that.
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
        /// Builds one alternation pattern from the current machine, user and domain names and
        /// replaces every case-insensitive match with "&lt;value&gt;". For example, with machine
        /// BOX1 and user ann, "C:\Users\Ann\x on box1" becomes "C:\Users\&lt;value&gt;\x on
        /// &lt;value&gt;".
        /// </summary>
        string RemoveSensitiveData(string textWithSensitiveData)
        {
            var sensitiveStrings = new System.Collections.Generic.List<string>();
            sensitiveStrings.Add(Environment.MachineName);
            sensitiveStrings.Add(Environment.UserName);
            sensitiveStrings.Add(Environment.UserDomainName);

            // The names go into the pattern escaped, so regex characters in them match literally.
            var regExp = "(?:" + string.Join("|", sensitiveStrings.ConvertAll(System.Text.RegularExpressions.Regex.Escape)) + ")";
            return System.Text.RegularExpressions.Regex.Replace(textWithSensitiveData, regExp, "<value>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }



        /// <summary>
        /// Turns dotted feature names into slash-separated ones, e.g. "Menu.Open" becomes
        /// "Menu/Open".
        /// </summary>
        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }

    }
}
