using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Timeout = System.Threading.Timeout;

namespace UiPath.Terminal.Helpers
{
    /// <summary>
    /// Dedicated STA thread running a work loop so that COM work can be marshalled onto it with
    /// Invoke. (A plain queue rather than the WPF dispatcher, whose cross-thread Invoke Mono lacks.)
    /// </summary>
    public class StaThread
    {
        private Thread WorkingStaThread;
        private const int WAIT_THREAD = 3000;
        private ManualResetEventSlim sync;
        private BlockingCollection<Action> queue;

        private StaThread(Thread t, ManualResetEventSlim syncObject, BlockingCollection<Action> workQueue)
        {
            WorkingStaThread = t;
            sync = syncObject;
            queue = workQueue;
        }
            

        public static StaThread Create()
        {
            var syncObject = new ManualResetEventSlim(false);
            var workQueue = new BlockingCollection<Action>();
            var t = new Thread(() =>
            {
                try
                {
                    // Queued first, so the event is set only once the loop is actually taking
                    // work; Start waits on it.
                    workQueue.Add(() => syncObject.Set());
                    foreach (var work in workQueue.GetConsumingEnumerable())
                        work();
                }
                catch (Exception e)
                {
                    Log.Instance.Error("StaThread exception: {0}", e);
                }
            });
            // The apartment state must be set before the thread starts, otherwise
            // SetApartmentState throws.
            t.SetApartmentState(ApartmentState.STA);

            return new StaThread(t, syncObject, workQueue);
        }

        public object Invoke(Delegate method)
        {
            // Blocks until the delegate has run on the STA thread; its exception is rethrown here.
            object result = null;
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                queue.Add(() => { try { result = method.DynamicInvoke(); } catch (TargetInvocationException e) { error = e.InnerException; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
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
            queue.CompleteAdding();
            WorkingStaThread = null;
        }
    }
}
