/*
 * Dialog exposing the chosen control key through Key; OK closes it with DialogResult true without
 * checking the selection.
 */
using System.Windows;
using System.Windows.Controls;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design.Dialogs
{
    public partial class SendControlKeyDialog : Window
    {
        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public ControlKey Key { get; set; }

        public SendControlKeyDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
