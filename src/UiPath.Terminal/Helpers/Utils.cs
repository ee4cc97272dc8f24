/*
 * Timing helpers. Polling loops retry a condition until it holds or a millisecond timeout passes,
 * and RunWithTimeoutAsync overloads run an action on the thread pool and stop waiting after the
 * timeout. Elapsed time comes from DateTime.Now in milliseconds, so a clock change during a wait
 * shortens or lengthens it. Each async overload maps a timeout to its own failure value: false,
 * TerminalResultCode.Timeout, or JSON for a TextWithResultCode carrying Timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Properties;
using UiPath.Terminal.Service;
using Newtonsoft.Json;

namespace UiPath.Terminal.Helpers
{
    public class Utils
  {
      public static void RunUntilConditionOrTimeout(Func<bool> action, int timeout)
    {
          // This is a busy loop with no sleep, so it spins the CPU until the action returns true
          // or the timeout passes.
          long begin = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
          do
              ;
          while (!action.Invoke() && DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - begin < timeout);
      }

      /// <summary>
      /// The condition is checked before time is measured, so it runs at least once even with a
      /// timeout of 0. Without a sleep this loop also spins.
      /// </summary>
      public static bool WaitUntilConditionOrTimeout(Func<bool> action, int timeout)
    {
          long begin = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
          long now;
          do
          {
              if (action.Invoke())
                  return true;
              now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
          }
          while (now - begin < timeout);
          return false;
      }
      
      /// <summary>
      /// Sleeps after each failed check and does not check again once time is up. With timeout 1000
      /// and sleep 300, checks happen near 0, 300, 600 and 900 ms, and the call returns false
      /// around 1200 ms.
      /// </summary>
      public static bool WaitUntilConditionOrTimeout(Func<bool> action, int timeout, int sleep)
      {

          long begin = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

          long now;
          do
          {
              if (action.Invoke()) return true;
              Thread.Sleep(sleep);
              now = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
          } 
          while (now - begin < timeout);

          return false;
      }

      // Run asynchronously and cancel the task after timeout
      public static async Task<bool> RunWithTimeoutAsync(Func<CancellationToken, bool> action, CommandOptions options)
    {
        // A null options gives -1, which makes Task.Delay wait forever, so the call simply awaits
        // the action.
        int timeout = options?.Timeout ?? -1;
        
        using CancellationTokenSource cts = new CancellationTokenSource();
        CancellationToken token = cts.Token;
        var task = Task.Run(() => action.Invoke(token));

        await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false);
        // IsCompleted is also true for a faulted task, and reading its Result then throws an
        // AggregateException to the caller.
        if (task.IsCompleted)
        {
          return task.Result;
        }

        // Cancelling only signals the token. The action keeps running unless it checks the token,
        // and its later result is ignored.
        cts.Cancel();
        Log.Instance.Warn("TerminalConnection.RunWithTimeoutAsync: Action timed out");
        
        return false;
    }

      public static async Task<TerminalResultCode> RunWithTimeoutAsync(Func<CancellationToken, TerminalResultCode> action, CommandOptions options)
    {
        int timeout = options?.Timeout ?? -1;
        
        using CancellationTokenSource cts = new CancellationTokenSource();
        CancellationToken token = cts.Token;
        var task = Task.Run(() => action.Invoke(token));

        await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false);
        if (task.IsCompleted)
        {
          return task.Result;
        }

        cts.Cancel();
        Log.Instance.Warn("TerminalConnection.RunWithTimeoutAsync: Action timed out");
        
        return TerminalResultCode.Timeout;
    }

      public static async Task<string> RunWithTimeoutAsync(Func<CancellationToken, string> action, CommandOptions options)
    {
        int timeout = options?.Timeout ?? -1;
        
        using CancellationTokenSource cts = new CancellationTokenSource();
        CancellationToken token = cts.Token;
        var task = Task.Run(() => action.Invoke(token));

        await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false);
      
        if (task.IsCompleted)
        {
            return task.Result;
        }
        
        cts.Cancel();
        Log.Instance.Warn("TerminalConnection.RunWithTimeoutAsync: Action timed out");
        
        // On timeout this overload returns JSON for an empty text with a Timeout result code, not
        // a bare string.
        var err = new TextWithResultCode { Text = string.Empty, ResultCode = TerminalResultCode.Timeout };
        return JsonConvert.SerializeObject(err);
    }

  }
}
