/*
 * Copies the text of one work item field into an HTML field for every work item of a given type in
 * a team project on a TFS collection. It connects and authenticates, then checks that the project,
 * the type and both fields exist and have supported field types. It then queries the items,
 * rewrites the target field in memory and, by default, clears the source. Changed items are saved
 * in one BatchSave unless Preview is set, and the count, the elapsed time and optionally the IDs
 * are printed. Invalid input ends with UnrecognizedCommand before any item is changed.
 */
using ConsoleLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using InternalLibrary;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace TfsMoveDescriptions
{
    internal class Program : TfsToolUsingObjectModel<TfsMoveDescriptionsArgs>
    {
        /// <summary>
        /// Run parses the arguments and calls OnExecute.
        /// </summary>
        private static void Main(string[] args)
        {
            new Program().Run();
        }

        protected override ExitCodes OnExecute()
        {
            TfsMoveDescriptionsArgs arguments = Arguments;

            string collectionUri = arguments.CollectionUri;
            string teamProjectName = arguments.TeamProject;
            string workItemType = arguments.WorkItemType;
            string targetField = arguments.TargetField;
            // NoClear means "leave old content", so without it the source field is emptied after
            // copying.
            bool leaveOldFieldContent = arguments.NoClear;
            bool preview = arguments.Preview;
            bool onlyCopyIfTargetIsEmpty = arguments.OnlyCopyIfTargetIsEmpty;
            bool listWorkItemIDs = arguments.ListWorkItemIDs;

            string sourceField = arguments.SourceField;


            Write("Connecting to server... ");
            // The connection is disposed when the block is left, including on the early validation
            // returns.
            using (TfsTeamProjectCollection tpc = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(collectionUri)))
            {
                tpc.EnsureAuthenticated();

                WorkItemStore workItemStore = tpc.GetService<WorkItemStore>();

                // Each warning starts with WriteLine because "Connecting to server... " is still
                // open on the current line.
                if (!workItemStore.Projects.Contains(teamProjectName))
                {
                    WriteLine();
                    WriteWarning("Please specify a valid team project for parameter: teamproject");
                    WriteLine();
                    return ExitCodes.UnrecognizedCommand;
                }

                if (!workItemStore.Projects[teamProjectName].WorkItemTypes.Contains(workItemType))
                {
                    WriteLine();
                    WriteWarning("Please specify a valid work item type for parameter: workitemtype.");
                    WriteLine();
                    return ExitCodes.UnrecognizedCommand;
                }

                if (!workItemStore.Projects[teamProjectName].WorkItemTypes[workItemType].FieldDefinitions.Contains(sourceField))
                {
                    WriteLine();
                    WriteWarning("Please specify a valid field name for parameter: sourceField");
                    WriteLine();
                    return ExitCodes.UnrecognizedCommand;
                }
                // The source must be Html or String; any other field type ends the run here.
                if (workItemStore.Projects[teamProjectName].WorkItemTypes[workItemType].FieldDefinitions[sourceField].FieldType != FieldType.Html && workItemStore.Projects[teamProjectName].WorkItemTypes[workItemType].FieldDefinitions[sourceField].FieldType != FieldType.String)
                {
                    WriteLine();
                    WriteWarning("The source field is not of a supported type. Supported: Html, Plaintext");
                    WriteLine();
                    return ExitCodes.UnrecognizedCommand;
                }

                if (!workItemStore.Projects[teamProjectName].WorkItemTypes[workItemType].FieldDefinitions.Contains(targetField))
                {
                    WriteLine();
                    WriteWarning("Please specify a valid field name for parameter: newField");
                    WriteLine();
                    return ExitCodes.UnrecognizedCommand;
                }

                // The target must be HTML because the code writes HTML markup into it.
                if (workItemStore.Projects[teamProjectName].WorkItemTypes[workItemType].FieldDefinitions[targetField].FieldType != FieldType.Html)
                {
                    WriteLine();
                    WriteWarning("The target field is not of a supported type. It has to be an HTML field.");
                    WriteLine();
                    return ExitCodes.UnrecognizedCommand;
                }

                WriteLine(ConsoleColor.Green, "done");
                // Both types are read from the store-wide field list, not from the work item
                // type's list.
                WriteLine("  Source Field is {0}.", workItemStore.FieldDefinitions[sourceField].FieldType);
                WriteLine("  Target Field is {0}.", workItemStore.FieldDefinitions[targetField].FieldType);
                WriteLine();

                Write("Scanning work items... ");

                // The timer covers scanning and saving, and is stopped in each of the three result
                // branches below.
                Stopwatch wiTimer = new Stopwatch();
                wiTimer.Start();
                // @project and @workItemType are bound from the dictionary rather than written
                // into the query text.
                WorkItemCollection workItems = workItemStore.Query("SELECT [System.Id] FROM WorkItems "
                                                                 + "WHERE [System.TeamProject] = @project "
                                                                 + "AND [System.WorkItemType] = @workItemType",
                                                                 new Dictionary<string, object>
                                                                 {
                                                                     { "project", teamProjectName },
                                                                     { "workItemType", workItemType }
                                                                 });


                List<WorkItem> workItemsToSave = new List<WorkItem>();


                foreach (WorkItem workItem in workItems)
                {
                    // An item is taken only when its source has text and, if copyifempty is set,
                    // its target is empty; with copyifempty, an item whose target already holds
                    // "Done" is skipped, and otherwise it gets the source appended.
                    if (!String.IsNullOrEmpty(Convert.ToString(workItem[sourceField])) 
                        && (!onlyCopyIfTargetIsEmpty || String.IsNullOrEmpty(Convert.ToString(workItem[targetField]))))
                    {
                        // Opens the item for editing before its fields are assigned below.
                        workItem.PartialOpen();

                        // The cast expects a string or null, as an HTML field gives.
                        string description = (string)workItem[targetField];

                        // An empty target gets the source value alone; otherwise the source is
                        // appended after the existing text under an "Old description:" heading.
                        if (String.IsNullOrEmpty(description))
                        {
                            // The source field's type chooses the branch: HTML is copied as is,
                            // and plain text is encoded first.
                            if (workItem.Fields[sourceField].FieldDefinition.FieldType == FieldType.Html)
                            {
                                workItem[targetField] = workItem[sourceField];
                            }
                            else
                            {
                                // Plain text is HTML-encoded first, then each newline becomes a
                                // line break and each tab a single space, so "a<b\n\tc" becomes
                                // "a&lt;b<br/> c".
                                workItem[targetField] = HttpUtility.HtmlEncode(workItem[sourceField])
                                    .Replace("\n", "<br/>")
                                    .Replace("\t", " ");
                            }
                        }
                        else
                        {
                            if (workItem.Fields[sourceField].FieldDefinition.FieldType == FieldType.Html)
                            {
                                // Target "<p>New</p>" with HTML source "<p>Old</p>" becomes
                                // "<p>New</p><br><p>Old description:</p><p>Old</p>".
                                workItem[targetField] = workItem[targetField]
                                    + "<br><p>Old description:</p>"
                                    + workItem[sourceField];
                            }
                            else
                            {
                                // Plain text is encoded and converted as in the empty-target case,
                                // then wrapped in its own paragraph after the heading.
                                workItem[targetField] = workItem[targetField]
                                    + "<br><p>Old description:</p><p>"
                                    + HttpUtility.HtmlEncode(workItem[sourceField])
                                    .Replace("\n", "<br/>")
                                    .Replace("\t", " ")
                                    + "</p>";
                            }
                        }

                        // Clearing comes after the copy, so the source value has already been
                        // read; the cleared field is saved with the rest in BatchSave.
                        if (!leaveOldFieldContent)
                        {
                            workItem[sourceField] = String.Empty;
                        }

                        // Items stay in memory here; nothing reaches the server until BatchSave.
                        workItemsToSave.Add(workItem);
                    }
                }

                WriteLine(ConsoleColor.Green, "done");

                if (workItemsToSave.Count > 0)
                {
                    if (!preview)
                    {
                        Write("Saving changes... ");
                        // All changed items go to the server in one batch call after the scan.
                        workItemStore.BatchSave(workItemsToSave.ToArray());
                        wiTimer.Stop();
                        WriteLine(ConsoleColor.Green, "done");
                        WriteLine();
                        WriteLine(ConsoleColor.Green, "Work Items updated: {0:N0}. Time elapsed: {1}.",
                            workItemsToSave.Count,
                            wiTimer.Elapsed);
                    }
                    else
                    {
                        // In preview the items were still changed in memory but are never saved;
                        // the count shows how many would change.
                        wiTimer.Stop();
                        WriteLine();
                        WriteLine(ConsoleColor.Green, "No changed were made. Work Items found: {0:N0}. Time elapsed: {1}.",
                            workItemsToSave.Count,
                            wiTimer.Elapsed);
                    }

                    // IDs are listed in both save and preview modes.
                    if (listWorkItemIDs)
                    {
                        List<int> workItemIds = new List<int>();

                        foreach (WorkItem workItem in workItemsToSave)
                        {
                            workItemIds.Add(workItem.Id);
                        }

                        WriteLine("Affected Work Item IDs: {0}", String.Join(", ", workItemIds.ToArray()));
                    }
                }
                else
                {
                    wiTimer.Stop();
                    WriteLine();
                    // Index {1} picks the elapsed time; the count at index 0 is not printed.
                    WriteLine(ConsoleColor.Green, "No changes were made. There was nothing to do. Time elapsed: {1}.",
                        workItemsToSave.Count,
                        wiTimer.Elapsed);
                }
            }

            WriteLine();

            // Success is returned whether or not any item changed, including in preview.
            return ExitCodes.Success;
        }
    }
}
