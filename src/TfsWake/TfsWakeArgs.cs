/*
 * Declares the command-line parameters for this tool: a required server URL and an optional
 * timeout for each request.
 */
using ConsoleLibrary;

namespace TfsWake
{
  public class TfsWakeArgs : ArgumentsBase
  {
    [Parameter("URL of Team Foundation Server (App Tier).", ParameterName = "Server", Alias = "s", Required = true, ExampleUsage = "e.g. http://servername:8080/tfs")]
    public string ServerUrl;

    /// <summary>
    /// Seconds allowed for each web request; stays 120 unless the argument is given.
    /// </summary>
    [Parameter("Time to wait for the requests to complete.", ValueName = "<n>", Required = false, ExampleUsage = "(default: 120)")]
    public int Timeout = 120;
  }
}
