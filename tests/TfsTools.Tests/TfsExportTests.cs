/*
 * Exercises TfsExport.exe, which copies server items from a collection into _local, a temporary
 * folder made for each test and deleted with its contents in Dispose. The constructor's items
 * cover each case the tool distinguishes: a live file, an older file in another folder, a deleted
 * and a destroyed file, solution and project files carrying source-control bindings, a .vssscc
 * file and a project outside $/Alpha. It also adds a label R1 holding other versions and a label
 * name used twice. Export fixes the collection and the local path; tests then check exit codes,
 * output lines, telemetry records, written files and their timestamps.
 */
using System;
using System.IO;
using System.Security;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsExportTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();
        private readonly string _local = ToolRunner.NewTempFolder();

        /// <summary>
        /// A Format 12.00 solution whose TeamFoundationVersionControl section is what
        /// /removebindings strips, leaving SolutionProperties and the CRLF endings intact. The
        /// unsupported-version test derives an 8.00 copy from it.
        /// </summary>
        private const string Solution = "Microsoft Visual Studio Solution File, Format Version 12.00\r\nGlobal\r\n"
            + "\tGlobalSection(TeamFoundationVersionControl) = preSolution\r\n\t\tSccNumberOfProjects = 1\r\n\tEndGlobalSection\r\n"
            + "\tGlobalSection(SolutionProperties) = preSolution\r\n\t\tHideSolutionNode = FALSE\r\n\tEndGlobalSection\r\nEndGlobal\r\n";

        public TfsExportTests()
        {
            _tfs.Write("Coll", "<Collection user='Jane Admin'>"
                + "<Item path='$/Alpha' type='Folder' />"
                + Item("$/Alpha/src/a.cs", "class A {}")
                + Item("$/Alpha/lib/a.cs", "class LibA {}", "", "2023-01-01T00:00:00Z")
                + Item("$/Alpha/src/old.cs", "deleted", " deletionId='3'")
                + Item("$/Alpha/src/gone.cs", "", " destroyed='true'")
                + Item("$/Alpha/App.sln", Solution)
                + Item("$/Alpha/App.vssscc", "scc")
                + Item("$/Alpha/App.csproj", "<Project>\r\n  <SccProjectName>x</SccProjectName>\r\n  <Name>App</Name>\r\n</Project>\r\n")
                + Item("$/Alpha/Setup.vdproj", "\"SccProjectName\" = \"8:x\"\r\n\"ProjectType\" = \"8:y\"\r\n")
                + Item("$/Alpha/Db.dbp", "  SccProjectName = x\r\nName = Db\r\n")
                + Item("$/Beta/b.cs", "class B {}")
                + "<Label name='R1' scope='$/Alpha' owner='Jane' comment='First' modified='2024-05-02T10:00:00Z'>"
                + Item("$/Alpha/src/a.cs", "class A { /* v1 */ }") + Item("$/Alpha/src/x.cs", "removed", " deletionId='5'") + "</Label>"
                + "<Label name='Twice' scope='$/Alpha' /><Label name='Twice' scope='$/Beta' />"
                + "</Collection>");
        }

        public void Dispose()
        {
            _tfs.Dispose();
            Directory.Delete(_local, true);
        }

        /// <summary>
        /// Content is XML-escaped, and each carriage return is written as &amp;#13; because XML
        /// parsing turns a literal CR LF into LF, which would lose the CRLF endings the binding
        /// test compares. Attributes must begin with a space. The checkin default is the timestamp
        /// the binding test expects.
        /// </summary>
        private static string Item(string path, string content, string attributes = "", string checkin = "2024-05-01T10:00:00Z")
        {
            return "<Item path='" + path + "' checkin='" + checkin + "'" + attributes + ">"
                + SecurityElement.Escape(content).Replace("\r", "&#13;") + "</Item>";
        }

        private ToolRun Export(string arguments)
        {
            return _tfs.Run("TfsExport.exe", "/c:" + _tfs.Url("Coll") + " /localpath:" + _local + " " + arguments);
        }

        private string Local(string path)
        {
            // Reads a file relative to _local. It throws if the tool did not write it, so a
            // missing file fails the test.
            return File.ReadAllText(Path.Combine(_local, path));
        }

        [Fact]
        public void ExportsAFolderByFileName_AndTracksTheCounts()
        {
            // $/Alpha/src holds a.cs, the deleted old.cs and the destroyed gone.cs. With
            // /ignoredestroyed, only a.cs is written, directly under _local because the server
            // folder is dropped. One file is counted as skipped, and no destroyed-file message is
            // printed.
            var run = Export("/serverpath:$/Alpha/src /ignoredestroyed");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Connected to Coll as Jane Admin.", run.Output);
            Assert.Contains("Exported 1 files. 1 files skipped.", run.Output);
            Assert.Equal(new[] { Path.Combine(_local, "a.cs") }, Directory.GetFiles(_local, "*", SearchOption.AllDirectories));
            Assert.Equal("class A {}", Local("a.cs"));
            Assert.DoesNotContain("Skipping (destroyed file)", run.Output);
            // Telemetry lines are tab-separated records, and their counts mirror the exported and
            // skipped totals in the output.
            Assert.Contains("EQATEC\tFeatureValue\tTfsExport.NumberOfFilesExported=1", run.Telemetry);
            Assert.Contains("EQATEC\tFeatureValue\tTfsExport.NumberOfFilesSkipped=1", run.Telemetry);
            Assert.Contains("EQATEC\tFeatureComplete\tTfsExport", run.Telemetry);
        }

        [Fact]
        public void DestroyedContent_FailsTheExportUnlessIgnored()
        {
            // Without /ignoredestroyed, the destroyed gone.cs stops the export with exit code 100.
            var run = Export("/serverpath:$/Alpha/src");

            Assert.Equal(100, run.ExitCode);
            Assert.Contains("Error: The content of $/Alpha/src/gone.cs has been destroyed.", run.Output);
        }

        [Fact]
        public void KeepFullPath_FilterAndTimestamps()
        {
            // /keepfullpath recreates the server path below _local, and /filter limits the export
            // to $/Alpha/lib. /settimestamps sets the last write time to the item's checkin, here
            // the 2023 value passed to Item. Files outside the filter show up in the skipped
            // count.
            var run = Export("/serverpath:$/Alpha /keepfullpath /filter:$/Alpha/lib /settimestamps");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("class LibA {}", Local("Alpha/lib/a.cs"));
            Assert.Single(Directory.GetFiles(_local, "*", SearchOption.AllDirectories));
            Assert.Equal(new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(_local, "Alpha/lib/a.cs")));
            Assert.Contains("Exported 1 files. 7 files skipped.", run.Output);
        }

        [Fact]
        public void Preview_ListsAndWritesNothing()
        {
            // Seven files are found under $/Alpha: both a.cs files, App.sln, App.vssscc,
            // App.csproj, Setup.vdproj and Db.dbp. The deleted old.cs is skipped and the destroyed
            // gone.cs is ignored. Preview writes nothing; "file (s)" is the exact output text.
            var run = Export("/serverpath:$/Alpha /preview /ignoredestroyed");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Found: $/Alpha/App.sln", run.Output);
            Assert.Contains("Found 7 file(s) to export. 1 file (s) skipped.", run.Output);
            Assert.Empty(Directory.GetFiles(_local));
            Assert.Contains("EQATEC\tFeatureValue\tTfsExport.NumberOfFilesFound=7", run.Telemetry);
        }

        [Fact]
        public void RemoveBindings_StripsEachKindOfBindingAndSkipsSccFiles()
        {
            // Each format carries its binding differently: a solution section, an SccProjectName
            // element, a quoted vdproj pair and a dbp key line. Each is removed while its
            // neighbours stay, App.vssscc is not written at all, and /settimestamps still applies
            // after the rewrite.
            var run = Export("/serverpath:$/Alpha /removebindings /settimestamps /ignoredestroyed");

            Assert.Equal(0, run.ExitCode);
            Assert.False(File.Exists(Path.Combine(_local, "App.vssscc")));
            Assert.Equal("Microsoft Visual Studio Solution File, Format Version 12.00\r\nGlobal\r\n"
                + "\tGlobalSection(SolutionProperties) = preSolution\r\n\t\tHideSolutionNode = FALSE\r\n\tEndGlobalSection\r\nEndGlobal\r\n",
                Local("App.sln"));
            Assert.DoesNotContain("Scc", Local("App.csproj"));
            Assert.Contains("<Name>App</Name>", Local("App.csproj"));
            Assert.DoesNotContain("Scc", Local("Setup.vdproj"));
            Assert.Contains("ProjectType", Local("Setup.vdproj"));
            Assert.DoesNotContain("Scc", Local("Db.dbp"));
            Assert.Contains("Source control bindings were removed.", run.Output);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(_local, "App.sln")));
        }

        [Fact]
        public void UnsupportedSolutionVersion_IsLeftBound()
        {
            // Writes Coll again holding only a Format 8.00 solution. The tool reports the version
            // and writes the file with its bindings untouched.
            _tfs.Write("Coll", "<Collection>" + Item("$/Old/Old.sln", Solution.Replace("12.00", "8.00")) + "</Collection>");

            var run = Export("/serverpath:$/Old /removebindings");

            Assert.Contains("Unsupported solution file version.", run.Output);
            Assert.Contains("TeamFoundationVersionControl", Local("Old.sln"));
        }

        [Fact]
        public void Label_ExportsTheLabelledVersion()
        {
            // A server path starting with L names a label, so LR1 exports label R1. That gives the
            // labelled a.cs version, and the label's deleted x.cs is skipped and reported under
            // /verbose.
            var run = Export("/serverpath:LR1 /verbose");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Downloading label: R1", run.Output);
            Assert.Contains("Label comment: First", run.Output);
            Assert.Equal("class A { /* v1 */ }", Local("a.cs"));
            Assert.False(File.Exists(Path.Combine(_local, "x.cs")));
            Assert.Contains("Skipping (deleted file) $/Alpha/src/x.cs", run.Output);
            Assert.Contains("Exported 1 files. 1 files skipped.", run.Output);
        }

        [Fact]
        public void MissingOrAmbiguousLabelAndInvalidPaths_AreRefused()
        {
            // LNone matches no label, and LTwice matches the two labels named Twice in different
            // scopes. Alpha lacks the $/ prefix, as does the filter. Each run exits with 100 and
            // writes no files.
            var missing = Export("/serverpath:LNone");
            var twice = Export("/serverpath:LTwice");
            var notServerPath = Export("/serverpath:Alpha");
            var badFilter = Export("/serverpath:$/Alpha /filter:Alpha");

            Assert.Equal(100, missing.ExitCode);
            Assert.Contains("No label exists with name: None", missing.Output);
            Assert.Equal(100, twice.ExitCode);
            Assert.Contains("More than one label exists with name: Twice", twice.Output);
            Assert.Equal(100, notServerPath.ExitCode);
            Assert.Contains("Please specify a valid server path (e.g. $/TeamProject/Folder)", notServerPath.Output);
            Assert.Equal(100, badFilter.ExitCode);
            Assert.Contains("Please specify a valid server path for /filter", badFilter.Output);
            Assert.Empty(Directory.GetFiles(_local));
        }
    }
}
