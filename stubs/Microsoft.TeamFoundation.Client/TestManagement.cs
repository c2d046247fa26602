// Stand-in for the TFS client object model: test management, computed from the collection's XML
// file (see CollectionData and README.md): <TestController>s, <TestRun>s and each <Project>'s
// <TestPlan>s. The queries the tools send select every run or plan.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.TestManagement.Client
{
    public interface ITestManagementService
    {
        ITestControllerHelper TestControllers { get; }

        IEnumerable<ITestRun> QueryTestRuns(string query);

        ITestManagementTeamProject GetTeamProject(Project project);
    }

    public interface ITestControllerHelper
    {
        IEnumerable<ITestController> Query();
    }

    public interface ITestManagementTeamProject
    {
        ITestPlanHelper TestPlans { get; }
    }

    public interface ITestPlanHelper
    {
        IEnumerable<ITestPlan> Query(string query);
    }

    public interface ITestController
    {
        string Name { get; }
    }

    public interface ITestRun
    {
        string Title { get; }
    }

    public interface ITestPlan
    {
        string Name { get; }
    }

    internal class TestManagementService : ITestManagementService, ITestControllerHelper
    {
        private readonly CollectionData _data;

        public TestManagementService(CollectionData data)
        {
            _data = data;
        }

        public ITestControllerHelper TestControllers
        {
            get { return this; }
        }

        public IEnumerable<ITestController> Query()
        {
            return _data.Root.Elements("TestController").Select(c => new TestObject(c, "name")).ToArray();
        }

        /// <summary>
        /// The query text is ignored and every &lt;TestRun&gt; is returned, unlike TFS, which
        /// evaluates the query.
        /// </summary>
        public IEnumerable<ITestRun> QueryTestRuns(string query)
        {
            return _data.Root.Elements("TestRun").Select(r => new TestObject(r, "title")).ToArray();
        }

        public ITestManagementTeamProject GetTeamProject(Project project)
        {
            return new TestManagementTeamProject(_data.Root.Elements("Project")
                .First(p => CollectionData.Matches(project.Name, CollectionData.Text(p, "name"))));
        }
    }

    internal class TestManagementTeamProject : ITestManagementTeamProject, ITestPlanHelper
    {
        private readonly XElement _project;

        public TestManagementTeamProject(XElement project)
        {
            _project = project;
        }

        public ITestPlanHelper TestPlans
        {
            get { return this; }
        }

        /// <summary>
        /// The query is ignored here too, so every &lt;TestPlan&gt; of the project comes back,
        /// whatever the query selects.
        /// </summary>
        public IEnumerable<ITestPlan> Query(string query)
        {
            return _project.Elements("TestPlan").Select(p => new TestObject(p, "name")).ToArray();
        }
    }

    internal class TestObject : ITestController, ITestRun, ITestPlan
    {
        public TestObject(XElement element, string nameAttribute)
        {
            Name = CollectionData.Text(element, nameAttribute);
        }

        public string Name { get; private set; }

        public string Title
        {
            get { return Name; }
        }
    }
}
