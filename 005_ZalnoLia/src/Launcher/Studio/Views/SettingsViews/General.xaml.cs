/*
 * Code-behind for the general settings view. It fills the language combo box with three fixed
 * entries and selects the one matching the stored language code. A selection change maps the entry
 * back to a culture code and, when that code differs from the stored one, updates the application
 * language, publishes a global LanguageChanged event and refreshes whichever panels are open.
 */
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels.SettingsViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for General.xaml
    /// </summary>
    public partial class General : UserControl
    {
        public General()
        {
            InitializeComponent();
            this.DataContext = GeneralViewModel.Instance;

            string language = Launcher.Properties.Settings.Default.Language;
            // The order of these items sets the indexes used in the switch below.
            LangComboBox.Items.Add("English");
            LangComboBox.Items.Add("日本語/ Japanese");
            LangComboBox.Items.Add("한국어/ Korean");
            // Any code other than ja-jp or ko-kr, including en-US, selects English at index 0.
            switch (language)
            {
                case "ja-jp":
                    LangComboBox.SelectedIndex = 1;
                    break;
                case "ko-kr":
                    LangComboBox.SelectedIndex = 2;
                    break;
                default:
                    LangComboBox.SelectedIndex = 0;
                    break;
            }
        }
        private void LangComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strlang = (sender as ComboBox).SelectedItem as string;
            string sellang = "";
            // Any text not matched, including a null selection, falls back to en-US.
            switch (strlang)
            {
                case "日本語/ Japanese":
                    sellang = "ja-jp";
                    break;
                case "한국어/ Korean":
                    sellang = "ko-kr";
                    break;
                case "English":
                default:
                    sellang = "en-US";
                    break;
            }

            if (!string.IsNullOrEmpty(sellang))
            {
                App app = Application.Current as App;
                // Reselecting the current language does nothing; for example stored ja-jp with
                // Korean selected gives ko-kr, which differs, so the update runs.
                if (Launcher.Properties.Settings.Default.Language != sellang)
                {
                    app.UpdateLanguage(sellang);
                    // Global subscribers are notified before the three panels below are refreshed
                    // directly.
                    Global.Publish(new GlobalEventArgs(EnumCommandType.LanguageChanged));


                    // Each panel is refreshed only when the App currently holds one.
                    if (app.m_previewPanel != null)
                    {
                        app.m_previewPanel.OnLanguageChanged();
                    }
                    if (app.m_onboardingPanel != null)
                    {
                        app.m_onboardingPanel.OnLanguageChanged();
                    }
                    if (app.m_loginScreen != null)
                    {
                        app.m_loginScreen.OnLanguageChanged();
                    }

                }
            }
            
        }
    }
}
