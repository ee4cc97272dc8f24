/*
 * Property bag holding a terminal session's provider type and emulation name.
 */
namespace UiPath.Terminal.Activities.Telemetry
{
    internal class TerminalSessionTelemetryData
    {

        public string TerminalProviderType { get; set; }
        public string TerminalEmulationName { get; set; }

    }
}
