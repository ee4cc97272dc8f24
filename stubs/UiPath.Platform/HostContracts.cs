// Plain stand-in for the workflow designer / robot host contracts (and the telemetry client
// contracts) that the project names.
// It answers as when no designer or robot host is present: nothing resolves.
using System;
using System.Collections.Generic;

namespace UiPath.Platform
{
    public class ServiceResolver
    {
        /// <summary>
        /// Set by a workflow host; null when the code runs outside one.
        /// </summary>
        public static ServiceResolver Default { get; }

        public T Resolve<T>() where T : class => null;
    }
}

namespace UiPath.Activities.Contracts
{
    public interface IWorkflowRuntime
    {
    }
}

namespace UiPath.Shared.Contracts.Private
{
    public interface IRobotSettings
    {
        IEnumerable<string> ReferencedAssemblies { get; }
    }

    public interface IPrivateRuntime
    {
        IRobotSettings RobotSettings { get; }
    }

    public class PrivateRuntimeContract
    {
        private readonly object _runtime;
        private string _feature;

        public PrivateRuntimeContract(object runtime) => _runtime = runtime;

        public PrivateRuntimeContract With(string feature)
        {
            _feature = feature;
            return this;
        }

        /// <summary>
        /// Runs the call on the host's private runtime; without a runtime that offers it, default.
        /// </summary>
        public T TryInvoke<T>(Func<PrivateRuntimeContract, T> call)
        {
            try
            {
                return _runtime is IPrivateRuntime ? call(this) : default;
            }
            catch (Exception)
            {
                return default;
            }
        }

        public IPrivateRuntime UnSafe() => (IPrivateRuntime)_runtime;
    }
}

namespace TelemetryClient.Contracts
{
    public class BasicEvent
    {
        public BasicEvent(string name) => Name = name;

        public string Name { get; }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class BasicOperation : BasicEvent
    {
        public BasicOperation(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// A tracked operation, ended by the one or the other call.
    /// </summary>
    public interface IOperation
    {
        void Complete();

        void Fail(Exception exception);
    }
}

namespace UiPath.Activities.Contracts
{
    public class WorkflowDesignerInfo
    {
        public string CurrentTheme { get; set; }
    }

    /// <summary>
    /// Filled by a workflow designer host; without one, Info is null.
    /// </summary>
    public class WorkflowDesignerContractRegistry
    {
        public static WorkflowDesignerContractRegistry Instance { get; } = new WorkflowDesignerContractRegistry();

        public WorkflowDesignerInfo Info { get; set; }
    }
}
