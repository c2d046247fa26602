/*
 * Exercises TfsStats.exe, which prints counts of one collection's contents in Work Items, Version
 * Control, Build and Test Case Management sections. The single full test writes a collection where
 * several counts differ from a plain count of elements, then compares the whole report. That pins
 * the text, the order and the "\n" endings. The second test checks the usage message when no
 * collection is given.
 */
using System;
using System.Globalization;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsStatsTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();

        public void Dispose()
        {
            _tfs.Dispose();
        }

        /// <summary>
        /// ChangedDate is set relative to now in local time with no zone suffix. The attachment
        /// field is written only when the count is positive, so a zero leaves it absent.
        /// </summary>
        private static string WorkItem(int id, string changedBy, int daysAgo, int attachments)
        {
            return "<WorkItem id='" + id + "' project='Alpha' type='Bug'>"
                + "<Field name='System.ChangedBy'>" + changedBy + "</Field>"
                + "<Field name='System.ChangedDate'>" + DateTime.Now.AddDays(-daysAgo).ToString("s", CultureInfo.InvariantCulture) + "</Field>"
                + (attachments > 0 ? "<Field name='System.AttachedFileCount'>" + attachments + "</Field>" : "")
                + "</WorkItem>";
        }

        [Fact]
        public void ReportsEveryCountOfTheCollection()
        {
            _tfs.Write("Coll", "<Collection user='Jane Admin'>"
                + "<Project name='Alpha'><Team name='Alpha' /><Team name='Alpha Web' /><TestPlan name='P1' /><TestPlan name='P2' /></Project>"
                + "<Project name='Beta'><Team name='Beta' /><TestPlan name='P3' /></Project>"
                + "<Project name='Gamma' />"
                + "<FieldDefinition name='System.Title' type='String' /><FieldDefinition name='System.ChangedBy' type='String' />"
                + "<FieldDefinition name='System.AttachedFileCount' type='Integer' />"
                + WorkItem(1, "Amy", 1, 2) + WorkItem(2, "Bob", 3, 0) + WorkItem(3, "Amy", 5, 3) + WorkItem(4, "Carl", 30, 1)
                + "<Changeset id='1' /><Changeset id='2' /><Changeset id='3' /><Changeset id='5' />"
                + "<Item path='$/Alpha' type='Folder' /><Item path='$/Alpha/a.cs' /><Item path='$/Alpha/c.cs' /><Item path='$/Beta/b.cs' /><Item path='$/Beta/e.cs' /><Item path='$/Beta/d.cs' deletionId='3' />"
                + "<Workspace name='w1' owner='Amy' /><Workspace name='w2' owner='Bob' />"
                + "<Label name='R1' scope='$/Alpha' />"
                + "<Shelveset name='s1' owner='Amy' /><Shelveset name='s2' owner='Bob' /><Shelveset name='s3' owner='Bob' />"
                + "<Branch path='$/Alpha/Main' /><Branch path='$/Alpha/Dev' parent='$/Alpha/Main' /><Branch path='$/Alpha/Feature' parent='$/Alpha/Dev' />"
                + "<BuildController name='bc' /><BuildAgent name='a1' controller='bc' /><BuildAgent name='a2' controller='bc' />"
                + "<BuildDefinition project='Alpha' name='CI' /><BuildDefinition project='Alpha' name='Nightly' /><BuildDefinition project='Beta' name='CI' />"
                + "<Build project='Alpha' number='1' status='Succeeded' /><Build project='Alpha' number='2' status='Failed' />"
                + "<Build project='Beta' number='3' status='PartiallySucceeded' /><Build project='Beta' number='4' status='Succeeded' deleted='true' />"
                + "<TestController name='tc' /><TestRun title='r1' /><TestRun title='r2' />"
                + "</Collection>");

            // Only the collection URL is passed; every number comes from the XML above.
            var run = _tfs.Run("TfsStats.exe", "/collection:" + _tfs.Url("Coll"));

            Assert.Equal(0, run.ExitCode);
            // Attachments are 2+3+1=6. Active users are 2 because Carl changed his item 30 days
            // ago and Amy counts once. Teams and test plans are 3 each across projects, and files
            // are 4 because the folder and the deleted d.cs are excluded. Changesets show 5 from
            // four elements, and builds are 3 because the deleted build is left out.
            Assert.Contains("Connected to Coll as Jane Admin.\n"
                + "-- Work Items --\n# Team Projects: 3\n# Work Items: 4\n# Work Item Attachments: 6\n"
                + "# Work Item Active Users: 2\n# Field Definitions: 3\n# Teams: 3\n\n"
                + "-- Team Foundation Version Control --\n# Files: 4\n# Workspaces: 2\n# Changesets: 5\n"
                + "# Labels: 1\n# Shelvesets: 3\n# Branch Objects: 3\n\n"
                + "-- Team Foundation Build --\n# Build Controllers: 1\n# Build Agents: 2\n# Build Definitions: 3\n# Builds: 3\n\n"
                + "-- Test Case Management --\n# Test Controllers: 1\n# Test Runs: 2\n# Test Plans: 3\n", run.Output);
        }

        [Fact]
        public void MissingCollection_PrintsUsage()
        {
            // An empty argument string makes the tool exit with 2 and print usage with an example
            // collection URL.
            var run = _tfs.Run("TfsStats.exe", "");

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Missing required argument: /Collection", run.Output);
            Assert.Contains("e.g. http://servername:8080/collection", run.Output);
        }
    }
}
