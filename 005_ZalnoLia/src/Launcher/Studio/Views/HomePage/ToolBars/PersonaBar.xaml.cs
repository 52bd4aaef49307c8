/*
 * Backs a toolbar for persona settings plus one onboarding step shown as a popup.
 * ShowOnBoardingStep2 opens the popup and records it in Global.currentOnOnBoardingSteps. The Next
 * button closes it and raises the bubbling Step2ToNextStepEvent; BGTextButton closes it, clears
 * that global and fires Global.RenameOnboardingProjectEvent. PersonaSize is shown in textSize as a
 * percentage of the slider maximum. RadioBoolToPositionConverter lets a set of radio buttons bind
 * to one PERSONA_POSITION value.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Models.Project;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for PersonaBar.xaml
    /// </summary>
    public partial class PersonaBar : UserControl
    {
        public PersonaBar()
        {
            InitializeComponent();
        }

        public static readonly RoutedEvent Step2ToNextStepEvent = EventManager.RegisterRoutedEvent("Step2ToNextStepEvent",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(SceneListView));

        public event RoutedEventHandler Step2
        {
            add
            {
                this.AddHandler(Step2ToNextStepEvent, value);
            }
            remove
            {
                this.RemoveHandler(Step2ToNextStepEvent, value);
            }
        }

        public static PersonaBar thisBar = null;

        public void ShowOnBoardingStep2()
        {
            popupOnBoardingStep2.IsOpen = true;
            Global.currentOnOnBoardingSteps = popupOnBoardingStep2;
        }

        private void btnStep1Next_Click(object sender, RoutedEventArgs e)
        {
            popupOnBoardingStep2.IsOpen = false;
            // Passes this bar as the event source so handlers higher in the tree know which bar
            // advanced the onboarding.
            RoutedEventArgs args = new RoutedEventArgs(Step2ToNextStepEvent, this);
            RaiseEvent(args);
        }


        #region PersonaPosition Property
        public static DependencyProperty PersonaPositionProperty =
            DependencyProperty.Register("PersonaPosition",
            typeof(PERSONA_POSITION), typeof(PersonaBar));

        public PERSONA_POSITION PersonaPosition
        {
            get { return (PERSONA_POSITION)GetValue(PersonaPositionProperty); }
            set { SetValue(PersonaPositionProperty, value); }
        }

        #endregion

        #region PersonaSize Property

        public static DependencyProperty PersonaSizeProperty =
            DependencyProperty.Register("PersonaSize", typeof(int), typeof(PersonaBar),
            new PropertyMetadata(0, OnPersonaSizeChanged));

        public int PersonaSize
        {
            get { return (int)GetValue(PersonaSizeProperty); }
            set
            {
                SetValue(PersonaSizeProperty, value);
            }
        }

        /// <summary>
        /// Converts the raw size into a percentage of slidSize.Maximum, truncated toward zero; for
        /// example, size 50 with Maximum 200 gives 25. Any exception while parsing or updating the
        /// text is dropped, and the text stays as it was.
        /// </summary>
        private static void OnPersonaSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null)
            {
                PersonaBar bar = d as PersonaBar;

                if (e.NewValue != null)
                {
                    try
                    {
                        double p;
                        // If parsing fails, p stays 0 and the text shows 0.
                        double.TryParse(e.NewValue.ToString(), out p);

                        int size = (int)(p * 100 / bar.slidSize.Maximum);
                        bar.textSize.Text = size.ToString();
                    }
                    catch { }
                }
            }
        }

        #endregion

        private void BGTextButton_Click(object sender, RoutedEventArgs e)
        {
            popupOnBoardingStep2.IsOpen = false;
            Global.currentOnOnBoardingSteps = null;
            Global.RenameOnboardingProjectEvent?.Invoke(null, null);
        }
    }

    /// <summary>
    /// Maps an enum value to a radio button's IsChecked state, where the ConverterParameter names
    /// the enum member that the button stands for.
    /// </summary>
    public class RadioBoolToPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string radioButtonValue = parameter as string;
            if (radioButtonValue == null)
                return DependencyProperty.UnsetValue;

            // A value that is not a defined member of its enum yields UnsetValue instead of a
            // bool.
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            object paramValue = Enum.Parse(value.GetType(), radioButtonValue);
            // Returns true only when the parameter parses to the bound value, so only the button
            // whose parameter names the current value shows as checked.
            return paramValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string radioButtonValue = parameter as string;
            // An unchecked button returns UnsetValue. Only the button being checked writes its
            // member back to the source, and unchecking the previous button changes nothing.
            if (radioButtonValue == null || value.Equals(false))
                return DependencyProperty.UnsetValue;

            return Enum.Parse(targetType, radioButtonValue);
        }
    }
}
