/*
 * Keeps a popup placed with its host window. Once the control has loaded, it subscribes to the
 * window's LocationChanged and SizeChanged events and nudges the popup's HorizontalOffset on each
 * one.
 */
using System.Windows;
using System.Windows.Controls;

namespace PresenterAvatar.Views.UserControls
{
    public partial class AvatarView : UserControl
    {      
        public AvatarView()
        {
            this.InitializeComponent();

            // The window is looked up in Loaded, because before that the control may not sit in a
            // window's tree yet and GetWindow returns null.
            this.Loaded += AvatarView_Loaded;
        }

        private void AvatarView_Loaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = Window.GetWindow(AvatarScrollViewer);

            if (mainWindow != null)
            {
                mainWindow.LocationChanged += (windowSender, args) =>
                {
                    var horizontalOffset = SyncAvatarModelPopup.HorizontalOffset;

                    // Setting the offset to x + 1 and straight back to x leaves the value
                    // unchanged but makes the Popup recompute its screen position; for example, 10
                    // goes to 11 and then back to 10.
                    SyncAvatarModelPopup.HorizontalOffset = horizontalOffset + 1;
                    SyncAvatarModelPopup.HorizontalOffset = horizontalOffset;
                };

                // A resize moves the popup's anchor just as a move does, so it gets the same
                // nudge.
                mainWindow.SizeChanged += (windowSender, sizeArgs) =>
                {
                    var horizontalOffset = SyncAvatarModelPopup.HorizontalOffset;

                    SyncAvatarModelPopup.HorizontalOffset = horizontalOffset + 1;
                    SyncAvatarModelPopup.HorizontalOffset = horizontalOffset;
                };
            }
        }
    }
}
