/*
 * Sends each telemetry call to two destinations: the analytics monitor and the ServerAnalytics
 * request-based service. The constructor sets up both. It keeps the monitor in a field and opens
 * one ServerAnalytics request that stays current, with collection disabled until Start enables it.
 * Each tracking method writes to the monitor with the dotted feature name and logs to the current
 * request with the dots turned into slashes. Stop stops the monitor and disposes that request.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelemetryLibrary
{
  /// <summary>
  /// The telemetry recorder using Telerik (Quality of Service) and Azure (Usage).
  /// </summary>
  public class TelemetryRecorder : ITelemetryRecorder
  {
    /// <summary>
    /// Assigned only in the constructor and used by every tracking method.
    /// </summary>
    private IAnalyticsMonitor monitor;

    public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
    {
      InitializeTelerikAnalytics(telerikAnalyticsKey);
      InitializeAppInsights(appInsightsKey);
    }

    private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
    {
      var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);

      // Test mode follows the current user and machine names, checked once at construction.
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

    private static void InitializeAppInsights(string appInsightsKey)
    {
      // The client IP is handled twice: collection of it is switched off, and the request field is
      // blanked below. Enabled stays false from the next lines until Start runs.
      ServerAnalytics.CollectClientIPAddress = false;
      ServerAnalytics.Start(appInsightsKey);
      ServerAnalytics.Enabled = false;
      // Opens the single request that every later LogEvent and timed event reaches through
      // CurrentRequest. It is closed only in Stop.
      ServerAnalytics.BeginRequest();
      ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString;
      ServerAnalytics.CurrentRequest.ClientLanguage = Thread.CurrentThread.CurrentUICulture.EnglishName;
      // The running executable's file name, e.g. "App.exe", is stored in the browser field.
      ServerAnalytics.CurrentRequest.ClientBrowser = Path.GetFileName(Application.ExecutablePath);
      ServerAnalytics.CurrentRequest.ClientIPAddress = string.Empty;
    }

    public void Start()
    {
      monitor.Start();
      // Enables the ServerAnalytics side that InitializeAppInsights switched off, after the
      // monitor has started.
      ServerAnalytics.Enabled = true;

      // The marker features below go to the monitor only, not to ServerAnalytics.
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

      ServerAnalytics.CurrentRequest.Dispose();
    }

    public void TrackFeatureUsage(string featureName)
    {
      monitor.TrackFeature(featureName);

      // Dots become slashes for this destination, e.g. "Menu.Open" is logged as "Menu/Open".
      ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
    }

    public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
    {
      var timingScope = monitor.TrackFeatureStart(featureName);
      // Both timers start together, and the returned operation ends, cancels or disposes them as a
      // pair.
      var timedEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));

      return new TelemetryTimedOperation(featureName, timingScope, timedEvent);
    }

    public void TrackValue(string featureName, long trackedValue)
    {
      monitor.TrackFeatureValue(featureName, trackedValue);

      // The number travels as a property named Value on an event named after the converted feature
      // name.
      var values = new Dictionary<string, object>
      {
        { "Value", trackedValue }
      };

      ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), values);
    }

    public void TrackException(Exception ex)
    {
      try
      {
        // Scrubbing happens before either destination sees the exception, so the message part of
        // the string logged at the end is changed too.
        RemoveSensitiveData(ex);
      }
      catch (Exception innerException)
      {
        this.monitor.TrackException(innerException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
      }

      this.monitor.TrackException(ex);
      this.monitor.ForceSync();

      // The whole exception string, including its type and stack trace, is used as the event name.
      ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
    }

    private void RemoveSensitiveData(Exception ex)
    {
      // Writes the scrubbed message into the base Exception's private field, then repeats for each
      // inner exception down the chain.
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

      // Names are escaped and joined into an alternation, e.g. "PC1|bob|CORP" matches any of the
      // three case-insensitively and each hit becomes "<value>".
      var pattern = "(?:" + string.Join("|", sensitiveData.ConvertAll(Regex.Escape)) + ")";
      return Regex.Replace(textWithSensitiveData, pattern, "<value>", RegexOptions.IgnoreCase);
    }

    private string ToAppInsightsFeature(string featureName)
    {
      // Only dots change, so a name without dots passes through as it is.
      return featureName.Replace('.', '/');
    }
  }
}
