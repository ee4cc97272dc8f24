/*
 * Split ribbon button whose Label is split into two lines by the inherited BaseRibbonButton logic,
 * and whose OpenPopupBtn toggle opens DropDownContextMenu below the control. The checked state of
 * the toggle and the menu's IsOpen are kept in step from both sides: ToggleButton_Click opens or
 * closes the menu, and the menu's Closed event unchecks the toggle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UiPath.Terminal.Activities.Design
{
    /// <summary>
    /// Build-in split button control with 2 labels and a separate drop down menu that is also ribbon button
    /// </summary>
    public partial class RibbonSplitButton
    {
        public static readonly DependencyProperty DropDownContextMenuProperty =
            DependencyProperty.Register(nameof(DropDownContextMenu), typeof(ContextMenu), typeof(RibbonSplitButton),
               new UIPropertyMetadata(null));

        public ContextMenu DropDownContextMenu
        {
            get => GetValue(DropDownContextMenuProperty) as ContextMenu;
            set => SetValue(DropDownContextMenuProperty, value);
        }


        public RibbonSplitButton()
        {
            // The Closed handler is attached on Loaded rather than in the constructor, because a
            // DropDownContextMenu assigned in XAML is set after construction; a menu that is
            // assigned only after Loaded never gets this handler.
            Loaded += (s, e) => 
            {
                if (DropDownContextMenu != null)
                    DropDownContextMenu.Closed += DropDownContextMenu_Closed;

                SetLabelsTexts(Label); 
            };

            InitializeComponent();
        }

        private void DropDownContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            OpenPopupBtn.IsChecked = false;
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (DropDownContextMenu == null)
                return;

            if (OpenPopupBtn.IsChecked == false)
            {
                DropDownContextMenu.IsOpen = false;
            }
            else
            {
                DropDownContextMenu.PlacementTarget = this;
                DropDownContextMenu.Placement = PlacementMode.Bottom;
                DropDownContextMenu.IsOpen = true;
            }
        }
    }
}
