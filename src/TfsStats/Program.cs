/*
 * Connects to a Team Foundation Server project collection named on the command line and prints
 * counts of its objects in four groups: work items, version control, build and test management.
 * All queries run inside one authenticated connection and store their results in locals. Printing
 * happens only after the connection is disposed. A service call that throws leaves OnExecute
 * before anything is printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ConsoleLibrary;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using Project = Microsoft.TeamFoundation.WorkItemTracking.Client.Project;

namespace TfsStats
{
    class Program : InternalLibrary.TfsToolUsingObjectModel<TfsStatsArgs>
    {
        static void Main(string[] args)
        {
            new Program().Run();
        }

        protected override ExitCodes OnExecute()
        {
            string url = Arguments.CollectionUrl;
            // Counters that are summed in loops start at zero.
            int projects, workItems, attachments = 0, users = 0, fields, teams = 0;
            int files, workspaces, changesets, labels, shelvesets, branchObjects;
            int buildControllers, buildAgents, buildDefinitions, builds;
            int testControllers, testRuns, testPlans = 0;

            // The collection is disposed when this block ends, so every service taken from it is
            // used only inside the block.
            using (var tpc = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(url)))
            {
                // Authenticates up front, so credential failures surface here rather than at the
                // first query.
                tpc.EnsureAuthenticated();

                WriteLine("Connected to {0} as {1}.", tpc.Name, tpc.AuthorizedIdentity.DisplayName);

                var witService = tpc.GetService<WorkItemStore>();

                projects = witService.Projects.Count;
                // QueryCount returns only the number of matching items, without fetching them.
                workItems = witService.QueryCount("SELECT System.ID FROM WorkItems");
                // Only work items with at least one attachment are fetched, and their file counts
                // are summed; items with 2 and 3 attachments add 5.
                foreach (WorkItem wi in witService.Query("SELECT System.AttachedFileCount FROM WorkItems WHERE System.AttachedFileCount > 0"))
                    attachments += wi.AttachedFileCount;

                fields = witService.FieldDefinitions.Count;

                var activeUsers = new List<string>();
                // Counts distinct people who changed a work item since seven days before the
                // current local date. The date is formatted with ToShortDateString in the current
                // culture and quoted into the query. The Contains check keeps each name once, so
                // three changes by one person count as one user.
                foreach (WorkItem wi in witService.Query(@"SELECT [System.ChangedBy] FROM WorkItems WHERE [System.ChangedDate] >= """ + DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0)).ToShortDateString() + @""""))
                    if (!activeUsers.Contains(wi.ChangedBy)) activeUsers.Add(wi.ChangedBy);
                users = activeUsers.Count;

                var vcService = tpc.GetService<VersionControlServer>();

                // Counts the files under the root at the latest version, deleted ones left out.
                files = vcService.GetItems("$/", VersionSpec.Latest, RecursionType.Full, DeletedState.NonDeleted, ItemType.File).Items.Length;
                // Null arguments apply no filter on workspace name, owner or computer.
                workspaces = vcService.QueryWorkspaces(null, null, null).Length;

                // Takes the id of the newest changeset.
                changesets = vcService.GetLatestChangesetId();
                labels = vcService.QueryLabels(null, null, null, false).Length;
                shelvesets = vcService.QueryShelvesets(null, null).Length;
                // Full recursion counts the branches below each root branch as well.
                branchObjects = vcService.QueryRootBranchObjects(RecursionType.Full).Length;

                var buildService = tpc.GetService<IBuildServer>();

                buildControllers = buildService.QueryBuildControllers().Length;
                buildAgents = buildService.QueryBuildAgents(buildService.CreateBuildAgentSpec()).Agents.Length;
                // The "*" pattern matches every definition name.
                buildDefinitions = buildService.QueryBuildDefinitions(buildService.CreateBuildDefinitionSpec(@"*")).Definitions.Length;
                var detailSpec = buildService.CreateBuildDetailSpec(@"*");
                // With no information types requested, the builds come back without their
                // information details.
                detailSpec.InformationTypes = null;
                builds = buildService.QueryBuilds(detailSpec).Builds.Length;

                var tfsTestService = tpc.GetService<ITestManagementService>();
                var teamService = tpc.GetService<TfsTeamService>();

                // Count<T> enumerates the query results to count them.
                testControllers = tfsTestService.TestControllers.Query().Count<ITestController>();
                testRuns = tfsTestService.QueryTestRuns("SELECT * FROM TestRun").Count<ITestRun>();
                // Test plans and teams are queried per team project and summed, because the
                // queries are scoped to one project.
                foreach (Project prj in witService.Projects)
                {
                    var tProject = tfsTestService.GetTeamProject(prj);
                    testPlans += tProject.TestPlans.Query(@"SELECT * FROM TestPlan").Count<ITestPlan>();
                    teams += teamService.QueryTeams(prj.Uri.ToString()).Count();
                }
            }
            
            // Counts print with N0 format, e.g. 12345 prints as "12,345" under an en-US culture.
            WriteLine("-- Work Items --");
            WriteLine("# Team Projects: {0:N0}", projects);
            WriteLine("# Work Items: {0:N0}", workItems);
            WriteLine("# Work Item Attachments: {0:N0}", attachments);
            WriteLine("# Work Item Active Users: {0:N0}", users);
            WriteLine("# Field Definitions: {0:N0}", fields);
            WriteLine("# Teams: {0:N0}", teams);
            WriteLine();

            WriteLine("-- Team Foundation Version Control --");
            WriteLine("# Files: {0:N0}", files);
            WriteLine("# Workspaces: {0:N0}", workspaces);
            WriteLine("# Changesets: {0:N0}", changesets);
            WriteLine("# Labels: {0:N0}", labels);
            WriteLine("# Shelvesets: {0:N0}", shelvesets);
            WriteLine("# Branch Objects: {0:N0}", branchObjects);
            WriteLine();

            WriteLine("-- Team Foundation Build --");
            WriteLine("# Build Controllers: {0:N0}", buildControllers);
            WriteLine("# Build Agents: {0:N0}", buildAgents);
            WriteLine("# Build Definitions: {0:N0}", buildDefinitions);
            WriteLine("# Builds: {0:N0}", builds);
            WriteLine();

            WriteLine("-- Test Case Management --");
            WriteLine("# Test Controllers: {0:N0}", testControllers);
            WriteLine("# Test Runs: {0:N0}", testRuns);
            WriteLine("# Test Plans: {0:N0}", testPlans);
            WriteLine();

            // Success is returned only when every query above completed.
            return ExitCodes.Success;
        }
    }
}
