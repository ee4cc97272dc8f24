/*
 * Telemetry sink contract: IsEnabled reports state, events are fire-and-forget, and operation
 * overloads return an IOperation handle for the tracked operation.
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
