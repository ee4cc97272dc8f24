/*
 * Designer control whose code-behind only registers a ModelItem dependency property, so that a
 * hosting XAML can bind a ModelItem into it for the XAML-defined content to use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Activities.Presentation.Model;

namespace UiPath.Terminal.Activities.Design
{
    public partial class TerminalFieldControl
    {
        public static readonly DependencyProperty ModelItemProperty =
            DependencyProperty.Register(nameof(ModelItem), typeof(ModelItem), typeof(TerminalFieldControl));

        public ModelItem ModelItem
        {
            get => GetValue(ModelItemProperty) as ModelItem;
            set => SetValue(ModelItemProperty, value);
        }

        public TerminalFieldControl()
        {
            InitializeComponent();
        }
    }
}
