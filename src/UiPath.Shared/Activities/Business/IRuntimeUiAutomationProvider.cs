/*
 * Declares one call that returns run-time UI automation details as string keys mapped to untyped
 * values.
 */
using System.Collections.Generic;

namespace UiPath.Shared.Activities.Business
{
    internal interface IRuntimeUiAutomationProvider
    {
        Dictionary<string, object> GetInfo();
    }
}
