/*
 * Command-line tool that lists, or rewrites, the drop, log and symbol store paths recorded on a
 * team project's succeeded builds. OnExecute queries the builds once, then picks a mode: with no
 * find string it prints each build's paths; otherwise it replaces the find text in every path
 * containing it. Changes are written only when MakeChanges is set, so without it the run is a
 * preview that only counts matches. Both modes return Success.
 */
using ConsoleLibrary;
using InternalLibrary;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using System;

namespace TfsChangeBuilds
{
	/// <summary>
	/// Fields are filled from the command line through their Parameter attributes; leaving out find
	/// selects the listing mode.
	/// </summary>
	class TfsChangeBuildsArgs : TfsCollectionUrlRequiredArgumentsBase
	{
		[Parameter("Name of Team Project", Required = true, Alias = "p")]
		public string TeamProject;

		[Parameter("String to search for.", ParameterName = "find", Required = false, Alias = "f")]
		public string SearchFor;

		[Parameter("String to replace it with.", ParameterName = "Replace", Required = false, Alias = "r")]
		public string ReplaceWith;

		[Parameter("If specified, saves the changes (otherwise preview)", Required = false)]
		public bool MakeChanges;

		/// <summary>
		/// Null means no age limit; for example 30 keeps only builds that finished in the last 30
		/// days by local time.
		/// </summary>
		[Parameter("If set, only builds from last X days will be scanned.", Required = false, Hidden = true)]
		public int? LimitDays = null;
	}

	class Program : TfsToolUsingObjectModel<TfsChangeBuildsArgs>
	{
		static void Main(string[] args)
		{
			new Program().Run();
		}

		protected override ExitCodes OnExecute()
		{
			var uri = this.Arguments.CollectionUrl;
			var find = this.Arguments.SearchFor;
			var replace = this.Arguments.ReplaceWith;

			// An empty find also selects listing, since Contains with an empty string would match
			// every path.
			var scanOnlyMode = String.IsNullOrEmpty(find);

			// The collection connection is disposed when the using block ends, in both modes.
			using (var tpc = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(uri))
			{
				tpc.EnsureAuthenticated();
				var buildServer = tpc.GetService<IBuildServer>();
				if (!this.Arguments.MakeChanges)
				{
					WriteLine(ConsoleColor.DarkCyan, "Running in READONLY mode (no deletions will be made).");
					WriteLine();
				}
				var detailSpec = buildServer.CreateBuildDetailSpec(this.Arguments.TeamProject);
				// Add our information types to build spec
				detailSpec.InformationTypes = new[] { "SymStoreTransaction" };
				// Don't wanna deal with any deleted builds.
				detailSpec.QueryDeletedOption = QueryDeletedOption.ExcludeDeleted;
				// Need to specify only Success status for build to return that
				// info (otherwise you may be thinking why SymStore Path
				// information always missing)
				detailSpec.Status = BuildStatus.Succeeded;
				if (this.Arguments.LimitDays.HasValue)
				{
					detailSpec.MinFinishTime = DateTime.Now.AddDays(-this.Arguments.LimitDays.Value);
				}
				var builds = buildServer.QueryBuilds(detailSpec);
				Write("Found {0:N0} builds for team project: ", builds.Builds.Length);
				WriteLine(ConsoleColor.Cyan, this.Arguments.TeamProject);
				WriteLine();

				if (scanOnlyMode)
				{
					WriteLine("Scanning builds...");
					WriteLine();
					foreach (var build in builds.Builds)
					{
						WriteLine("Build: " + build.BuildNumber);
						WriteLine("  Drop Location:" + build.DropLocation);
						WriteLine("  Drop Location Root: " + build.DropLocationRoot);
						WriteLine("  Log Location:" + build.LogLocation);
						var buildInformation = build.Information;
						// Only the first symbol store node is read, here and in the update loop.
						var symStoreInformation = buildInformation.GetNodesByType("SymStoreTransaction");
						if (symStoreInformation.Count > 0)
						{
							var symstore = symStoreInformation[0].Fields["StorePath"];
							WriteLine("  SymStore Path: " + symstore);
						}
						else
						{
							WriteLine("  SymStore Path: <not available>");
						}
					}
					WriteLine();
					WriteLine("Found {0:N0} builds.", builds.Builds.Length);
					return ExitCodes.Success;
				}
				else
				{
					if (this.Arguments.MakeChanges)
					{
						Write("Updating builds...");
					}
					else
					{
						Write("Scanning builds...");
					}
					// A build is counted once in affectedBuilds even when several of its locations
					// match, so the location counters can sum to more.
					int affectedBuilds = 0, affectedDrops = 0, affectedLog = 0, affectedSymStore = 0;
					foreach (var build in builds.Builds)
					{
						var buildNeedsUpdate = false;
						// Contains and Replace are case-sensitive, so differently cased paths are
						// skipped; e.g. find "\\old" with replace "\\new" turns "\\old\drops" into
						// "\\new\drops". A null replace removes the found text.
						if (!String.IsNullOrEmpty(build.DropLocation) && build.DropLocation.Contains(find))
						{
							if (this.Arguments.MakeChanges)
							{
								build.DropLocation = build.DropLocation.Replace(find, replace);
							}
							buildNeedsUpdate = true;
							affectedDrops++;
						}
						if (!String.IsNullOrEmpty(build.LogLocation) && build.LogLocation.Contains(find))
						{
							if (this.Arguments.MakeChanges)
							{
								build.LogLocation = build.LogLocation.Replace(find, replace);
							}
							buildNeedsUpdate = true;
							affectedLog++;
						}
						var buildInformation = build.Information;
						var symStoreInformation = buildInformation.GetNodesByType("SymStoreTransaction");
						if (symStoreInformation.Count > 0)
						{
							var symstore = symStoreInformation[0].Fields["StorePath"];
							if (symstore.Contains(find))
							{
								if (this.Arguments.MakeChanges)
								{
									symStoreInformation[0].Fields["StorePath"] = symstore.Replace(find, replace);
									// The information node is saved right away, apart from the
									// build.Save call below.
									build.Information.Save();
								}
								buildNeedsUpdate = true;
								affectedSymStore++;
							}
						}
						if (buildNeedsUpdate)
						{
							affectedBuilds++;
							// Saved only with MakeChanges, so a preview writes nothing.
							if (this.Arguments.MakeChanges)
							{
								build.Save();
							}
						}
						// One dot per scanned build serves as progress output.
						Write(".");
					}
					WriteLine();
					WriteLine();
					if (!this.Arguments.MakeChanges)
					{
						// In preview these counts are what a MakeChanges run would update.
						WriteLine(ConsoleColor.Cyan, "Found {0:N0} affected builds ({1:N0} drop, {2:N0} log, {3:N0} symstore locations)", affectedBuilds, affectedDrops, affectedLog, affectedSymStore);
						WriteLine(ConsoleColor.Cyan, "Running in READONLY mode: Specify /makechanges to actually update builds.");
					}
					else
					{
						WriteLine(ConsoleColor.Green, "Updated {0:N0} builds ({1:N0} drop, {2:N0} log, {3:N0} symstore locations)", affectedBuilds, affectedDrops, affectedLog, affectedSymStore);
					}
					WriteLine();
					return ExitCodes.Success;
				}
			}
		}
	}
}
