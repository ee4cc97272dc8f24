/*
 * Contract that supplies package and version, event names and execution operations for activities,
 * and the runtime telemetry service, and prepares exception data before it is reported.
 */
using System;
using System.Activities;

namespace UiPath.Shared.Telemetry.Contracts
{
    internal interface IActivityTelemetryHandler
    {
        string Package { get; }
        string Version { get; }

        string GetActivityEventName(Activity activity);
        ExecutionOperation CreateExecutionOperation(Activity activity, ActivityContext context);

        ITelemetryService GetRuntimeTelemetryService();

        void PreProcessException(ActivityExceptionData exceptionData);
    }
}
