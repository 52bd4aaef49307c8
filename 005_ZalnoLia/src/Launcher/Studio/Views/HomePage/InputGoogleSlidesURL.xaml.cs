/*
 * Dialog that asks for a URL, checks its format and, if it passes, stores the trimmed text in URL
 * and closes; otherwise it shows an error box and stays open.
 */
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage
{
    public partial class InputGoogleSlidesURL : Window
    {
        /// <summary>
        /// Stays empty if the dialog is closed with the close button, so an empty value means no
        /// URL was accepted.
        /// </summary>
        public string URL = string.Empty;
        public InputGoogleSlidesURL()
        {
            InitializeComponent();
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOpenURL_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtURL.Text.Trim()) && IsUrl(this.txtURL.Text.Trim()))
            {
                URL = this.txtURL.Text.Trim();
                this.Close();
            }
            else
            {
                PresenterMessageBox.Show(this, "", Launcher.LocalText.Lang.GoogleSlides_URLIncorrect_Msg, "OK", 1);
            }
        }

        public static bool IsUrl(string str)
        {
            try
            {
                // Accepts an http or https scheme, then a host name or four dot-separated number
                // groups, an optional port and an optional path. The catch turns errors such as a
                // null input into false.
                string pattern = "^((http|https)://)(([a-zA-Z0-9._-]+.[a-zA-Z]{2,6})|([0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}))(:[0-9]{1,4})*(/[a-zA-Z0-9#&%_./-~-]*)?$";
                return System.Text.RegularExpressions.Regex.IsMatch(str, pattern);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
