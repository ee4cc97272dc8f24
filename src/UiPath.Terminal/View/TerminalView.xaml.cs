using System;
using System.Linq;

using Turbosoft;

using UiPath.Terminal;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.View
{
    /// <summary>
    /// Interaction logic for TerminalView.xaml
    /// </summary>
    public partial class TerminalView
    {
        private ITerminalEvents _notificationSource;
        /// <summary>
        /// Mirrors a live terminal session read-only. Holds the session's event source from
        /// construction until Release, which unsubscribes all four handlers and then closes the
        /// window.
        /// </summary>
        public TerminalView(ITerminalEvents notificationSource, string title)
        {
            _notificationSource = notificationSource;
            // Subscribe to notifications from the run-time of the activity 
            _notificationSource.CursorChanged += _notificationSource_CursorChanged;
            _notificationSource.TerminalErrorRaised += _notificationSource_ErrorRaised;
            _notificationSource.FieldChanged += _notificationSource_FieldChanged;
            _notificationSource.ScreenChanged += _notificationSource_ScreenChanged;
            // The handlers are attached before InitializeComponent, so an event raised meanwhile
            // queues a dispatcher callback that runs only after the named controls exist.
            InitializeComponent();
            Title = title;
            // The mirror stays read-only, so the user cannot select text in it.
            terminalMirror.EnableSelection = false;
        }

        /// <summary>
        /// Each screen update is queued with BeginInvoke, not run synchronously, so the session's
        /// thread never waits on the UI thread.
        /// </summary>
        private void _notificationSource_ScreenChanged(object sender, UiPath.Terminal.Events.ScreenChangedEventArgs e)
        {
            // The sender is usually the the thread and not the UI thread. We need to 
            // dispatch it with using the current components dispatcher to sync back to
            // the UI thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Just update the Terminal Mirror's viewport
                terminalMirror.Refresh(e.Screen);
            }));
        }

        private void _notificationSource_FieldChanged(object sender, UiPath.Terminal.Events.FieldChangedEventArgs e)
        {
            // The sender is usually the the thread and not the UI thread. We need to 
            // dispatch it with using the current components dispatcher to sync back to
            // the UI thread 
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Update only the single terminal field on Terminal Mirror
                // We need not to update the whole screen as it has been sent to us 
                // as an event to help us determine the start and end until where we need
                // to update
                terminalMirror.UpdateField(e.Field);
                // Update the position of the cursor
                terminalMirror.UpdateCursor(e.Cursor);
            }));
        }

        /// <summary>
        /// Subscribed and released together with the other handlers, so the add and remove lists
        /// stay in step.
        /// </summary>
        private void _notificationSource_ErrorRaised(object sender, UiPath.Terminal.Events.TerminalErrorEventArgs e)
        {
        }

        private void _notificationSource_CursorChanged(object sender, UiPath.Terminal.Events.CursorChangedEventArgs e)
        {
            // The sender is usually the the thread and not the UI thread. We need to 
            // dispatch it with using the current components dispatcher to sync back to
            // the UI thread 
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Update the initial locaiton of the cursor and refresh....
                statusBarPosition.Text = String.Format(Properties.UiPath_Terminal.WizardCursorPositionFormated, e.Cursor.Row, e.Cursor.Column);
                // This updates both the status bar text and the mirror's cursor, so the two always
                // show the same position.
                terminalMirror.UpdateCursor(e.Cursor);
            }));

        }

        public void Release()
        {
            // Let's unregister from the notifications so that we won't have memory leak afterwards 
            _notificationSource.CursorChanged -= _notificationSource_CursorChanged;
            _notificationSource.TerminalErrorRaised -= _notificationSource_ErrorRaised;
            _notificationSource.FieldChanged -= _notificationSource_FieldChanged;
            _notificationSource.ScreenChanged -= _notificationSource_ScreenChanged;
            // Clearing the field makes any later use of the source after Release throw rather than
            // reattach silently.
            _notificationSource = null;
            this.Close();
        }
    }
}
