/*
 * Designer shared by TerminalGetFieldAtPosition and TerminalMoveCursor; its constructor only loads
 * the XAML layout.
 */
using System.Windows;
using UiPath.Terminal.Advanced.Activities;

namespace UiPath.Terminal.Activities.Design.Designers
{
  
    public partial class GetFieldAtPositionDesigner
    {
        public GetFieldAtPositionDesigner()
        {
            InitializeComponent();
        }
    }
}
