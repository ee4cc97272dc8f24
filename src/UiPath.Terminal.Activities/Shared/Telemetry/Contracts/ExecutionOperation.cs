using System;
using TelemetryClient.Contracts;

namespace UiPath.Shared.Telemetry.Contracts
{
    /// <summary>
    /// The telemetry of one activity run: its type and the custom data the activity adds.
    /// </summary>
    internal class ExecutionOperation : BasicOperation
    {
        public ExecutionOperation(string activityType) : base(activityType) => ActivityType = activityType;

        public string ActivityType { get; }

        public object CustomData { get; set; }
    }

    internal class ActivityExceptionData
    {
        public ActivityExceptionData(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }
}
