/*
 * Const versions of three binding kinds; their text matches BindingsConstants.BindingTypes, and
 * unlike those fields they can be used in switch labels.
 */
namespace UiPath.Shared.Activities.ConnectionService.Contracts
{
    internal static class ConnectionBindingsConstants
    {
        public const string EventTrigger = "EventTrigger";
        public const string Connection = "Connection";
        public const string Property = "Property";
    }
}
