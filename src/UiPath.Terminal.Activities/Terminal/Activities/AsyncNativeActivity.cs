using System;
using System.Activities;
using System.Threading;

namespace UiPath.Terminal.Activities
{
    /// <summary>
    /// A NativeActivity whose work runs asynchronously, as an AsyncCodeActivity's does, while it can
    /// still schedule children: the workflow waits on a bookmark that the work's callback resumes
    /// through the BookmarkResumptionHelper, and EndExecute then runs on the workflow thread.
    /// </summary>
    public abstract class AsyncNativeActivity : NativeActivity
    {
        /// <summary>
        /// The source that cancels the running work; BeginExecute stores it.
        /// </summary>
        protected Variable<CancellationTokenSource> CancellationToken { get; } = new Variable<CancellationTokenSource>();

        protected override bool CanInduceIdle => true;

        protected abstract IAsyncResult BeginExecute(NativeActivityContext context, AsyncCallback callback, object state);

        protected abstract void EndExecute(NativeActivityContext context, IAsyncResult result);

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            metadata.AddImplementationVariable(CancellationToken);
            metadata.AddDefaultExtensionProvider(() => new BookmarkResumptionHelper());
        }

        protected override void Execute(NativeActivityContext context)
        {
            var bookmark = context.CreateBookmark(OnWorkCompleted);
            var resumption = context.GetExtension<BookmarkResumptionHelper>();
            BeginExecute(context, result => resumption.BeginResumeBookmark(bookmark, result), null);
        }

        protected override void Cancel(NativeActivityContext context)
        {
            CancellationToken.Get(context)?.Cancel();
            context.RemoveAllBookmarks();
            context.MarkCanceled();
            base.Cancel(context);
        }

        private void OnWorkCompleted(NativeActivityContext context, Bookmark bookmark, object value)
        {
            EndExecute(context, (IAsyncResult)value);
        }
    }
}
