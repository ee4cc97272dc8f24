/*
 * Designer shared by several field activities; once loaded, it hides the field text box when the
 * edited activity is TerminalGetField.
 */
using System.Activities.Expressions;
using System.Activities.Presentation.Toolbox;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;

namespace UiPath.Terminal.Activities.Design
{
    public partial class GetSetWaitFieldDesigner
    {
        public GetSetWaitFieldDesigner()
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                // Any exception in this check is swallowed, leaving the text box visible.
                try
                {
                    if (ModelItem.ItemType == typeof(TerminalGetField))
                    {
                        FieldTextExpressionTextBox.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                catch { }
            };
        }
    }
}
