/*
 * Creates telemetry for an activity run only when the workflow host offers an enabled
 * ITelemetryService, naming the ExecutionOperation after the activity's full type name. The
 * returned wrapper lets the activity attach custom data and properties, then complete the
 * operation with Send or fail it with SendWithException.
 */
using System;
using System.Activities;
using TelemetryClient.Contracts;
using UiPath.Shared.Activities;
using UiPath.Shared.Telemetry.Contracts;

namespace UiPath.Shared.Telemetry.Services
{
    internal static class RuntimeTelemetryService
    {
        /// <summary>
        /// Tracks the activity's run with the telemetry service that the workflow host offers as an
        /// extension; null when it offers none, or has it turned off.
        /// </summary>
        public static ITelemetryOperationWrapper CreateExecutionOperation(Activity activity, ActivityContext context)
        {
            var service = context.GetExtension<ITelemetryService>();
            // Callers get null here and must check for it before using the wrapper.
            if (service == null || !service.IsEnabled)
                return null;

            var data = new ExecutionOperation(activity.GetType().FullName);
            // The wrapper keeps the same ExecutionOperation object that was handed to
            // TrackExecutionOperation, so SetCustomData and SetCustomDataKey write into that very
            // object.
            return new TelemetryOperationWrapper(service.TrackExecutionOperation(data), data);
        }

        private class TelemetryOperationWrapper : ITelemetryOperationWrapper
        {
            private readonly IOperation _operation;
            private readonly ExecutionOperation _data;

            public TelemetryOperationWrapper(IOperation operation, ExecutionOperation data)
            {
                _operation = operation;
                _data = data;
            }

            public void Send() => _operation.Complete();

            public void SendWithException(Exception ex) => _operation.Fail(ex);

            public void SetCustomData(object value) => _data.CustomData = value;

            public void SetCustomDataKey(string key, string value) => _data.Properties[key] = value;
        }
    }
}
