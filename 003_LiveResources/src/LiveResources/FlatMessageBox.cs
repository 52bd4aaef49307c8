/*
 * Shows a flat message window whose look and buttons are chosen at construction. The constructor
 * turns the caller's colour names and MessageType into brushes and visibility flags held in
 * dependency properties, which the window's markup can bind to. Button, key and drag handlers end
 * the dialog through CloseWindow, which records a true or false DialogResult. Cancel instead
 * records null and sets wasCanceled, so callers can tell a cancel from a No. Each window binds two
 * routed commands: one copies SharedURL and shows the copied notice, the other opens AutoLoginUrl
 * and closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;


namespace LiveResources
{
    /// <summary>
    /// Interaction logic for FlatMessageBox.xaml
    /// </summary>
    public partial class FlatMessageBox : Window
    {
        /// <summary>
        /// The extra names are aliases, not new values: WARNING, Close and Info equal Ok, while
        /// CONFIRMATION, MB_YESNO and Alert equal YesNo. So the constructor's switch treats, for
        /// example, MessageType.Alert exactly like YesNo, and only Expiration and None add distinct
        /// values.
        /// </summary>
        public enum MessageType { YesNo, Ok,Expiration, None,
            WARNING = Ok, Close = Ok, Info = Ok, CONFIRMATION = YesNo, MB_YESNO = YesNo, Alert = YesNo };

        public static DependencyProperty MessageBackgroundProperty = DependencyProperty.Register("MessageBackground",typeof(Brush),typeof(FlatMessageBox));
        public static DependencyProperty MessageForegroundProperty = DependencyProperty.Register("MessageForeground", typeof(Brush), typeof(FlatMessageBox));
        public static DependencyProperty MessageTitleProperty = DependencyProperty.Register("MessageTitle", typeof(string), typeof(FlatMessageBox));
        /// <summary>
        /// Defaults to an empty string, so the copy command has a non-null value to pass even if no
        /// link was assigned.
        /// </summary>
        public static readonly DependencyProperty SharedURLProperty = DependencyProperty.Register("SharedURL", typeof(string), typeof(FlatMessageBox), new PropertyMetadata(string.Empty));
        public static DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(FlatMessageBox));
        /// <summary>
        /// Each Visibility property defaults to Collapsed, so a button group stays hidden unless
        /// something sets it to Visible.
        /// </summary>
        public static DependencyProperty YesNoVisibilityProperty = DependencyProperty.Register("YesNoVisibility", typeof(Visibility), typeof(FlatMessageBox), new PropertyMetadata(Visibility.Collapsed));
        public static DependencyProperty OkVisibilityProperty = DependencyProperty.Register("OkVisibility", typeof(Visibility), typeof(FlatMessageBox), new PropertyMetadata(Visibility.Collapsed));
        public static DependencyProperty ExpirationVisibilityProperty = DependencyProperty.Register("ExpirationVisibility", typeof(Visibility), typeof(FlatMessageBox), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty MyVideosVisibilityProperty = DependencyProperty.Register("MyVideosVisibility", typeof(Visibility), typeof(FlatMessageBox), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty CopyLinkVisibilityProperty = DependencyProperty.Register("CopyLinkVisibility", typeof(Visibility), typeof(FlatMessageBox), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty CopiedMessageVisibilityProperty = DependencyProperty.Register("CopiedMessageVisibility", typeof(Visibility), typeof(FlatMessageBox), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// The default RoutedCommand is created once, when the metadata is registered, so every
        /// FlatMessageBox shares that command object unless one is assigned. Each instance adds its
        /// own CommandBinding in the constructor, and routing reaches the binding of the window
        /// where the command is executed.
        /// </summary>
        public static readonly DependencyProperty CopyLinkCommandProperty = DependencyProperty.Register("CopyLinkCommand", typeof(RoutedCommand), typeof(FlatMessageBox), new PropertyMetadata(new RoutedCommand()));
        public static readonly DependencyProperty GotoMyVideosCommandProperty = DependencyProperty.Register("GotoMyVideosCommand", typeof(RoutedCommand), typeof(FlatMessageBox), new PropertyMetadata(new RoutedCommand()));


        public Brush MessageBackground
        {
            get { return (Brush)GetValue(MessageBackgroundProperty); }
            set { SetValue(MessageBackgroundProperty, value); }
        }

        public Brush MessageForeground
        {
            get { return (Brush)GetValue(MessageForegroundProperty); }
            set { SetValue(MessageForegroundProperty, value); }
        }

        public string MessageTitle
        {
            get { return (string)GetValue(MessageTitleProperty); }
            set { SetValue(MessageTitleProperty, value); }
        }

        public string SharedURL
        {
            get { return (string)GetValue(SharedURLProperty); }
            set { SetValue(SharedURLProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public Visibility YesNoVisibility
        {
            get { return (Visibility)GetValue(YesNoVisibilityProperty); }
            set { SetValue(YesNoVisibilityProperty, value); }
        }

        public Visibility OkVisibility
        {
            get { return (Visibility)GetValue(OkVisibilityProperty); }
            set { SetValue(OkVisibilityProperty, value); }
        }
        
        public Visibility ExpirationVisibility
        {
            get { return (Visibility)GetValue(ExpirationVisibilityProperty); }
            set { SetValue(ExpirationVisibilityProperty, value); }
        }

        public Visibility MyVideosVisibility
        {
            get { return (Visibility)GetValue(MyVideosVisibilityProperty); }
            set { SetValue(MyVideosVisibilityProperty, value); }
        }

        public Visibility CopyLinkVisibility
        {
            get { return (Visibility)GetValue(CopyLinkVisibilityProperty); }
            set { SetValue(CopyLinkVisibilityProperty, value); }
        }

        public Visibility CopiedMessageVisibility
        {
            get { return (Visibility)GetValue(CopiedMessageVisibilityProperty); }
            set { SetValue(CopiedMessageVisibilityProperty, value); }
        }

        public RoutedCommand CopyLinkCommand
        {
            get { return (RoutedCommand)GetValue(CopyLinkCommandProperty); }
            set { SetValue(CopyLinkCommandProperty, value); }
        }

        public RoutedCommand GotoMyVideosCommand
        {
            get { return (RoutedCommand)GetValue(GotoMyVideosCommandProperty); }
            set { SetValue(GotoMyVideosCommandProperty, value); }
        }

        /// <summary>
        /// Set to true only by Cancel, so it stays false for Yes, No, Escape, upgrade and command
        /// closes.
        /// </summary>
        private bool _wasCanceled;
        public bool wasCanceled
        {
            get { return _wasCanceled; }
        }

        /// <summary>
        /// A plain CLR property rather than a dependency property; it is read only when
        /// GotoMyVideosCommand runs, so it must be set before that command fires.
        /// </summary>
        public string AutoLoginUrl { get; set; }   

        public FlatMessageBox(Window owner, string background, string foreground, string title, string message, MessageType type)
        {
            BrushConverter bc = new BrushConverter();
            Owner = owner;

            // Only null or empty falls back to a default. A whitespace-only colour name is passed
            // to the converter unchanged, unlike the title, which uses IsNullOrWhiteSpace.
            if (string.IsNullOrEmpty(background))
                background = "Blue";

            if (string.IsNullOrEmpty(foreground))
                foreground = "White";

            // BrushConverter accepts colour names such as "Blue" or hex strings. A string it
            // cannot parse makes ConvertFrom throw, so construction fails.
            MessageBackground = (Brush)bc.ConvertFrom(background);
            MessageForeground = (Brush)bc.ConvertFrom(foreground);
            MessageTitle = string.IsNullOrWhiteSpace(title) ? "Warning" : title;
            Message = message;
            
            _wasCanceled = false;
            // Every branch assigns all six flags, so the result never depends on defaults.
            // CopyLink, MyVideos and CopiedMessage stay collapsed in every case, so showing them
            // is left to the caller after construction. Example: Info has Ok's value, so only
            // OkVisibility becomes Visible. A cast value outside the named ones falls to default
            // and hides every group.
            switch (type)
            {
                case MessageType.Ok:
                    OkVisibility = Visibility.Visible;
                    YesNoVisibility = Visibility.Collapsed;
                    ExpirationVisibility = Visibility.Collapsed;
                    CopyLinkVisibility = Visibility.Collapsed;
                    MyVideosVisibility = Visibility.Collapsed;
                    CopiedMessageVisibility = Visibility.Collapsed;
                    break;
                case MessageType.YesNo:
                    YesNoVisibility = Visibility.Visible;
                    OkVisibility = Visibility.Collapsed;
                    ExpirationVisibility = Visibility.Collapsed;
                    CopyLinkVisibility = Visibility.Collapsed;
                    MyVideosVisibility = Visibility.Collapsed;
                    CopiedMessageVisibility = Visibility.Collapsed;
                    break;
                case MessageType.Expiration:
                    ExpirationVisibility = Visibility.Visible;
                    OkVisibility = Visibility.Collapsed;
                    YesNoVisibility = Visibility.Collapsed;
                    CopyLinkVisibility = Visibility.Collapsed;
                    MyVideosVisibility = Visibility.Collapsed;
                    CopiedMessageVisibility = Visibility.Collapsed;
                    break;
                case MessageType.None:
                default:
                    OkVisibility = Visibility.Collapsed;
                    YesNoVisibility = Visibility.Collapsed;
                    ExpirationVisibility = Visibility.Collapsed;
                    CopyLinkVisibility = Visibility.Collapsed;
                    MyVideosVisibility = Visibility.Collapsed;
                    CopiedMessageVisibility = Visibility.Collapsed;
                    break;
            }

            // The properties are filled before InitializeComponent builds the visual tree, so
            // elements bound to them get their values as they are created.
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // With no owner given, the loop picks a visible, topmost window whose Name contains
            // "DesktopUe". The loop has no break, so if several match, the last one becomes Owner.
            // If none match, the box makes itself Topmost so it is not hidden behind other
            // windows.
            if (owner == null)
            {
                bool bFound = false;
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window.Topmost && window.Name.Contains("DesktopUe") && window.IsVisible)
                    {
                        Owner = window;
                        bFound = true;
                    }
                }

                if (!bFound)
                {
                    Topmost = true;
                }
            }

            this.CommandBindings.Add(
                new CommandBinding(CopyLinkCommand, delegate (object sender, ExecutedRoutedEventArgs arg)
                {
                    // Passes SharedURL to Clipboard.CopyToClipboard, then reveals the copied
                    // notice. The window stays open, so the user still has to close it.
                    Clipboard.CopyToClipboard(SharedURL);
                    CopiedMessageVisibility = Visibility.Visible;                 
                })
            );

            this.CommandBindings.Add(
                new CommandBinding(GotoMyVideosCommand, delegate (object sender, ExecutedRoutedEventArgs arg)
                {
                    // Opens AutoLoginUrl and closes without setting DialogResult, so wasCanceled
                    // stays false.
                    Process.Start(new ProcessStartInfo(this.AutoLoginUrl));                   
                    Close();
                })
            );

        }

        /// <summary>
        /// Setting DialogResult to null does not close the window, so Close is still required. The
        /// flag lets a caller separate this close from a No, because both can end without a true
        /// result.
        /// </summary>
        public void Cancel()
        {
            DialogResult = null;
            _wasCanceled = true;
            Close();
        }

        /// <summary>
        /// DragMove lets the borderless window be moved by its header. It needs the left button to
        /// be down, which this event guarantees.
        /// </summary>
        void MessageBoxHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Setting DialogResult throws InvalidOperationException when the window was not opened
        /// with ShowDialog. Catching it lets Close run either way, so the same handlers work for
        /// modal and modeless use.
        /// </summary>
        void CloseWindow(bool ret)
        {
            try
            {
                DialogResult = ret;
            }
            catch (System.InvalidOperationException)
            {
                // No big deal, just close and continue shutdown
            }

            Close();
        }

        void YesClick(object sender, RoutedEventArgs e)
        {
            CloseWindow(true);
        }

        void NoClick(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        /// <summary>
        /// Opens the fixed pricing page with the system's default handler, then ends the dialog as
        /// a No (false).
        /// </summary>
        void UpgradeClick(object sender, RoutedEventArgs e)
        {
            string target = $"https://vendor.example/pricing";
            Process.Start(new ProcessStartInfo(target));
            CloseWindow(false);
        }

        void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape counts as No, not as Cancel, so wasCanceled stays false.
            if (e.Key == Key.Escape)
            {
                CloseWindow(false);
            }
        }
    }
}
