// Stand-in for the auto-updater (Updater, a Sparkle appcast client): offers the newest appcast download in the browser.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Xml;

public class Updater
{
    private readonly string m_appcastUrl;

    public Updater(string appcastUrl)
    {
        m_appcastUrl = appcastUrl;
    }

    // nothing is kept between checks
    public static void ClearUpdater()
    {
    }

    public void CheckForUpdates()
    {
        try
        {
            XmlDocument appcast = new XmlDocument();
            appcast.Load(m_appcastUrl);
            Version newest = null;
            string download = null;
            foreach (XmlElement enclosure in appcast.SelectNodes("/rss/channel/item/enclosure"))
            {
                Version version = new Version(enclosure.GetAttribute("sparkle:version"));
                if (newest == null || version > newest)
                {
                    newest = version;
                    download = enclosure.GetAttribute("url");
                }
            }
            if (newest == null || newest <= Assembly.GetEntryAssembly().GetName().Version)
            {
                MessageBox.Show("You have the latest version.", "Check for updates");
            }
            else if (MessageBox.Show("Version " + newest + " is available. Download it now?", "Check for updates", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process.Start(download);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Could not check for updates: " + ex.Message, "Check for updates");
        }
    }
}
