/*
 * Dialog that asks for text through TextData and accepts only a non-empty value before closing
 * with DialogResult true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design.Dialogs
{
    public partial class InputTextDialog : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        
        private string? _text = string.Empty;
        /// <summary>
        /// The setter raises PropertyChanged so bindings on TextData refresh when code assigns it.
        /// </summary>
        public string? TextData
        {
            get => _text;
            set
            {
                _text = value;
                OnNotifyPropertyChanged(nameof(TextData));
            }
        }

        public InputTextDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers here pass the name explicitly; the attribute fills it in only when it is left
        /// out.
        /// </summary>
        private void OnNotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Null and "" are rejected with a warning and the dialog stays open; whitespace such
            // as " " passes.
            if (string.IsNullOrEmpty(TextData))
            {
                MessageBox.Show(Properties.UiPath_Terminal_Activities_Design.WarnText, Properties.UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true; //dialog returned ok
            Close();
        }
    }
}
