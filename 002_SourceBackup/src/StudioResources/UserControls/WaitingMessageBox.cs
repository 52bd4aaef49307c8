/*
 * A borderless, transparent window, kept off the taskbar, that shows the WaitingMessage text in a
 * style loaded from its own dictionary. Show(owner) sets the owner, picks centring on the owner or
 * on the screen, and opens the window modally. The calling code therefore waits in ShowDialog
 * until something else closes the window; nothing in this class closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.UserControls
{
   public class WaitingMessageBox:Window
    {
        public static readonly DependencyProperty WaitingMessageProperty =
           DependencyProperty.Register("WaitingMessage", typeof(string), typeof(WaitingMessageBox));

        static WaitingMessageBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitingMessageBox), new FrameworkPropertyMetadata(typeof(WaitingMessageBox)));
        }

        public WaitingMessageBox()
        {
            this.Background = null;
            this.AllowsTransparency = true;
            this.WindowStyle = WindowStyle.None;
            this.ShowInTaskbar = false;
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

        public string WaitingMessage
        {
            get { return this.GetValue(WaitingMessageProperty) as string; }
            set { this.SetValue(WaitingMessageProperty, value); }
        }



        /// <summary>
        /// Any failure loading the dictionary or finding WaitingMessageBoxStyle is swallowed, which
        /// leaves Style unset.
        /// </summary>
        private void InitMessageBoxStyle()
        {
            try
            {
                ResourceDictionary commonResource = new ResourceDictionary();
                // 初始化时常样式
                commonResource.Source = new Uri("pack://application:,,,/StudioResources;component/Styles/UserControls/WaitingMessageBox.xaml");
                this.Resources.MergedDictionaries.Add(commonResource);
                this.Style = this.FindResource("WaitingMessageBoxStyle") as Style;
            }
            catch (Exception)
            {
              
            }
        }
        public void Show(Window owner)
        {
            // The owner is set before the startup location is chosen, so a non-null owner centres
            // the window over it.
            this.Owner = owner;
            if (this.Owner != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            this.ShowDialog();
        }

    }
}
