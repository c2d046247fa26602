/*
 * Drives a command-line refresh of a Team Foundation Server data warehouse and its analysis cube
 * through the warehouse control SOAP service. OnExecute builds the service address and an NTLM
 * binding from the parsed arguments. With -Status it only reports job times. Otherwise it runs a
 * fixed sequence: check that every job is idle, request warehouse processing, poll until no jobs
 * are running or queued, request cube processing, then poll again. Each failed step returns a
 * nonzero exit code at once, and the one client object passed to every helper is disposed when
 * OnExecute leaves its using block.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using ConsoleLibrary;
using TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference;

namespace TfsRefreshWarehouse
{
    /// <summary>
    /// Contains the arguments that can be passed into TfsRefreshWarehouse.exe.
    /// </summary>
    public class TfsRefreshWarehouseArgs : ArgumentsBase
    {
        /// <summary>
        /// Gets or sets the URL of the Team Foundation Server.
        /// </summary>
        [Parameter("URL of Team Foundation Server.",
            ParameterName = "Server",
            Alias = "s",
            ValueName = "<URL>",
            Required = true,
            ExampleUsage = "e.g. http://servername:8080/tfs")]
        public string ServerUrl;

        /// <summary>
        /// Gets or sets the name of the collection to process.
        /// </summary>
        [Parameter("Name of the collection to process.",
            ParameterName = "Collection",
            Alias = "c",
            ValueName = "<name>",
            Required = false)]
        public string CollectionName;

        /// <summary>
        /// Gets or sets whether full processing is used instead of incremental.
        /// </summary>
        [Parameter("Uses Full processing, instead of incremental (slower).",
            ParameterName = "Full",
            Required = false)]
        public bool DoFullProcessing;

        /// <summary>
        /// Gets or sets whether we display status information only.
        /// </summary>
        [Parameter("Displays the time of last processing only.",
            ParameterName = "Status",
            Required = false)]
        public bool ShowStatus;
    }

    /// <summary>
    /// Allows an administrator to quickly launch processing of the warehouse and cube.
    /// </summary>
    /// <remarks>
    /// TfsRefreshWarehouse.exe -s=http://servername:8080/tfs [-c=name] [-Full] [-Status]
    /// </remarks>
    class Program : InternalLibrary.TfsTool<TfsRefreshWarehouseArgs>
    {
        /// <summary>
        /// Run the processing using the provided arguments.
        /// </summary>
        /// <returns>The exit code to terminate the program with.</returns>
        protected override ExitCodes OnExecute()
        {
            string serverUrl = Arguments.ServerUrl;
            // CollectionName stays null when -c is omitted and is passed to ProcessWarehouse as it
            // is.
            string collectionName = Arguments.CollectionName;
            bool doFullProcessing = Arguments.DoFullProcessing;

            // Make sure the url points to the webservice.
            if (!serverUrl.EndsWith("TeamFoundation/Administration/v3.0/WarehouseControlService.asmx"))
            {
                if (serverUrl.EndsWith("/"))
                {
                    serverUrl = serverUrl + "TeamFoundation/Administration/v3.0/WarehouseControlService.asmx";
                }
                else
                {
                    serverUrl = serverUrl + "/TeamFoundation/Administration/v3.0/WarehouseControlService.asmx";
                }
            }

            // The Uri constructor throws for a string it cannot parse as an absolute URI. A parsed
            // URI with any other scheme falls through to the error branch below.
            Uri serverUri = new Uri(serverUrl);
            EndpointAddress remoteAddress = new EndpointAddress(serverUri);
            BasicHttpBinding binding = new BasicHttpBinding();
            if (serverUri.Scheme == "http")
            {
                binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
            }
            else if (serverUri.Scheme == "https")
            {
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
            }
            else
            {
                // Returns before any client is created, so there is nothing to dispose yet.
                WriteError("Unrecognized schema: Please start the server uri with http:// or https://");
                WriteLine();
                return ExitCodes.UnrecognizedCommand;
            }

            // The using block disposes the client on every early return below, while the explicit
            // Close runs only on the paths that reach it.
            using (WarehouseControlWebServiceSoapClient controller = new WarehouseControlWebServiceSoapClient(binding, remoteAddress))
            {
                // Mono's WCF client refuses Ntlm transport credentials without a user name, where
                // Windows sends the current user's, so the current user is named here.
                controller.ClientCredentials.UserName.UserName = Environment.UserName;
                // Status mode makes a single GetProcessingStatus call and requests no processing.
                if (Arguments.ShowStatus)
                {
                    //Status is the argument. Display time of last sync processing only, then exit.
                    WarehouseProcessingStatusDetails status = controller.GetProcessingStatus(new WarehouseControlRequestHeader(), string.Empty, string.Empty, true);
                    DateTime? lastIncremental = null;
                    DateTime? lastFull = null;
                    DateTime? nextIncremental = null;
                    DateTime? nextFull = null;
                    // Only the jobs on status.Instance are scanned. If two jobs match the same
                    // name, the later one wins, and a value stays null when no job matches or its
                    // run info is missing, which prints "<not set>".
                    foreach (WarehouseJobExecutionDetails job in status.Instance.Jobs)
                    {
                        // Passing true to string.Compare makes the name match case-insensitive;
                        // jobs with any other name are ignored.
                        if (string.Compare(job.Name, "Full Analysis Database Sync", true) == 0)
                        {
                            // Get last full sync processing time
                            if (job.LastRun != null)
                            {
                                // "Last" times come from the end time of the previous run, while
                                // "next" times come from the queue time of the scheduled run.
                                lastFull = job.LastRun.EndTimeUtc;
                            }

                            // Get next scheduled full sync processing time
                            if (job.NextRun != null)
                            {
                                nextFull = job.NextRun.QueueTimeUtc;
                            }
                        }
                        else if (string.Compare(job.Name, "Incremental Analysis Database Sync", true) == 0)
                        {
                            // Get last incremental sync processing instance
                            if (job.LastRun != null)
                            {
                                lastIncremental = job.LastRun.EndTimeUtc;
                            }

                            // Get next scheduled incremental sync processing instance
                            if (job.NextRun != null)
                            {
                                nextIncremental = job.NextRun.QueueTimeUtc;
                            }
                        }
                    }

                    // Return result times as local rather than UTC
                    Write("Warehouse processing online status is: ");
                    WriteLine(ConsoleColor.Cyan, status.WarehouseProcessingOnlineStatus.ToString());
                    Write("Analysis  processing online status is: ");
                    WriteLine(ConsoleColor.Cyan, status.AnalysisProcessingOnlineStatus.ToString());
                    WriteLine();
                    Write("Last full sync ended            : ");
                    WriteLine(ConsoleColor.Cyan, lastFull.HasValue ? lastFull.Value.ToLocalTime().ToString() : "<not set>");
                    Write("Last incremental sync ended     : ");
                    WriteLine(ConsoleColor.Cyan, lastIncremental.HasValue ? lastIncremental.Value.ToLocalTime().ToString() : "<not set>");
                    WriteLine();
                    Write("Next full sync scheduled        : ");
                    WriteLine(ConsoleColor.Cyan, nextFull.HasValue ? nextFull.Value.ToLocalTime().ToString() : "<not set>");
                    Write("Next incremental sync scheduled : ");
                    WriteLine(ConsoleColor.Cyan, nextIncremental.HasValue ? nextIncremental.Value.ToLocalTime().ToString() : "<not set>");
                    WriteLine();
                }
                else
                {
                    // Process a sync then process the cube

                    if (!DetermineProcessingStatus(controller))
                    {
                        // Processing is not requested if the idle check finds any busy job.
                        return ExitCodes.NothingSucceeded;
                    }

                    // Timing starts before the warehouse request and stops after the cube wait, so
                    // the elapsed time includes both waits and is rounded up by their 1.5-second
                    // polling.
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // A false return aborts before any waiting. The warehouse wait below finishes
                    // before the cube request, so the cube is processed after the warehouse sync
                    // completes.
                    if (!controller.ProcessWarehouse(collectionName, string.Empty))
                    {
                        WriteError("Error processing warehouse.");
                        WriteLine();
                        return ExitCodes.NothingSucceeded;
                    }

                    Write("Processing warehouse...");
                    WaitForWarehouseSync(controller);
                    WriteLine(ConsoleColor.Green, " done.");

                    // -Full selects Full processing; without it Incremental is used.
                    if (!controller.ProcessAnalysisDatabase(doFullProcessing ? AnalysisDatabaseProcessingType.Full : AnalysisDatabaseProcessingType.Incremental))
                    {
                        WriteError("Error processing cube.");
                        WriteLine();
                        return ExitCodes.NothingSucceeded;
                    }

                    Write("Processing cube...");
                    WaitForAnalysisServicesCube(controller);
                    WriteLine(ConsoleColor.Green, " done.");
                    stopWatch.Stop();
                    WriteLine();
                    if (doFullProcessing)
                    {
                        WriteLine(ConsoleColor.Green, "Successfully completed full sync. Time elapsed: {0}", stopWatch.Elapsed);
                    }
                    else
                    {
                        WriteLine(ConsoleColor.Green, "Successfully completed incremental sync. Time elapsed: {0}", stopWatch.Elapsed);
                    }
                }

                // Reached only when either mode completes without an early return.
                controller.Close();
            }

            WriteLine();
            return ExitCodes.Success;
        }

        /// <summary>
        /// Returns true only when every job on the instance and in every collection reports Idle;
        /// empty job lists also give true. On the first busy job it prints that job, prefixed by
        /// the collection name for collection jobs, and returns false without checking the rest.
        /// </summary>
        private bool DetermineProcessingStatus(WarehouseControlWebServiceSoapClient controller)
        {
            WarehouseProcessingStatusDetails status = controller.GetProcessingStatus(new WarehouseControlRequestHeader(), string.Empty, string.Empty, true);

            // Instance jobs are checked before collection jobs, so a busy instance job is the one
            // reported even if collection jobs are busy too.
            foreach (WarehouseJobExecutionDetails j in status.Instance.Jobs)
            {
                if (j.JobProcessingStatus != ProcessingStatus.Idle)
                {
                    WriteError("Error: Cannot continue as processing status is not idle.");
                    WriteError(j.Name + " = " + j.JobProcessingStatus);
                    WriteLine();
                    return false;
                }
            }

            foreach (HostedWarehouseJobGroupStatus c in status.Collections)
            {
                foreach (WarehouseJobExecutionDetails j in c.Jobs)
                {
                    if (j.JobProcessingStatus != ProcessingStatus.Idle)
                    {
                        WriteError("Error: Cannot continue as processing status is not idle.");
                        WriteError(c.Name + ": " + j.Name + " = " + j.JobProcessingStatus);
                        WriteLine();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Blocks until the server reports zero running and zero queued jobs, with no upper limit
        /// on the wait. Counting the extra initial sleep, the first poll comes about 3 seconds
        /// after the call.
        /// </summary>
        private void WaitForWarehouseSync(WarehouseControlWebServiceSoapClient controller)
        {
            // Delay 1.5 sec before starting the loop, otherwise it may return False immediately.
            Thread.Sleep(1500);

            // We wait until no jobs are running or queued.
            bool ready = false;
            while (!ready)
            {
                // Wait before checking every 1.5 seconds.
                Thread.Sleep(1500);

                WarehouseProcessingStatusDetails status = controller.GetProcessingStatus(new WarehouseControlRequestHeader(), String.Empty, String.Empty, true);
                // These are the server's totals, not just the jobs requested here, so any job the
                // server counts as running or queued keeps the loop waiting and prints one dot per
                // poll.
                if (status.JobsRunning + status.JobsQueued > 0)
                {
                    Write(".");
                }
                else
                {
                    ready = true;
                }
            }
        }

        /// <summary>
        /// Polls the same way as WaitForWarehouseSync but without the initial delay. Example: if
        /// the counts reach zero 4 seconds after the call, the polls at 1.5 s and 3 s print two
        /// dots and the poll at 4.5 s ends the loop.
        /// </summary>
        private void WaitForAnalysisServicesCube(WarehouseControlWebServiceSoapClient controller)
        {
            // We wait until no jobs are running or queued.
            bool ready = false;
            while (!ready)
            {
                // Wait before checking every 1.5 seconds.
                Thread.Sleep(1500);

                WarehouseProcessingStatusDetails status = controller.GetProcessingStatus(new WarehouseControlRequestHeader(), String.Empty, String.Empty, true);
                if (status.JobsRunning + status.JobsQueued > 0)
                {
                    Write(".");
                }
                else
                {
                    ready = true;
                }
            }
        }

        private static void Main(string[] args)
        {
            // Main only creates the tool and calls Run.
            Program program = new Program();
            program.Run();
        }
    }
}
