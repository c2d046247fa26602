/*
 * Tests the telemetry recorders by pointing ANALYTICS_STANDIN_LOG at a fresh temp file and reading
 * back the tab-separated lines that the recording writes there. xUnit builds a new instance for
 * each test, so the constructor and Dispose give each test its own log, which is deleted
 * afterwards. Record drives one fixed sequence of calls that the recorder tests share. Each test
 * then asserts which services' lines appear and what the two End calls returned.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using EQATEC.Analytics.Monitor;
using TelemetryLibrary;
using Xunit;

namespace TfsTools.Tests
{
    public class TelemetryLibraryTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty, so a recorder that sends nothing leaves it
        /// readable as an empty string.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();

        public TelemetryLibraryTests()
        {
            Environment.SetEnvironmentVariable("ANALYTICS_STANDIN_LOG", _log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ANALYTICS_STANDIN_LOG", null);
            File.Delete(_log);
        }

        /// <summary>
        /// Records a feature, a value, one operation ended (then disposed) and one disposed while
        /// running, and returns the two End results.
        /// </summary>
        private static TimeSpan[] Record(ITelemetryRecorder recorder)
        {
            recorder.Start();
            recorder.TrackFeatureUsage("Tool.Feature");
            recorder.TrackValue("Tool.Value", 42);
            TimeSpan first, second;
            using (var ended = recorder.TrackFeatureUsageStarted("Tool.Ended"))
            {
                // The sleep makes the first End report at least 20 ms.
                Thread.Sleep(20);
                first = ended.End();
                // A second End on an operation that has already ended shows whether the time is
                // reported again or as zero.
                second = ended.End();
            }
            // Disposing without End should be logged as a cancel.
            using (recorder.TrackFeatureUsageStarted("Tool.Dropped"))
            {
            }
            recorder.Stop();
            return new[] { first, second };
        }

        [Fact]
        public void TelemetryRecorder_SendsToBothServices()
        {
            var ends = Record(new TelemetryRecorder("key", "key"));

            Assert.True(ends[0] >= TimeSpan.FromMilliseconds(20));
            Assert.Equal(TimeSpan.Zero, ends[1]);
            string log = File.ReadAllText(_log);
            Assert.Contains("EQATEC\tStart\tTestMode=False", log);
            Assert.Contains("EQATEC\tFeature\tTool.Feature", log);
            Assert.Contains("EQATEC\tFeatureValue\tTool.Value=42", log);
            Assert.Contains("EQATEC\tFeatureComplete\tTool.Ended", log);
            // Tool.Ended was completed by End, so its later Dispose must not cancel it as well.
            Assert.DoesNotContain("FeatureCancel\tTool.Ended", log);
            Assert.Contains("EQATEC\tFeatureCancel\tTool.Dropped", log);
            // Application Insights names use '/' where Eqatec keeps '.', so "Tool.Feature" is
            // expected as "Tool/Feature".
            Assert.Contains("AppInsights\tEvent\tTool/Feature", log);
            Assert.Contains("AppInsights\tEvent\tTool/Value Value=42", log);
            Assert.Contains("AppInsights\tTimedEventEnd\tTool/Ended", log);
            Assert.Contains("AppInsights\tTimedEventCancel\tTool/Dropped", log);
            Assert.Contains("AppInsights\tRequest\tClientOperatingSystem=" + Environment.OSVersion.VersionString, log);
        }

        [Fact]
        public void EqatecTelemetryRecorder_SendsToEqatecOnly()
        {
            var ends = Record(new EqatecTelemetryRecorder("key"));

            Assert.True(ends[0] >= TimeSpan.FromMilliseconds(20));
            Assert.Equal(TimeSpan.Zero, ends[1]);
            string log = File.ReadAllText(_log);
            Assert.Contains("EQATEC\tFeature\tTool.Feature", log);
            Assert.Contains("EQATEC\tFeatureValue\tTool.Value=42", log);
            Assert.Contains("EQATEC\tFeatureComplete\tTool.Ended", log);
            Assert.Contains("EQATEC\tFeatureCancel\tTool.Dropped", log);
            Assert.DoesNotContain("FeatureCancel\tTool.Ended", log);
            Assert.DoesNotContain("AppInsights", log);
        }

        [Fact]
        public void Part006EqatecTelemetryTimedOperation_EndTwiceThenDispose_CompletesOnce()
        {
            // Builds the monitor directly to test the timed operation on its own; the regex count
            // requires exactly one FeatureComplete line after two Ends and a Dispose.
            var monitor = AnalyticsMonitorFactory.CreateMonitor(AnalyticsMonitorFactory.CreateSettings("key"));
            TimeSpan second;
            using (var ended = new EqatecTelemetryTimedOperation("Tool.Ended", monitor.TrackFeatureStart("Tool.Ended")))
            {
                ended.End();
                second = ended.End();
            }

            Assert.Equal(TimeSpan.Zero, second);
            string log = File.ReadAllText(_log);
            Assert.Single(Regex.Matches(log, "FeatureComplete\tTool.Ended"));
            Assert.DoesNotContain("FeatureCancel", log);
        }

        [Fact]
        public void NoopTelemetryRecorder_TimesButSendsNothing()
        {
            var ends = Record(new NoopTelemetryRecorder());

            Assert.True(ends[0] >= TimeSpan.FromMilliseconds(20));
            // The stopwatch operation keeps its stopped time instead of returning zero.
            Assert.Equal(ends[0], ends[1]);
            Assert.Equal(String.Empty, File.ReadAllText(_log));
        }

        [Fact]
        public void TrackException_ReplacesMachineUserAndDomainNames()
        {
            var recorder = new TelemetryRecorder("key", "key");
            recorder.Start();
            // Lowering the machine name checks that the replacement matches regardless of case.
            var ex = new Exception("failed on " + Environment.MachineName.ToLowerInvariant() + " for " + Environment.UserName,
                new Exception("inner: domain " + Environment.UserDomainName));

            recorder.TrackException(ex);
            recorder.Stop();

            // TrackException rewrites the messages of the exception object itself, inner
            // exceptions included, not only what it sends.
            Assert.Equal("failed on <value> for <value>", ex.Message);
            Assert.Equal("inner: domain <value>", ex.InnerException.Message);
            string log = File.ReadAllText(_log);
            // Eqatec joins the inner exception with "-->", while the Application Insights line
            // below uses "--->".
            Assert.Contains("EQATEC\tException\tSystem.Exception: failed on <value> for <value> --> System.Exception: inner: domain <value>", log);
            Assert.Contains("AppInsights\tEvent\tSystem.Exception: failed on <value> for <value> ---> System.Exception: inner: domain <value>", log);
            Assert.Contains("EQATEC\tSync", log);
        }
    }
}
