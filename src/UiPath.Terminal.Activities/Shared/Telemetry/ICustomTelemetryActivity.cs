/*
 * Lets an activity build its own ExecutionOperation data from the handler and context.
 */
using System.Activities;

using UiPath.Shared.Telemetry.Contracts;

namespace UiPath.Shared.Telemetry
{
    internal interface ICustomTelemetryActivity
    {
        ExecutionOperation GetExecutionOperationData(IActivityTelemetryHandler handler, ActivityContext context);
    }
}
