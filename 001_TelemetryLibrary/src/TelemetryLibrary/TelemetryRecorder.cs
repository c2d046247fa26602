using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelemetryLibrary
{
	/// <summary>
	/// A wrapper around the Telerik Analytics and Application Insights APIs
	/// </summary>
	public class TelemetryRecorder : ITelemetryRecorder
	{
		private IAnalyticsMonitor monitor;


		/// <summary>
		/// Initializes the components used for recording telemetry data
		/// </summary>
		public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
		{
			// Application Insights is set up after the Telerik monitor but stays disabled until
			// Start.
			InitializeTelerikAnalytics(telerikAnalyticsKey);
			InitializeAppInsights(appInsightsKey);
		}

		/// <summary>
		/// Initializes the Telerik monitor client
		/// </summary>
		/// <remarks>For information regarding this API, see http://www.telerik.com/help/analytics/ca-apiref-v2.aspx</remarks>
		private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
		{
			var settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);

			// These stop telemetry from being sent for dev or test environments to avoid pollution of production data.
			settings.TestMode = IsTestEnvironment();
			monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
		}

		private static Boolean IsTestEnvironment()
		{
			return String.Compare(Environment.UserName, "DevUser", true) == 0 ||
				   String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0 ||
				   String.Compare(Environment.MachineName, "VSALM", true) == 0;
		}

		/// <summary>
		/// Initializes the Application Insights client
		/// </summary>
		/// <remarks>
		/// <see href="http://www.visualstudio.com/get-started/cloud-service-analytics-tutorial-vs">Analytics Tutorial on VisualStudio.com</see><br />
		/// <see href="http://www.nuget.org/packages/Microsoft.ApplicationInsights.ServerTelemetryChannel/">ServerTelemetryChannel NuGet Package</see><br />
		/// <see href="http://www.nuget.org/packages/ApplicationInsights.ServerTelemetryChannel.Switch">ServerTelemetryChannel NuGet Package - Configuration Switch</see>
		/// </remarks>
		private static void InitializeAppInsights(string appInsightsKey)
		{
			// This will make the telemetry show up on https://portal.azure.com
			ServerAnalytics.CollectClientIPAddress = false;
			ServerAnalytics.Start(appInsightsKey);
			// Disabled right after starting so that nothing is sent before Start enables it.
			ServerAnalytics.Enabled = false;

			// No session/user support in server telemetry channel, so we use one big 'ServerTfsAdminTool' session:
			ServerAnalytics.BeginRequest();
			ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString;
			ServerAnalytics.CurrentRequest.ClientLanguage = Thread.CurrentThread.CurrentUICulture.EnglishName;
			// The executable file name is stored in the browser field to tell the tools apart.
			ServerAnalytics.CurrentRequest.ClientBrowser = Path.GetFileName(Application.ExecutablePath);
			// An empty string rather than null keeps the portal from filling in the caller's IP.
			ServerAnalytics.CurrentRequest.ClientIPAddress = String.Empty; // The AI portal will use your IP address if this is not given an IP address
		}

		public void Start()
		{
			monitor.Start();
			// Enabling here pairs with disabling during init; Stop does not disable it again.
			ServerAnalytics.Enabled = true;
			if (String.Compare(Environment.UserName, "DevUser", true) == 0)
			{
				monitor.TrackFeature("SpecialUsers.IsDevUser");
			}
			else if(String.Compare(Environment.UserDomainName, "REDMOND", true) == 0)
			{
				monitor.TrackFeature("SpecialUsers.IsRedmond");
			}

			if (String.Compare(Environment.MachineName, "VSALM", true) == 0)
			{
				monitor.TrackFeature("SpecialUsers.IsVSALM");
			}
			else if (String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0)
			{
				monitor.TrackFeature("SpecialUsers.SERVERTOGO");
			}
		}

		public void Stop()
		{
			monitor.Stop();
			// Disposing the shared request ends the session, so no tracking call may follow Stop.
			ServerAnalytics.CurrentRequest.Dispose();
		}

		public void TrackFeatureUsage(string featureName)
		{ 
			monitor.TrackFeature(featureName);
			ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
		}
		
		public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
		{ 
			var timingScope = monitor.TrackFeatureStart(featureName);
			var timedEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));
			return new TelemetryTimedOperation(featureName, timingScope, timedEvent);
		}

		public void TrackValue(string featureName, Int64 trackedValue)
		{
			monitor.TrackFeatureValue(featureName, trackedValue);
			// The value travels as a "Value" property because the event itself carries only a
			// name.
			ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), new Dictionary<String, Object>() { { "Value", trackedValue } });
		}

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

			// Logged after scrubbing, but ToString also includes the stack trace and type names,
			// which are not scrubbed.
			ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
		}

		// This uses reflection to update the 'read only' message property value on the exception which is used in AI aggregations. We don't want sensitive data in there.
		private void RemoveSensitiveData(Exception ex)
		{
			typeof(Exception).GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ex, RemoveSensitiveData(ex.Message));

			if (ex.InnerException != null)
			{
				RemoveSensitiveData(ex.InnerException);
			}
		}

		private string RemoveSensitiveData(String textWithSensitiveData)
		{
			var sensitiveValues = new List<string>();

			// Some common users or paths we want to strip out
			sensitiveValues.Add(Environment.MachineName);
			sensitiveValues.Add(Environment.UserName);
			sensitiveValues.Add(Environment.UserDomainName);

			// Build a regex with all case insensitive sensitive values
			var regexPattern = "(?:" + String.Join("|", sensitiveValues.ConvertAll(Regex.Escape)) + ")";

			// Replace all the sensitive bits with a placeholder in a case insensitive way...
			return Regex.Replace(textWithSensitiveData, regexPattern, "<value>", RegexOptions.IgnoreCase);
		}

		// App Insights uses '/' to denote hierarchy, so we will change our '.' usages to '/' to pick up recommended/specialized AI experience
		private string ToAppInsightsFeature(string featureName)
		{
			return featureName.Replace('.', '/');
		}
	}
}
