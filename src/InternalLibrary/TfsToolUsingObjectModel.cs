using ConsoleLibrary;

namespace InternalLibrary
{
    /// <summary>
    /// The TfsTool of the tools that talk to TFS through its client object model.
    /// </summary>
    public abstract class TfsToolUsingObjectModel<T> : TfsTool<T> where T : ArgumentsBase, new()
    {
    }
}
