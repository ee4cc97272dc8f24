/*
 * Ribbon button that splits Label into its two text lines again on each Loaded event, using the
 * logic inherited from BaseRibbonButton.
 */
using System.Windows;

namespace UiPath.Terminal.Activities.Design
{
    /// <summary>
    /// Build-in button control.
    /// </summary>
    public partial class RibbonButton
    {
        public RibbonButton()
        {
            Loaded += (s, e) =>
            {
                SetLabelsTexts(Label);
            };

            this.InitializeComponent();
        }
    }
}
