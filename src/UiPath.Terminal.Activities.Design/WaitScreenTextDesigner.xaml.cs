/*
 * Code-behind for the WaitScreenText activity designer, whose layout InitializeComponent loads
 * from the XAML.
 */
using System.Windows.Controls;

namespace UiPath.Terminal.Activities.Design
{
    /// <summary>
    /// Interaction logic for WaitScreenTextDesigner.xaml
    /// </summary>
    public partial class WaitScreenTextDesigner : System.Activities.Presentation.ActivityDesigner
    {
        public WaitScreenTextDesigner()
        {
            InitializeComponent();
        }
    }
}
