/*
 * Starts the suite's executables under Mono from the solution's bin folder and gathers each run's
 * exit code, combined output and telemetry log into a ToolRun. TfsStandIn owns a temporary folder
 * of collection XML files and hands it to the tools through TFS_STANDIN_DATA. TfsServerProcess
 * starts TfsServer.exe on that data at a free loopback port and blocks until the server reports
 * that it is listening. Every tool launch goes through StartInfo, so all of them share the same
 * Mono setup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TfsTools.Tests
{
    /// <summary>
    /// Runs a program of the suite from the output folder under Mono, as a user does, and keeps
    /// its output, exit code and telemetry log.
    /// </summary>
    public class ToolRun
    {
        public int ExitCode;
        public string Output;
        public string Telemetry;
    }

    public static class ToolRunner
    {
        /// <summary>
        /// Resolved once, on first use of ToolRunner.
        /// </summary>
        public static readonly string BinFolder = FindBinFolder();

        private static string FindBinFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test's base directory. The test binaries must sit below the folder
            // that holds TfsTools.slnx, because the loop has no other stop.
            while (!File.Exists(Path.Combine(folder.FullName, "TfsTools.slnx")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "bin");
        }

        public static string NewTempFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a new folder
            // name.
            string folder = Path.Combine(Path.GetTempPath(), "tfstools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is then stopped, so the port is
            // free but not reserved, and the caller binds it later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static ProcessStartInfo StartInfo(string exe, string arguments, IDictionary<string, string> environment = null)
        {
            // Only the executable path is quoted, so a BinFolder with spaces still works. The
            // arguments are appended raw, so callers must quote their own values.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Asks Mono to map Windows-style paths (case and backslashes) for the tools.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (environment != null)
            {
                foreach (var pair in environment)
                {
                    // Caller entries are applied last and can override MONO_IOMAP.
                    info.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }
            return info;
        }

        public static ToolRun Run(string exe, string arguments, IDictionary<string, string> environment = null)
        {
            // GetTempFileName creates the file empty, so ReadAllText succeeds even when the tool
            // writes no telemetry.
            string telemetryLog = Path.GetTempFileName();
            // A copy is made, so the caller's dictionary is not changed by the added log path.
            var env = new Dictionary<string, string>(environment ?? new Dictionary<string, string>());
            env["ANALYTICS_STANDIN_LOG"] = telemetryLog;

            using (var process = Process.Start(StartInfo(exe, arguments, env)))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end. Reading the two streams one after the other could stall once the unread
                // pipe filled.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // The tool gets 120000 ms (two minutes) to exit, otherwise the test fails.
                Assert.True(process.WaitForExit(120000), exe + " did not end");
                // Output is standard output followed by standard error, not interleaved, so
                // Contains finds text from either stream.
                var run = new ToolRun { ExitCode = process.ExitCode, Output = output + error.Result, Telemetry = File.ReadAllText(telemetryLog) };
                File.Delete(telemetryLog);
                return run;
            }
        }
    }
}

namespace TfsTools.Tests
{
    /// <summary>
    /// A folder of collection files for the TFS client stand-in ($TFS_STANDIN_DATA), and runs of
    /// the tools against it.
    /// </summary>
    public class TfsStandIn : IDisposable
    {
        public readonly string Folder = ToolRunner.NewTempFolder();

        public string Url(string collection)
        {
            return "http://127.0.0.1:8080/tfs/" + collection;
        }

        public void Write(string collection, string content)
        {
            // Each collection is stored as "<collection>.xml" with an XML declaration prepended.
            // For example, Write("Main", ...) creates Main.xml in Folder.
            File.WriteAllText(Path.Combine(Folder, collection + ".xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + content);
        }

        public string Read(string collection)
        {
            return File.ReadAllText(Path.Combine(Folder, collection + ".xml"));
        }

        public ToolRun Run(string exe, string arguments)
        {
            return ToolRunner.Run(exe, arguments, new Dictionary<string, string> { { "TFS_STANDIN_DATA", Folder } });
        }

        public void Dispose()
        {
            // Deletes recursively, removing every collection file with the folder.
            Directory.Delete(Folder, true);
        }
    }
}

namespace TfsTools.Tests
{
    /// <summary>
    /// The stand-in application tier (TfsServer.exe) on a free port of 127.0.0.1, with the data of
    /// a TfsStandIn; its output is kept, and it is ended on Dispose.
    /// </summary>
    public class TfsServerProcess : IDisposable
    {
        private readonly Process _process;
        private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

        public TfsServerProcess(TfsStandIn data)
        {
            // Url has no trailing slash, and the server is given it with one appended.
            Url = "http://127.0.0.1:" + ToolRunner.FreePort() + "/tfs";
            var listening = new System.Threading.ManualResetEventSlim();
            _process = Process.Start(ToolRunner.StartInfo("TfsServer.exe", Url + "/",
                new Dictionary<string, string> { { "TFS_STANDIN_DATA", data.Folder } }));
            // The handler runs on another thread while Output may be read, hence the lock. At the
            // end of the stream e.Data is null, which appends only a line break.
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                {
                    _output.AppendLine(e.Data);
                }
                if (e.Data != null && e.Data.StartsWith("Listening on"))
                {
                    listening.Set();
                }
            };
            // Reading starts only after the handler is attached, so the "Listening on" line cannot
            // be missed.
            _process.BeginOutputReadLine();
            // The constructor blocks until the server prints a line starting with "Listening on",
            // for up to 30 seconds.
            Assert.True(listening.Wait(30000), "TfsServer did not start");
        }

        public string Url { get; private set; }

        public string Output
        {
            get
            {
                lock (_output)
                {
                    return _output.ToString();
                }
            }
        }

        public void Dispose()
        {
            // WaitForExit ensures the server has ended before the next test starts another one.
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
