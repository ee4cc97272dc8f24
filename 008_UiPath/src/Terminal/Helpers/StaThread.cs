using System;
using System.Threading;
using System.Windows.Threading;
using Timeout = System.Threading.Timeout;

namespace UiPath.Terminal.Helpers
{
    /// <summary>
    /// Dedicated STA thread running a WPF dispatcher so that COM and UI work can be marshalled onto
    /// it with Invoke.
    /// </summary>
    public class StaThread
    {
        private Thread WorkingStaThread;
        private const int WAIT_THREAD = 3000;
        private ManualResetEventSlim sync;

        private StaThread(Thread t, ManualResetEventSlim syncObject)
        {
            WorkingStaThread = t;
            sync = syncObject;
        }
            

        public static StaThread Create()
        {
            var syncObject = new ManualResetEventSlim(false);
            var t = new Thread(() =>
            {
                try
                {
                    // Queued before Dispatcher.Run, so the event is set only once the message loop
                    // is actually pumping; Start waits on it.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => syncObject.Set()));
                    Dispatcher.Run();
                }
                catch (Exception e)
                {
                    Log.Instance.Error("StaThread exception: {0}", e);
                }
            });
            // The apartment state must be set before the thread starts, otherwise
            // SetApartmentState throws.
            t.SetApartmentState(ApartmentState.STA);

            return new StaThread(t, syncObject);
        }

        public object Invoke(Delegate method)
        {
            // Blocks until the delegate has run on the STA thread. If the thread has not started,
            // FromThread returns null.
            return Dispatcher.FromThread(WorkingStaThread).Invoke(method);
        }

        public bool Start(int timeout = WAIT_THREAD)
        {
            try
            {
                // A second Start on the same thread throws ThreadStateException, which is logged,
                // and the method continues to wait on the already-set event.
                WorkingStaThread.Start();
            }
            catch (ThreadStateException e) 
            {
                Log.Instance.Warn("StaThread already started: {0}", e.Message);
            }
            
            // Throws if the dispatcher has not begun pumping within the timeout, which defaults to
            // 3000 ms.
            if (!sync.Wait(timeout))
                throw new Exception(Properties.UiPath_Terminal.STAThreadException);

            return true;
        }

        public void Shutdown()
        {
            // After shutdown the thread reference is cleared, so Invoke or Shutdown called again
            // would fail.
            Dispatcher.FromThread(WorkingStaThread).InvokeShutdown();
            WorkingStaThread = null;
        }
    }
}
