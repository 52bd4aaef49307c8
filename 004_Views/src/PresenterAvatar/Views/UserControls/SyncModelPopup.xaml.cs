/*
 * Code-behind for the SyncModelPopup user control. Its constructor only loads the control's XAML
 * markup.
 */
using PresenterAvatar.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PresenterAvatar.Views.UserControls
{
    /// <summary>
    /// Interaction logic for SyncModelPopup.xaml
    /// </summary>
    public partial class SyncModelPopup : UserControl
    {        
        public SyncModelPopup()
        {
            InitializeComponent();
        }
    }
}
