/*
 * Holds the display state of one folder entry for binding. The name decides whether the
 * greater-than separator is shown: it is hidden for the localized all-files and shared-with-you
 * roots. The highlight flag picks one of two hex color strings for the name's foreground.
 */
using System.Windows;
using Launcher.LocalText;
using Launcher.Studio.Common;


namespace Launcher.Studio.Models.Drive
{
    public class DriveFolderItem : ObservableObject
    {
        private bool _ShouldHightLight = false;

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("ShowGreaterThanSymbol");
                }
            }
        }

        public Visibility GreaterSymbolVisiblity
        {
            // Compares against the current localized strings, so only the two root names collapse
            // the separator and every other name, including null, shows it.
            get { return (Name == Lang.Drive_AllFiles || Name == Lang.Drive_SharedWithYou) ? Visibility.Collapsed : Visibility.Visible;}
        }

        public string FolderNameForeground
        {
            get
            {
                return ShouldHightLight ? "#393E4C" : "#777C8C";
            }
        }

        public bool ShouldHightLight
        {
            get { return _ShouldHightLight; }
            set
            {
                if (_ShouldHightLight != value)
                {
                    _ShouldHightLight = value;
                    // Raises only the foreground notification, because FolderNameForeground is
                    // derived from this flag.
                    OnPropertyChanged("FolderNameForeground");
                }
            }
        }
    }
}
