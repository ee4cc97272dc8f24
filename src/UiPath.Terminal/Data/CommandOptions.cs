/*
 * Holds the wait mode and the timeout for a terminal command.
 */
namespace UiPath.Terminal.Data
{
    public class CommandOptions
    {
        public UiPath.Terminal.Enums.WaitMode WaitType { get; set; }

        public int Timeout { get; set; }

        /// <summary>
        /// Passes 0 to the timeout constructor, which in turn passes WaitMode.READY, so new
        /// CommandOptions() produces READY with a timeout of 0.
        /// </summary>
        public CommandOptions()
            : this(0)
        {
        }

        public CommandOptions(int timeout)
            : this(UiPath.Terminal.Enums.WaitMode.READY, timeout)
        {
        }

        public CommandOptions(UiPath.Terminal.Enums.WaitMode waitType, int timeout)
        {
            this.WaitType = waitType;
            this.Timeout = timeout;
        }
    }
}
