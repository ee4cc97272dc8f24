// Plain stand-in for the workflow engine (System.Activities): the activity kinds, their contexts
// and metadata. Each member has the declaring type and signature of the real API.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Activities.Hosting;

namespace System.Activities
{
    public abstract class Activity
    {
        private string _displayName;

        protected Activity()
        {
        }

        public string DisplayName { get => _displayName ?? GetType().Name; set => _displayName = value; }

        /// <summary>
        /// Gives only the display name; the real Activity.ToString puts the activity's Id and a
        /// colon before it.
        /// </summary>
        public override string ToString() => DisplayName;

        internal virtual void OnCacheMetadata(Metadata metadata) => metadata.Reflect(this);

        internal abstract void Run(ActivityInstance instance);

        internal virtual void OnCancel(ActivityInstance instance) => instance.CancelChildren();
    }

    public abstract class ActivityWithResult : Activity
    {
        internal ActivityWithResult()
        {
        }
    }

    public abstract class Activity<TResult> : ActivityWithResult
    {
        internal Activity()
        {
        }

        public OutArgument<TResult> Result { get; set; }

        internal abstract TResult Evaluate(ActivityContext context);
    }

    public abstract class CodeActivity : Activity
    {
        protected CodeActivity()
        {
        }

        protected abstract void Execute(CodeActivityContext context);

        internal override void Run(ActivityInstance instance)
        {
            Execute(new CodeActivityContext(instance));
            instance.TryComplete();
        }
    }

    public abstract class CodeActivity<TResult> : Activity<TResult>
    {
        protected CodeActivity()
        {
        }

        protected abstract TResult Execute(CodeActivityContext context);

        internal override TResult Evaluate(ActivityContext context) => Execute(new CodeActivityContext(context.Instance));

        internal override void Run(ActivityInstance instance)
        {
            var context = new CodeActivityContext(instance);
            TResult result = Execute(context);
            Result?.Set(context, result);
            instance.TryComplete();
        }
    }

    public abstract class NativeActivity : Activity
    {
        protected NativeActivity()
        {
        }

        protected virtual bool CanInduceIdle => false;

        protected abstract void Execute(NativeActivityContext context);

        protected virtual void Cancel(NativeActivityContext context) => context.CancelChildren();

        protected virtual void CacheMetadata(NativeActivityMetadata metadata) => metadata.Inner.Reflect(this);

        internal override void OnCacheMetadata(Metadata metadata) => CacheMetadata(new NativeActivityMetadata(metadata));

        internal override void Run(ActivityInstance instance)
        {
            Execute(new NativeActivityContext(instance));
            instance.TryComplete();
        }

        internal override void OnCancel(ActivityInstance instance)
        {
            Cancel(new NativeActivityContext(instance));
            instance.TryComplete();
        }
    }

    public abstract class AsyncCodeActivity : Activity
    {
        protected AsyncCodeActivity()
        {
        }

        protected abstract IAsyncResult BeginExecute(AsyncCodeActivityContext context, AsyncCallback callback, object state);

        protected abstract void EndExecute(AsyncCodeActivityContext context, IAsyncResult result);

        protected virtual void Cancel(AsyncCodeActivityContext context)
        {
        }

        /// <summary>
        /// The work runs elsewhere; its callback brings EndExecute back onto the workflow thread.
        /// </summary>
        internal override void Run(ActivityInstance instance)
        {
            var context = new AsyncCodeActivityContext(instance);
            instance.PendingWork++;
            BeginExecute(context, result => instance.Runtime.Post(() =>
            {
                instance.PendingWork--;
                if (instance.IsClosed) return;
                instance.Run(() => EndExecute(context, result));
                instance.TryComplete();
            }), null);
        }

        internal override void OnCancel(ActivityInstance instance) => Cancel(new AsyncCodeActivityContext(instance));
    }

    public abstract class ActivityDelegate
    {
        public string DisplayName { get; set; }

        public Activity Handler { get; set; }

        internal abstract DelegateArgument InArgument { get; }
    }

    public sealed class ActivityAction<T> : ActivityDelegate
    {
        public DelegateInArgument<T> Argument { get; set; }

        internal override DelegateArgument InArgument => Argument;
    }

    public class ActivityContext
    {
        internal ActivityContext(ActivityInstance instance) => Instance = instance;

        internal ActivityInstance Instance { get; }

        public WorkflowDataContext DataContext => new WorkflowDataContext(this);

        public T GetExtension<T>() where T : class => Instance.Runtime.Extensions.OfType<T>().FirstOrDefault();
    }

    public sealed class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext(ActivityInstance instance) : base(instance)
        {
        }
    }

    public sealed class AsyncCodeActivityContext : ActivityContext
    {
        internal AsyncCodeActivityContext(ActivityInstance instance) : base(instance)
        {
        }

        public object UserState { get => Instance.UserState; set => Instance.UserState = value; }

        public bool IsCancellationRequested => Instance.IsCancellationRequested;

        public void MarkCanceled() => Instance.MarkedCanceled = true;
    }

    public class NativeActivityContext : ActivityContext
    {
        internal NativeActivityContext(ActivityInstance instance) : base(instance)
        {
        }

        public bool IsCancellationRequested => Instance.IsCancellationRequested;

        public void MarkCanceled() => Instance.MarkedCanceled = true;

        public void CancelChildren() => Instance.CancelChildren();

        public void RemoveAllBookmarks() => Instance.Bookmarks.Clear();

        public Bookmark CreateBookmark(BookmarkCallback callback)
        {
            var bookmark = new Bookmark(null) { Owner = Instance, Callback = callback };
            Instance.Bookmarks.Add(bookmark);
            return bookmark;
        }

        public ActivityInstance ScheduleActivity(Activity activity, CompletionCallback onCompleted = null, FaultCallback onFaulted = null) =>
            Instance.Schedule(activity, onCompleted, onFaulted, null, null);

        public ActivityInstance ScheduleAction<T>(ActivityAction<T> activityAction, T argument, CompletionCallback onCompleted = null, FaultCallback onFaulted = null) =>
            Instance.Schedule(activityAction.Handler, onCompleted, onFaulted, activityAction.Argument, new Location<T> { Value = argument });
    }

    public sealed class NativeActivityFaultContext : NativeActivityContext
    {
        internal NativeActivityFaultContext(ActivityInstance instance) : base(instance)
        {
        }

        internal bool Handled { get; private set; }

        public void HandleFault() => Handled = true;
    }

    public delegate void CompletionCallback(NativeActivityContext context, ActivityInstance completedInstance);

    public delegate void FaultCallback(NativeActivityFaultContext faultContext, Exception propagatedException, ActivityInstance propagatedFrom);

    public delegate void BookmarkCallback(NativeActivityContext context, Bookmark bookmark, object value);

    public class Bookmark
    {
        /// <summary>
        /// This stub accepts a null or empty name, which CreateBookmark here passes; the real
        /// public Bookmark constructor throws ArgumentException for a null or empty name.
        /// </summary>
        public Bookmark(string name) => Name = name;

        public string Name { get; }

        internal ActivityInstance Owner { get; set; }

        internal BookmarkCallback Callback { get; set; }
    }

    public enum ActivityInstanceState { Executing, Closed, Canceled, Faulted }

    /// <summary>
    /// What CacheMetadata finds or is told: arguments, children, delegates, variables, extension
    /// providers and validation errors.
    /// </summary>
    internal class Metadata
    {
        public readonly List<Argument> Arguments = new List<Argument>();
        public readonly List<Activity> Children = new List<Activity>();
        public readonly List<ActivityDelegate> Delegates = new List<ActivityDelegate>();
        public readonly List<Variable> Variables = new List<Variable>();
        public readonly List<Variable> ImplementationVariables = new List<Variable>();
        public readonly List<Func<object>> ExtensionProviders = new List<Func<object>>();
        public readonly List<string> Errors = new List<string>();

        /// <summary>
        /// The public properties of the activity: an argument left null is given an empty one, so
        /// that it reads as its type's default; a required one left without a value is an error.
        /// </summary>
        public void Reflect(Activity activity)
        {
            foreach (var property in activity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                var type = property.PropertyType;
                if (typeof(Argument).IsAssignableFrom(type) && type.IsGenericType && property.CanWrite)
                {
                    var argument = (Argument)property.GetValue(activity);
                    if (argument == null)
                    {
                        argument = (Argument)Activator.CreateInstance(type);
                        property.SetValue(activity, argument);
                    }
                    Arguments.Add(argument);
                    if (argument.Expression == null && property.IsDefined(typeof(RequiredArgumentAttribute), true))
                        Errors.Add($"Value for a required activity argument '{property.Name}' was not supplied.");
                }
                else if (typeof(Activity).IsAssignableFrom(type) && property.GetValue(activity) is Activity child)
                    Children.Add(child);
                else if (typeof(ActivityDelegate).IsAssignableFrom(type) && property.GetValue(activity) is ActivityDelegate action)
                    Delegates.Add(action);
                else if (typeof(IEnumerable<Activity>).IsAssignableFrom(type) && property.GetValue(activity) is IEnumerable<Activity> children)
                    Children.AddRange(children.Where(c => c != null));
                else if (typeof(IEnumerable<Variable>).IsAssignableFrom(type) && property.GetValue(activity) is IEnumerable<Variable> variables)
                    Variables.AddRange(variables);
            }
        }
    }

    public struct NativeActivityMetadata
    {
        internal NativeActivityMetadata(Metadata inner) => Inner = inner;

        internal Metadata Inner { get; }

        public void AddValidationError(string validationErrorMessage) => Inner.Errors.Add(validationErrorMessage);

        public void AddImplementationVariable(Variable variable) => Inner.ImplementationVariables.Add(variable);

        public void AddDefaultExtensionProvider<T>(Func<T> extensionProvider) where T : class => Inner.ExtensionProviders.Add(extensionProvider);
    }

    public class InvalidWorkflowException : Exception
    {
        public InvalidWorkflowException(string message) : base(message)
        {
        }
    }

    public class WorkflowDataContext : System.ComponentModel.CustomTypeDescriptor
    {
        private readonly ActivityContext _context;

        internal WorkflowDataContext(ActivityContext context) => _context = context;

        /// <summary>
        /// The variables and delegate arguments visible to the activity, by name.
        /// </summary>
        public override System.ComponentModel.PropertyDescriptorCollection GetProperties() =>
            new System.ComponentModel.PropertyDescriptorCollection(_context.Instance.VisibleLocations()
                .Select(l => (System.ComponentModel.PropertyDescriptor)new LocationDescriptor(l.Key.Name, l.Value)).ToArray());

        private class LocationDescriptor : System.ComponentModel.PropertyDescriptor
        {
            private readonly Location _location;

            public LocationDescriptor(string name, Location location) : base(name, null) => _location = location;

            public override Type ComponentType => typeof(WorkflowDataContext);
            public override bool IsReadOnly => false;
            public override Type PropertyType => _location.LocationType;
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => _location.Value;
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) => _location.Value = value;
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
