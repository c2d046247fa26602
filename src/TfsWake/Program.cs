/*
 * Connects to a Team Foundation configuration server and walks its project collections. For each
 * collection that is started and not being serviced, it requests a set of web pages. Per
 * collection these are the home page and the editor for work item 1; per project they are the
 * query editor and the query results for a fixed query on item 1. Each request blocks until it is
 * answered or the timeout passes, and nothing catches a failed request inside OnExecute. The total
 * time taken is printed at the end.
 */
using ConsoleLibrary;
using InternalLibrary;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Diagnostics;
using System.Net;

namespace TfsWake
{
  class Program : TfsToolUsingObjectModel<TfsWakeArgs>
  {
    protected override ExitCodes OnExecute()
    {
      string serverUrl = Arguments.ServerUrl;

      Write("Connecting to server... ");
      using (var tfs = new TfsConfigurationServer(new Uri(serverUrl)))
        {
        // Authentication happens before any service call, so a credential failure shows up here
        // rather than partway through the loop.
        tfs.EnsureAuthenticated();
        WriteLine("done");
        WriteLine();

        var stopwatch = new Stopwatch();
        stopwatch.Start();

        ITeamProjectCollectionService service = tfs.GetService<ITeamProjectCollectionService>();
        foreach (TeamProjectCollection item in service.GetCollections(ServiceHostFilterFlags.None))
        {
          // Collections that are being serviced or are not in the Started state are skipped and
          // only reported by name.
          if (!item.IsBeingServiced && item.State == TeamFoundationServiceHostStatus.Started)
          {
            Write("Sending wake-up call to {0}... ", item.Name);
            // Each collection connection is disposed as soon as its pages have been requested.
            using (var collection = tfs.GetTeamProjectCollection(item.Id))
            {
              WakeCollection(collection);
            }

            WriteLine(ConsoleColor.Green, "done");
          }
          else
          {
            WriteLine("Ignored: " + item.Name);
          }
        }

        stopwatch.Stop();

        WriteLine();
        WriteLine(ConsoleColor.Green, "TFS is now awake. Time elapsed: {0}.", stopwatch.Elapsed);
      }

      WriteLine();
      return ExitCodes.Success;
    }

    private void WakeCollection(TfsTeamProjectCollection collection)
    {
      var hyperlinkService = collection.GetService<TswaClientHyperlinkService>();

      // "Home"
      WakeUri(hyperlinkService.GetHomeUrl());

      // New work item
      WakeUri(hyperlinkService.GetWorkItemEditorUrl(1));

      WorkItemStore workItemStore = collection.GetService<WorkItemStore>();
      // Two requests are made per project, e.g. a collection with three projects adds six requests
      // to the two made above.
      foreach (Project project in workItemStore.Projects)
      {
        // Create new query
        WakeUri(hyperlinkService.GetWorkItemWiqlQueryEditorUrl(project.Uri, "SELECT System.ID FROM WorkItems WHERE System.ID=1", "Wakeup Query"));

        WakeUri(hyperlinkService.GetWorkItemWiqlQueryResultsUrl(project.Uri, "SELECT System.ID FROM WorkItems WHERE System.ID=1", "Wakeup Query"));
      }
    }

    /// <summary>
    /// Sends the request with the current Windows credentials; the response body is never read,
    /// only the call blocking until a response arrives or the timeout expires. The response is
    /// closed, so its connection is free for the next request.
    /// </summary>
    private void WakeUri(Uri uri)
    {
      var webRequest = WebRequest.Create(uri);
      webRequest.UseDefaultCredentials = true;
      // The argument is in seconds and is converted to milliseconds, e.g. the default of 120 gives
      // 120000.
      webRequest.Timeout = Arguments.Timeout * 1000;
      webRequest.GetResponse().Close();
    }
    
    static void Main(string[] args)
    {
      new Program().Run();
    }
  }
}
