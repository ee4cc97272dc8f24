/*
 * Lets an activity build its own ExecutionOperation from the telemetry handler and the activity
 * context.
 */
namespace UiPath.Shared.Telemetry
{
    internal interface ICustomTelemetryActivity
    {
        ExecutionOperation GetExecutionOperationData(Contracts.IActivityTelemetryHandler handler, System.Activities.ActivityContext context);
    }
}
