/*
 * Hosts a hint window that both of its buttons simply close. The close button first sets
 * showResult to false, while the video notify toggle closes the window without touching it.
 */
using System.Windows;
using System.Windows.Threading;

namespace LiveResources
{
    /// <summary>
    /// Interaction logic for CustomResolutionHintPopup.xaml
    /// </summary>
    public partial class CustomResolutionHintPopup : Window
    {
        #region Members

        private bool showResult = false;

        #endregion //Members

        #region Constructor

        public CustomResolutionHintPopup()
        {
            InitializeComponent();
        }

        #endregion //Constructor

        #region Implementation

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            showResult = false;
            Close();
        }

        private void VideoNotifyToggleButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion //Implementation
    }
}
