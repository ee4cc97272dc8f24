/*
 * Designer control for entering a terminal screen position as a row expression and a column
 * expression. Row and Column hold ModelItem values for the XAML to bind. RowHintText and
 * ColumnHintText supply placeholder text for the two expression boxes defined in XAML, and default
 * to the localized Row and Column resource strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation.Model;
using UiPath.Terminal.Activities.Design.Properties;

namespace UiPath.Terminal.Activities.Design
{
    public partial class TerminalPositionControl
    {
        public static readonly DependencyProperty ModelItemProperty =
            DependencyProperty.Register(nameof(ModelItem), typeof(ModelItem), typeof(TerminalPositionControl));

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register(nameof(Column), typeof(ModelItem), typeof(TerminalPositionControl));

        public static readonly DependencyProperty RowProperty =
            DependencyProperty.Register(nameof(Row), typeof(ModelItem), typeof(TerminalPositionControl));

        /// <summary>
        /// Each default is read from the resource class once, when the static field is initialized,
        /// so a control that never sets RowHintText or ColumnHintText shows that localized Row or
        /// Column text.
        /// </summary>
        public static readonly DependencyProperty RowHintTextProperty =
            DependencyProperty.Register(nameof(RowHintText), typeof(string), typeof(TerminalPositionControl),
                new PropertyMetadata(UiPath_Terminal_Activities_Design.Row));

        public static readonly DependencyProperty ColumnHintTextProperty =
            DependencyProperty.Register(nameof(ColumnHintText), typeof(string), typeof(TerminalPositionControl),
                new PropertyMetadata(UiPath_Terminal_Activities_Design.Column));

        public ModelItem ModelItem
        {
            get => GetValue(ModelItemProperty) as ModelItem;
            set => SetValue(ModelItemProperty, value);
        }

        public ModelItem Column
        {
            get => GetValue(ColumnProperty) as ModelItem;
            set => SetValue(ColumnProperty, value);
        }

        public ModelItem Row
        {
            get => GetValue(RowProperty) as ModelItem;
            set => SetValue(RowProperty, value);
        }

        public string RowHintText
        {
            get => GetValue(RowHintTextProperty) as string;
            set => SetValue(RowHintTextProperty, value);
        }

        public string ColumnHintText
        {
            get => GetValue(ColumnHintTextProperty) as string;
            set => SetValue(ColumnHintTextProperty, value);
        }

        public TerminalPositionControl()
        {
            // The hints are copied into the text boxes on each Loaded event instead of being
            // bound, so if RowHintText or ColumnHintText changes after loading, the boxes do not
            // show it until the control loads again.
            Loaded += (s, e) =>
            {
                RowExpressionTextBox.HintText = RowHintText;
                ColumnExpressionTextBox.HintText = ColumnHintText;
            };

            InitializeComponent();
        }
    }
}
