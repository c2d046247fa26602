// Stand-in for Application Insights' server analytics: only the members TelemetryLibrary calls.
// What a real client would send is appended to $ANALYTICS_STANDIN_LOG (see AnalyticsStandInLog),
// one line a call; nothing is sent while ServerAnalytics.Enabled is false.
using System;
using System.Collections.Generic;
using System.Linq;
using AnalyticsStandIn;
using Microsoft.ApplicationInsights.Telemetry;

namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    public static class ServerAnalytics
    {
        public static bool CollectClientIPAddress { get; set; }

        public static bool Enabled { get; set; }

        public static ServerAnalyticsRequest CurrentRequest { get; private set; }

        /// <summary>
        /// The application key is ignored here, whereas the real Start uses it to identify the
        /// application that the data is sent for.
        /// </summary>
        public static void Start(string applicationKey)
        {
            Enabled = true;
        }

        public static void BeginRequest()
        {
            CurrentRequest = new ServerAnalyticsRequest();
        }

        internal static void Send(string kind, string text)
        {
            if (Enabled)
            {
                AnalyticsStandInLog.Append("AppInsights", kind, text);
            }
        }
    }

    public interface ITimedAnalyticsEvent : IDisposable
    {
        void End();

        void Cancel();
    }

    internal class TimedAnalyticsEvent : ITimedAnalyticsEvent
    {
        private readonly string _eventName;

        public TimedAnalyticsEvent(string eventName)
        {
            _eventName = eventName;
            ServerAnalytics.Send("TimedEventStart", eventName);
        }

        public void End()
        {
            ServerAnalytics.Send("TimedEventEnd", _eventName);
        }

        public void Cancel()
        {
            ServerAnalytics.Send("TimedEventCancel", _eventName);
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.ApplicationInsights.Telemetry
{
    using Microsoft.ApplicationInsights.Telemetry.Services;

    /// <summary>
    /// The request begun by ServerAnalytics.BeginRequest; its client fields are sent when it is
    /// disposed.
    /// </summary>
    public class ServerAnalyticsRequest : IDisposable
    {
        public string ClientOperatingSystem { get; set; }

        public string ClientLanguage { get; set; }

        public string ClientBrowser { get; set; }

        public string ClientIPAddress { get; set; }

        public void LogEvent(string eventName)
        {
            ServerAnalytics.Send("Event", eventName);
        }

        public void LogEvent(string eventName, IDictionary<string, object> properties)
        {
            ServerAnalytics.Send("Event", eventName + " " + String.Join(", ", properties.Select(p => p.Key + "=" + p.Value)));
        }

        public ITimedAnalyticsEvent StartTimedEvent(string eventName)
        {
            return new TimedAnalyticsEvent(eventName);
        }

        public void Dispose()
        {
            ServerAnalytics.Send("Request", "ClientOperatingSystem=" + ClientOperatingSystem + "; ClientLanguage=" + ClientLanguage
                + "; ClientBrowser=" + ClientBrowser + "; ClientIPAddress=" + ClientIPAddress);
        }
    }
}
