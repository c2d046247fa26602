// Stand-in for the TFS client object model: the build server, computed from the collection's XML
// file (see CollectionData and README.md): <Build> elements with their <Information> nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.Build.Client
{
    [Flags]
    public enum BuildStatus
    {
        None = 0,
        InProgress = 1,
        Succeeded = 2,
        PartiallySucceeded = 4,
        Failed = 8,
        Stopped = 16,
        NotStarted = 32,
        All = 63
    }

    public enum QueryDeletedOption
    {
        ExcludeDeleted,
        IncludeDeleted,
        OnlyDeleted
    }

    public interface IBuildServer
    {
        IBuildDetailSpec CreateBuildDetailSpec(string teamProject);

        IBuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec);

        IBuildController[] QueryBuildControllers();

        IBuildAgentSpec CreateBuildAgentSpec();

        IBuildAgentQueryResult QueryBuildAgents(IBuildAgentSpec buildAgentSpec);

        IBuildDefinitionSpec CreateBuildDefinitionSpec(string teamProject);

        IBuildDefinitionQueryResult QueryBuildDefinitions(IBuildDefinitionSpec buildDefinitionSpec);
    }

    public interface IBuildController
    {
        string Name { get; }
    }

    public interface IBuildAgent
    {
        string Name { get; }
    }

    public interface IBuildDefinition
    {
        string Name { get; }
    }

    /// <summary>
    /// Agents by name and controller name; "*" matches every one.
    /// </summary>
    public interface IBuildAgentSpec
    {
        string Name { get; set; }

        string ControllerName { get; set; }
    }

    public interface IBuildAgentQueryResult
    {
        IBuildAgent[] Agents { get; }
    }

    /// <summary>
    /// Definitions by team project and name; "*" matches every one.
    /// </summary>
    public interface IBuildDefinitionSpec
    {
        string TeamProject { get; }

        string Name { get; set; }
    }

    public interface IBuildDefinitionQueryResult
    {
        IBuildDefinition[] Definitions { get; }
    }

    public interface IBuildDetailSpec
    {
        string TeamProject { get; }

        string[] InformationTypes { get; set; }

        QueryDeletedOption QueryDeletedOption { get; set; }

        BuildStatus Status { get; set; }

        DateTime MinFinishTime { get; set; }
    }

    public interface IBuildQueryResult
    {
        IBuildDetail[] Builds { get; }
    }

    public interface IBuildDetail
    {
        string BuildNumber { get; }

        string DropLocation { get; set; }

        string DropLocationRoot { get; }

        string LogLocation { get; set; }

        IBuildInformation Information { get; }

        void Save();
    }

    public interface IBuildInformation
    {
        List<IBuildInformationNode> GetNodesByType(string type);

        void Save();
    }

    public interface IBuildInformationNode
    {
        Dictionary<string, string> Fields { get; }
    }

    internal class BuildServer : IBuildServer
    {
        private readonly CollectionData _data;

        public BuildServer(CollectionData data)
        {
            _data = data;
        }

        public IBuildDetailSpec CreateBuildDetailSpec(string teamProject)
        {
            return new BuildDetailSpec { TeamProject = teamProject, InformationTypes = new[] { "*" }, Status = BuildStatus.All };
        }

        /// <summary>
        /// The builds of the spec's team project ("*" for every one) that match its status,
        /// deleted option and minimum finish time, with the information node types it asks for.
        /// </summary>
        public IBuildQueryResult QueryBuilds(IBuildDetailSpec spec)
        {
            // Unlike the real build server, which queries the server, this filters XML elements. A
            // status attribute that names no BuildStatus member makes Enum.Parse throw for the
            // whole query.
            var builds = _data.Root.Elements("Build")
                .Where(b => Matches(spec.TeamProject, CollectionData.Text(b, "project")))
                .Where(b => (spec.Status & (BuildStatus)Enum.Parse(typeof(BuildStatus), CollectionData.Text(b, "status"))) != 0)
                .Where(b => spec.QueryDeletedOption == QueryDeletedOption.IncludeDeleted
                    || CollectionData.Flag(b, "deleted") == (spec.QueryDeletedOption == QueryDeletedOption.OnlyDeleted))
                .Where(b => CollectionData.Date(b, "finished") >= spec.MinFinishTime)
                .Select(b => (IBuildDetail)new BuildDetail(_data, b, spec.InformationTypes ?? new string[0]))
                .ToArray();
            return new BuildQueryResult { Builds = builds };
        }

        public IBuildController[] QueryBuildControllers()
        {
            return _data.Root.Elements("BuildController").Select(c => new NamedBuildObject { Name = CollectionData.Text(c, "name") }).ToArray();
        }

        public IBuildAgentSpec CreateBuildAgentSpec()
        {
            return new BuildAgentSpec { Name = "*", ControllerName = "*" };
        }

        public IBuildAgentQueryResult QueryBuildAgents(IBuildAgentSpec spec)
        {
            var agents = _data.Root.Elements("BuildAgent")
                .Where(a => Matches(spec.Name, CollectionData.Text(a, "name")) && Matches(spec.ControllerName, CollectionData.Text(a, "controller")))
                .Select(a => new NamedBuildObject { Name = CollectionData.Text(a, "name") });
            return new BuildAgentQueryResult { Agents = agents.ToArray() };
        }

        public IBuildDefinitionSpec CreateBuildDefinitionSpec(string teamProject)
        {
            return new BuildDefinitionSpec { TeamProject = teamProject, Name = "*" };
        }

        public IBuildDefinitionQueryResult QueryBuildDefinitions(IBuildDefinitionSpec spec)
        {
            var definitions = _data.Root.Elements("BuildDefinition")
                .Where(d => Matches(spec.TeamProject, CollectionData.Text(d, "project")) && Matches(spec.Name, CollectionData.Text(d, "name")))
                .Select(d => new NamedBuildObject { Name = CollectionData.Text(d, "name") });
            return new BuildDefinitionQueryResult { Definitions = definitions.ToArray() };
        }

        private static bool Matches(string filter, string value)
        {
            return filter == "*" || CollectionData.Matches(filter, value);
        }
    }

    internal class NamedBuildObject : IBuildController, IBuildAgent, IBuildDefinition
    {
        public string Name { get; set; }
    }

    internal class BuildAgentSpec : IBuildAgentSpec
    {
        public string Name { get; set; }

        public string ControllerName { get; set; }
    }

    internal class BuildDefinitionSpec : IBuildDefinitionSpec
    {
        public string TeamProject { get; set; }

        public string Name { get; set; }
    }

    internal class BuildAgentQueryResult : IBuildAgentQueryResult
    {
        public IBuildAgent[] Agents { get; set; }
    }

    internal class BuildDefinitionQueryResult : IBuildDefinitionQueryResult
    {
        public IBuildDefinition[] Definitions { get; set; }
    }

    internal class BuildDetailSpec : IBuildDetailSpec
    {
        public string TeamProject { get; set; }

        public string[] InformationTypes { get; set; }

        public QueryDeletedOption QueryDeletedOption { get; set; }

        public BuildStatus Status { get; set; }

        public DateTime MinFinishTime { get; set; }
    }

    internal class BuildQueryResult : IBuildQueryResult
    {
        public IBuildDetail[] Builds { get; set; }
    }

    /// <summary>
    /// A build; changes to its locations are written back by Save.
    /// </summary>
    internal class BuildDetail : IBuildDetail
    {
        private readonly CollectionData _data;
        private readonly XElement _element;

        public BuildDetail(CollectionData data, XElement element, string[] informationTypes)
        {
            _data = data;
            _element = element;
            BuildNumber = CollectionData.Text(element, "number");
            DropLocation = CollectionData.Text(element, "drop");
            DropLocationRoot = CollectionData.Text(element, "dropRoot");
            LogLocation = CollectionData.Text(element, "log");
            Information = new BuildInformation(data, element.Elements("Information")
                .Where(i => informationTypes.Contains("*") || informationTypes.Contains(CollectionData.Text(i, "type")))
                .Select(i => new BuildInformationNode(i))
                .ToList());
        }

        public string BuildNumber { get; private set; }

        public string DropLocation { get; set; }

        public string DropLocationRoot { get; private set; }

        public string LogLocation { get; set; }

        public IBuildInformation Information { get; private set; }

        /// <summary>
        /// Only the drop and log locations are written back, into the element and then the
        /// collection file, rather than to the server as the real Save does.
        /// </summary>
        public void Save()
        {
            _element.SetAttributeValue("drop", DropLocation);
            _element.SetAttributeValue("log", LogLocation);
            _data.Save();
        }
    }

    /// <summary>
    /// A build's information nodes; changes to their fields are written back by Save.
    /// </summary>
    internal class BuildInformation : IBuildInformation
    {
        private readonly CollectionData _data;
        private readonly List<BuildInformationNode> _nodes;

        public BuildInformation(CollectionData data, List<BuildInformationNode> nodes)
        {
            _data = data;
            _nodes = nodes;
        }

        public List<IBuildInformationNode> GetNodesByType(string type)
        {
            return _nodes.Where(n => n.Type == type).Cast<IBuildInformationNode>().ToList();
        }

        /// <summary>
        /// Unlike the real object model, which saves to the server, this replaces every loaded
        /// node's Field children with its current Fields and then rewrites the collection file.
        /// </summary>
        public void Save()
        {
            foreach (var node in _nodes)
            {
                node.Element.Elements("Field").Remove();
                node.Element.Add(node.Fields.Select(f => new XElement("Field", new XAttribute("name", f.Key), f.Value)));
            }
            _data.Save();
        }
    }

    internal class BuildInformationNode : IBuildInformationNode
    {
        public BuildInformationNode(XElement element)
        {
            Element = element;
            Type = CollectionData.Text(element, "type");
            // Two Field elements with the same name make ToDictionary throw here, so such a build
            // cannot be loaded.
            Fields = element.Elements("Field").ToDictionary(f => CollectionData.Text(f, "name"), f => f.Value);
        }

        public XElement Element { get; private set; }

        public string Type { get; private set; }

        public Dictionary<string, string> Fields { get; private set; }
    }
}
