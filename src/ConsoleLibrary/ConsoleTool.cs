using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BaseLibrary;

namespace ConsoleLibrary
{
    /// <summary>
    /// Base of the console tools: Run parses the process's command line into Arguments, calls
    /// OnExecute and ends the process with the exit code it returned. A wrong or missing argument
    /// prints the error and the usage and ends with UnrecognizedCommand.
    /// </summary>
    public abstract class ConsoleTool<T> : ITextOutputWriter where T : ArgumentsBase, new()
    {
        public T Arguments { get; private set; }

        /// <summary>
        /// The running program's file name without extension, e.g. "TfsExport".
        /// </summary>
        public string ExeNameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location); }
        }

        public void Run()
        {
            Arguments = new T();
            try
            {
                Arguments.Parse(Environment.GetCommandLineArgs().Skip(1));
            }
            catch (ArgumentException ex)
            {
                WriteError(ex.Message);
                WriteLine();
                Write(Arguments.GetUsage(ExeNameWithoutExtension + ".exe"));
                Environment.ExitCode = (int)ExitCodes.UnrecognizedCommand;
                return;
            }

            Environment.ExitCode = (int)Execute();
        }

        /// <summary>
        /// Runs OnExecute; a derived base may wrap it.
        /// </summary>
        protected virtual ExitCodes Execute()
        {
            return OnExecute();
        }

        protected abstract ExitCodes OnExecute();

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : String.Format(format, args);
        }

        private static void WriteColored(ConsoleColor color, string text)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.Write(text);
            Console.ForegroundColor = previous;
        }

        public void Write(string format, params object[] args)
        {
            Console.Write(Format(format, args));
        }

        public void WriteLine()
        {
            Console.WriteLine();
        }

        public void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(Format(format, args));
        }

        public void WriteLine(ConsoleColor color, string format, params object[] args)
        {
            WriteColored(color, Format(format, args));
            Console.WriteLine();
        }

        public void WriteWarning(string format, params object[] args)
        {
            WriteLine(ConsoleColor.Yellow, format, args);
        }

        public void WriteError(string format, params object[] args)
        {
            WriteLine(ConsoleColor.Red, format, args);
        }

        /// <summary>
        /// Writes the line only with /verbose.
        /// </summary>
        public void WriteVerbose(string format, params object[] args)
        {
            if (Arguments != null && Arguments.Verbose)
            {
                WriteLine(ConsoleColor.DarkGray, format, args);
            }
        }

        void ITextOutputWriter.WriteLine(string text)
        {
            WriteLine(text);
        }

        void ITextOutputWriter.WriteVerbose(string text)
        {
            WriteVerbose(text);
        }
    }
}
