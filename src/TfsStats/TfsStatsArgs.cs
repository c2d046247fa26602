/*
 * Declares the single required command-line argument, the collection URL, named Collection with
 * alias c.
 */
using ConsoleLibrary;

namespace TfsStats
{
    public class TfsStatsArgs : ArgumentsBase
    {
        [Parameter("URL of Team Project Collection.", ParameterName = "Collection", Alias = "c", ValueName = "<URL>", Required = true, ExampleUsage = "e.g. http://servername:8080/collection")]
        public string CollectionUrl;
    }
}
