/*
 * Supplies the telemetry pieces for one package: the package name and version, an event name and
 * an execution operation built for a given activity and its context, the runtime telemetry
 * service, and a hook that preprocesses exception data.
 */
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
