using System.IO;

using UiPath.Shared.Contracts;
using Runtimes = UiPath.Robot.Activities.Api;

namespace UiPath.Shared.Activities.Triggers
{
    /// <summary>
    /// Contains information about the current job runtime
    /// </summary>
    public class JobInformation
    {    
        /// <summary>
        /// The name of the current workflow.
        /// </summary>
        public string WorkflowName { get; set; }

        /// <summary>
        /// The name of the current process.
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// The version of the current process.
        /// </summary>
        public string ProcessVersion { get; set; }

        /// <summary>
        /// The name of the robot that is running the current process.
        /// </summary>
        public string RobotName { get; set; }

        /// <summary>
        /// the Picture in Picture mode in which the current process runs
        /// </summary>
        public PictureInPictureMode PictureInPictureMode { get; set; }

        /// <summary>
        /// Returns null when the first invoke yields no job information.
        /// </summary>
        internal static JobInformation CreateFrom(RuntimeContract contract)
        {
            Runtimes.IRunningJobInformation runtimeInfo = null;
            // runtimeInfo is captured outside the lambda so the later calls below can read it.
            var info = contract.TryInvoke(c =>
            {
                runtimeInfo = c.UnSafe()?.RunningJobInformation;
                return runtimeInfo == null ? null : new JobInformation
                {
                    ProcessName = runtimeInfo.ProcessName,
                    ProcessVersion = runtimeInfo.ProcessVersion,
                    WorkflowName = Path.GetFileNameWithoutExtension(runtimeInfo.WorkflowFilePath)
                };
            });
            if (info == null || runtimeInfo == null) return null;

            // Each optional field is read in its own call through a named contract; if that call
            // does not run, the field keeps its default.
            contract.With("RunningJobInformationV3").TryInvoke(c => { info.RobotName = runtimeInfo.RobotName; });

            contract.With("RunningJobInformationV6").TryInvoke(c => { info.PictureInPictureMode = runtimeInfo.PictureInPictureMode.ToLocalPictureInPictureMode(); });

            return info;
        }
    }
}
