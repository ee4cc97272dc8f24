/*
 * Workflow instance extension that stores the hosting instance proxy when the runtime calls
 * SetInstance. Activity code then uses that proxy to resume bookmarks on the same instance, either
 * waiting for the result or not.
 */
using System.Activities;
using System.Activities.Hosting;
using System.Collections.Generic;

namespace UiPath.Terminal.Activities
{
    internal sealed class BookmarkResumptionHelper : IWorkflowInstanceExtension
    {
        #region Fields

        private WorkflowInstanceProxy instance;

        #endregion Fields

        #region Internal Methods

        /// <summary>
        /// Waits for resumption to finish by passing the async result straight to
        /// EndResumeBookmark. SetInstance must have run first, or instance is still null.
        /// </summary>
        internal void ResumeBookmark(Bookmark bookmark, object value) =>
            instance.EndResumeBookmark(instance.BeginResumeBookmark(bookmark, value, null, null));

        /// <summary>
        /// Starts resumption and returns at once without waiting for it to finish.
        /// </summary>
        internal void BeginResumeBookmark(Bookmark bookmark, object value) =>
            instance.BeginResumeBookmark(bookmark, value, null, null);

        #endregion Internal Methods

        #region Explicit Interface Methods

        /// <summary>
        /// Adds no further extensions.
        /// </summary>
        IEnumerable<object> IWorkflowInstanceExtension.GetAdditionalExtensions() { yield break; }

        void IWorkflowInstanceExtension.SetInstance(WorkflowInstanceProxy instance) => this.instance = instance;

        #endregion Explicit Interface Methods
    }
}
