using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UiPath.Terminal.Activities.Design
{
    /// <summary>
    /// Base class for ribbon button controls. Contains the view model
    /// properties for the button.
    /// </summary>
    public class BaseRibbonButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only from SetLabelsTexts, so bindings to Label1Text and Label2Text refresh only
        /// when the label is re-split.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Image shown on the button face.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(BaseRibbonButton));

        /// <summary>
        /// Changing Label re-splits it into the two display lines through OnLabelChanged.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
       DependencyProperty.Register(nameof(Label), typeof(string), typeof(BaseRibbonButton),
           new FrameworkPropertyMetadata(new PropertyChangedCallback(OnLabelChanged)));

        /// <summary>
        /// Command run when the main button is pressed.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(BaseRibbonButton));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public string Label
        {
            get => GetValue(LabelProperty) as string;
            set => SetValue(LabelProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Static callback shared by every instance; it forwards the new value to the instance that
        /// changed.
        /// </summary>
        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseRibbonButton ribbonButton)
            {
                ribbonButton.SetLabelsTexts(e.NewValue as string);
            }
        }
        /// <summary>
        /// Splits a label across at most two lines on spaces and tabs. Null, empty or
        /// whitespace-only text clears both lines. One word stays on line 1. Two words go one per
        /// line. Longer text breaks at a separator near the middle.
        /// </summary>
        protected void SetLabelsTexts(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                Label1Text = Label2Text = null;
            else
            {
              // The same separators are used both for counting words and for finding the break
              // point, so the two steps agree.
              char[] splitChars = { ' ', '\t' };
              var split = text.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
                // RemoveEmptyEntries keeps repeated spaces from counting as extra words.
                if (split.Length == 1)
                {
                    Label1Text = text.Trim();
                    Label2Text = null;
                }
                else if (split.Length == 2)
                {
                    Label1Text = split[0].Trim();
                    Label2Text = split[1].Trim();
                }
                else if (split.Length > 2)
                {
                    // firstHalf is the first half plus one character, so a separator sitting
                    // exactly in the middle still counts. For example, "Get Text At Position" has
                    // length 20, so firstHalf is "Get Text At", the break is at index 8, and the
                    // lines are "Get Text" and "At Position".
                    var firstHalf = text.Substring(0, text.Length / 2 + 1);
                    var secondHalf = text.Substring(text.Length / 2 + 1);
                    int breakIndex = firstHalf.LastIndexOfAny(splitChars);
                    // If there is no separator in the first half, or only one at index 0, the
                    // break moves to the first separator in the second half. The offset turns that
                    // index back into a position in the whole text.
                    if (breakIndex <= 0)
                        breakIndex = secondHalf.IndexOfAny(splitChars) + text.Length / 2 + 1;
                    Label1Text = text.Substring(0, breakIndex).Trim();
                    // The character at breakIndex is the separator itself and is skipped.
                    Label2Text = text.Substring(breakIndex + 1).Trim();
                }
            }

            // Both lines are notified because either may have changed, including being cleared.
            OnNotifyPropertyChanged(nameof(Label1Text));
            OnNotifyPropertyChanged(nameof(Label2Text));
        }
        public string Label1Text { get; set; }
        public string Label2Text { get; set; }

        private void OnNotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
