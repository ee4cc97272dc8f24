/*
 * Contract for a telemetry operation that gets custom data and is then sent, with or without an
 * exception.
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
