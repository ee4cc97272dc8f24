/*
 * Dialog that collects a row, a column and an optional length; after it closes with DialogResult
 * true the caller reads Position and Length.
 */
using System.Windows;
using UiPath.Terminal.Data;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design.Dialogs
{
    public partial class GetTextAtPositionDialog : Window
    {
        public CursorPosition Position { get; set; } = new CursorPosition();
        public int? Length { get; set; } = null;
        
        public GetTextAtPositionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Values are set before InitializeComponent so they exist while the markup loads; length
        /// defaults to null.
        /// </summary>
        public GetTextAtPositionDialog(int row, int col, int? length = null)
        {
            Position = new CursorPosition(row, col);
            Length = length;
            
            InitializeComponent();
        }

        /// <summary>
        /// Row and column are required and parsed in order; a parse failure shows the matching
        /// warning and returns without closing, keeping any value already parsed.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Position.Row = int.Parse(txtRow.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnRow, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                Position.Column = int.Parse(txtColumn.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnColumn, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // An empty length box skips parsing and keeps Length as it was, null by default or the
            // constructor's value; "5" sets 5, while "x" shows a warning.
            if (txtLength.Text.Length > 0)
            {
                try
                {
                    Length = int.Parse(txtLength.Text);
                }
                catch
                {
                    MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnLength, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            
            DialogResult = true; //dialog returned ok
            Close();
        }
    }
}
