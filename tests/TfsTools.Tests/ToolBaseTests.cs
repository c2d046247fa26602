/*
 * Checks the argument handling, usage text, exit codes and telemetry shared by the tools, by
 * running TfsRefreshWarehouse.exe through ToolRunner with no collection data. Argument problems
 * end with exit code 2, and a failed run ends with 100. The switch spellings vary across the
 * tests: "/s", "-s=", "-S=" and "-STATUS" are all accepted as forms of the same switches.
 */
using Xunit;

namespace TfsTools.Tests
{
    /// <summary>
    /// The shared tool base (parsing, usage, exit codes, telemetry around the run), through
    /// TfsRefreshWarehouse.
    /// </summary>
    public class ToolBaseTests
    {
        [Fact]
        public void NoArguments_PrintsMissingArgumentAndUsage()
        {
            var run = ToolRunner.Run("TfsRefreshWarehouse.exe", "");

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Missing required argument: /Server", run.Output);
            Assert.Contains("Usage: TfsRefreshWarehouse.exe /Server:<URL> [/Collection:<name>] [/Full] [/Status]", run.Output);
            Assert.Contains("URL of Team Foundation Server.", run.Output);
            Assert.Contains("e.g. http://servername:8080/tfs", run.Output);
        }

        [Fact]
        public void UnknownArgumentOrBadValue_PrintsErrorAndUsage()
        {
            var unknown = ToolRunner.Run("TfsRefreshWarehouse.exe", "/s:http://127.0.0.1/tfs /nosuch");
            // "/s" is reported under the full name /Server, so the short form is matched to the
            // declared argument before its value is checked.
            var missingValue = ToolRunner.Run("TfsRefreshWarehouse.exe", "/s");

            Assert.Equal(2, unknown.ExitCode);
            Assert.Contains("Unrecognized argument: /nosuch", unknown.Output);
            Assert.Contains("Usage:", unknown.Output);
            Assert.Equal(2, missingValue.ExitCode);
            Assert.Contains("Missing value for argument: /Server", missingValue.Output);
        }

        [Fact]
        public void UnrecognizedSchema_EndsWithUnrecognizedCommand()
        {
            // A bad scheme is an error in the value, not in the arguments, so it gets exit code 2
            // but no usage text.
            var run = ToolRunner.Run("TfsRefreshWarehouse.exe", "-s=ftp://host");

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Unrecognized schema: Please start the server uri with http:// or https://", run.Output);
            Assert.DoesNotContain("Usage:", run.Output);
        }

        [Fact]
        public void ServerNotListening_WritesErrorTracksExceptionAndEndsWithNothingSucceeded()
        {
            // Upper-case names with "-" and "=" must parse the same as "/s:", so the run gets as
            // far as connecting to the free port, where nothing listens.
            var run = ToolRunner.Run("TfsRefreshWarehouse.exe", "-S=http://127.0.0.1:" + ToolRunner.FreePort() + "/tfs -STATUS");

            Assert.Equal(100, run.ExitCode);
            Assert.Contains("Error: ", run.Output);
            // The telemetry log holds tab-separated lines. Each assertion checks only that its
            // line is present, not the order of the lines.
            Assert.Contains("EQATEC\tFeatureStart\tTfsRefreshWarehouse", run.Telemetry);
            Assert.Contains("EQATEC\tException\tSystem.ServiceModel.EndpointNotFoundException", run.Telemetry);
            Assert.Contains("EQATEC\tFeatureCancel\tTfsRefreshWarehouse", run.Telemetry);
            Assert.Contains("EQATEC\tStop", run.Telemetry);
        }
    }
}
