/*
 * Static delay values: a default, plus longer ones for connecting and sending control keys.
 */
namespace UiPath.Terminal.Activities
{
    internal class Delays
    {
        public static readonly int Default = 300;
        public static readonly int Connect = 1000;
        public static readonly int SendControlKey = 1000;
    }
}
