namespace BaseLibrary
{
    /// <summary>
    /// Somewhere to write text lines to, e.g. a console tool's output.
    /// </summary>
    public interface ITextOutputWriter
    {
        void WriteLine(string text);

        /// <summary>
        /// Writes the line only when verbose output was asked for.
        /// </summary>
        void WriteVerbose(string text);
    }
}
