/*
 * Runs a draggable dialog owned by the control panel that opens web pages under
 * Settings.Default.CloudServerPrefix for pricing, tutorials and help. Closing it by any route
 * clears the App's m_newFeatures reference. The Done button saves settings before closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using psy;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Windows.Interop;
using LiveResources;
using Infralution.Localization.Wpf;

using Newtonsoft.Json.Linq;
using RalbeRex;
using System.ComponentModel;
using Launcher.Properties;

namespace Launcher
{
    /// <summary>
    /// Interaktionslogik für NewFeatures.xaml
    /// </summary>
    public partial class NewFeatures : Window
    {
        public NewFeatures()
        {
            App app = Application.Current as App;
            InitializeComponent();
            DataContext = this;
            // Owning it by the control panel keeps it above that window and closes it along with
            // that window.
            Owner = app.m_newControlPanel;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            string url = Settings.Default.CloudServerPrefix + "pricing";
            Process.Start(new ProcessStartInfo(url));
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            // Saves any user settings changed while the dialog was open before it closes.
            Settings.Default.Save();
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App app = Application.Current as App;
            // Closing fires on every close path, so the App never keeps a reference to a closed
            // instance.
            app.m_newFeatures = null;
        }

        private void Tutorial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ImageButton element = (ImageButton)sender;

            string url = Settings.Default.CloudServerPrefix;
            // Picks the page from the clicked button's Name; any name not listed falls back to the
            // help page.
            switch (element.Name)
            {
                case "WebexTutorial":
                    url += "view/5QFf9kMNtV";
                    break;

                case "RecordTutorial":
                    url += "view/6CpNwb1E05f";
                    break;

                default:
                    url += "help";
                    break;
            }

            Process.Start(new ProcessStartInfo(url));
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                App app = (App)Application.Current;
                LoginResult loginResult = app.loginResult;
            }
        }

        private void Grid_Help_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Uses the same page choice as Tutorial_Click but keyed on the element's Tag. Senders
            // that are not FrameworkElement are ignored, and a null or unmatched Tag opens the
            // help page.
            if (sender is FrameworkElement)
            {
                FrameworkElement element = (FrameworkElement)sender;

                string url = Settings.Default.CloudServerPrefix;
                switch ((string)element.Tag)
                {
                    case "WebexTutorial":
                        url += "view/5QFf9kMNtV";
                        break;

                    case "RecordTutorial":
                        url += "view/6CpNwb1E05f";
                        break;

                    default:
                        url += "help";
                        break;
                }

                Process.Start(new ProcessStartInfo(url));
            }
        }
    }
}
