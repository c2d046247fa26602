/*
 * Exercises TfsChangeBuilds.exe against a collection named Coll, which the constructor writes into
 * _tfs as XML. Its five builds are chosen so each listing rule shows up: Alpha_1 is recent and has
 * a symbol store, Alpha_2 is old and uses an upper-case server name, Alpha_3 failed, Alpha_4 is
 * deleted and Beta_1 belongs to another project. xUnit builds a fresh instance, and so a fresh
 * _tfs, for each test, and Dispose releases it. Most runs go through Run, so each test only adds
 * the switches it checks and then reads the exit code, the output or the rewritten collection.
 */
using System;
using System.Globalization;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsChangeBuildsTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();

        public TfsChangeBuildsTests()
        {
            // The "s" format has no zone suffix, so Z is appended. Two days back keeps Alpha_1,
            // Alpha_3, Alpha_4 and Beta_1 inside a /limitdays:30 window, while Alpha_2's fixed
            // 2020 date falls outside it.
            string recent = DateTime.UtcNow.AddDays(-2).ToString("s", CultureInfo.InvariantCulture) + "Z";
            _tfs.Write("Coll", "<Collection>"
                + "<Build project='Alpha' number='Alpha_1' status='Succeeded' finished='" + recent + "' drop='\\\\srv\\drops\\Alpha_1' dropRoot='\\\\srv\\drops' log='\\\\srv\\drops\\Alpha_1\\logs'>"
                + "<Information type='SymStoreTransaction'><Field name='StorePath'>\\\\srv\\symbols</Field></Information></Build>"
                + "<Build project='Alpha' number='Alpha_2' status='Succeeded' finished='2020-01-01T00:00:00Z' drop='\\\\SRV\\drops\\Alpha_2' dropRoot='\\\\SRV\\drops' log='\\\\SRV\\logs\\Alpha_2' />"
                + "<Build project='Alpha' number='Alpha_3' status='Failed' finished='" + recent + "' drop='\\\\srv\\drops\\Alpha_3' />"
                + "<Build project='Alpha' number='Alpha_4' status='Succeeded' deleted='true' finished='" + recent + "' drop='\\\\srv\\drops\\Alpha_4' />"
                + "<Build project='Beta' number='Beta_1' status='Succeeded' finished='" + recent + "' drop='\\\\srv\\drops\\Beta_1' />"
                + "</Collection>");
        }

        public void Dispose()
        {
            _tfs.Dispose();
        }

        private ToolRun Run(string arguments)
        {
            // Fixes the collection URL and the short /p form for project Alpha. The arguments come
            // after a space, so an empty string gives a plain listing.
            return _tfs.Run("TfsChangeBuilds.exe", "/collection:" + _tfs.Url("Coll") + " /p:Alpha " + arguments);
        }

        [Fact]
        public void ListsTheProjectsSucceededBuilds()
        {
            var run = Run("");

            Assert.Equal(0, run.ExitCode);
            // Two, not five: the failed, deleted and Beta builds are left out, which the
            // DoesNotContain checks below confirm by name.
            Assert.Contains("Found 2 builds for team project: Alpha", run.Output);
            // The exact block pins the field order and the "\n" endings. It also pins that "Drop
            // Location:" and "Log Location:" have no space before the path while the root and
            // SymStore labels do.
            Assert.Contains("Build: Alpha_1\n  Drop Location:\\\\srv\\drops\\Alpha_1\n  Drop Location Root: \\\\srv\\drops\n"
                + "  Log Location:\\\\srv\\drops\\Alpha_1\\logs\n  SymStore Path: \\\\srv\\symbols\n", run.Output);
            Assert.Contains("Build: Alpha_2", run.Output);
            Assert.Contains("  SymStore Path: <not available>", run.Output);
            Assert.DoesNotContain("Alpha_3", run.Output);
            Assert.DoesNotContain("Alpha_4", run.Output);
            Assert.DoesNotContain("Beta_1", run.Output);
        }

        [Fact]
        public void FindReplace_PreviewsThenSavesTheNewPaths()
        {
            // The quotes keep each switch one argument. Without /makechanges this run only
            // previews, so the stored collection must still lack "new" afterwards.
            var preview = Run("\"/find:\\\\srv\" \"/replace:\\\\new\"");
            Assert.DoesNotContain("new", _tfs.Read("Coll"));
            var save = Run("\"/find:\\\\srv\" \"/replace:\\\\new\" /makechanges");
            var list = Run("");

            // Each count is 1 because only Alpha_1 is rewritten: Alpha_2's upper-case SRV does not
            // match \\srv, and the failed Alpha_3 keeps its path, as the last assertion shows.
            Assert.Contains("Found 1 affected builds (1 drop, 1 log, 1 symstore locations)", preview.Output);
            Assert.Contains("Specify /makechanges to actually update builds.", preview.Output);
            Assert.Contains("Updated 1 builds (1 drop, 1 log, 1 symstore locations)", save.Output);
            Assert.Contains("Drop Location:\\\\new\\drops\\Alpha_1", list.Output);
            Assert.Contains("Log Location:\\\\new\\drops\\Alpha_1\\logs", list.Output);
            Assert.Contains("SymStore Path: \\\\new\\symbols", list.Output);
            Assert.Contains("Drop Location:\\\\SRV\\drops\\Alpha_2", list.Output);
            // The stored XML uses double quotes, so the expected single-quoted attribute is
            // converted before searching.
            Assert.Contains("drop='\\\\srv\\drops\\Alpha_3'".Replace('\'', '"'), _tfs.Read("Coll"));
        }

        [Fact]
        public void LimitDays_KeepsRecentBuilds()
        {
            // Alpha_2 finished in 2020, far outside 30 days, which leaves only Alpha_1.
            var run = Run("/limitdays:30");

            Assert.Contains("Found 1 builds for team project: Alpha", run.Output);
            Assert.DoesNotContain("Alpha_2", run.Output);
        }

        [Fact]
        public void MissingTeamProject_PrintsUsageWithoutHiddenParameters()
        {
            // Uses the /c short form and omits the project, so the tool fails with exit code 2 and
            // prints usage. The usage line does not list LimitDays, even though /limitdays is
            // accepted in the test above.
            var run = _tfs.Run("TfsChangeBuilds.exe", "/c:" + _tfs.Url("Coll"));

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Missing required argument: /TeamProject", run.Output);
            Assert.Contains("Usage: TfsChangeBuilds.exe /TeamProject:<value> [/find:<value>] [/Replace:<value>] [/MakeChanges] /Collection:<URL> [/Verbose]", run.Output);
            Assert.DoesNotContain("LimitDays", run.Output);
        }
    }
}
