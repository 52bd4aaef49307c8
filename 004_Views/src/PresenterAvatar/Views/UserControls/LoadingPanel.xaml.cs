/*
 * A loading panel that exposes a download progress value and a cancel command as dependency
 * properties for its XAML to bind, with no logic of its own beyond loading the markup.
 */
using RelayCommand = LiveResources.RelayCommand;
using System.Windows;
using System.Windows.Controls;

namespace PresenterAvatar.Views.UserControls
{
    public partial class LoadingPanel : UserControl
    {
        /// <summary>
        /// Progress defaults to 0.0, and no coercion or validation is registered, so any double the
        /// binding supplies is stored as given.
        /// </summary>
        public static readonly DependencyProperty DownloadAvatarProgressProperty =
            DependencyProperty.Register("DownloadAvatarProgress", typeof(double), typeof(LoadingPanel), new PropertyMetadata(0d));

        /// <summary>
        /// Registered without metadata, so the command is null until something binds it.
        /// </summary>
        public static readonly DependencyProperty CancelImportAvatarCommandProperty =
            DependencyProperty.Register(nameof(CancelImportAvatarCommand), typeof(RelayCommand), typeof(LoadingPanel));

        public LoadingPanel()
        {
            this.InitializeComponent();
        }

        public double DownloadAvatarProgress
        {
            get { return (double)GetValue(DownloadAvatarProgressProperty); }
            set { SetValue(DownloadAvatarProgressProperty, value); }
        }

        public RelayCommand CancelImportAvatarCommand
        {
            get { return (RelayCommand)GetValue(CancelImportAvatarCommandProperty); }
            set { SetValue(CancelImportAvatarCommandProperty, value); }
        }
    }
}
