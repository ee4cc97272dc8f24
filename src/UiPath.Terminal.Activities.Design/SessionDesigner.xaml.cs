/*
 * Session designer that ties the activity's model to two buttons and a bindable IsWizardEnabled
 * flag. While loaded, it watches model property changes to refresh that flag and to clear
 * CloseConnection when an output connection is bound. The connection button edits ConnectionString
 * through a dialog. The wizard button opens a live terminal, records activities in a window and
 * appends them to the body sequence. Errors from either button are shown in a message box instead
 * of being thrown.
 */
using System;
using System.Activities.Expressions;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.Toolbox;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design
{
    public partial class SessionDesigner : INotifyPropertyChanged
    {
        #region Private

        /// <summary>
        /// Prevents a second subscription to ModelItem.PropertyChanged when Loaded fires again
        /// before Unloaded.
        /// </summary>
        private bool _isLoaded;

        #endregion Private

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Public Events

        #region Constructors

        public SessionDesigner()
        {
            InitializeComponent();

            Loaded += SessionDesigner_Loaded;
            Unloaded += SessionDesigner_Unloaded;
        }

        #endregion Constructors

        #region Private Methods

        private void OnNotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SessionDesigner_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops model change notifications once the designer leaves the visual tree; the next
            // Loaded subscribes again.
            ModelItem.PropertyChanged -= ModelItem_PropertyChanged;
            _isLoaded = false;
        }

        /// <summary>
        /// Subscribes once per load, and only when a ModelItem is attached; with a null ModelItem,
        /// changes go untracked until the next Loaded.
        /// </summary>
        private void SessionDesigner_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded && ModelItem != null)
            {
                _isLoaded = true;
                ModelItem.PropertyChanged += ModelItem_PropertyChanged;
            }
        }

        private void ModelItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both properties feed IsWizardEnabled, so a change to either re-evaluates the wizard
            // button's state.
            if (e.PropertyName.Equals("ConnectionString") || e.PropertyName.Equals("SSHUserName"))
            {
                OnNotifyPropertyChanged(nameof(IsWizardEnabled));
            }

            // Binding OutputConnection to an expression forces CloseConnection to false; clearing
            // it later does not restore CloseConnection.
            if (e.PropertyName.Equals("OutputConnection") && (ModelItem.Properties["OutputConnection"].ComputedValue as System.Activities.OutArgument<UiPath.Terminal.TerminalConnection>)?.Expression != null)
            {
                ModelItem.Properties["CloseConnection"].SetValue(false);
            }
        }

        /// <summary>
        /// Refuses to edit when ExistingConnection is set, then seeds the dialog with the current
        /// connection string, which is null when unset; a text expression makes GetValueForProperty
        /// throw, and any exception ends in a message box.
        /// </summary>
        private void Connection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsPropertySet("ExistingConnection"))
                {
                    throw new Data.ConnectionException(UiPath_Terminal_Activities_Design.ConnectionSetException, UiPath.Terminal.Enums.TerminalResultCode.InvalidConnectionData, UiPath.Terminal.Enums.ConnectionStatus.Disconnected);
                }

                ConnectionInformation connectionInformationDialog = new ConnectionInformation(GetValueForProperty("ConnectionString"));

                bool? result = connectionInformationDialog.ShowDialog();
                // Only an explicit OK (true) writes back; false or null leaves ConnectionString
                // unchanged. The new InArgument wraps a literal, so IsConnectionStringLiteral then
                // holds.
                if (result.HasValue && result.Value == true)
                {
                    ModelItem.Properties["ConnectionString"].SetValue(new System.Activities.InArgument<string>(connectionInformationDialog.ConnectionString));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Settings are validated and the body sequence located before any connection opens, so
        /// those early failures leave nothing to shut down.
        /// </summary>
        private void Wizard_Click(object sender, RoutedEventArgs e)
        {
            TerminalConnection terminalConnection = null;
            try
            {
                string connectionString = GetValueForProperty("ConnectionString");

                if (IsPropertySet("SSHUserName"))
                {
                    throw new Data.ConnectionException(UiPath_Terminal_Activities_Design.ErrorSSHWizard, UiPath.Terminal.Enums.TerminalResultCode.InvalidConnectionData, UiPath.Terminal.Enums.ConnectionStatus.Disconnected);
                }

                // Walks Body, then Handler, then Activities; a missing link anywhere yields null
                // and aborts before connecting.
                var scopeActivities = ModelItem.Properties["Body"].Value?.Properties["Handler"].Value?.Properties["Activities"]?.Collection;

                if (scopeActivities == null)
                {
                    throw new Data.ConnectionException(UiPath_Terminal_Activities_Design.ErrorMissingScopeSequence, UiPath.Terminal.Enums.TerminalResultCode.InvalidConnectionData, UiPath.Terminal.Enums.ConnectionStatus.Disconnected);
                }

                terminalConnection = new TerminalConnection(connectionString, null, null);

                // A false return from Start becomes an exception, so the catch block shuts the
                // connection down.
                if (!terminalConnection.Start(false, new Data.CommandOptions(Timeouts.Connect), true))
                {
                    throw new Data.ConnectionException(UiPath_Terminal_Activities_Design.ErrorInitiateTerminal, UiPath.Terminal.Enums.TerminalResultCode.InvalidConnectionData, UiPath.Terminal.Enums.ConnectionStatus.Disconnected);
                }

                TerminalWindow wizardWindow = new TerminalWindow(terminalConnection, true);
                // Blocks until the wizard window closes; RecordedActivities is read afterwards and
                // may be null.
                wizardWindow.ShowDialog();

                System.Collections.ObjectModel.Collection<BaseTerminalActivity> recordedActivities = wizardWindow.RecordedActivities;

                if (recordedActivities != null)
                {
                    using ModelEditingScope modelEditingScope = scopeActivities.BeginEdit();

                    // The additions happen inside one editing scope committed by Complete, so they
                    // reach the model as a single edit.
                    foreach (var recordedActivity in recordedActivities)
                    {
                        scopeActivities.Add(recordedActivity);
                    }

                    modelEditingScope.Complete();
                }
            }
            catch (Exception ex)
            {
                if (terminalConnection != null)
                {
                    // Shutdown runs on a thread-pool task so the error message does not wait for
                    // it.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        terminalConnection.Shutdown();
                    });
                }

                MessageBox.Show(ex.Message);
            }
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Example: a ConnectionString set through the dialog with no SSHUserName enables the
        /// wizard; a text expression or any SSHUserName expression disables it.
        /// </summary>
        public bool IsWizardEnabled { get { return IsConnectionStringLiteral && !IsPropertySet("SSHUserName"); } }

        private bool IsConnectionStringLiteral
        {
            get
            {
                System.Activities.InArgument<string> inArgument = ModelItem.Properties["ConnectionString"].ComputedValue as System.Activities.InArgument<string>;
                // True for any non-text expression such as a literal; false for an unset argument
                // or an ITextExpression.
                return inArgument != null && inArgument.Expression != null && !(inArgument.Expression is ITextExpression);
            }
        }

        /// <summary>
        /// A property counts as set when it holds an InArgument&lt;string&gt; with any expression;
        /// a value of another type counts as unset.
        /// </summary>
        private bool IsPropertySet(string propertyName)
        {
            System.Activities.InArgument<string> inArgument = ModelItem.Properties[propertyName].ComputedValue as System.Activities.InArgument<string>;
            return inArgument != null && inArgument.Expression != null;
        }

        /// <summary>
        /// Returns the expression's ToString text for a non-text expression and null when unset,
        /// and throws a ConnectionException for a text expression.
        /// </summary>
        private string GetValueForProperty(string propertyName)
        {
            System.Activities.InArgument<string> inArgument = ModelItem.Properties[propertyName].ComputedValue as System.Activities.InArgument<string>;
            if (inArgument != null && inArgument.Expression != null)
            {
                if (inArgument.Expression is ITextExpression)
                {
                    throw new Data.ConnectionException(UiPath_Terminal_Activities_Design.SetupConnectionException, UiPath.Terminal.Enums.TerminalResultCode.InvalidConnectionData, UiPath.Terminal.Enums.ConnectionStatus.Disconnected);
                }
                else
                {
                    return inArgument.Expression.ToString();
                }
            }
            return null;
        }
        #endregion Public Properties
    }
}
