// Stand-in for the TFS application tier: the warehouse control web service's state and its three
// operations. The state is read at start from $TFS_STANDIN_DATA/Warehouse.xml when present (see
// README.md), else every job is idle and never run, and processing is started. Queued jobs run
// over the following status polls and then finish.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference;

namespace TfsServer
{
    /// <summary>
    /// Keeps the warehouse jobs in memory, one group for the instance and one per collection, and
    /// answers the SOAP operations from them. Answer clears Changes, dispatches on the first
    /// element of the body, and serializes either a bool or a WarehouseProcessingStatusDetails into
    /// the response envelope. ProcessWarehouse and ProcessAnalysisDatabase only mark jobs as
    /// queued, and do so only when no job is busy or already queued. A GetProcessingStatus call
    /// first finishes running jobs and starts queued ones, then sums the counts of the groups into
    /// the reported status.
    /// </summary>
    internal class WarehouseJob
    {
        public string Collection;
        public string Name;
        public ProcessingStatus Status = ProcessingStatus.Idle;
        public DateTime? LastRunEnd;
        public DateTime? NextRunQueue;
        public ProcessingStatus QueuedAs;
        public bool Running;
    }

    internal class WarehouseControlService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03";
        private static readonly string[] InstanceJobs = { "Common Structures Warehouse Sync", "Full Analysis Database Sync", "Incremental Analysis Database Sync" };
        private static readonly string[] CollectionJobs = { "Build Warehouse Sync", "Test Management Warehouse Sync", "Version Control Warehouse Sync", "Work Item Tracking Warehouse Sync" };

        private readonly List<WarehouseJob> _jobs = new List<WarehouseJob>();
        private readonly List<string> _collections = new List<string>();
        private OnlineStatus _warehouseStatus = OnlineStatus.Started;
        private OnlineStatus _analysisStatus = OnlineStatus.Started;

        /// <summary>
        /// What the last request changed: jobs queued and finished, a line each.
        /// </summary>
        public readonly List<string> Changes = new List<string>();

        public WarehouseControlService(string dataFolder)
        {
            string file = Path.Combine(dataFolder, "Warehouse.xml");
            if (!File.Exists(file))
            {
                _jobs.AddRange(InstanceJobs.Select(n => new WarehouseJob { Name = n }));
                foreach (string collection in Directory.GetFiles(dataFolder, "*.xml").Select(Path.GetFileNameWithoutExtension))
                {
                    _collections.Add(collection);
                    _jobs.AddRange(CollectionJobs.Select(n => new WarehouseJob { Collection = collection, Name = n }));
                }
                return;
            }

            XElement root = XDocument.Load(file).Root;
            _warehouseStatus = (OnlineStatus)Enum.Parse(typeof(OnlineStatus), (string)root.Attribute("warehouseStatus") ?? "Started");
            _analysisStatus = (OnlineStatus)Enum.Parse(typeof(OnlineStatus), (string)root.Attribute("analysisStatus") ?? "Started");
            _jobs.AddRange(root.Elements("Instance").Elements("Job").Select(j => ReadJob(null, j)));
            foreach (XElement collection in root.Elements("Collection"))
            {
                _collections.Add((string)collection.Attribute("name"));
                _jobs.AddRange(collection.Elements("Job").Select(j => ReadJob((string)collection.Attribute("name"), j)));
            }
        }

        private static WarehouseJob ReadJob(string collection, XElement job)
        {
            return new WarehouseJob
            {
                Collection = collection,
                Name = (string)job.Attribute("name"),
                Status = (ProcessingStatus)Enum.Parse(typeof(ProcessingStatus), (string)job.Attribute("status") ?? "Idle"),
                LastRunEnd = ReadTime(job, "lastRunEnd"),
                NextRunQueue = ReadTime(job, "nextRunQueue"),
            };
        }

        private static DateTime? ReadTime(XElement job, string attribute)
        {
            string text = (string)job.Attribute(attribute);
            return text == null ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// Answers one SOAP request with its response envelope.
        /// </summary>
        public string Answer(XDocument request, out string operation)
        {
            Changes.Clear();
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            operation = call.Name.LocalName;
            object result;
            switch (operation)
            {
                case "GetProcessingStatus":
                    // Unlike the real service, this ignores the collection and job arguments of
                    // the request: every poll reports the instance and all collections, and moves
                    // the jobs on first.
                    Advance();
                    result = Status();
                    break;
                case "ProcessWarehouse":
                    string collection = (string)call.Element(Ns + "collectionName");
                    string jobName = (string)call.Element(Ns + "jobName");
                    result = Queue(_jobs.Where(j => j.Collection != null
                        && (String.IsNullOrEmpty(collection) || String.Equals(j.Collection, collection, StringComparison.OrdinalIgnoreCase))
                        && (String.IsNullOrEmpty(jobName) || String.Equals(j.Name, jobName, StringComparison.OrdinalIgnoreCase))), ProcessingStatus.DataChange);
                    break;
                case "ProcessAnalysisDatabase":
                    bool full = (string)call.Element(Ns + "processingType") == "Full";
                    result = Queue(_jobs.Where(j => j.Collection == null && j.Name == (full ? "Full Analysis Database Sync" : "Incremental Analysis Database Sync")),
                        full ? ProcessingStatus.FullAnalysisProcessing : ProcessingStatus.IncrementalAnalysisProcessing);
                    break;
                default:
                    throw new NotSupportedException("The stand-in does not serve " + operation);
            }

            var response = new XElement(Ns + (operation + "Response"));
            if (result is bool)
            {
                response.Add(new XElement(Ns + (operation + "Result"), (bool)result));
            }
            else
            {
                var document = new XDocument();
                using (var writer = document.CreateWriter())
                {
                    new XmlSerializer(typeof(WarehouseProcessingStatusDetails), new XmlRootAttribute("WarehouseProcessingStatus") { Namespace = Ns.NamespaceName })
                        .Serialize(writer, result);
                }
                response.Add(document.Root);
            }
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", response))).ToString();
        }

        /// <summary>
        /// Queues the jobs; false, and nothing queued, while processing runs or when there is no
        /// such job.
        /// </summary>
        private bool Queue(IEnumerable<WarehouseJob> jobs, ProcessingStatus processing)
        {
            var queued = jobs.ToList();
            if (queued.Count == 0 || _jobs.Any(j => j.Status != ProcessingStatus.Idle || j.QueuedAs != 0))
            {
                return false;
            }
            foreach (var job in queued)
            {
                job.QueuedAs = processing;
                Changes.Add("  queued " + (job.Collection == null ? "" : job.Collection + ": ") + job.Name);
            }
            return true;
        }

        /// <summary>
        /// A status poll moves the jobs on: running ones finish now, queued ones start running.
        /// </summary>
        private void Advance()
        {
            foreach (var job in _jobs)
            {
                if (job.Running)
                {
                    job.Running = false;
                    job.Status = ProcessingStatus.Idle;
                    job.LastRunEnd = DateTime.UtcNow;
                    Changes.Add("  finished " + (job.Collection == null ? "" : job.Collection + ": ") + job.Name);
                }
                else if (job.QueuedAs != 0)
                {
                    job.Running = true;
                    job.Status = job.QueuedAs;
                    job.QueuedAs = 0;
                }
            }
        }

        private WarehouseProcessingStatusDetails Status()
        {
            var instance = Group(null, "Instance");
            var collections = _collections.Select(c => Group(c, c)).ToArray();
            var all = new[] { instance }.Concat(collections).ToList();
            return new WarehouseProcessingStatusDetails
            {
                RequestTimeUtc = DateTime.UtcNow,
                WarehouseProcessingOnlineStatus = _warehouseStatus,
                AnalysisProcessingOnlineStatus = _analysisStatus,
                JobProcessingStatus = all.Aggregate((ProcessingStatus)0, (s, g) => s | g.JobProcessingStatus),
                JobsRunning = all.Sum(g => g.JobsRunning),
                JobsQueued = all.Sum(g => g.JobsQueued),
                Instance = instance,
                Collections = collections,
            };
        }

        private HostedWarehouseJobGroupStatus Group(string collection, string name)
        {
            var jobs = _jobs.Where(j => j.Collection == collection).ToList();
            return new HostedWarehouseJobGroupStatus
            {
                Name = name,
                JobProcessingStatus = jobs.Aggregate(ProcessingStatus.Idle, (s, j) => j.Status == ProcessingStatus.Idle ? s : (s & ~ProcessingStatus.Idle) | j.Status),
                JobsRunning = jobs.Count(j => j.Status != ProcessingStatus.Idle),
                JobsQueued = jobs.Count(j => j.QueuedAs != 0),
                Jobs = jobs.Select(j => new WarehouseJobExecutionDetails
                {
                    Name = j.Name,
                    JobProcessingStatus = j.Status,
                    LastRun = j.LastRunEnd.HasValue ? new WarehouseJobRunInfo { EndTimeUtc = j.LastRunEnd.Value } : null,
                    NextRun = j.NextRunQueue.HasValue ? new WarehouseJobRunInfo { QueueTimeUtc = j.NextRunQueue.Value } : null,
                }).ToArray(),
            };
        }
    }
}
