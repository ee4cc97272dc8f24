/*
 * Dialog that collects a target row and column into Position and closes with DialogResult true
 * once both parse as integers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using UiPath.Terminal.Data;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design.Dialogs
{
    public partial class MoveCursorDialog : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private CursorPosition _position = new CursorPosition();
        /// <summary>
        /// Assigning a new object raises PropertyChanged for Position; changing Row or Column on
        /// the current object does not go through this setter.
        /// </summary>
        public CursorPosition Position
        {
            get => _position;
            set
            {
                _position = value;
                OnNotifyPropertyChanged(nameof(Position));
            }
        }

        public MoveCursorDialog()
        {
            InitializeComponent();
        }

        private void OnNotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Parses row then column into the existing Position object, so this method never raises a
        /// Position change notification.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty, non-numeric or overflowing text makes int.Parse throw; the catch shows a
                // warning and returns, and the dialog stays open.
                Position.Row = int.Parse(txtRow.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnRow, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // If only the column fails, Row has already been overwritten.
                Position.Column = int.Parse(txtColumn.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnColumn, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true; //dialog returned ok
            Close();
        }
    }
}
