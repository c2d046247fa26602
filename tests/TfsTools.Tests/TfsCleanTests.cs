/*
 * Exercises TfsClean.exe on a collection of three workspaces and two shelvesets whose ages sit on
 * either side of the default cut-off: ws365 and shelf400 are old enough to report, ws364 and
 * shelf10 are not, and wsAmy belongs to a second owner. Tests compare the output, the exit code
 * and the collection text read back from _tfs. A run without /delete must leave that text
 * unchanged, while /delete removes exactly the items the read-only run lists.
 */
using System;
using System.Globalization;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsCleanTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();

        public TfsCleanTests()
        {
            _tfs.Write("Coll", "<Collection user='Admin'>"
                + "<Workspace name='ws365' owner='CORP\\bob' lastAccess='" + DaysAgo(365) + "' />"
                + "<Workspace name='ws364' owner='CORP\\bob' lastAccess='" + DaysAgo(364) + "' />"
                + "<Workspace name='wsAmy' owner='CORP\\amy' lastAccess='" + DaysAgo(30) + "' />"
                + "<Shelveset name='shelf400' owner='CORP\\amy' created='" + DaysAgo(400) + "' />"
                + "<Shelveset name='shelf10' owner='CORP\\bob' created='" + DaysAgo(10) + "' />"
                + "</Collection>");
        }

        public void Dispose()
        {
            _tfs.Dispose();
        }

        /// <summary>
        /// Returns 23:00 local time on the day that many days before today, with no zone suffix.
        /// The calendar-day distance therefore equals the argument while the elapsed time is under
        /// that many whole days; the output still reports "(365 days ago)" for 365.
        /// </summary>
        private static string DaysAgo(int days)
        {
            return DateTime.Today.AddDays(-days).AddHours(23).ToString("s", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ListsOldWorkspacesAndShelvesetsAndChangesNothing()
        {
            // Captured before the run so the final assertion can prove the read-only mode wrote
            // nothing back.
            string before = _tfs.Read("Coll");

            var run = _tfs.Run("TfsClean.exe", "/collection:" + _tfs.Url("Coll"));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Running in READONLY mode", run.Output);
            Assert.Contains("Workspace ws365;CORP\\bob not used since", run.Output);
            Assert.Contains("(365 days ago)", run.Output);
            // The 364-day workspace and the 10-day shelveset are not listed, so the default
            // cut-off lies between 364 and 365 days for workspaces and above 10 days for
            // shelvesets.
            Assert.DoesNotContain("ws364", run.Output);
            Assert.Contains("Shelveset shelf400;CORP\\amy; created on", run.Output);
            Assert.DoesNotContain("shelf10", run.Output);
            Assert.Contains("1 workspace(s) and 1 shelveset(s) found.", run.Output);
            Assert.Equal(before, _tfs.Read("Coll"));
        }

        [Fact]
        public void Delete_DeletesTheSameItems()
        {
            var delete = _tfs.Run("TfsClean.exe", "/c:" + _tfs.Url("Coll") + " /delete");
            // A second read-only run after the delete finds nothing, which shows that the same
            // ws365 and shelf400 were the ones removed.
            var again = _tfs.Run("TfsClean.exe", "/c:" + _tfs.Url("Coll"));

            Assert.Equal(0, delete.ExitCode);
            Assert.Contains("1 workspace(s) and 1 shelveset(s) deleted.", delete.Output);
            Assert.Contains("0 workspace(s) and 0 shelveset(s) found.", again.Output);
            string data = _tfs.Read("Coll");
            Assert.DoesNotContain("ws365", data);
            Assert.DoesNotContain("shelf400", data);
            Assert.Contains("ws364", data);
            Assert.Contains("shelf10", data);
        }

        [Fact]
        public void UsernameMaxAgeAndExclusions_NarrowTheSearch()
        {
            // The user name is matched regardless of case, since corp\AMY finds CORP\amy, and the
            // summary echoes it as typed. With /maxage:30, wsAmy (30 calendar days) and shelf400
            // are both found.
            var amy = _tfs.Run("TfsClean.exe", "/c:" + _tfs.Url("Coll") + " \"/username:corp\\AMY\" /maxage:30");
            // /maxage:0 makes both shelvesets old enough. /excludeworkspaces skips the workspace
            // search entirely, so its progress line never appears.
            var shelvesetsOnly = _tfs.Run("TfsClean.exe", "/c:" + _tfs.Url("Coll") + " /excludeworkspaces /maxage:0");

            Assert.Contains("Workspace wsAmy;CORP\\amy", amy.Output);
            Assert.Contains("1 workspace(s) and 1 shelveset(s) found for user corp\\AMY.", amy.Output);
            Assert.DoesNotContain("Looking for workspaces", shelvesetsOnly.Output);
            Assert.Contains("0 workspace(s) and 2 shelveset(s) found.", shelvesetsOnly.Output);
        }

        [Fact]
        public void ExcludingBothKinds_IsRefused()
        {
            // Excluding both kinds leaves nothing to search, so the tool refuses with exit code 2
            // and ws365 survives despite /delete.
            var run = _tfs.Run("TfsClean.exe", "/c:" + _tfs.Url("Coll") + " /excludeworkspaces /excludeshelvesets /delete");

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Invalid parameter combination", run.Output);
            Assert.Contains("ws365", _tfs.Read("Coll"));
        }

        [Fact]
        public void MissingCollection_PrintsUsage()
        {
            // /delete without a collection fails with exit code 2 before anything else is checked.
            var run = _tfs.Run("TfsClean.exe", "/delete");

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Missing required argument: /collection", run.Output);
            Assert.Contains("Usage: TfsClean.exe /collection:<URL>", run.Output);
        }
    }
}
