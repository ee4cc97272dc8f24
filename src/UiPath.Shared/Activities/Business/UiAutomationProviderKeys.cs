/*
 * Short lowercase const keys for UI automation provider data, where the lowercase spelling is part
 * of each value.
 */
namespace UiPath.Shared.Activities.Business
{
    internal static class UiAutomationProviderKeys
    {
        public const string Hwnd = "hwnd";
        public const string Pid = "pid";
        public const string Error = "error";
        public const string Info = "info";
    }
}
