/*
 * A telemetry sink with an IsEnabled flag. The event calls return nothing, the operation calls
 * return an IOperation handle, and the generic overloads accept any payload with an optional name.
 */
using TelemetryClient.Contracts;

namespace UiPath.Shared.Telemetry.Contracts
{
    internal interface ITelemetryService
    {
        bool IsEnabled { get; }

        void Track(BasicEvent basicEvent);

        IOperation Track(BasicOperation basicOperation);

        void TrackEvent<T>(T data, string name = null);

        IOperation TrackOperation<T>(T data, string name = null);

        IOperation TrackExecutionOperation(ExecutionOperation data);
    }
}
