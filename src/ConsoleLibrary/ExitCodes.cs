namespace ConsoleLibrary
{
    /// <summary>
    /// The exit codes of the tools; the process ends with the value OnExecute returned.
    /// </summary>
    public enum ExitCodes
    {
        Success = 0,
        PartialSuccess = 1,
        UnrecognizedCommand = 2,
        NothingSucceeded = 100
    }
}
