/*
 * Public static timeout values for default, connect and wait operations.
 */
namespace UiPath.Terminal.Activities
{
    public class Timeouts
    {
        public static readonly int Default = 5000;
        public static readonly int Connect = 50000;
        public static readonly int Wait = 30000;
    }
}
