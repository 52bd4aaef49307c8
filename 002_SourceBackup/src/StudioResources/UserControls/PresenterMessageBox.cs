/*
 * Builds a borderless, transparent modal dialog with a title, a message, up to two answer buttons
 * and an optional "do not show again" checkbox, then reports which answer the user picked. Callers
 * use only the static Show overloads. Each one fills the dependency properties in an object
 * initializer, sets the owner, blocks in ShowDialog, and then reads PresenterMessageBoxResult, and
 * for some overloads NotShowAgainChecked, from the closed instance. OnApplyTemplate hooks the
 * template's named buttons, and their click handlers record FirstOption or SecondOption before
 * closing the window. The enum-based overloads go through ShowBox, which maps those two options
 * onto caller-chosen PresenterMessageBoxResult values.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class PresenterMessageBox : Window
    {
        #region Properties

        /// <summary>
        /// Heading text of the dialog, set from the title argument of every Show overload.
        /// </summary>
        public static readonly DependencyProperty MessageTitleProperty =
            DependencyProperty.Register("MessageTitle", typeof(string), typeof(PresenterMessageBox));


        public static readonly DependencyProperty MessageTextProperty =
           DependencyProperty.Register("MessageText", typeof(string), typeof(PresenterMessageBox));


        /// <summary>
        /// Caption of the optional checkbox. Only the overloads that take a showAgainText argument
        /// set it; the others leave it null.
        /// </summary>
        public static readonly DependencyProperty ShowAgainCheckBoxTextProperty =
           DependencyProperty.Register("ShowAgainCheckBoxText", typeof(string), typeof(PresenterMessageBox));



        /// <summary>
        /// Label of the first-option button. ShowBox passes null here when the box has only one
        /// button, and that same null also collapses the button.
        /// </summary>
        public static readonly DependencyProperty FirstButtonTextProperty =
           DependencyProperty.Register("FirstButtonText", typeof(string), typeof(PresenterMessageBox));



        public static readonly DependencyProperty SecondButtonTextProperty =
           DependencyProperty.Register("SecondButtonText", typeof(string), typeof(PresenterMessageBox));


        /// <summary>
        /// Integer selectors for the two buttons, registered without metadata, so they are 0
        /// wherever an overload does not set them. For example, the single-button overloads leave
        /// FirstButtonType at 0, while the first two-button overload and ShowBox use 3 and 1.
        /// </summary>
        public static readonly DependencyProperty FirstButtonTypeProperty
            = DependencyProperty.Register("FirstButtonType", typeof(int), typeof(PresenterMessageBox));


        public static readonly DependencyProperty SecondButtonTypeProperty
            = DependencyProperty.Register("SecondButtonType", typeof(int), typeof(PresenterMessageBox));


        /// <summary>
        /// With no metadata this defaults to Visible, the zero value of Visibility. Only the
        /// single-button overloads, and ShowBox when the first text is null, set it to Collapsed.
        /// </summary>
        public static readonly DependencyProperty FirstButtonVisibilityProperty
            = DependencyProperty.Register("FirstButtonVisibility", typeof(Visibility), typeof(PresenterMessageBox));


        /// <summary>
        /// Defaults to Collapsed, so the checkbox stays hidden unless an overload passes another
        /// visibility.
        /// </summary>
        public static readonly DependencyProperty ShowAgainVisibilityProperty
            = DependencyProperty.Register("ShowAgainVisibility", typeof(Visibility),
                typeof(PresenterMessageBox), new PropertyMetadata(Visibility.Collapsed));


        /// <summary>
        /// Checkbox state that the Show overloads read back after ShowDialog returns. Nothing in
        /// this class writes it, so it changes only through the template or an outside setter, and
        /// otherwise stays false.
        /// </summary>
        public static readonly DependencyProperty NotShowAgainCheckedProperty =
            DependencyProperty.Register("NotShowAgainChecked", typeof(bool), typeof(PresenterMessageBox));

        /// <summary>
        /// Defaults to a radius of 6 on every corner. Only the first Show overload overrides it,
        /// with 4.
        /// </summary>
        public static readonly DependencyProperty ButtonCornerRadiusProperty
            = DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius),
                typeof(PresenterMessageBox), new PropertyMetadata(new CornerRadius(6)));



        /// <summary>
        /// Defaults to 28. Only the first Show overload overrides it, with 36.
        /// </summary>
        public static readonly DependencyProperty ButtonHeightProperty
      = DependencyProperty.Register("ButtonHeight", typeof(double),
          typeof(PresenterMessageBox), new PropertyMetadata(28d));


        #endregion

        /// <summary>
        /// Points the default style key at this type so WPF looks up a style keyed by
        /// PresenterMessageBox. InitMessageBoxStyle then also assigns a style explicitly.
        /// </summary>
        static PresenterMessageBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PresenterMessageBox), new FrameworkPropertyMetadata(typeof(PresenterMessageBox)));
        }

        /// <summary>
        /// Private, so instances come only from the static Show overloads. Those overloads set
        /// Owner in their initializers, after this constructor has run.
        /// </summary>
        private PresenterMessageBox()
        {
            this.Background = null;
            // WPF accepts AllowsTransparency only together with WindowStyle.None, so both are set
            // before the window is shown. With the null background, the template alone draws what
            // is visible.
            this.AllowsTransparency = true;
            this.WindowStyle = WindowStyle.None;
            // The window sizes itself to its content in both directions, so the message length
            // decides the dialog size.
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ShowInTaskbar = false;
            this.Title = "PresenterMessageBox";
            if (this.Owner != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            InitMessageBoxStyle();

        }
        #region CLR Properties


        public double ButtonHeight
        {
            get { return (double)GetValue(ButtonHeightProperty); }
            set { SetValue(ButtonHeightProperty, value); }
        }


        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonCornerRadiusProperty); }
            set { SetValue(ButtonCornerRadiusProperty, value); }
        }

        public string MessageTitle
        {
            get { return (string)GetValue(MessageTitleProperty); }
            set { SetValue(MessageTitleProperty, value); }
        }


        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }


        public string ShowAgainCheckBoxText
        {
            get { return (string)GetValue(ShowAgainCheckBoxTextProperty); }
            set { SetValue(ShowAgainCheckBoxTextProperty, value); }
        }


        public string FirstButtonText
        {
            get { return (string)GetValue(FirstButtonTextProperty); }
            set { SetValue(FirstButtonTextProperty, value); }
        }


        public string SecondButtonText
        {
            get { return (string)GetValue(SecondButtonTextProperty); }
            set { SetValue(SecondButtonTextProperty, value); }
        }


        public int FirstButtonType
        {
            get { return (int)GetValue(FirstButtonTypeProperty); }
            set { SetValue(FirstButtonTypeProperty, value); }
        }


        public int SecondButtonType
        {
            get { return (int)GetValue(SecondButtonTypeProperty); }
            set { SetValue(SecondButtonTypeProperty, value); }
        }


        public Visibility FirstButtonVisibility
        {
            get { return (Visibility)GetValue(FirstButtonVisibilityProperty); }
            set { SetValue(FirstButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// 'Show this dialog Again' Checkbox controls visibility
        /// </summary>
        public Visibility ShowAgainVisibility
        {
            get { return (Visibility)GetValue(ShowAgainVisibilityProperty); }
            set { SetValue(ShowAgainVisibilityProperty, value); }
        }

        /// <summary>
        /// 'Disabled Again' - IsChecked
        /// </summary>
        public bool NotShowAgainChecked
        {
            get { return (bool)GetValue(NotShowAgainCheckedProperty); }
            set { SetValue(NotShowAgainCheckedProperty, value); }
        }


        /// <summary>
        /// Decides how the second button closes the box: Close when this is true, DialogResult =
        /// false otherwise. Setting DialogResult is allowed only on a window opened with
        /// ShowDialog.
        /// </summary>
        public bool IsShowWindow { get; set; }

        /// <summary>
        /// Records which button was pressed. It stays at the enum's default value if the window
        /// closes without a button click.
        /// </summary>
        public PresenterMessageBoxResult PresenterMessageBoxResult
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// The template is applied during ShowDialog, after the object initializer has set every
        /// property, so the visibility checks below see the final values.
        /// </summary>
        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();
            // The template may hold any of five named buttons. Each one that is missing, or is not
            // a Button, comes back null and is skipped below.
            Button button1 = this.Template.FindName("btnFirst", this) as Button;
            Button button2 = this.Template.FindName("btnSecond", this) as Button;
            Button button3 = this.Template.FindName("btnFirst1", this) as Button;
            Button button4 = this.Template.FindName("btnSecond1", this) as Button;
            Button button5 = this.Template.FindName("btnSecond2", this) as Button;
            // The two first-option buttons are wired only when they are visible at this moment, so
            // a collapsed first button never reports FirstOption. The three second-option buttons
            // are wired whenever they exist.
            if (button1 != null && button1.Visibility == Visibility.Visible)
            {
                button1.Click += new RoutedEventHandler(firstButton_Click);
            }
            if (button2 != null)
            {
                button2.Click += new RoutedEventHandler(secondButton_Click);
            }
            if (button3 != null && button3.Visibility == Visibility.Visible)
            {
                button3.Click += new RoutedEventHandler(firstButton_Click);
            }
            if (button4 != null)
            {
                button4.Click += new RoutedEventHandler(secondButton_Click);
            }
            if (button5 != null)
            {
                button5.Click += new RoutedEventHandler(secondButton_Click);
            }
        }

        /// <summary>
        /// Merges the dictionary and assigns the style keyed PresenterMessageBoxStyle from it.
        /// FindResource throws when the key is missing, and any failure here is swallowed, which
        /// leaves Style unset.
        /// </summary>
        private void InitMessageBoxStyle()
        {
            try
            {
                ResourceDictionary commonResource = new ResourceDictionary();
                // 初始化时常样式
                commonResource.Source = new Uri("pack://application:,,,/StudioResources;component/Styles/UserControls/PresenterMessageBox.xaml");
                this.Resources.MergedDictionaries.Add(commonResource);
                this.Style = this.FindResource("PresenterMessageBoxStyle") as Style;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores SecondOption before closing, so the Show overload that reads the result after
        /// ShowDialog sees it.
        /// </summary>
        private void secondButton_Click(object sender, RoutedEventArgs e)
        {
            this.PresenterMessageBoxResult = PresenterMessageBoxResult.SecondOption;
            if (this.IsShowWindow)
            {
                this.Close();
            }
            else
            {
                // On a window opened by ShowDialog, setting DialogResult closes it and makes
                // ShowDialog return false.
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Stores FirstOption. Setting DialogResult to true then closes the modal window, and
        /// ShowDialog returns true.
        /// </summary>
        private void firstButton_Click(object sender, RoutedEventArgs e)
        {
            this.PresenterMessageBoxResult = PresenterMessageBoxResult.FirstOption;
            DialogResult = true;
        }




        /// <summary>
        /// Two buttons with caller-chosen texts and integer types, no checkbox, corners of 4 and
        /// height 36. Returns the raw FirstOption or SecondOption.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
          string content, string firstButtonText, string secondButtonText,int firstButtonType= 3,
          int secondButtonType = 1)
        {

            PresenterMessageBox messageBox = new PresenterMessageBox
            {
                MessageTitle = title,
                MessageText = content,
                FirstButtonText = firstButtonText,
                SecondButtonText = secondButtonText,
                FirstButtonType = firstButtonType,
                SecondButtonType = secondButtonType,
                ShowAgainVisibility = System.Windows.Visibility.Collapsed,
                ButtonCornerRadius = new CornerRadius(4),
                ButtonHeight = 36,
                Owner = owner
            };
            // Blocks until the window closes. The answer is taken from PresenterMessageBoxResult,
            // which the click handlers set before closing.
            bool? dialogResult = messageBox.ShowDialog();

            return messageBox.PresenterMessageBoxResult;
        }



        /// <summary>
        /// Two-button box with a checkbox. The ref argument's incoming value is not read; after the
        /// dialog closes it receives the checkbox state.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string firstButtonText, string secondButtonText,
            int firstButtonType, int secondButtonType, Visibility showAgainVisibility, string showAgainText,
            ref bool isNotShowAgainChecked)
        {

            PresenterMessageBox messageBox = new PresenterMessageBox
            {
                MessageTitle = title,
                MessageText = content,
                FirstButtonText = firstButtonText,
                SecondButtonText = secondButtonText,
                FirstButtonType = firstButtonType,
                SecondButtonType = secondButtonType,
                ShowAgainVisibility = showAgainVisibility,
                ShowAgainCheckBoxText = showAgainText,
                Owner = owner
            };
            bool? dialogResult = messageBox.ShowDialog();
            isNotShowAgainChecked = messageBox.NotShowAgainChecked;
            return messageBox.PresenterMessageBoxResult;
        }

        /// <summary>
        /// Single-button box with a checkbox. The first button is collapsed, so a click can only
        /// produce SecondOption, and FirstButtonType stays 0.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string secondButtonText, int secondButtonType,
            Visibility showAgainVisibility, string showAgainText,
            ref bool isNotShowAgainChecked)
        {

            PresenterMessageBox messageBox = new PresenterMessageBox
            {
                MessageTitle = title,
                MessageText = content,
                SecondButtonText = secondButtonText,
                SecondButtonType = secondButtonType,
                ShowAgainVisibility = showAgainVisibility,
                ShowAgainCheckBoxText = showAgainText,
                FirstButtonVisibility = System.Windows.Visibility.Collapsed,
                Owner = owner
            };
            bool? dialogResult = messageBox.ShowDialog();
            isNotShowAgainChecked = messageBox.NotShowAgainChecked;
            return messageBox.PresenterMessageBoxResult;
        }


        /// <summary>
        /// Single-button box without a checkbox. A click on its one button yields SecondOption.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string secondButtonText, int secondButtonType = 1)
        {

            PresenterMessageBox messageBox = new PresenterMessageBox
            {
                MessageTitle = title,
                MessageText = content,
                SecondButtonText = secondButtonText,
                SecondButtonType = secondButtonType,
                ShowAgainVisibility = System.Windows.Visibility.Collapsed,
                FirstButtonVisibility = System.Windows.Visibility.Collapsed,
                Owner = owner
            };
            bool? dialogResult = messageBox.ShowDialog();

            return messageBox.PresenterMessageBoxResult;
        }

        /// <summary>
        /// Trace: ShowBox gets a null first text, so only the second button shows, and both mapped
        /// results are OK. Whichever way the box closes, this returns OK.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string buttonText, PresenterMessageBoxButton button)
        {
            return ShowBox(owner, title, content, null, buttonText, PresenterMessageBoxResult.OK, PresenterMessageBoxResult.OK);
        }

        /// <summary>
        /// Takes the same ShowBox path as the overload above, so it also returns OK in every case.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string buttonText, PresenterMessageBoxType type)
        {
            return ShowBox(owner, title, content, null, buttonText, PresenterMessageBoxResult.OK, PresenterMessageBoxResult.OK);
        }

        /// <summary>
        /// Same ShowBox call as the two overloads above, so the result is OK in every case.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string buttonText, PresenterMessageBoxImage image)
        {
            return ShowBox(owner, title, content, null, buttonText, PresenterMessageBoxResult.OK, PresenterMessageBoxResult.OK);
        }

        /// <summary>
        /// Same ShowBox call again: one visible button, and OK in every case.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string buttonText, MessageBoxIcon icon)
        {
            return ShowBox(owner, title, content, null, buttonText, PresenterMessageBoxResult.OK, PresenterMessageBoxResult.OK);
        }

        /// <summary>
        /// One-button box that returns OK in every case. The ref variable is passed on as an out
        /// argument and ends up holding the checkbox state.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string buttonText, Visibility menuVisibility, string checkBoxCaption,
            ref bool checkBoxChanged)
        {
            return ShowBox(owner, title, content, null, buttonText, PresenterMessageBoxResult.OK, PresenterMessageBoxResult.OK,
                menuVisibility, checkBoxCaption, out checkBoxChanged);
        }

        /// <summary>
        /// Trace for OKCancel: firstButtonResult becomes Cancel and secondButtonResult becomes OK.
        /// The first button, or closing without a click, gives Cancel, and the second gives OK. For
        /// any other button value both map to OK.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string firstButtonText, string secondButtonText,
            PresenterMessageBoxButton button, PresenterMessageBoxImage image)
        {
            return ShowBox(owner, title, content, firstButtonText, secondButtonText,
                button == PresenterMessageBoxButton.OKCancel ? PresenterMessageBoxResult.Cancel : PresenterMessageBoxResult.OK,
                PresenterMessageBoxResult.OK);
        }

        /// <summary>
        /// Same mapping as the overload above, plus the checkbox, whose final state is written to
        /// the out argument.
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string firstButtonText, string secondButtonText,
            PresenterMessageBoxButton button, PresenterMessageBoxImage image,
            Visibility showAgainVisibility, string showAgainText, out bool isNotShowAgainChecked)
        {
            return ShowBox(owner, title, content, firstButtonText, secondButtonText,
                button == PresenterMessageBoxButton.OKCancel ? PresenterMessageBoxResult.Cancel : PresenterMessageBoxResult.OK,
                PresenterMessageBoxResult.OK, showAgainVisibility, showAgainText, out isNotShowAgainChecked);
        }

        /// <summary>
        /// Two buttons: the first answers firstButtonResult, the second its opposite (OK/Cancel, Yes/No).
        /// </summary>
        public static PresenterMessageBoxResult Show(Window owner, string title,
            string content, string firstButtonText, string secondButtonText,
            PresenterMessageBoxButton button, PresenterMessageBoxResult firstButtonResult)
        {
            // Trace: Yes gives No, No gives Yes, OK gives Cancel, and any other value, such as
            // Cancel, falls to the default branch and gives OK.
            PresenterMessageBoxResult secondButtonResult;
            switch (firstButtonResult)
            {
                case PresenterMessageBoxResult.Yes:
                    secondButtonResult = PresenterMessageBoxResult.No;
                    break;
                case PresenterMessageBoxResult.No:
                    secondButtonResult = PresenterMessageBoxResult.Yes;
                    break;
                case PresenterMessageBoxResult.OK:
                    secondButtonResult = PresenterMessageBoxResult.Cancel;
                    break;
                default:
                    secondButtonResult = PresenterMessageBoxResult.OK;
                    break;
            }
            return ShowBox(owner, title, content, firstButtonText, secondButtonText, firstButtonResult, secondButtonResult);
        }

        /// <summary>
        /// Variant without a checkbox: it passes Collapsed and a null caption, and discards the
        /// checkbox state.
        /// </summary>
        private static PresenterMessageBoxResult ShowBox(Window owner, string title, string content,
            string firstButtonText, string secondButtonText,
            PresenterMessageBoxResult firstButtonResult, PresenterMessageBoxResult secondButtonResult)
        {
            return ShowBox(owner, title, content, firstButtonText, secondButtonText, firstButtonResult, secondButtonResult,
                Visibility.Collapsed, null, out _);
        }

        /// <summary>
        /// The box of the enum overloads: no first button when its text is null; the second button
        /// answers secondButtonResult, anything else (first button, closing the box) firstButtonResult.
        /// </summary>
        private static PresenterMessageBoxResult ShowBox(Window owner, string title, string content,
            string firstButtonText, string secondButtonText,
            PresenterMessageBoxResult firstButtonResult, PresenterMessageBoxResult secondButtonResult,
            Visibility showAgainVisibility, string showAgainText, out bool isNotShowAgainChecked)
        {
            // The button types are fixed at 3 and 1 here, the same defaults as the first public
            // overload, so callers of the enum overloads cannot choose them.
            PresenterMessageBox messageBox = new PresenterMessageBox
            {
                MessageTitle = title,
                MessageText = content,
                FirstButtonText = firstButtonText,
                SecondButtonText = secondButtonText,
                FirstButtonType = 3,
                SecondButtonType = 1,
                FirstButtonVisibility = firstButtonText == null ? Visibility.Collapsed : Visibility.Visible,
                ShowAgainVisibility = showAgainVisibility,
                ShowAgainCheckBoxText = showAgainText,
                Owner = owner
            };
            messageBox.ShowDialog();
            // Read after ShowDialog has returned; the closed window's dependency properties can
            // still be read.
            isNotShowAgainChecked = messageBox.NotShowAgainChecked;
            return messageBox.PresenterMessageBoxResult == PresenterMessageBoxResult.SecondOption ? secondButtonResult : firstButtonResult;
        }
    }

}
