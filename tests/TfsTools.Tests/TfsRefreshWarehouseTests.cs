/*
 * Exercises TfsRefreshWarehouse.exe against a warehouse described in XML and exposed at
 * _server.Url by TfsServerProcess. The tool is started through ToolRunner with that URL, not
 * through _tfs. Each test must call Start first: it writes instance-level analysis jobs and one
 * warehouse job per collection, then starts the server. The server's Output records the service
 * calls and queued or finished jobs that the assertions inspect.
 */
using System;
using System.Globalization;
using Xunit;

namespace TfsTools.Tests
{
    public class TfsRefreshWarehouseTests : IDisposable
    {
        private readonly TfsStandIn _tfs = new TfsStandIn();
        private TfsServerProcess _server;

        /// <summary>
        /// Each of these values feeds both the warehouse XML and, through Local, the expected
        /// status text.
        /// </summary>
        private const string LastFull = "2024-05-01T10:00:00Z";
        private const string NextIncremental = "2024-05-02T11:30:00Z";

        public void Dispose()
        {
            // _server stays null when a test never reaches Start, so it is disposed only if set.
            if (_server != null)
            {
                _server.Dispose();
            }
            _tfs.Dispose();
        }

        private void Start(string collectionJobStatus = "Idle")
        {
            // collectionJobStatus sets the status of Alpha's job; any value other than Idle makes
            // processing stop.
            _tfs.Write("Warehouse", "<Warehouse warehouseStatus='Started' analysisStatus='Stopped'><Instance>"
                + "<Job name='Common Structures Warehouse Sync' />"
                + "<Job name='Full Analysis Database Sync' lastRunEnd='" + LastFull + "' />"
                + "<Job name='Incremental Analysis Database Sync' nextRunQueue='" + NextIncremental + "' />"
                + "</Instance>"
                + "<Collection name='Alpha'><Job name='Work Item Tracking Warehouse Sync' status='" + collectionJobStatus + "' /></Collection>"
                + "<Collection name='Beta'><Job name='Version Control Warehouse Sync' /></Collection>"
                + "</Warehouse>");
            _server = new TfsServerProcess(_tfs);
        }

        private static string Local(string utc)
        {
            // Parses the UTC text and converts it to local time in the current culture's default
            // format, the form the status report is expected to print.
            return DateTime.Parse(utc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime().ToString();
        }

        private ToolRun Refresh(string arguments)
        {
            return ToolRunner.Run("TfsRefreshWarehouse.exe", arguments.Replace("<server>", _server.Url));
        }

        [Fact]
        public void Status_PrintsOnlineStatusesAndSyncTimes()
        {
            Start();

            var run = Refresh("-s=<server> -Status");
            // A trailing slash on the server URL must give identical output.
            var withSlash = Refresh("-s=<server>/ -Status");

            Assert.Equal(0, run.ExitCode);
            // Missing times print as "<not set>", and the labels are padded so the colons line up.
            Assert.Contains("Warehouse processing online status is: Started\nAnalysis  processing online status is: Stopped\n\n"
                + "Last full sync ended            : " + Local(LastFull) + "\n"
                + "Last incremental sync ended     : <not set>\n\n"
                + "Next full sync scheduled        : <not set>\n"
                + "Next incremental sync scheduled : " + Local(NextIncremental) + "\n", run.Output);
            Assert.Equal(run.Output, withSlash.Output);
            Assert.Contains("WarehouseControlService.asmx GetProcessingStatus", _server.Output);
        }

        [Fact]
        public void Process_SyncsTheWarehouseThenTheCubeIncrementally()
        {
            Start();

            // With no flags, every collection's warehouse job is queued and the incremental
            // analysis job runs. Afterwards the last incremental time is set while the last full
            // time is unchanged.
            var run = Refresh("-s=<server>");
            var status = Refresh("-s=<server> -Status");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Processing warehouse...", run.Output);
            Assert.Contains("Successfully completed incremental sync. Time elapsed:", run.Output);
            Assert.Contains("queued Alpha: Work Item Tracking Warehouse Sync", _server.Output);
            Assert.Contains("queued Beta: Version Control Warehouse Sync", _server.Output);
            Assert.Contains("finished Incremental Analysis Database Sync", _server.Output);
            Assert.Contains("Last full sync ended            : " + Local(LastFull) + "\n", status.Output);
            Assert.DoesNotContain("Last incremental sync ended     : <not set>", status.Output);
        }

        [Fact]
        public void ProcessFullForOneCollection_QueuesThatCollectionAndTheFullSync()
        {
            Start();

            // -c=Alpha queues only Alpha's job, and -Full runs the full analysis job. Only the
            // last full time changes, and the incremental time stays unset.
            var run = Refresh("-s=<server> -c=Alpha -Full");
            var status = Refresh("-s=<server> -Status");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Successfully completed full sync.", run.Output);
            Assert.Contains("queued Alpha: Work Item Tracking Warehouse Sync", _server.Output);
            Assert.DoesNotContain("queued Beta", _server.Output);
            Assert.Contains("finished Full Analysis Database Sync", _server.Output);
            Assert.DoesNotContain("Last full sync ended            : " + Local(LastFull) + "\n", status.Output);
            Assert.Contains("Last incremental sync ended     : <not set>", status.Output);
        }

        [Fact]
        public void BusyJob_StopsBeforeProcessing()
        {
            // A job in DataChange makes the tool exit with 100 and name the busy job as
            // "collection: job = status". ProcessWarehouse is never called.
            Start(collectionJobStatus: "DataChange");

            var run = Refresh("-s=<server>");

            Assert.Equal(100, run.ExitCode);
            Assert.Contains("Error: Cannot continue as processing status is not idle.\nAlpha: Work Item Tracking Warehouse Sync = DataChange", run.Output);
            Assert.DoesNotContain("ProcessWarehouse", _server.Output);
        }
    }
}
