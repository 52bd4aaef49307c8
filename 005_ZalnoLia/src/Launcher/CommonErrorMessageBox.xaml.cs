/*
 * Configurable dialog with a title, a message, up to two buttons and a header close button; the
 * clicked button becomes the dialog result. One constructor sets the text, can collapse the second
 * button and the close controls, and applies a numbered layout preset. The other constructor runs
 * the first with the default layout and then relabels the buttons from a ButtonMessageType. Every
 * button funnels through CloseWindow, and dragging the header moves the window.
 */
using LiveResources;
using System;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher
{
    /// <summary>
    /// CommonErrorMessageBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CommonErrorMessageBox : Window
    {
        /// <summary>
        /// Chooses localized button labels; None leaves whatever labels the XAML or the other
        /// constructor already set.
        /// </summary>
        public enum ButtonMessageType
        {
            None,
            OkayButtonType,
            OkayCancelButtonType,
            RemoveCancelButtonType
        }

        /// <summary>
        /// Chains to the other constructor with type 0, so no size preset applies, and only
        /// afterwards sets the labels, overriding the OK text the hide branch gives yesBtn. For
        /// example, RemoveCancelButtonType with the flag false shows both buttons, labelled remove
        /// and cancel.
        /// </summary>
        public CommonErrorMessageBox(string title, string content, bool isShowCancelButton, ButtonMessageType messageType)
            : this(title, content, isShowCancelButton)
        {
            switch (messageType)
            {
                case ButtonMessageType.OkayButtonType:
                    yesBtn.Text = LocalText.Lang.OKTest;
                    break;
                case ButtonMessageType.OkayCancelButtonType:
                    yesBtn.Text = LocalText.Lang.OKTest;
                    noBtn.Text = LocalText.Lang.CancelText;
                    break;
                case ButtonMessageType.RemoveCancelButtonType:
                    yesBtn.Text = LocalText.Lang.RemoveText;
                    noBtn.Text = LocalText.Lang.CancelText;
                    break;
            }
        }

        public CommonErrorMessageBox(string title, string content, bool isHideSecondButton = false, int type = 0)
        {
            InitializeComponent();

            txtTitle.Text = title;
            txtErrorContent.Text = content;
            
            // Hiding also collapses the header close controls, leaving yesBtn as the only visible
            // button, centered and relabelled OK.
            if (isHideSecondButton)
            {
                CloaseBorder.Visibility = Visibility.Collapsed;
                CloseButton.Visibility = Visibility.Collapsed;

                noBtn.Visibility = Visibility.Collapsed;

                yesBtn.Text = LocalText.Lang.OKTest;

                yesBtn.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Presets 1 and 2 narrow the window to 380 or 350 and drop the title, 3 only sets the
            // width to 400, and any other value keeps the XAML layout.
            switch (type)
            {
                case 1:
                    this.gridMain.Width = 380;
                    // With the title collapsed, its row shrinks to a fixed height of 20 and acts
                    // as top spacing.
                    this.gridContent.RowDefinitions[0].Height = new GridLength(20);
                    this.txtTitle.Visibility = Visibility.Collapsed;
                    this.CloaseBorder.Visibility = Visibility.Collapsed;
                    this.CloseButton.Visibility = Visibility.Collapsed;
                    this.txtErrorContent.FontSize = 15;
                    this.txtErrorContent.FontWeight = FontWeight.FromOpenTypeWeight(600);
                    this.txtErrorContent.Margin = new Thickness(10, 8, 10, 20);
                    this.txtErrorContent.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1C2933"));
                    this.gridButtons.Height = 30;
                    this.yesBtn.Height = 28;
                    this.noBtn.Height = 28;
                    this.yesBtn.FontWeight = FontWeight.FromOpenTypeWeight(350);
                    break;
                case 2:
                    this.gridMain.Width = 350;
                    this.gridContent.RowDefinitions[0].Height = new GridLength(20);
                    this.txtTitle.Visibility = Visibility.Collapsed;
                    this.CloaseBorder.Visibility = Visibility.Collapsed;
                    this.CloseButton.Visibility = Visibility.Collapsed;
                    this.txtErrorContent.FontSize = 14;
                    this.txtErrorContent.FontWeight = FontWeight.FromOpenTypeWeight(400);
                    this.txtErrorContent.Margin = new Thickness(10, 8, 10, 20);
                    this.txtErrorContent.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1C2933"));
                    this.gridButtons.Height = 40;
                    // Preset 2 fixes both buttons at 146 by 36 with rounded corners. It overrides
                    // the centering from the hide branch, aligning yesBtn right and noBtn left
                    // with a margin of 12 on its right.
                    this.yesBtn.CornerRadius = new CornerRadius(4, 4, 4, 4);
                    this.yesBtn.Width = 146;
                    this.yesBtn.Height = 36;
                    this.yesBtn.HorizontalAlignment = HorizontalAlignment.Right;
                    this.yesBtn.Margin = new Thickness(0);
                    this.yesBtn.FontWeight = FontWeight.FromOpenTypeWeight(350);
                    this.noBtn.CornerRadius = new CornerRadius(4, 4, 4, 4);
                    this.noBtn.Width = 146;
                    this.noBtn.Height = 36;
                    this.noBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#474C59"));
                    this.noBtn.HorizontalAlignment = HorizontalAlignment.Left;
                    this.noBtn.Margin = new Thickness(0, 0, 12, 0);
                    this.noBtn.FontWeight = FontWeight.FromOpenTypeWeight(350);
                    break;
                case 3:
                    this.gridMain.Width = 400;
                    break;

            }
        }

        /// <summary>
        /// Shared by every button handler: yesBtn passes true, while noBtn and the header close
        /// button pass false.
        /// </summary>
        private void CloseWindow(bool ret)
        {
            try
            {
                // Throws InvalidOperationException when the window was not opened with ShowDialog;
                // the empty catch lets Close still run.
                DialogResult = ret;
            }
            catch (InvalidOperationException ex)
            {

            }
  
            Close();
        }

        private void yesBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(true);
        }

        private void noBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the header button counts as a negative answer, the same as noBtn.
            CloseWindow(false);
        }

        private void HeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
