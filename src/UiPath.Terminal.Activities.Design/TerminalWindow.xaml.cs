/*
 * Mirrors a live terminal session in a WPF window and records the user's actions on it as terminal
 * activities. Events from the TerminalConnection are queued onto the window's Dispatcher, where
 * they redraw the terminalMirror control and update the status bar. Each command pairs a
 * CanExecute predicate, based on Connected, the selected field or the recorded list, with an
 * Execute handler. The handler usually asks for input in a modal dialog on the UI thread, then
 * calls the connection on a thread-pool task, and only on success appends the activity through
 * RecordActivity. The wait commands record an activity without calling the connection, and closing
 * the window shuts the connection down in the background.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Data;
using UiPath.Terminal.Events;
using UiPath.Terminal;
using UiPath.Terminal.View;
using System.Windows.Threading;
using UiPath.Terminal.Activities.Design.Dialogs;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design
{
    /// <summary>
    /// Interaction logic for TerminalWindow.xaml
    /// </summary>
    public partial class TerminalWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for the recorded activities. It is only added to inside a Dispatcher
        /// callback in RecordActivity, so changes and the CollectionChanged handler hooked in the
        /// constructor run on the UI thread.
        /// </summary>
        private ObservableCollection<BaseTerminalActivity> _recordedActivities = new ObservableCollection<BaseTerminalActivity>();
        /// <summary>
        /// Read-only property returning the same instance every time, so the CollectionChanged
        /// subscription made in the constructor stays attached for the window's lifetime.
        /// </summary>
        public ObservableCollection<BaseTerminalActivity> RecordedActivities
        {
            get
            {
                return _recordedActivities;
            }
        }

        /// <summary>
        /// Session this window drives. Its four events are subscribed in the constructor, and
        /// Window_Closing calls Shutdown on it.
        /// </summary>
        private TerminalConnection _connection;
        /// <summary>
        /// Decides whether Window_Loaded starts the connection by itself; when false, nothing in
        /// this class calls Connect.
        /// </summary>
        private bool _autoConnect;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read on demand from the mirror control with no change notification;
        /// GetScreenArea_Execute and the right-click check query it at the moment they need it.
        /// </summary>
        public bool HasSelection
        {
            get
            {
                return terminalMirror.HasSelection;
            }
        }

        public CursorPosition SelectionStart
        {
            get
            {
                return terminalMirror.SelectionStart;
            }
        }

        public CursorPosition SelectionEnd
        {
            get
            {
                return terminalMirror.SelectionEnd;
            }
        }

        /// <summary>
        /// Field last reported by a mouse-down on the mirror; it may be null, which the
        /// context-menu check and the field-based CanExecute predicates test for.
        /// </summary>
        private TerminalField selectedTerminalField;

        public TerminalField SelectedTerminalField
        {
            get
            {
                return selectedTerminalField;
            }
            // Invalidating requery makes WPF re-run the CanExecute handlers at once, because
            // several of them depend on this field and on whether it is editable.
            private set
            {
                selectedTerminalField = value;
                CommandManager.InvalidateRequerySuggested();
                OnNotifyPropertyChanged("SelectedTerminalField");
            }
        }

        /// <summary>
        /// Starts true, so actions are recorded from the first command. RecordActivity reads it
        /// when called, which happens after the connection call returns on a worker thread.
        /// </summary>
        private bool _recording = true;
        public bool Recording
        {
            get
            {
                return _recording;
            }
            private set
            {
                _recording = value;
                OnNotifyPropertyChanged("Recording");
            }
        }

        private ConnectionStatus _connectionStatus = ConnectionStatus.Disconnected;
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            // Raises "Connected" rather than the property's own name because bindings use the
            // derived Connected property. Requery is invalidated since nearly every CanExecute
            // predicate tests Connected.
            set
            {
                _connectionStatus = value;
                CommandManager.InvalidateRequerySuggested();
                OnNotifyPropertyChanged("Connected");
            }
        }

        /// <summary>
        /// Value wrapped in CommandOptions for the initial Connect call only; the other commands
        /// take their options from the activity they build.
        /// </summary>
        private int wizardTimeout = 60000;

        /// <summary>
        /// Plain flag for bindings; setting it only raises the change notification.
        /// </summary>
        private bool showRecordedActions;
        public bool ShowRecordedActions
        {
            get { return showRecordedActions; }
            set
            {
                showRecordedActions = value;
                OnNotifyPropertyChanged("ShowRecordedActions");
            }
        }

        /// <summary>
        /// Plain flag for bindings, handled the same way as ShowRecordedActions.
        /// </summary>
        private bool showFieldProperties;
        public bool ShowFieldProperties
        {
            get { return showFieldProperties; }
            set
            {
                showFieldProperties = value;
                OnNotifyPropertyChanged("ShowFieldProperties");
            }
        }
        /// <summary>
        /// True only in the Connected state; Connecting and Disconnecting count as not connected,
        /// so commands stay disabled during those transitions.
        /// </summary>
        public bool Connected
        {
            get { return ConnectionStatus.Connected == ConnectionStatus; }
        }

        /// <summary>
        /// Connection events and command bindings are wired before InitializeComponent, so
        /// properties the markup may read, such as the commands, are already set; their setters
        /// raise no change notification. The mirror's CursorChanged can only be hooked afterwards,
        /// because terminalMirror is created by InitializeComponent.
        /// </summary>
        public TerminalWindow(TerminalConnection connection, bool autoConnect = true)
        {
            _autoConnect = autoConnect;

            _connection = connection;
            _connection.TerminalScreenChanged += _connection_TerminalScreenChanged;
            _connection.TerminalFieldChanged += _connection_TerminalFieldChanged;
            _connection.TerminalCursorChanged += _connection_TerminalCursorChanged;
            _connection.TerminalConnectionChanged += _connection_TerminalConnectionChanged;

            RecordedActivities.CollectionChanged += RecordedActivities_CollectionChanged;

            SetCommandBindings();
            InitializeComponent();
            this.terminalMirror.CursorChanged += terminalMirror_CursorChanged;
        }

        /// <summary>
        /// Any add to the recorded list re-runs CanExecute, which is how Save becomes enabled after
        /// the first successful action.
        /// </summary>
        private void RecordedActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The handler is checked for null because raising an event with no subscribers would
        /// throw.
        /// </summary>
        private void OnNotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void terminalMirror_CursorChanged(object sender, CursorChangedEventArgs e)
        {
            // Do nothing, I will use the events from the TerminalConnection
        }

        /// <summary>
        /// Connection events can arrive on a non-UI thread, so all the work is queued with
        /// BeginInvoke and runs later on the Dispatcher. The status is stored before the switch so
        /// bindings and CanExecute see the new state. On a disconnect, the mirror is passed a null
        /// screen and the status text changes; any status not listed in the switch leaves the text
        /// as it was.
        /// </summary>
        private void _connection_TerminalConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ConnectionStatus = e.Status;
                if (e.Status == ConnectionStatus.Disconnected)
                {
                    this.terminalMirror.Refresh(null);
                }
                switch (e.Status)
                {
                    case ConnectionStatus.Disconnected:
                        SetStatus(UiPath_Terminal_Activities_Design.ConnectionStatusDisconnected);
                        break;
                    case ConnectionStatus.Connected:
                        SetStatus(UiPath_Terminal_Activities_Design.ConnectionStatusConnected);
                        break;
                    case ConnectionStatus.Connecting:
                        SetStatus(UiPath_Terminal_Activities_Design.ConnectionStatusConnecting);
                        break;
                    case ConnectionStatus.Disconnecting:
                        SetStatus(UiPath_Terminal_Activities_Design.ConnectionStatusDisconnecting);
                        break;
                }
            }));
        }

        /// <summary>
        /// Shows the new cursor as row and column in the status bar and moves the mirror's cursor,
        /// queued onto the UI thread like the other connection handlers.
        /// </summary>
        private void _connection_TerminalCursorChanged(object sender, CursorChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                statusBarPosition.Text = string.Format(UiPath_Terminal_Activities_Design.InfoCursorPosition, e.Cursor.Row, e.Cursor.Column);
                terminalMirror.UpdateCursor(e.Cursor);
            }));
        }

        /// <summary>
        /// Each full-screen change replaces what the mirror shows; BeginInvoke keeps the control
        /// access on the UI thread.
        /// </summary>
        private void _connection_TerminalScreenChanged(object sender, ScreenChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Draw a new screen
                terminalMirror.Refresh(e.Screen);
            }));
        }

        /// <summary>
        /// The field is redrawn first and the cursor after, so the cursor ends up drawn over the
        /// updated field contents.
        /// </summary>
        private void _connection_TerminalFieldChanged(object sender, FieldChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                terminalMirror.UpdateField(e.Field);
                terminalMirror.UpdateCursor(e.Cursor);
            }));
        }

        private void SetStatus(string status)
        {
            statusBarInfo.Text = status;
        }

        /// <summary>
        /// Set when the window starts closing. Connect's worker task reads it so that a failed
        /// connect which finishes after the window closes shows no error box.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Shutdown runs on the thread pool and is not awaited, so closing the window is not held
        /// up by the terminal disconnect.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            disposed = true;
            Task.Run(() => _connection.Shutdown());
        }

        /// <summary>
        /// Returns true on any result other than Success, after showing a modal box with the
        /// message and the code; callers treat true as "stop and don't record". With Success it
        /// returns false and shows nothing.
        /// </summary>
        protected bool CheckError(string message, TerminalResultCode errorCode)
        {
            if (errorCode != TerminalResultCode.Success)
            {
                MessageBox.Show(string.Format(UiPath_Terminal_Activities_Design.ErrorWithCode, message, errorCode), UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same check with the generic terminal error text as the message.
        /// </summary>
        protected bool CheckError(TerminalResultCode errorCode)
        {
            return CheckError(UiPath_Terminal_Activities_Design.ErrorTerminal, errorCode);
        }

        /// <summary>
        /// Callers run on thread-pool tasks, so the add is queued onto the Dispatcher. The
        /// recording flag is tested before queuing, so an action that finishes while recording is
        /// off is dropped for good.
        /// </summary>
        protected void RecordActivity(BaseTerminalActivity activity)
        {
            if (_recording)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RecordedActivities.Add(activity);
                }));
            }
        }

        /// <summary>
        /// Routed events that are not TerminalFieldMouseDownEventArgs are ignored. Any mouse button
        /// updates the selected field, possibly to null. Only a right click opens the context menu,
        /// and only when there is a field or a text selection for its commands to act on.
        /// </summary>
        private void terminalMirror_TerminalFieldMouseDown(object sender, RoutedEventArgs e)
        {
            if (!(e is TerminalFieldMouseDownEventArgs))
            {
                return;
            }
            TerminalFieldMouseDownEventArgs evt = (TerminalFieldMouseDownEventArgs)e;
            this.SelectedTerminalField = evt.TerminalField;
            if (evt.MouseButton == System.Windows.Input.MouseButton.Right)
            {
                // Show the context menu
                if (this.SelectedTerminalField != null || this.HasSelection)
                {
                    // The menu's DataContext is set to the window so its items can bind to the
                    // command properties defined here.
                    terminalMirror.ContextMenu.DataContext = this;
                    terminalMirror.ContextMenu.PlacementTarget = terminalMirror;
                    terminalMirror.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    terminalMirror.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Connects once the window is shown, unless the constructor was told not to.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_autoConnect)
            {
                Connect();
            }
        }

        /// <summary>
        /// The connect call blocks, so it runs on the thread pool. Its result is checked only if
        /// the window is still open, which avoids an error box for a session the user already
        /// closed.
        /// </summary>
        private void Connect()
        {
            Task.Run(() => {
                var rc = _connection.Connect(new CommandOptions(wizardTimeout));
                if (!disposed)
                {
                    CheckError(UiPath_Terminal_Activities_Design.ErrorConnectTerminal, rc);
                }
            });
        }

        #region Commands

        /// <summary>
        /// Each command is a RoutedCommand created in SetCommandBindings; a menu item using one
        /// reaches the matching handler pair through the window's CommandBindings.
        /// </summary>
        public ICommand SetFieldCommand { get; set; }
        public ICommand GetFieldCommand { get; set; }
        public ICommand GetTextCommand { get; set; }
        public ICommand SendControlKeyCommand { get; set; }
        public ICommand WaitFieldTextCommand { get; set; }
        public ICommand WaitScreenTextCommand { get; set; }
        public ICommand GetFieldAtPositionCommand { get; set; }
        public ICommand SetFieldAtPositionCommand { get; set; }
        public ICommand WaitTextAtPositionCommand { get; set; }
        public ICommand GetTextAtPositionCommand { get; set; }
        public ICommand GetScreenAreaCommand { get; set; }
        public ICommand MoveCursorHereCommand { get; set; }
        public ICommand MoveCursorCommand { get; set; }
        public ICommand SendKeysCommand { get; set; }
        public ICommand StartStopRecordingCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Setting a field needs a live connection and a selected field marked Editable; a
        /// read-only field disables the command.
        /// </summary>
        public void SetField_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null && this.SelectedTerminalField.Editable;
        }

        public void GetField_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null;
        }

        public void GetText_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void SendControlKey_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void WaitFieldText_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null;
        }

        public void WaitScreenText_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void GetFieldAtPosition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null;
        }

        public void SetFieldAtPosition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null && SelectedTerminalField.Editable;
        }

        public void WaitTextAtPosition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null;
        }

        public void GetTextAtPosition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void GetScreenArea_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void MoveCursorHere_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected && this.SelectedTerminalField != null;
        }

        public void MoveCursor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void SendKeys_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        /// <summary>
        /// Toggling recording is tied to the connection too, so while disconnected the recording
        /// state cannot change.
        /// </summary>
        public void StartStopRecordingCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        public void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Connected;
        }

        /// <summary>
        /// The only predicate not tied to Connected: Save stays enabled after a disconnect as long
        /// as at least one activity was recorded.
        /// </summary>
        public void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.RecordedActivities != null && this.RecordedActivities.Count > 0;
        }

        /// <summary>
        /// The dialog runs modally on the UI thread; a null or false result means it was cancelled,
        /// and nothing is sent or recorded. The criteria and text are captured before the task
        /// starts, so later clicks that replace SelectedTerminalField don't affect this call.
        /// </summary>
        public void SetField_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            InputTextDialog dialog = new InputTextDialog();
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var criteria = SelectedTerminalField.Clone();
            var text = dialog.TextData;
            Task.Run(() =>
            {
                // The activity is built first so its GetOptions supplies the options for the live
                // call, keeping the recorded step and the step just performed in line.
                var activity = new TerminalSetField(criteria, text);
                var rc = _connection.SetField(criteria, text, activity.GetOptions());
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorSetField, rc))
                {
                    return;
                }

                RecordActivity(activity);
            });
        }

        /// <summary>
        /// Reads the selected field's text on a worker thread, shows it in a message box and
        /// records the activity only if the read succeeded.
        /// </summary>
        public void GetField_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var criteria = SelectedTerminalField.Clone();
            var text = string.Empty;
#pragma warning disable 4014
            Task.Run(() =>
            {
                var activity = new TerminalGetField(criteria);
                var rc = _connection.GetField(criteria, activity.GetOptions(), out text);
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorGetField, rc))
                {
                    return;
                }

                MessageBox.Show(string.Format(UiPath_Terminal_Activities_Design.InfoFieldText, text));
                RecordActivity(activity);
            });
        }

        /// <summary>
        /// Same pattern as GetField_Execute but for the whole screen, so only a connection is
        /// needed.
        /// </summary>
        public void GetText_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var text = string.Empty;
#pragma warning disable 4014
            Task.Run(() =>
            {
                var activity = new TerminalGetText();
                var rc = _connection.GetText(activity.GetOptions(), out text);
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorGetScreenText, rc))
                {
                    return;
                }

                MessageBox.Show(string.Format(UiPath_Terminal_Activities_Design.InfoScreenText, text));
                RecordActivity(activity);
            });
        }


        /// <summary>
        /// The key chosen in the dialog is sent on a worker thread and recorded on success;
        /// cancelling the dialog sends nothing.
        /// </summary>
        public void SendControlKey_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SendControlKeyDialog dialog = new SendControlKeyDialog();
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var key = dialog.Key;
            Task.Run(() =>
            {
                var activity = new TerminalSendControlKey(key);
                var rc = _connection.SendControlKey(key, activity.GetOptions());
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorSendControlKey, rc))
                {
                    return;
                }

                RecordActivity(activity);
            });
        }

        /// <summary>
        /// The dialog is prefilled with the field's current text as the value to wait for. Only an
        /// activity is recorded; the connection is not called, so the wait is not checked against
        /// the live screen here.
        /// </summary>
        public void WaitFieldText_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            InputTextDialog dialog = new InputTextDialog();
            if (this.SelectedTerminalField != null)
            {
                dialog.TextData = this.SelectedTerminalField.Text;
            }
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var text = dialog.TextData;
            var activity = new TerminalWaitFieldText(SelectedTerminalField.Clone(), text, false);
            RecordActivity(activity);
        }

        /// <summary>
        /// Like WaitFieldText_Execute but waits for text anywhere on the screen; a selected field
        /// only supplies the prefilled text and is not required.
        /// </summary>
        public void WaitScreenText_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            InputTextDialog dialog = new InputTextDialog();
            if (this.SelectedTerminalField != null)
            {
                dialog.TextData = this.SelectedTerminalField.Text;
            }
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var activity = new TerminalWaitScreenText(dialog.TextData, false);
            RecordActivity(activity);
        }

        /// <summary>
        /// Works on a clone of the selected field and nulls both FollowedBy and LabeledBy, so this
        /// criteria carries neither, unlike the one used by GetField_Execute. It then reads and
        /// records the same way.
        /// </summary>
        public void GetFieldAtPosition_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var criteria = SelectedTerminalField.Clone();
            // A chained assignment: both properties end up null.
            criteria.FollowedBy = criteria.LabeledBy = null;
            criteria.Index = TerminalField.InvalidIndex;    // Make it one based on row and column
            var text = string.Empty;
#pragma warning disable 4014
            Task.Run(() =>
            {
                var activity = new Advanced.Activities.TerminalGetFieldAtPosition(criteria);
                var rc = _connection.GetField(criteria, activity.GetOptions(), out text);
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorGetField, rc))
                {
                    return;
                }
                MessageBox.Show(string.Format(UiPath_Terminal_Activities_Design.InfoFieldText, text));
                RecordActivity(activity);
            });
        }

        /// <summary>
        /// Same as SetField_Execute except that the criteria is stripped of FollowedBy, LabeledBy
        /// and its index before use, matching GetFieldAtPosition_Execute.
        /// </summary>
        public void SetFieldAtPosition_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            InputTextDialog dialog = new InputTextDialog();
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var criteria = SelectedTerminalField.Clone();
            var text = dialog.TextData;
            criteria.FollowedBy = criteria.LabeledBy = null;
            criteria.Index = TerminalField.InvalidIndex;    // Make it one based on row and column
            Task.Run(() =>
            {
                var activity = new Advanced.Activities.TerminalSetFieldAtPosition(criteria, text);
                var rc = _connection.SetField(criteria, text, activity.GetOptions());
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorSetField, rc))
                {
                    return;
                }
                RecordActivity(activity);
            });
        }
        /// <summary>
        /// Records a position-based wait on the selected field without calling the connection. The
        /// criteria is stripped the same way as the other "at position" commands.
        /// </summary>
        public void WaitTextAtPosition_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new InputTextDialog();
            var field = this.SelectedTerminalField;
            if (field != null)
                dialog.TextData = field.Text;
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var text = dialog.TextData;
            var criteria = this.SelectedTerminalField.Clone();
            criteria.FollowedBy = criteria.LabeledBy = null;
            criteria.Index = TerminalField.InvalidIndex;    // Make it one based on row and column
            var activity = new Advanced.Activities.TerminalWaitTextAtPosition(criteria, text, false);
            RecordActivity(activity);
        }

        /// <summary>
        /// Defaults the dialog to row 1, column 1, or to the selected field's start. The criteria
        /// is built from the dialog's position alone, so only RowStart and ColStart are set, and
        /// the dialog's Length limits how much text is read from there.
        /// </summary>
        public void GetTextAtPosition_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int row = 1, col = 1;
            if (this.SelectedTerminalField != null)
            {
                row = this.SelectedTerminalField.RowStart;
                col = this.SelectedTerminalField.ColStart;
            }
            GetTextAtPositionDialog textPositionDialog = new GetTextAtPositionDialog(row, col, null);
            var result = textPositionDialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var criteria = new TerminalField
            {
                RowStart = textPositionDialog.Position.Row,
                ColStart = textPositionDialog.Position.Column,
            };
            criteria.FollowedBy = criteria.LabeledBy = null;
            criteria.Index = TerminalField.InvalidIndex;    // Make it one based on row and column
            var length = textPositionDialog.Length;
            var text = string.Empty;
#pragma warning disable 4014
            Task.Run(() =>
            {
                var activity = new Advanced.Activities.TerminalGetTextAtPosition(criteria, length);
                var rc = _connection.GetTextAtPosition(criteria, length, activity.GetOptions(), out text);
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorGetField, rc))
                {
                    return;
                }
                MessageBox.Show(string.Format(UiPath_Terminal_Activities_Design.InfoTextAtPosition, text));
                RecordActivity(activity);
            });
        }

        /// <summary>
        /// The dialog is prefilled from a text selection if there is one, otherwise from the
        /// selected field's bounds, otherwise from 1,1 to 1,1. For example, a selection from (2,5)
        /// to (4,10) wins even when a field is also selected. The area finally read is whatever the
        /// dialog returns, not the prefilled values.
        /// </summary>
        public void GetScreenArea_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int rowStart = 1, colStart = 1;
            int rowEnd = 1, colEnd = 1;
            if (HasSelection)
            {
                rowStart = SelectionStart.Row;
                colStart = SelectionStart.Column;
                rowEnd = SelectionEnd.Row;
                colEnd = SelectionEnd.Column;
            }
            else if (this.SelectedTerminalField != null)
            {
                rowStart = this.SelectedTerminalField.RowStart;
                colStart = this.SelectedTerminalField.ColStart;
                rowEnd = this.SelectedTerminalField.RowEnd;
                colEnd = this.SelectedTerminalField.ColEnd;
            }
            GetScreenAreaDialog screenAreaDialog = new GetScreenAreaDialog(rowStart, colStart, rowEnd, colEnd);
            var result = screenAreaDialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var criteria = new TerminalField
            {
                RowStart = screenAreaDialog.PositionStart.Row,
                ColStart = screenAreaDialog.PositionStart.Column,
                RowEnd = screenAreaDialog.PositionEnd.Row,
                ColEnd = screenAreaDialog.PositionEnd.Column,
            };
            criteria.FollowedBy = criteria.LabeledBy = null;
            criteria.Index = TerminalField.InvalidIndex;    // Make it one based on row and column
            var text = string.Empty;
#pragma warning disable 4014
            Task.Run(() =>
            {
                var activity = new Advanced.Activities.TerminalGetScreenArea(criteria);
                var rc = _connection.GetScreenArea(criteria, activity.GetOptions(), out text);
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorGetScreenArea, rc))
                {
                    return;
                }
                MessageBox.Show(string.Format(UiPath_Terminal_Activities_Design.InfoScreenArea, text));
                RecordActivity(activity);
            });
        }

        /// <summary>
        /// Moves the cursor to the selected field's first cell; CanExecute guarantees a field is
        /// selected.
        /// </summary>
        public void MoveCursorHere_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var position = new CursorPosition(this.SelectedTerminalField.RowStart, this.SelectedTerminalField.ColStart);
            PerformMoveCursor(position);
        }

        /// <summary>
        /// Lets the user choose any position, prefilled with the selected field's start when there
        /// is one.
        /// </summary>
        public void MoveCursor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MoveCursorDialog dialog = new MoveCursorDialog();
            if (this.SelectedTerminalField != null)
            {
                dialog.Position = new CursorPosition(this.SelectedTerminalField.RowStart, this.SelectedTerminalField.ColStart);
            }
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            PerformMoveCursor(dialog.Position);
        }

        /// <summary>
        /// Shared by both move-cursor commands: moves on a worker thread and records a
        /// TerminalMoveCursor only if the move succeeded.
        /// </summary>
        private void PerformMoveCursor(CursorPosition position)
        {
#pragma warning disable 4014
            Task.Run(() =>
            {
                var activity = new Advanced.Activities.TerminalMoveCursor(position);
                var rc = _connection.MoveCursor(position, activity.GetOptions());
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorSetCursor, rc))
                {
                    return;
                }

                RecordActivity(activity);
            });
        }

        /// <summary>
        /// The dialog text is sent as keys on a worker thread and recorded on success; cancelling
        /// sends nothing.
        /// </summary>
        public void SendKeys_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            InputTextDialog dialog = new InputTextDialog();
            var result = dialog.ShowDialog();
            if (result == null || result == false)
            {
                return;
            }

            var keys = dialog.TextData;
            Task.Run(() =>
            {
                var activity = new Advanced.Activities.TerminalSendKeys(keys);
                var rc = _connection.SendKeys(keys, activity.GetOptions());
                if (CheckError(UiPath_Terminal_Activities_Design.ErrorSendKeys, rc))
                {
                    return;
                }

                RecordActivity(activity);                
            });
        }

        /// <summary>
        /// Only affects later RecordActivity calls; activities already in the list stay.
        /// </summary>
        public void StartStopRecording_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.Recording = !this.Recording;
        }

        /// <summary>
        /// Fetches the current screen with null options on a worker thread and passes it to the
        /// connection's ScreenChanged. Nothing is recorded and the mirror is not touched directly
        /// here.
        /// </summary>
        public void Refresh_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Task.Run(() => {
                var screen = _connection.GetScreen(null);
                _connection.ScreenChanged(screen);
            });
        }

        /// <summary>
        /// Save only closes the window; Window_Closing then marks it disposed and shuts the
        /// connection down.
        /// </summary>
        public void Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every command gets a fresh RoutedCommand and a binding on the window, so invocations
        /// routed from controls inside the window reach the matching Execute and CanExecute pair.
        /// </summary>
        public void SetCommandBindings()
        {
            SetFieldCommand = new RoutedCommand();
            GetFieldCommand = new RoutedCommand();
            GetTextCommand = new RoutedCommand();
            SendControlKeyCommand = new RoutedCommand();
            WaitFieldTextCommand = new RoutedCommand();
            WaitScreenTextCommand = new RoutedCommand();
            GetFieldAtPositionCommand = new RoutedCommand();
            SetFieldAtPositionCommand = new RoutedCommand();
            WaitTextAtPositionCommand = new RoutedCommand();
            GetTextAtPositionCommand = new RoutedCommand();
            GetScreenAreaCommand = new RoutedCommand();
            SendKeysCommand = new RoutedCommand();
            MoveCursorHereCommand = new RoutedCommand();
            MoveCursorCommand = new RoutedCommand();
            StartStopRecordingCommand = new RoutedCommand();
            RefreshCommand = new RoutedCommand();
            SaveCommand = new RoutedCommand();

            this.CommandBindings.Add(new CommandBinding(SetFieldCommand, SetField_Execute, SetField_CanExecute));
            this.CommandBindings.Add(new CommandBinding(GetFieldCommand, GetField_Execute, GetField_CanExecute));
            this.CommandBindings.Add(new CommandBinding(GetTextCommand, GetText_Execute, GetText_CanExecute));
            this.CommandBindings.Add(new CommandBinding(SendControlKeyCommand, SendControlKey_Execute, SendControlKey_CanExecute));
            this.CommandBindings.Add(new CommandBinding(WaitFieldTextCommand, WaitFieldText_Execute, WaitFieldText_CanExecute));
            this.CommandBindings.Add(new CommandBinding(WaitScreenTextCommand, WaitScreenText_Execute, WaitScreenText_CanExecute));
            this.CommandBindings.Add(new CommandBinding(GetFieldAtPositionCommand, GetFieldAtPosition_Execute, GetFieldAtPosition_CanExecute));
            this.CommandBindings.Add(new CommandBinding(SetFieldAtPositionCommand, SetFieldAtPosition_Execute, SetFieldAtPosition_CanExecute));
            this.CommandBindings.Add(new CommandBinding(WaitTextAtPositionCommand, WaitTextAtPosition_Execute, WaitTextAtPosition_CanExecute));
            this.CommandBindings.Add(new CommandBinding(GetTextAtPositionCommand, GetTextAtPosition_Execute, GetTextAtPosition_CanExecute));
            this.CommandBindings.Add(new CommandBinding(GetScreenAreaCommand, GetScreenArea_Execute, GetScreenArea_CanExecute));
            this.CommandBindings.Add(new CommandBinding(SendKeysCommand, SendKeys_Execute, SendKeys_CanExecute));
            this.CommandBindings.Add(new CommandBinding(MoveCursorHereCommand, MoveCursorHere_Execute, MoveCursorHere_CanExecute));
            this.CommandBindings.Add(new CommandBinding(MoveCursorCommand, MoveCursor_Execute, MoveCursor_CanExecute));
            this.CommandBindings.Add(new CommandBinding(StartStopRecordingCommand, StartStopRecording_Execute, StartStopRecordingCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(RefreshCommand, Refresh_Execute, Refresh_CanExecute));
            this.CommandBindings.Add(new CommandBinding(SaveCommand, Save_Execute, Save_CanExecute));
        }
        #endregion
    }
}
