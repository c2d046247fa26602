/*
 * Command-line tool that finds workspaces and shelvesets on a version control server that are
 * older than a maximum age in days, optionally only those owned by one user. Deletion happens only
 * when the delete option is set; otherwise the matches are listed and counted. OnExecute validates
 * the option combination, connects to the collection, handles workspaces and then shelvesets, and
 * prints a summary. Ages are compared by calendar date, with the time of day ignored.
 */
using System;
using System.Windows.Forms;
using System.ServiceModel.Web;
using System.ServiceModel;

using System.Linq;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using ConsoleLibrary;
using InternalLibrary;

namespace TfsClean
{
    /// <summary>
    /// Options for the tool. MaxAge is 365 unless another value is given, and Delete is false by
    /// default, so a plain run changes nothing.
    /// </summary>
    public class TfsCleanArgs : ArgumentsBase
    {
        [Parameter("URL of Team Project Collection.", ParameterName = "collection", Alias = "c", ValueName = "<URL>", Required = true, ExampleUsage = "e.g. http://servername:8080/collection")]
        public string CollectionURL;
        [Parameter("Required to actually delete items.",  Required = false)]
        public bool Delete;
        [Parameter("Only clean items from specified user.", ValueName = "<name>", ExampleUsage = "e.g. DOMAIN\\username", Required = false)]
        public string Username;
        [Parameter("Do not clean workspaces.", Required = false)]
        public bool ExcludeWorkspaces;
        [Parameter("Do not clean shelvesets.", Required = false)]
        public bool Excludeshelvesets;
        [Parameter("Specified the maximum age in days.", ValueName = "<n>", ExampleUsage = "(default is: 365)", Required = false)]
        public int MaxAge = 365;
    }

    class Program : TfsToolUsingObjectModel<TfsCleanArgs>
    {
        protected override ExitCodes OnExecute()
        {
            string collection = Arguments.CollectionURL;            
            bool readonlyMode = !Arguments.Delete;
            int age = Arguments.MaxAge;
            string username = Arguments.Username;
            bool excludeWorkspaces = Arguments.ExcludeWorkspaces;
            bool excludeShelvesets = Arguments.Excludeshelvesets;

            // Excluding both kinds of item is rejected before any connection is made.
            if (excludeShelvesets && excludeWorkspaces)
            {
                WriteWarning("Invalid parameter combination: It does not make sense to exclude workspaces and shelvesets. There's nothing left then.");
                WriteLine();
                return ExitCodes.UnrecognizedCommand;
            }

            if (readonlyMode)
            {
                WriteLine("Running in READONLY mode (no deletions will be made).");
                WriteLine();
            }
            
            // The collection is disposed when the block ends, including on the early
            // PartialSuccess return.
            using (var tpc = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(collection)))
            {
                tpc.EnsureAuthenticated();
                var vcs = tpc.GetService<VersionControlServer>();

                // Workspaces
                int numworkspaces = 0;
                if (!excludeWorkspaces)
                {
                    WriteLine("Looking for workspaces older than {0} {1}...", age, FormatDayString(age));
                    // Username is null when not supplied, and the summary then leaves out the user
                    // suffix.
                    foreach(var workspace in vcs.QueryWorkspaces(null, username, null))
                    {
                        // Whole days between the last access date and today, used only for
                        // display.
                        int days = (DateTime.Today - workspace.LastAccessDate.Date).Days;
                        // The cutoff is inclusive. With age 365, a workspace last accessed exactly
                        // 365 days before today qualifies, and one accessed 364 days before does
                        // not. With age 0, every workspace dated today or earlier matches.
                        if (workspace.LastAccessDate.Date <= DateTime.Today.Subtract(new TimeSpan(age, 0, 0, 0, 0)))
                        {
                            WriteLine("  Workspace {0};{1} not used since {2} ({3} {4} ago)", workspace.Name, workspace.OwnerName, workspace.LastAccessDate.ToShortDateString(), days, FormatDayString(days));
                            numworkspaces++;
                            if (!readonlyMode)
                            {
                                // A failed workspace delete ends the whole run with
                                // PartialSuccess. Earlier deletions stay done, and no shelvesets
                                // are processed.
                                if (workspace.Delete() == false)
                                {
                                    WriteError("Error deleting worspace {0};{1}: ", workspace.Name, workspace.OwnerName);
                                    WriteLine();
                                    return ExitCodes.PartialSuccess;
                                }
                            }
                        }
                    }
                    if (numworkspaces == 0)
                    {
                        WriteLine("  No workspace(s) found matching the criteria.");
                    }
                    WriteLine();
                }

                // Shelvesets
                int numshelvesets = 0;
                if (!excludeShelvesets)
                {
                    WriteLine("Looking for shelvesets older than {0} {1}...", age, FormatDayString(age));
                    var shelvesets = vcs.QueryShelvesets(null, username);
                    foreach (var shelveset in shelvesets)
                    {
                        int days = (DateTime.Today - shelveset.CreationDate.Date).Days;
                        // Shelvesets are aged by creation date, not by last access, using the same
                        // inclusive cutoff.
                        if (shelveset.CreationDate.Date <= DateTime.Today.Subtract(new TimeSpan(age, 0, 0, 0, 0)))
                        {
                            WriteLine("  Shelveset {0};{1}; created on {2} ({3} {4} ago)", shelveset.Name, shelveset.OwnerName, shelveset.CreationDate.ToShortDateString(), days, FormatDayString(days));
                            numshelvesets++;
                            if (!readonlyMode)
                            {
                                // The count rises before this call, so in delete mode it counts
                                // attempted deletions.
                                vcs.DeleteShelveset(shelveset);
                            }
                        }
                    }
                    if (numshelvesets == 0)
                    {
                        WriteLine("  No shelveset(s) found matching the criteria.");
                    }
                    WriteLine();
                }

                if (readonlyMode)
                {
                    // In read-only mode the counts are items found, not items deleted.
                    WriteLine("{0} workspace(s) and {1} shelveset(s) found{2}.", numworkspaces, numshelvesets, (username==null ? "" : " for user "+username));
                    WriteLine();
                    WriteLine(ConsoleColor.Yellow, "Running in READONLY mode: Specify /delete to actually DELETE items.");
                }
                else
                {
                    WriteLine(ConsoleColor.Green, "{0} workspace(s) and {1} shelveset(s) deleted{2}.", numworkspaces, numshelvesets, (username==null ? "" : " for user "+username));
                }
                return ExitCodes.Success;
            }
        }

        /// <summary>
        /// Only exactly 1 gives the singular, so 0 prints "days".
        /// </summary>
        static string FormatDayString(int maxage)
        {
            return maxage == 1 ? "day" : "days";
        }

        static void Main(string[] args)
        {
            new Program().Run();
        }
    }
}
