using System;
using ConsoleLibrary;
using TelemetryLibrary;

namespace InternalLibrary
{
    /// <summary>
    /// Base of the TFS tools: the console tool base plus telemetry. Analytics is started before
    /// OnExecute and stopped after it, and the run is timed as a feature named after the program.
    /// An exception is written as an error, tracked and ends the run with NothingSucceeded.
    /// </summary>
    public abstract class TfsTool<T> : ConsoleTool<T> where T : ArgumentsBase, new()
    {
        private const string TelerikAnalyticsKey = "TfsToolsSuite";
        private const string AppInsightsKey = "TfsToolsSuite";

        public ITelemetryRecorder Analytics { get; private set; }

        protected override ExitCodes Execute()
        {
            Analytics = new TelemetryRecorder(TelerikAnalyticsKey, AppInsightsKey);
            Analytics.Start();
            try
            {
                using (ITelemetryTimedOperation run = Analytics.TrackFeatureUsageStarted(ExeNameWithoutExtension))
                {
                    ExitCodes result = OnExecute();
                    run.End();
                    return result;
                }
            }
            catch (Exception ex)
            {
                WriteLine();
                WriteError("Error: " + ex.Message);
                WriteVerbose(ex.ToString());
                Analytics.TrackException(ex);
                return ExitCodes.NothingSucceeded;
            }
            finally
            {
                Analytics.Stop();
            }
        }
    }
}
