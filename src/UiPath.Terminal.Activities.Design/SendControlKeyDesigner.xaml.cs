/*
 * Designer code-behind whose constructor only builds its XAML layout.
 */
namespace UiPath.Terminal.Activities.Design
{
    public partial class SendControlKeyDesigner
    {
        public SendControlKeyDesigner()
        {
            InitializeComponent();
        }
    }
}
