/*
 * Runs update.exe as a real process chain in a temporary folder holding a copy of update.exe and
 * an "old" TfsStats.exe, with a package URL written into its config that points at a zip served
 * once from 127.0.0.1. Each test builds a package with Package, serves it with Serve, stores its
 * URL with SetPackageUrl, and then calls RunUpdater. RunUpdater closes each message box by
 * pressing Return through xdotool on the test's own Xvfb display, and reads the box texts back
 * from Mono's trace of MessageBox.Show. The assertions compare those texts and the resulting
 * folder contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace TfsTools.Tests
{
    /// <summary>
    /// update.exe run as a user runs it: a real process in a folder of its own, under an Xvfb of
    /// the test's, with the package served from 127.0.0.1. Mono's trace shows which message box
    /// each process showed; the test closes the box with a key press.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private readonly Process _xvfb;
        private readonly string _display;
        private readonly string _folder = ToolRunner.NewTempFolder();

        public UpdaterTests()
        {
            // Xvfb picks a free display and writes its number once it is ready.
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 800x600x24") { UseShellExecute = false, RedirectStandardOutput = true });
            // With -displayfd 1, Xvfb writes its display number to standard output. ReadLine
            // blocks until that line arrives, so the display is ready before any test uses it.
            _display = ":" + _xvfb.StandardOutput.ReadLine().Trim();
            File.Copy(Path.Combine(ToolRunner.BinFolder, "update.exe"), Path.Combine(_folder, "update.exe"));
            // Content "old" marks the file that a successful update must replace with "new".
            File.WriteAllText(Path.Combine(_folder, "TfsStats.exe"), "old");
        }

        public void Dispose()
        {
            // The external kill sends the default termination signal. Waiting for Xvfb to exit
            // comes before the folder is deleted.
            Process.Start("kill", _xvfb.Id.ToString()).WaitForExit();
            _xvfb.WaitForExit();
            Directory.Delete(_folder, true);
        }

        private void SetPackageUrl(string url)
        {
            string config = File.ReadAllText(Path.Combine(ToolRunner.BinFolder, "update.exe.config"));
            // The config is read from the bin folder and written into the test folder with the
            // default package URL replaced by the served one.
            File.WriteAllText(Path.Combine(_folder, "update.exe.config"),
                config.Replace("http://updates.example/downloads/TFS2013/TfsToolsSuite.zip", url));
        }

        /// <summary>
        /// Builds the zip in memory: update.exe only when withUpdater is set, TfsStats.exe with
        /// "new", TfsNew.exe with "added", then each extra entry. Names ending in "/" get empty
        /// content, as folder entries. For example, Package(true, "docs/", "docs/readme.txt")
        /// yields five entries.
        /// </summary>
        private static byte[] Package(bool withUpdater, params string[] moreEntries)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    if (withUpdater)
                    {
                        zip.CreateEntryFromFile(Path.Combine(ToolRunner.BinFolder, "update.exe"), "update.exe");
                    }
                    using (var writer = new StreamWriter(zip.CreateEntry("TfsStats.exe").Open()))
                    {
                        writer.Write("new");
                    }
                    foreach (string name in new[] { "TfsNew.exe" }.Concat(moreEntries))
                    {
                        using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        {
                            writer.Write(name.EndsWith("/") ? "" : "added");
                        }
                    }
                }
                // The archive is disposed first, which writes the zip's central directory.
                // MemoryStream.ToArray still works on the closed stream.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Serves the package once at a 127.0.0.1 address, and returns that address.
        /// </summary>
        private static string Serve(byte[] package)
        {
            string url = "http://127.0.0.1:" + ToolRunner.FreePort() + "/TfsToolsSuite.zip";
            var listener = new HttpListener();
            // The prefix is the URL up to and including its last '/', so the listener answers any
            // path under that port.
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            listener.Start();
            // The task answers only the first request and then stops the listener, so a later
            // request gets no response.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                // The length is set before writing, so the body goes out with a Content-Length
                // header rather than chunked.
                context.Response.ContentLength64 = package.Length;
                context.Response.OutputStream.Write(package, 0, package.Length);
                context.Response.Close();
                listener.Stop();
            });
            return url;
        }

        /// <summary>
        /// Runs update.exe, closes the message box the chain shows and returns the message boxes'
        /// texts once every process of the chain has ended.
        /// </summary>
        private string RunUpdater(string arguments)
        {
            // StartInfo supplies the redirects and MONO_IOMAP. FileName and Arguments are then
            // replaced so the copy in _folder is run by relative name through WorkingDirectory.
            var info = ToolRunner.StartInfo("update.exe", arguments);
            info.FileName = "mono";
            info.Arguments = "update.exe " + arguments;
            info.WorkingDirectory = _folder;
            info.EnvironmentVariables["DISPLAY"] = _display;
            // The option is inherited by every mono process of the chain. Each one traces its
            // calls to MessageBox.Show, with their arguments, on standard output.
            info.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--trace=M:System.Windows.Forms.MessageBox:Show";
            using (var process = Process.Start(info))
            {
                // The chain's processes inherit the output, so it ends when the last one does.
                var output = process.StandardOutput.ReadToEndAsync();
                // Standard error is drained and discarded so a full pipe cannot block the chain.
                process.StandardError.ReadToEndAsync();
                // The box may not take keys as soon as it shows, so Return is pressed until it closes.
                var closeBox = new ProcessStartInfo("xdotool", "search --name ^update.exe$ windowfocus key --window %1 Return")
                { UseShellExecute = false, RedirectStandardError = true };
                closeBox.EnvironmentVariables["DISPLAY"] = _display;
                // Each try first waits a second for the chain to end, then runs xdotool against
                // the window titled exactly update.exe. This gives up after 60 tries.
                for (int tries = 0; tries < 60 && !output.Wait(1000); tries++)
                {
                    Process.Start(closeBox).WaitForExit();
                }
                Assert.True(output.Wait(1000), "update.exe did not end");
                var messages = new StringBuilder();
                string trace = output.Result;
                for (int at = trace.IndexOf("ENTER: System.Windows.Forms.MessageBox:Show"); at >= 0; at = trace.IndexOf("ENTER: System.Windows.Forms.MessageBox:Show", at + 1))
                {
                    // start lands just after the first ':' that follows "[STRING:", and the text
                    // runs up to the next "], [STRING:". One line is kept per call: for example,
                    // "[STRING:X:Done], [STRING:" yields "Done".
                    int start = trace.IndexOf(':', trace.IndexOf("[STRING:", at) + 8) + 1;
                    messages.AppendLine(trace.Substring(start, trace.IndexOf("], [STRING:", start) - start));
                }
                return messages.ToString();
            }
        }

        [Fact]
        public void Update_ReplacesTheFolderWithThePackage()
        {
            SetPackageUrl(Serve(Package(true, "docs/", "docs/readme.txt")));

            string messages = RunUpdater("");

            // Exactly one box is expected. The folder must hold the new files, including the
            // nested docs/readme.txt, with no update.zip or update2.exe left behind.
            Assert.Equal("Update completed successfully." + Environment.NewLine, messages);
            Assert.Equal("new", File.ReadAllText(Path.Combine(_folder, "TfsStats.exe")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(_folder, "TfsNew.exe")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(_folder, "docs", "readme.txt")));
            Assert.False(File.Exists(Path.Combine(_folder, "update.zip")));
            Assert.False(File.Exists(Path.Combine(_folder, "update2.exe")));
        }

        [Fact]
        public void PackageWithoutUpdater_ChangesNothing()
        {
            SetPackageUrl(Serve(Package(withUpdater: false)));

            string messages = RunUpdater("");

            Assert.Equal("There was no update.exe in the ZIP package." + Environment.NewLine, messages);
            Assert.Equal("old", File.ReadAllText(Path.Combine(_folder, "TfsStats.exe")));
            Assert.False(File.Exists(Path.Combine(_folder, "TfsNew.exe")));
            Assert.False(File.Exists(Path.Combine(_folder, "update2.exe")));
        }

        [Fact]
        public void EntryOutsideTheFolder_IsRefused()
        {
            // The outside file is a sibling of _folder with ".txt" appended. For example,
            // <temp>/tfstools-abc gives <temp>/tfstools-abc.txt, so the entry
            // "../tfstools-abc.txt" points at it.
            string outside = _folder + ".txt";
            SetPackageUrl(Serve(Package(true, "../" + Path.GetFileName(outside))));

            string messages = RunUpdater("");

            // Existence is recorded and the file removed before asserting, so a failing assertion
            // still leaves no stray file in the temp folder.
            bool written = File.Exists(outside);
            File.Delete(outside);
            Assert.False(written);
            // Only the start of the box text is fixed, since the exception text follows.
            Assert.StartsWith("An error occured: System.IO.IOException: The package entry ../" + Path.GetFileName(outside) + " lies outside the folder.", messages);
        }

        [Fact]
        public void UnrecognizedParameter_IsShown()
        {
            // No package URL is set and none is served, so the box text is the only effect
            // checked.
            Assert.Equal("Unrecognized parameter." + Environment.NewLine, RunUpdater("/other"));
        }

        [Fact]
        public void NoServer_ShowsTheError()
        {
            // Nothing listens on the free port, so the download fails and TfsStats.exe must keep
            // its old content.
            SetPackageUrl("http://127.0.0.1:" + ToolRunner.FreePort() + "/TfsToolsSuite.zip");

            string messages = RunUpdater("");

            Assert.StartsWith("An error occured: System.Net.WebException", messages);
            Assert.Equal("old", File.ReadAllText(Path.Combine(_folder, "TfsStats.exe")));
        }
    }
}
