// Stand-in shared by the two telemetry stand-ins (EQATEC.Analytics.Monitor and
// Microsoft.ApplicationInsights.Telemetry.Services): instead of sending to an analytics server, it
// appends what it is sent, one line each, to the file named by ANALYTICS_STANDIN_LOG, and drops it
// when that variable is not set.
using System;
using System.IO;

namespace AnalyticsStandIn
{
    internal static class AnalyticsStandInLog
    {
        private static readonly object Sync = new object();

        public static void Append(string service, string kind, string text)
        {
            string path = Environment.GetEnvironmentVariable("ANALYTICS_STANDIN_LOG");
            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            string line = service + "\t" + kind + "\t" + (text ?? String.Empty).Replace("\r", "").Replace("\n", " | ");
            lock (Sync)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }
    }
}
