/*
 * Lists const metadata values: Date and Time first, then time units from Days down to
 * Milliseconds.
 */
namespace UiPath.Shared.Activities.Business
{
    internal static class SharedMetadataInfoValues
    {
        public const string Date = "Date";
        public const string Time = "Time";
        public const string Days = "Days";
        public const string Hours = "Hours";
        public const string Minutes = "Minutes";
        public const string Seconds = "Seconds";
        public const string Milliseconds = "Milliseconds";
    }
}
