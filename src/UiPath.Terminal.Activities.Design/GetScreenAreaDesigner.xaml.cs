/*
 * Designer code-behind whose constructor only builds its XAML-defined layout through
 * InitializeComponent.
 */
using System.Activities.Presentation.Toolbox;
using System.Windows;
using System.Windows.Controls;

namespace UiPath.Terminal.Activities.Design
{
    public partial class GetScreenAreaDesigner
    {
        public GetScreenAreaDesigner()
        {
            InitializeComponent();
        }
    }
}
