using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelemetryLibrary
{
	/// <summary>
	/// A wrapper around the Telerik Analytics API 
	/// </summary>
	public class EqatecTelemetryRecorder : ITelemetryRecorder
	{
		private IAnalyticsMonitor monitor;


		/// <summary>
		/// Initializes the components used for recording telemetry data
		/// </summary>
		public EqatecTelemetryRecorder(string telerikAnalyticsKey)
		{
			InitializeTelerikAnalytics(telerikAnalyticsKey);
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

		/// <summary>
		/// Case-insensitive match on user or machine name; any one match flags the run as a test
		/// run.
		/// </summary>
		private static Boolean IsTestEnvironment()
		{
			return String.Compare(Environment.UserName, "DevUser", true) == 0 ||
				   String.Compare(Environment.MachineName, "SERVERTOGO", true) == 0 ||
				   String.Compare(Environment.MachineName, "VSALM", true) == 0;
		}

		/// <summary>
		/// The monitor must be started before any tracking call, and the special-user features are
		/// tracked right after start.
		/// </summary>
		public void Start()
		{
			monitor.Start();
			// DevUser takes precedence, so a DevUser in the REDMOND domain is tracked only as
			// DevUser.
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
		}

		public void TrackFeatureUsage(string featureName)
		{ 
			monitor.TrackFeature(featureName);
		}
		
		public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
		{ 
			var timingScope = monitor.TrackFeatureStart(featureName);
			return new EqatecTelemetryTimedOperation(featureName, timingScope);
		}

		public void TrackValue(string featureName, Int64 trackedValue)
		{
			monitor.TrackFeatureValue(featureName, trackedValue);
		}

		/// <summary>
		/// Scrubbing mutates the caller's exception object, so its message stays changed after this
		/// returns.
		/// </summary>
		public void TrackException(Exception ex)
		{
			try
			{
				RemoveSensitiveData(ex);
			}
			catch (Exception swallowedException)
			{
				// If scrubbing fails, the original exception is still sent below, possibly with
				// its unscrubbed message.
				monitor.TrackException(swallowedException, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
			}

			monitor.TrackException(ex);
			// Forces an immediate send so the exception reaches the server even if the process
			// ends next.
			monitor.ForceSync();
		}

		// This uses reflection to update the 'read only' message property value on the exception which is used in AI aggregations. We don't want sensitive data in there.
		private void RemoveSensitiveData(Exception ex)
		{
			// The private _message field is declared on Exception, so it is looked up there.
			typeof(Exception).GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ex, RemoveSensitiveData(ex.Message));

			if (ex.InnerException != null)
			{
				// Walks the whole inner-exception chain, so every level is scrubbed.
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
			// For example "Builds.Update" becomes "Builds/Update".
			return featureName.Replace('.', '/');
		}
	}
}
