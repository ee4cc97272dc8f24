// Stand-in IPC library: one duplex named-pipe connection carrying JSON lines. Either side sends
// requests (the client its service calls, the host its callbacks); each side answers the
// requests it receives in turn, on one queue, while responses complete the waiting calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UiPath.CoreIpc
{
    internal class Connection
    {
        private readonly Stream _pipe;
        private readonly StreamWriter _writer;
        private readonly JsonSerializer _serializer;
        private readonly ILogger _logger;
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken>> _pending = new ConcurrentDictionary<long, TaskCompletionSource<JToken>>();
        private Task _inTurn = Task.CompletedTask;
        private long _lastId;

        public object LocalInstance { get; set; }
        public Type LocalContract { get; set; }
        public Task Completion { get; }

        public Connection(Stream pipe, JsonSerializer serializer, ILogger logger)
        {
            _pipe = pipe;
            _serializer = serializer;
            _logger = logger;
            _writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            Completion = Task.Run(ReadLoop);
        }

        public async Task<T> Call<T>(MethodInfo method, object[] args, TimeSpan timeout)
        {
            long id = Interlocked.Increment(ref _lastId);
            var waiter = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = waiter;
            var parameters = method.GetParameters();
            var payload = new JArray(args.Select((a, i) => IsLocal(parameters[i].ParameterType) || a == null ? JValue.CreateNull() : JToken.FromObject(a, _serializer)));
            Send(new JObject { ["Id"] = id, ["Method"] = method.Name, ["Args"] = payload });
            var done = await Task.WhenAny(waiter.Task, Task.Delay(timeout)).ConfigureAwait(false);
            _pending.TryRemove(id, out _);
            if (done != waiter.Task)
                throw new TimeoutException($"{method.Name} timed out.");
            var result = await waiter.Task.ConfigureAwait(false);
            return result == null || result.Type == JTokenType.Null ? default : result.ToObject<T>(_serializer);
        }

        /// <summary>
        /// Message and CancellationToken arguments never cross the pipe. The client sends null for
        /// them, and the host puts a new Message and CancellationToken.None in their place.
        /// Cancelling a call therefore never reaches the host, unlike UiPath.CoreIpc, which
        /// forwards the cancellation.
        /// </summary>
        private static bool IsLocal(Type type) => type == typeof(Message) || type == typeof(CancellationToken);

        private void Send(JObject message)
        {
            var line = message.ToString(Formatting.None);
            lock (_writer)
                _writer.WriteLine(line);
        }

        private async Task ReadLoop()
        {
            try
            {
                var reader = new StreamReader(_pipe, Encoding.UTF8);
                string line;
                while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    var message = JObject.Parse(line);
                    long id = message.Value<long>("Id");
                    if (message["Method"] == null)
                    {
                        if (_pending.TryGetValue(id, out var waiter))
                        {
                            if (message["Error"] != null) waiter.TrySetException(new RemoteException(message.Value<string>("Error")));
                            else waiter.TrySetResult(message["Result"]);
                        }
                        continue;
                    }
                    _inTurn = _inTurn.ContinueWith(_ => Answer(id, message), TaskScheduler.Default).Unwrap();
                }
            }
            catch (Exception e)
            {
                _logger?.LogTrace(e, "Pipe closed");
            }
            foreach (var waiter in _pending.Values)
                waiter.TrySetException(new IOException("The pipe was closed."));
        }

        private async Task Answer(long id, JObject request)
        {
            var response = new JObject { ["Id"] = id };
            try
            {
                var method = LocalContract.GetMethod(request.Value<string>("Method"));
                var args = method.GetParameters().Select((p, i) =>
                    p.ParameterType == typeof(Message) ? new Message(this) :
                    p.ParameterType == typeof(CancellationToken) ? CancellationToken.None :
                    request["Args"][i].ToObject(p.ParameterType, _serializer)).ToArray();
                var task = (Task)method.Invoke(LocalInstance, args);
                await task.ConfigureAwait(false);
                var result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                response["Result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, _serializer);
            }
            catch (Exception e)
            {
                response["Error"] = (e as TargetInvocationException)?.InnerException?.Message ?? e.Message;
            }
            try
            {
                Send(response);
            }
            catch (Exception e)
            {
                _logger?.LogTrace(e, "Response not sent");
            }
        }
    }

    public class RemoteException : Exception
    {
        public RemoteException(string message) : base(message)
        {
        }
    }
}
