/*
 * Designer for TerminalGetColorAtPosition; its constructor only loads the XAML layout.
 */
using System.Windows;

namespace UiPath.Terminal.Activities.Design.Designers
{
  
    public partial class GetColorAtPositionDesigner
    {
        public GetColorAtPositionDesigner()
        {
            InitializeComponent();
        }
    }
}
