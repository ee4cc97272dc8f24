/*
 * Blocking pause helper that activities call after a terminal operation.
 */
using System.Activities;

namespace UiPath.Terminal.Activities
{
    internal class Utils
    {
        #region Fields

        /// <summary>
        /// Used when no delay is supplied; it matches Delays.Default but is a separate field.
        /// </summary>
        private static readonly int _defaultDelayMS = 300;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Blocks the calling thread; a null delay falls back to 300 milliseconds.
        /// </summary>
        public static void Sleep(int? delayMS) =>
            System.Threading.Thread.Sleep(delayMS ?? _defaultDelayMS);

        #endregion Public Methods
    }
}
