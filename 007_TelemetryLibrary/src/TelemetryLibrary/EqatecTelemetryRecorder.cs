/*
 * Records feature usage, timed features, numeric values and exceptions through one analytics
 * monitor created in the constructor. The constructor builds the monitor's settings from the key
 * and turns on test mode when the current user or machine matches one of a fixed set of names.
 * Start must run before tracking: it starts the monitor and then logs marker features for those
 * same identities, and Stop ends it. Before an exception is sent, the machine, user and domain
 * names are removed from its messages, and the monitor is then told to sync immediately.
 */
using EQATEC.Analytics.Monitor;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TelemetryLibrary
{
  public class EqatecTelemetryRecorder : ITelemetryRecorder
  {
    /// <summary>
    /// Assigned only in the constructor; every public method dereferences it.
    /// </summary>
    private IAnalyticsMonitor monitor;

    public EqatecTelemetryRecorder(string telerikAnalyticsKey)
    {
      InitializeTelerikAnalytics(telerikAnalyticsKey);
    }

    private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
    {
      var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);

      // Test mode is decided once, at construction, from the current user and machine names; any
      // one of the three checks turns it on.
      settings.TestMode = IsTestEnvironment();

      monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
    }

    private static bool IsTestEnvironment()
    {
      return
        string.Compare(Environment.UserName, "Dorrevo", ignoreCase: true) == 0 ||
        string.Compare(Environment.MachineName, "SERVERTOGO", ignoreCase: true) == 0 ||
        string.Compare(Environment.MachineName, "VSALM", ignoreCase: true) == 0;
    }

    public void Start()
    {
      monitor.Start();

      // The user chain and the machine chain are independent, so one Start can record a user
      // marker and a machine marker. Within each chain only the first match is recorded.
      if (string.Compare(Environment.UserName, "Dorrevo", ignoreCase: true) == 0)
      {
        monitor.TrackFeature("SpecialUsers.IsDorrevo");
      }
      else if (string.Compare(Environment.UserDomainName, "REDMOND", ignoreCase: true) == 0)
      {
        monitor.TrackFeature("SpecialUsers.IsRedmond");
      }

      if (string.Compare(Environment.MachineName, "VSALM", ignoreCase: true) == 0)
      {
        monitor.TrackFeature("SpecialUsers.IsVSALM");
      }
      else if (string.Compare(Environment.MachineName, "SERVERTOGO", ignoreCase: true) == 0)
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
      var timingScope = monitor.TrackFeatureStart(featureName);

      // The returned operation owns the timing scope, and ending, cancelling or disposing it
      // closes the scope.
      return new EqatecTelemetryTimedOperation(featureName, timingScope);
    }

    public void TrackValue(string featureName, long trackedValue)
    {
      monitor.TrackFeatureValue(featureName, trackedValue);
    }

    public void TrackException(Exception ex)
    {
      try
      {
        // Rewrites the messages of the exception and its inner chain in place, so the caller's
        // exception object is changed as well.
        RemoveSensitiveData(ex);
      }
      catch (Exception innerException)
      {
        // A failed scrub is reported as a separate exception. The original exception is still sent
        // below, with whatever message it has at that point.
        this.monitor.TrackException(innerException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
      }

      this.monitor.TrackException(ex);
      // Asks the monitor to send its pending data now rather than on its own schedule.
      this.monitor.ForceSync();
    }

    private void RemoveSensitiveData(Exception ex)
    {
      // The scrubbed text is written into the private message field of the base Exception type.
      // The method then recurses, so an outer exception with one inner exception gets two writes.
      typeof(Exception).GetField("_message", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ex, RemoveSensitiveData(ex.Message));

      if (ex.InnerException != null)
      {
        RemoveSensitiveData(ex.InnerException);
      }
    }

    private string RemoveSensitiveData(string textWithSensitiveData)
    {
      var sensitiveData = new List<string>();
      sensitiveData.Add(Environment.MachineName);
      sensitiveData.Add(Environment.UserName);
      sensitiveData.Add(Environment.UserDomainName);

      // Joined escaped, e.g. "PC1|bob|CORP"; each case-insensitive match is replaced by
      // "<value>".
      var pattern = "(?:" + string.Join("|", sensitiveData.ConvertAll(Regex.Escape)) + ")";
      return Regex.Replace(textWithSensitiveData, pattern, "<value>", RegexOptions.IgnoreCase);
    }

    private string ToAppInsightsFeature(string featureName)
    {
      return featureName.Replace('.', '/');
    }
  }
}
