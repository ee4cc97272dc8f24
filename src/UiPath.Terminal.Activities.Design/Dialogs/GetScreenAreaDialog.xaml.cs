/*
 * Dialog that collects a start and an end row and column for a screen area; the caller reads
 * PositionStart and PositionEnd after it closes with DialogResult true.
 */
using System.Windows;
using UiPath.Terminal.Data;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design.Dialogs
{
    public partial class GetScreenAreaDialog : Window
    {
        public CursorPosition PositionStart { get; set; } = new CursorPosition();
        public CursorPosition PositionEnd { get; set; } = new CursorPosition();
        public int? Length { get; set; } = null;

        public GetScreenAreaDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Positions are set before InitializeComponent so they are already in place while the
        /// markup loads.
        /// </summary>
        public GetScreenAreaDialog(int row, int col, int rowEnd, int colEnd)
        {
            PositionStart = new CursorPosition(row, col);
            PositionEnd = new CursorPosition(rowEnd, colEnd);
            
            InitializeComponent();
        }

        /// <summary>
        /// Parses the four text boxes in order into the existing position objects. int.Parse throws
        /// on empty, non-numeric or out-of-range text, so "12" gives 12, but "" or "abc" shows that
        /// field's warning and returns with the dialog still open.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionStart.Row = int.Parse(txtRow.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnRow, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                PositionStart.Column = int.Parse(txtColumn.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnColumn, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Values parsed before a failing box stay written, so after a failed end-row parse
            // PositionStart already holds the new start.
            try
            {
                PositionEnd.Row = int.Parse(txtRowEnd.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnEndRow, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                PositionEnd.Column = int.Parse(txtColumnEnd.Text);
            }
            catch
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnEndColumn, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true; //dialog returned ok
            Close();
        }
        
    }
}
