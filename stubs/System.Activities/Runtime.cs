// Plain stand-in for the workflow engine (System.Activities): the running instances, the
// scheduler and WorkflowInvoker. One workflow thread runs every step in turn; asynchronous work
// and bookmark resumptions come back to it through its queue.
using System.Activities.Hosting;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace System.Activities
{
    public sealed class ActivityInstance
    {
        private readonly Dictionary<LocationReference, Location> _scope;
        private readonly Dictionary<Variable, Location> _implementationVariables = new Dictionary<Variable, Location>();
        private readonly Dictionary<Argument, Location> _arguments = new Dictionary<Argument, Location>();

        internal ActivityInstance(Runtime runtime, Activity activity, ActivityInstance parent, Dictionary<LocationReference, Location> scope)
        {
            Runtime = runtime;
            Activity = activity;
            Parent = parent;
            _scope = scope;
            Id = (++runtime.LastId).ToString();
        }

        public Activity Activity { get; }
        public string Id { get; }
        public ActivityInstanceState State { get; private set; }

        internal Runtime Runtime { get; }
        internal ActivityInstance Parent { get; }
        internal List<ActivityInstance> Children { get; } = new List<ActivityInstance>();
        internal List<Bookmark> Bookmarks { get; } = new List<Bookmark>();
        internal CompletionCallback OnCompleted { get; set; }
        internal FaultCallback OnFaulted { get; set; }
        internal object UserState { get; set; }
        internal bool IsCancellationRequested { get; private set; }
        internal bool MarkedCanceled { get; set; }
        internal int PendingWork { get; set; }
        internal bool IsClosed => State != ActivityInstanceState.Executing;

        internal Location FindLocation(LocationReference reference) =>
            reference is Variable variable && _implementationVariables.TryGetValue(variable, out var own) ? own
            : _scope.TryGetValue(reference, out var location) ? location
            : throw new InvalidOperationException($"'{reference.Name}' is not visible to {Activity.DisplayName}.");

        internal IEnumerable<KeyValuePair<LocationReference, Location>> VisibleLocations() => _scope.Where(l => l.Key.Name != null);

        internal Location ArgumentLocation(Argument argument, ActivityContext context)
        {
            if (!_arguments.TryGetValue(argument, out var location))
                _arguments[argument] = location = argument.CreateLocation(context);
            return location;
        }

        internal void Start()
        {
            var metadata = Runtime.MetadataOf(Activity);
            foreach (var variable in metadata.Variables)
                _scope[variable] = variable.CreateLocation(new ActivityContext(this));
            foreach (var variable in metadata.ImplementationVariables)
                _implementationVariables[variable] = variable.CreateLocation(new ActivityContext(this));
            Run(() =>
            {
                foreach (var argument in metadata.Arguments)
                    ArgumentLocation(argument, new ActivityContext(this));
                Activity.Run(this);
            });
        }

        internal ActivityInstance Schedule(Activity activity, CompletionCallback onCompleted, FaultCallback onFaulted, DelegateArgument argument, Location value)
        {
            var scope = new Dictionary<LocationReference, Location>(_scope);
            if (argument != null)
                scope[argument] = value;
            var child = new ActivityInstance(Runtime, activity, this, scope) { OnCompleted = onCompleted, OnFaulted = onFaulted };
            Children.Add(child);
            Runtime.Post(child.Start);
            return child;
        }

        /// <summary>
        /// Runs a step of this instance; an exception faults it.
        /// </summary>
        internal void Run(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                Runtime.Fault(this, e);
            }
        }

        internal void CancelChildren()
        {
            foreach (var child in Children.ToList())
                child.RequestCancel();
        }

        internal void RequestCancel()
        {
            if (IsClosed || IsCancellationRequested) return;
            IsCancellationRequested = true;
            Run(() => Activity.OnCancel(this));
        }

        /// <summary>
        /// Closes the instance once nothing of it runs any more, and tells its parent.
        /// </summary>
        internal void TryComplete()
        {
            if (IsClosed || Children.Count > 0 || Bookmarks.Count > 0 || PendingWork > 0) return;
            State = MarkedCanceled ? ActivityInstanceState.Canceled : ActivityInstanceState.Closed;
            if (Parent == null)
            {
                Runtime.Finish(null);
                return;
            }
            Parent.Children.Remove(this);
            Runtime.Post(() =>
            {
                if (Parent.IsClosed) return;
                if (OnCompleted != null)
                    Parent.Run(() => OnCompleted(new NativeActivityContext(Parent), this));
                Parent.TryComplete();
            });
        }

        internal void Abandon(ActivityInstanceState state)
        {
            if (IsClosed) return;
            State = state;
            Bookmarks.Clear();
            foreach (var child in Children.ToList())
                child.Abandon(ActivityInstanceState.Canceled);
            Children.Clear();
        }
    }

    internal class Runtime
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Dictionary<Activity, Metadata> _metadata = new Dictionary<Activity, Metadata>();
        private Exception _error;
        private bool _done;

        public int LastId;
        public List<object> Extensions { get; } = new List<object>();

        public Metadata MetadataOf(Activity activity) => _metadata[activity];

        public void Post(Action work) => _queue.Add(work);

        /// <summary>
        /// Caches each activity's metadata; validation errors stop the run before it starts.
        /// </summary>
        public void Prepare(Activity root)
        {
            var pending = new Stack<Activity>(new[] { root });
            while (pending.Count > 0)
            {
                var activity = pending.Pop();
                if (_metadata.ContainsKey(activity)) continue;
                var metadata = _metadata[activity] = new Metadata();
                activity.OnCacheMetadata(metadata);
                foreach (var child in metadata.Children.Concat(metadata.Delegates.Select(d => d.Handler)).Where(c => c != null))
                    pending.Push(child);
            }
            var errors = _metadata.Values.SelectMany(m => m.Errors).ToList();
            if (errors.Count > 0)
                throw new InvalidWorkflowException(string.Join(Environment.NewLine, errors));

            foreach (var provider in _metadata.Values.SelectMany(m => m.ExtensionProviders))
            {
                var extension = provider();
                if (!Extensions.Any(e => e.GetType() == extension.GetType()))
                    Extensions.Add(extension);
            }
            foreach (var extension in Extensions.OfType<IWorkflowInstanceExtension>().ToList())
            {
                Extensions.AddRange(extension.GetAdditionalExtensions() ?? Enumerable.Empty<object>());
                extension.SetInstance(new WorkflowInstanceProxy(this));
            }
        }

        public void Execute(Activity root, TimeSpan timeout)
        {
            var instance = new ActivityInstance(this, root, null, new Dictionary<LocationReference, Location>());
            Post(instance.Start);
            var deadline = DateTime.UtcNow + timeout;
            while (!_done)
            {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !_queue.TryTake(out var work, left))
                    throw new TimeoutException($"The workflow did not complete within {timeout}.");
                work();
            }
            if (_error != null)
                throw _error;
        }

        public void Finish(Exception error)
        {
            _error = error;
            _done = true;
        }

        /// <summary>
        /// Sends the fault up to the nearest parent that scheduled the faulting branch with a
        /// fault callback; a handled fault cancels that branch, an unhandled one ends the run.
        /// </summary>
        public void Fault(ActivityInstance faulted, Exception exception)
        {
            if (faulted.IsClosed) return;
            faulted.Abandon(ActivityInstanceState.Faulted);
            faulted.Parent?.Children.Remove(faulted);
            for (ActivityInstance child = faulted, parent = faulted.Parent; parent != null; child = parent, parent = parent.Parent)
            {
                if (child.OnFaulted == null || parent.IsClosed) continue;
                var context = new NativeActivityFaultContext(parent);
                try
                {
                    child.OnFaulted(context, exception, faulted);
                }
                catch (Exception e)
                {
                    Fault(parent, e);
                    return;
                }
                if (!context.Handled) continue;
                if (child != faulted)
                    child.RequestCancel();
                else if (child.OnCompleted != null)
                    parent.Run(() => child.OnCompleted(new NativeActivityContext(parent), child));
                parent.TryComplete();
                return;
            }
            Finish(exception);
        }
    }

    public sealed class WorkflowInvoker
    {
        private readonly Activity _workflow;

        public WorkflowInvoker(Activity workflow) => _workflow = workflow;

        public WorkflowInstanceExtensionManager Extensions { get; } = new WorkflowInstanceExtensionManager();

        public IDictionary<string, object> Invoke() => Invoke(TimeSpan.MaxValue);

        public IDictionary<string, object> Invoke(TimeSpan timeout)
        {
            var runtime = new Runtime();
            runtime.Extensions.AddRange(Extensions.Singletons);
            runtime.Prepare(_workflow);
            runtime.Execute(_workflow, timeout == TimeSpan.MaxValue ? TimeSpan.FromDays(1) : timeout);
            // This stub always returns an empty dictionary, whereas the real
            // WorkflowInvoker.Invoke returns the root activity's out and in/out argument values
            // keyed by argument name.
            return new Dictionary<string, object>();
        }

        public static IDictionary<string, object> Invoke(Activity workflow) => new WorkflowInvoker(workflow).Invoke();
    }
}

namespace System.Activities.Hosting
{
    public interface IWorkflowInstanceExtension
    {
        IEnumerable<object> GetAdditionalExtensions();

        void SetInstance(WorkflowInstanceProxy instance);
    }

    public enum BookmarkResumptionResult { Success, NotFound, NotReady }

    public sealed class WorkflowInstanceProxy
    {
        private readonly Runtime _runtime;

        internal WorkflowInstanceProxy(Runtime runtime) => _runtime = runtime;

        /// <summary>
        /// Resumes the bookmark on the workflow thread; the result says whether it was still there.
        /// </summary>
        public IAsyncResult BeginResumeBookmark(Bookmark bookmark, object value, AsyncCallback callback, object state)
        {
            var resumed = new TaskCompletionSource<BookmarkResumptionResult>(state);
            _runtime.Post(() =>
            {
                var owner = bookmark.Owner;
                if (owner == null || owner.IsClosed || !owner.Bookmarks.Remove(bookmark))
                {
                    resumed.SetResult(BookmarkResumptionResult.NotFound);
                    return;
                }
                resumed.SetResult(BookmarkResumptionResult.Success);
                owner.Run(() => bookmark.Callback(new NativeActivityContext(owner), bookmark, value));
                owner.TryComplete();
            });
            if (callback != null)
                resumed.Task.ContinueWith(t => callback(t));
            return resumed.Task;
        }

        public BookmarkResumptionResult EndResumeBookmark(IAsyncResult result) => ((Task<BookmarkResumptionResult>)result).Result;
    }

    public class WorkflowInstanceExtensionManager
    {
        internal List<object> Singletons { get; } = new List<object>();

        public virtual void Add(object singletonExtension) => Singletons.Add(singletonExtension);
    }
}

namespace System.Activities.Statements
{
    using System.Collections.ObjectModel;
    using System.IO;

    public sealed class Sequence : NativeActivity
    {
        public Collection<Activity> Activities { get; } = new Collection<Activity>();

        public Collection<Variable> Variables { get; } = new Collection<Variable>();

        protected override void Execute(NativeActivityContext context) => Next(context, 0);

        private void Next(NativeActivityContext context, int index)
        {
            if (index < Activities.Count && !context.IsCancellationRequested)
                context.ScheduleActivity(Activities[index], (c, completed) => Next(c, index + 1));
            else if (context.IsCancellationRequested)
                context.MarkCanceled();
        }
    }

    public sealed class WriteLine : CodeActivity
    {
        public InArgument<string> Text { get; set; }

        public InArgument<TextWriter> TextWriter { get; set; }

        protected override void Execute(CodeActivityContext context) =>
            (TextWriter.Get(context) ?? context.GetExtension<TextWriter>() ?? Console.Out).WriteLine(Text.Get(context));
    }
}
