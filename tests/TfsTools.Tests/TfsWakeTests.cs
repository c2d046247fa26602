/*
 * Runs TfsWake.exe against collection files written into a TfsStandIn folder, and in the
 * successful case against a TfsServerProcess serving them, then checks the exit code, the console
 * text and the server's request log. xUnit builds a new instance for each test, so every test gets
 * a fresh folder holding the three collections, which Dispose deletes again. The exit codes
 * checked are 0 on success, 2 for an argument error and 100 for a failed run.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsWakeTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();

        public TfsWakeTests()
        {
            // Main has two projects, and the success test expects pages to be requested for each
            // of them. Old carries state='Stopped' and Busy serviced='true', and both must be
            // reported as ignored.
            _tfs.Write("Main", "<Collection id='6f1c2a3b-0000-4000-8000-000000000001'><Project name='Alpha' /><Project name='Beta' /></Collection>");
            _tfs.Write("Old", "<Collection state='Stopped'><Project name='Gamma' /></Collection>");
            _tfs.Write("Busy", "<Collection serviced='true' />");
        }

        public void Dispose()
        {
            _tfs.Dispose();
        }

        [Fact]
        public void RequestsThePagesOfEveryStartedCollection()
        {
            // The server is started per test on a free port, and the request log is read inside
            // the using block because Dispose kills the server.
            using (var server = new TfsServerProcess(_tfs))
            {
                var run = _tfs.Run("TfsWake.exe", "/s:" + server.Url);

                Assert.Equal(0, run.ExitCode);
                Assert.Contains("Sending wake-up call to Main... done", run.Output);
                Assert.Contains("Ignored: Old", run.Output);
                Assert.Contains("Ignored: Busy", run.Output);
                Assert.Contains("TFS is now awake.", run.Output);
                string requests = server.Output;
                // The trailing "\n" pins the match to the end of a logged line, so the bare path
                // cannot be satisfied by the longer wi.aspx or qe.aspx requests that start with
                // it.
                Assert.Contains("GET /tfs/Main/web/\n", requests);
                Assert.Contains("GET /tfs/Main/web/wi.aspx?id=1\n", requests);
                foreach (string project in new[] { "Alpha", "Beta" })
                {
                    // puri carries each project's classification URI percent-encoded. Contains
                    // only proves that each page was requested at least once.
                    Assert.Contains("GET /tfs/Main/web/qe.aspx?puri=vstfs%3A%2F%2F%2FClassification%2FTeamProject%2F" + project + "&wiql=SELECT%20System.ID", requests);
                    Assert.Contains("GET /tfs/Main/web/qr.aspx?puri=vstfs%3A%2F%2F%2FClassification%2FTeamProject%2F" + project + "&wiql=SELECT%20System.ID", requests);
                }
                Assert.DoesNotContain("/Old/", requests);
                Assert.DoesNotContain("/Busy/", requests);
            }
        }

        [Fact]
        public void NoServer_EndsWithTheError()
        {
            // FreePort has already released its port, so nothing listens there and the connection
            // fails.
            var run = _tfs.Run("TfsWake.exe", "/s:http://127.0.0.1:" + ToolRunner.FreePort() + "/tfs");

            Assert.Equal(100, run.ExitCode);
            Assert.Contains("Error: ", run.Output);
            Assert.DoesNotContain("TFS is now awake.", run.Output);
        }

        [Fact]
        public void Timeout_LimitsTheWaitForAPage()
        {
            // The listener is started but never accepts or answers, so the connection succeeds and
            // the tool can only end through its own /timeout:2.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                var run = _tfs.Run("TfsWake.exe", "/s:http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/tfs /timeout:2");

                Assert.Equal(100, run.ExitCode);
                Assert.Contains("Error: The operation has timed out", run.Output);
                // The 30-second bound allows for Mono's start-up but fails if the wait for the
                // page ran past it.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void MissingServer_PrintsUsage()
        {
            var run = _tfs.Run("TfsWake.exe", "/timeout:5");

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Missing required argument: /Server", run.Output);
            Assert.Contains("/Timeout:<n>", run.Output);
        }
    }
}
