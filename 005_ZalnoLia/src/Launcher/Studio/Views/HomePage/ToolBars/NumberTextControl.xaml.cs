/*
 * Provides a numeric picker that combines a text box, increment and decrement buttons and a combo
 * box of preset integers, all kept in step through the CurrentValue dependency property. Every
 * change to CurrentValue, whether from a binding, a button or the combo, passes through
 * OnCurrentValueChanged. That handler rewrites the text, raises CurrentValueChanged and selects
 * the matching preset. NumberList only supplies the combo's items. RangeValidationRule enforces
 * the same 5 to 72 range at which the buttons stop.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for NumberTextControl.xaml
    /// </summary>
    public partial class NumberTextControl : UserControl
    {
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(int), typeof(NumberTextControl),
            new PropertyMetadata(OnCurrentValueChanged));

        public static readonly DependencyProperty NumberListProperty = DependencyProperty.Register("NumberList", typeof(List<int>), typeof(NumberTextControl),
            new PropertyMetadata(OnNumberListPropertyChanged));

        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event; it does
        /// not bubble to parents.
        /// </summary>
        public static readonly RoutedEvent CurrentValueChangedRoutedEvent = EventManager.RegisterRoutedEvent(
            "CurrentValueChanged", RoutingStrategy.Direct, typeof(RoutedPropertyChangedEventHandler<int>), typeof(NumberTextControl));

        public event RoutedPropertyChangedEventHandler<int> CurrentValueChanged
        {
            add
            {
                this.AddHandler(CurrentValueChangedRoutedEvent, value);
            }
            remove
            {
                this.RemoveHandler(CurrentValueChangedRoutedEvent, value);
            }
        }

        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                NumberTextControl control = d as NumberTextControl;
                if (control != null)
                {
                    // The text is rewritten before the event is raised, so handlers see the box
                    // already showing the new value.
                    control.txtNumber.Text = e.NewValue.ToString();
                    RoutedPropertyChangedEventArgs<int> routeEvent = new RoutedPropertyChangedEventArgs<int>((int)e.OldValue, (int)e.NewValue, CurrentValueChangedRoutedEvent);

                    control.RaiseEvent(routeEvent);

                    int count;
                    // A value missing from NumberList gives index -1, which clears the combo
                    // selection; for example, presets 8, 10 and 12 with value 11 leave nothing
                    // selected. Failures here, including an unset NumberList, are logged and not
                    // propagated.
                    if (int.TryParse(e.NewValue.ToString(), out count))
                    {
                        int index = control.NumberList.IndexOf(count);
                        control.cboNumberList.SelectedIndex = index;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnCurrentValueChanged error: " + ex);
            }
        }

        private static void OnNumberListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumberTextControl control = d as NumberTextControl;
            if (control != null)
            {
                control.cboNumberList.ItemsSource = e.NewValue as List<int>;
            }

        }

        public NumberTextControl()
        {
            InitializeComponent();
        }

        public int CurrentValue
        {
            get
            {
                return (int)GetValue(CurrentValueProperty);
            }
            set
            {
                SetValue(CurrentValueProperty, value);
            }
        }

        public List<int> NumberList
        {
            get
            {
                return GetValue(NumberListProperty) as List<int>;
            }
            set
            {
                SetValue(NumberListProperty, value);
            }
        }

        private void btnIncrement_Click(object sender, RoutedEventArgs e)
        {
            // Stops at 72, matching RangeValidationRule.MaxValue; the decrement below stops at 5,
            // matching MinValue.
            if (this.CurrentValue < 72)
            {
                this.CurrentValue++;
            }
        }

        private void btnDecrement_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentValue > 5)
            {
                this.CurrentValue--;
            }
        }

        private void cboNumberList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // -1 occurs when OnCurrentValueChanged clears the selection for a value outside
                // the list, and skipping it keeps that case from writing back to CurrentValue.
                if (cboNumberList.SelectedIndex != -1)
                {
                    // Setting CurrentValue re-enters OnCurrentValueChanged, which selects the same
                    // index again. The check after it realigns the combo if the stored value ends
                    // up different from the chosen item.
                    CurrentValue = NumberList[cboNumberList.SelectedIndex];

                    if (NumberList[cboNumberList.SelectedIndex] != CurrentValue)
                    {
                        cboNumberList.SelectedIndex = NumberList.IndexOf(CurrentValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("cboNumberList_SelectionChanged error: " + ex);
            }
        }
    }

    public class RangeValidationRule : ValidationRule
    {
        public const int MaxValue = 72;
        public const int MinValue = 5;

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Returns valid in the designer so the design surface shows no validation errors.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(System.Windows.DependencyObject)).DefaultValue == true)
                return ValidationResult.ValidResult;

            int amt = 0;
            // Both bounds are inclusive: "5" and "72" pass, while "4", "73" or non-numeric text
            // such as "abc" fall through to the failure result.
            if (int.TryParse(value.ToString(), out amt))
            {
                if (amt >= MinValue && amt <= MaxValue)
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, $"Input should between {MinValue} and {MaxValue}.");
        }
    }
}
