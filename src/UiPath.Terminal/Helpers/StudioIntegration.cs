/*
 * Collects candidate assembly directories from two places: the Studio contract's referenced
 * assemblies, when the runtime contract can be reached, and every loaded assembly that has a file
 * location. GetPrivateContract wraps the resolved runtime service and falls back to a contract
 * over null when resolving throws. The list is then deduplicated and reordered so that directories
 * containing "Studio" come last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using UiPath.Platform;
using UiPath.Shared.Contracts.Private;

namespace UiPath.Terminal.Helpers
{
    public static class StudioIntegration
    {
        public static List<string> GetNugetFolders()
        {
            var paths = new List<string>();

            var studioNugetPaths =
                GetPrivateContract()
                    .With("LazyAssemblyLoad")
                    .TryInvoke(c => c.UnSafe().RobotSettings.ReferencedAssemblies)
                    ?.Select(Path.GetDirectoryName)
                    .ToList();

            // The contract call can yield null, in which case only the loaded-assembly directories
            // are used.
            if (studioNugetPaths != null)
            {
                paths.AddRange(studioNugetPaths);
                Trace.TraceInformation("Loaded {0} assemblies via Studio Contract ReferencedAssemblies", studioNugetPaths.Count);
            }

            var locationPaths = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => new Uri(a.Location).LocalPath).Select(Path.GetDirectoryName);

            paths.AddRange(locationPaths);

            #region Order paths

            // Duplicates are dropped and paths sorted in descending order. Any path containing
            // "Studio" is then moved to the end, keeping that order. For example, a, b, Studio/x
            // sort to Studio/x, b, a and end as b, a, Studio/x.
            paths = paths
                .Distinct()
                .OrderByDescending(p => p)
                .ToList();

            var studioPaths = paths
                .Where(p => p.Contains("Studio"))
                .ToList();

            studioPaths.ForEach(p => paths.Remove(p));
            paths.AddRange(studioPaths);

            #endregion

            return paths;
        }

        internal static PrivateRuntimeContract GetPrivateContract()
        {
            try
            {
                return new PrivateRuntimeContract(GetApiInstance());
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                return new PrivateRuntimeContract(null);
            }
        }
        
        /// <summary>
        /// Keeping this method out of line means the runtime contract type is resolved only when it
        /// runs, inside the try in GetPrivateContract.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object GetApiInstance() => ServiceResolver.Default?.Resolve<UiPath.Activities.Contracts.IWorkflowRuntime>();
    }
}
