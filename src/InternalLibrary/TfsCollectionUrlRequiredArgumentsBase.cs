using System;
using ConsoleLibrary;

namespace InternalLibrary
{
    /// <summary>
    /// Arguments of a tool that works on one team project collection.
    /// </summary>
    public abstract class TfsCollectionUrlRequiredArgumentsBase : ArgumentsBase
    {
        [Parameter("URL of Team Project Collection.", ParameterName = "Collection", Alias = "c", ValueName = "<URL>", Required = true, ExampleUsage = "e.g. http://servername:8080/collection")]
        public Uri CollectionUrl;
    }
}
