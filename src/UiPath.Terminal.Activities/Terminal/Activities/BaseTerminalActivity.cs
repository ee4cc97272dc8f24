/*
 * Common abstract base for terminal activities that run asynchronously.
 */
using System.Activities;

namespace UiPath.Terminal.Activities
{
    public abstract class BaseTerminalActivity : AsyncCodeActivity
    {
        protected BaseTerminalActivity()
        {
        }
    }
}
