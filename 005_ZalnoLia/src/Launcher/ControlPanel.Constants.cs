/*
 * Part of the ControlPanel window that holds its shared values: a DownloadUri dependency property,
 * layout sizes, a scale value, the stand and sitting preset button images, two routed commands,
 * and a helper that hides the license notice. All of these except the helper are static, so every
 * ControlPanel instance shares them.
 */
using LiveResources;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using System.Windows.Threading;
using System.Diagnostics.Eventing.Reader;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Win32;
using System.Windows.Forms;
namespace Launcher
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered without metadata, so its default value is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty DownloadUriProperty =
            DependencyProperty.Register("DownloadUri", typeof(Uri),
                typeof(ControlPanel));

        #region constants
        /// <summary>
        /// These are public and not readonly, so any code can change them at run time for all
        /// windows.
        /// </summary>
        public static int MAIN_MENU_HEIGHT = 408;
        public static int LICENSE_PANEL_HEIGHT = 89;
        public static int MAINPANEL_PADDING = 59;

        public static double SITTING_COOL_SCALE = 12;
        #endregion

        #region preset buttons' images
        /// <summary>
        /// Each image is built once, when the class is first used, from a pack URI in the
        /// LiveResources assembly, and every window reuses the same object.
        /// </summary>
        public static BitmapImage IMG_STAND_UNCHECKED_HOVER = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/stand_preset_unchecked_hover.png"));
        public static BitmapImage IMG_STAND_INACTIVE = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/stand_preset_inactive.png"));
        public static BitmapImage IMG_STAND_ACTIVE = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/stand_preset_active.png"));
        public static BitmapImage IMG_SITTING_UNCHECKED_HOVER = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/sitting_preset_unchecked_hover.png"));
        public static BitmapImage IMG_SITTING_INACTIVE = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/sitting_preset_inactive.png"));
        public static BitmapImage IMG_SITTING_ACTIVE = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/sitting_preset_active.png"));
        #endregion

        /// <summary>
        /// Made without a name or input gestures, so these commands do something only where a
        /// CommandBinding handles them.
        /// </summary>
        public static RoutedCommand MicFailLongPause = new RoutedCommand();
        public static RoutedCommand MicFailShortPause = new RoutedCommand();

        /// <summary>
        /// Static, so it is shared by every ControlPanel rather than kept per window, and starts at
        /// the origin.
        /// </summary>
        private static System.Windows.Point _previousPoint = new System.Windows.Point(0, 0);

        #region --------------- License Status -------------
        /// <summary>
        /// Collapsed takes the panel out of the layout as well as hiding it, and InvalidateVisual
        /// asks for the window to be drawn again.
        /// </summary>
        private void disableLicense()
        {
            EnableLicenseNotification = false;
            IsTrialLicense = false;
            License_Info_Panel.Visibility = Visibility.Collapsed;
            this.InvalidateVisual();
        }
        #endregion

        #region WinApi
        public class WinApi
        {
        }
        #endregion WinApi
    }
}
