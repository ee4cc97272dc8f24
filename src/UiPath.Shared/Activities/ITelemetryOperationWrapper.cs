/*
 * Wraps a telemetry operation that can carry custom data or keyed string values and is sent either
 * on its own or together with an exception.
 */
using System;

namespace UiPath.Shared.Activities
{
    internal interface ITelemetryOperationWrapper
    {
        void SendWithException(Exception ex);

        void Send();

        void SetCustomData(object value);

        void SetCustomDataKey(string key, string value);
    }
}
