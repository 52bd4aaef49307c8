/*
 * A user control that shows one avatar action as a thumbnail. It exposes the action's state, hint
 * texts, look and three command/parameter pairs as dependency properties for binding. When the
 * pointer enters the gif grid and AvatarActionState is non-empty, PlayAnimatedGif builds a
 * MediaElement from GifThumb, adds it to the grid and starts a 300 ms timer. That timer hides the
 * static BackgroundImage once the media can pause. MediaEnded loops playback from the one-second
 * mark. Leaving the grid shows the background again, discards the timer and media element and
 * empties the grid, so each hover builds its playback afresh.
 */
using RelayCommand = LiveResources.RelayCommand;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PresenterAvatar.Views.UserControls
{
    /// <summary>
    /// Interaction logic for AvatarActionButton.xaml
    /// </summary>
    public partial class AvatarActionButton : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is default(bool), false; CornerRadius and
        /// BorderThickness below likewise start as an all-zero CornerRadius and Thickness.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(AvatarActionButton));
        /// <summary>
        /// String properties default to string.Empty rather than null, so the IsNullOrEmpty checks
        /// and Path.GetExtension in the handlers see an empty string until a value is bound.
        /// </summary>
        public static readonly DependencyProperty ImageThumbProperty =
            DependencyProperty.Register("ImageThumb", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty GifThumbProperty =
            DependencyProperty.Register("GifThumb", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AvatarActionNameProperty =
            DependencyProperty.Register("AvatarActionName", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AvatarActionStateProperty =
            DependencyProperty.Register("AvatarActionState", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AvatarActionResxIdProperty =
            DependencyProperty.Register("AvatarActionResxId", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(AvatarActionButton));

        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(AvatarActionButton));

        public static readonly DependencyProperty HintTextProperty =
            DependencyProperty.Register("HintText", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty HintLinkTextProperty =
            DependencyProperty.Register("HintLinkText", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty HintUriProperty =
            DependencyProperty.Register("HintUri", typeof(string), typeof(AvatarActionButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DefaultIdleProperty =
            DependencyProperty.Register("DefaultIdle", typeof(bool), typeof(AvatarActionButton), new PropertyMetadata(false));

        /// <summary>
        /// FrameworkPropertyMetadataOptions.None means a change triggers no layout or render pass
        /// and the property does not bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty IsFavoriteProperty =
            DependencyProperty.Register("IsFavorite", typeof(bool), typeof(AvatarActionButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsNoActionProperty =
            DependencyProperty.Register("IsNoAction", typeof(bool), typeof(AvatarActionButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Typed as LiveResources.RelayCommand rather than ICommand, so a bound value must be that
        /// type or derive from it; with no metadata it stays null until bound.
        /// </summary>
        public static readonly DependencyProperty AddToFavoriteCommandProperty =
           DependencyProperty.Register(nameof(AddToFavoriteCommand), typeof(RelayCommand), typeof(AvatarActionButton));

        public static readonly DependencyProperty AddToFavoriteCommandParameterProperty =
            DependencyProperty.Register(nameof(AddToFavoriteCommandParameter), typeof(object), typeof(AvatarActionButton));

        public static readonly DependencyProperty DefaultIdleCommandProperty =
            DependencyProperty.Register(nameof(DefaultIdleCommand), typeof(RelayCommand), typeof(AvatarActionButton));

        public static readonly DependencyProperty DefaultIdleCommandParameterProperty =
            DependencyProperty.Register(nameof(DefaultIdleCommandParameter), typeof(object), typeof(AvatarActionButton));

        public static readonly DependencyProperty MouseClickCommandProperty =
            DependencyProperty.Register(nameof(MouseClickCommand), typeof(RelayCommand), typeof(AvatarActionButton));

        public static readonly DependencyProperty MouseClickCommandParameterProperty =
            DependencyProperty.Register(nameof(MouseClickCommandParameter), typeof(object), typeof(AvatarActionButton));

        /// <summary>
        /// Created anew in PlayAnimatedGif on each hover and set to null on mouse leave; it stays
        /// null when GifThumb does not end in ".gif".
        /// </summary>
        private DispatcherTimer AnimatedGifPlayTimer = null;

        /// <summary>
        /// A plain field, not a dependency property; it holds the MediaElement only between
        /// PlayAnimatedGif and the next mouse leave, and is null otherwise.
        /// </summary>
        public MediaElement AnimatedGif;

        public AvatarActionButton()
        {
            this.InitializeComponent();
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string ImageThumb
        {
            get => (string)GetValue(ImageThumbProperty);
            set => SetValue(ImageThumbProperty, value);
        }

        public string GifThumb
        {
            get => (string)GetValue(GifThumbProperty);
            set => SetValue(GifThumbProperty, value);
        }

        public string AvatarActionName
        {
            get => (string)GetValue(AvatarActionNameProperty);
            set => SetValue(AvatarActionNameProperty, value);
        }

        public string AvatarActionState
        {
            get => (string)GetValue(AvatarActionStateProperty);
            set => SetValue(AvatarActionStateProperty, value);
        }

        public string AvatarActionResxId
        {
            get => (string)GetValue(AvatarActionResxIdProperty);
            set => SetValue(AvatarActionResxIdProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public string HintText
        {
            get => (string)GetValue(HintTextProperty);
            set => SetValue(HintTextProperty, value);
        }

        public string HintLinkText
        {
            get => (string)GetValue(HintLinkTextProperty);
            set => SetValue(HintLinkTextProperty, value);
        }

        public string HintUri
        {
            get => (string)GetValue(HintUriProperty);
            set => SetValue(HintUriProperty, value);
        }

        public bool DefaultIdle
        {
            get => (bool)GetValue(DefaultIdleProperty);
            set => SetValue(DefaultIdleProperty, value);
        }

        public bool IsFavorite
        {
            get => (bool)GetValue(IsFavoriteProperty);
            set => SetValue(IsFavoriteProperty, value);
        }

        public bool IsNoAction
        {
            get => (bool)GetValue(IsNoActionProperty);
            set => SetValue(IsNoActionProperty, value);
        }

        public RelayCommand AddToFavoriteCommand
        {
            get { return (RelayCommand)GetValue(AddToFavoriteCommandProperty); }
            set { SetValue(AddToFavoriteCommandProperty, value); }
        }

        public object AddToFavoriteCommandParameter
        {
            get { return GetValue(AddToFavoriteCommandParameterProperty); }
            set { SetValue(AddToFavoriteCommandParameterProperty, value); }
        }

        public RelayCommand DefaultIdleCommand
        {
            get { return (RelayCommand)GetValue(DefaultIdleCommandProperty); }
            set { SetValue(DefaultIdleCommandProperty, value); }
        }

        public object DefaultIdleCommandParameter
        {
            get { return GetValue(DefaultIdleCommandParameterProperty); }
            set { SetValue(DefaultIdleCommandParameterProperty, value); }
        }

        public RelayCommand MouseClickCommand
        {
            get { return (RelayCommand)GetValue(MouseClickCommandProperty); }
            set { SetValue(MouseClickCommandProperty, value); }
        }

        public object MouseClickCommandParameter
        {
            get { return GetValue(MouseClickCommandParameterProperty); }
            set { SetValue(MouseClickCommandParameterProperty, value); }
        }

        /// <summary>
        /// Tears down what PlayAnimatedGif built, and only under the same non-empty
        /// AvatarActionState condition as MouseEnter.
        /// </summary>
        private void GrdAnimatedGif_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!string.IsNullOrEmpty(AvatarActionState))
            {
                // Showing the background again covers the grid now that the gif is being removed.
                BackgroundImage.Visibility = Visibility.Visible;

                // The tick handler may already have stopped the timer once the media could pause,
                // so Stop is called only while it is still running.
                if (AnimatedGifPlayTimer != null && AnimatedGifPlayTimer.IsEnabled)
                {
                    AnimatedGifPlayTimer.Stop();
                }

                AnimatedGifPlayTimer = null;

                // Close releases the media; unhooking MediaEnded and clearing the field leave this
                // control no link to the old element.
                if (AnimatedGif != null)
                {
                    AnimatedGif.Stop();
                    AnimatedGif.Close();
                    AnimatedGif.MediaEnded -= AnimatedGif_MediaEnded;
                    AnimatedGif = null;
                }

                // Removes the element PlayAnimatedGif added, so the next hover adds exactly one
                // new MediaElement to an empty grid.
                grdAnimatedGif.Children.Clear();
            }
        }

        /// <summary>
        /// Shows the static image first so it covers the grid while the gif loads;
        /// AnimatedGifPlayTimer_Tick hides it later.
        /// </summary>
        private void GrdAnimatedGif_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!string.IsNullOrEmpty(AvatarActionState))
            {
                BackgroundImage.Visibility = Visibility.Visible;
                PlayAnimatedGif();
            }
        }

        /// <summary>
        /// Loops the gif by seeking to one second rather than zero; for a 3 s gif, every pass after
        /// the first replays only seconds 1 to 3. ScrubbingEnabled lets the seek show a frame at
        /// once.
        /// </summary>
        public void AnimatedGif_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (AnimatedGif != null)
            {
                AnimatedGif.Position = new TimeSpan(0, 0, 1);
                AnimatedGif.Play();
            }
        }

        /// <summary>
        /// Runs every 300 ms. CanPause becoming true on the live element is taken as the cue to
        /// stop polling and hide BackgroundImage so the gif shows through; until then the timer
        /// keeps ticking, up to the next mouse leave.
        /// </summary>
        private void AnimatedGifPlayTimer_Tick(object sender, EventArgs e)
        {
            if (AnimatedGif != null && AnimatedGif.CanPause)
            {
                AnimatedGifPlayTimer.Stop();
                BackgroundImage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The extension check is case-sensitive, so ".GIF" is skipped. An empty GifThumb gives an
        /// empty extension and does nothing. new Uri(GifThumb) needs an absolute path or URI,
        /// because the Uri(string) constructor throws UriFormatException on a relative one.
        /// </summary>
        private void PlayAnimatedGif()
        {
            if (Path.GetExtension(GifThumb) == ".gif")
            {
                AnimatedGifPlayTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(300) };
                AnimatedGifPlayTimer.Tick += AnimatedGifPlayTimer_Tick;

                AnimatedGif = new MediaElement();
                AnimatedGif.Stretch = System.Windows.Media.Stretch.UniformToFill;
                AnimatedGif.HorizontalAlignment = HorizontalAlignment.Center;
                AnimatedGif.VerticalAlignment = VerticalAlignment.Center;
                AnimatedGif.Source = new Uri(GifThumb);
                // Play starts the media as soon as the element is loaded into the grid, with no
                // explicit Play call; Manual leaves unloading to the explicit Stop and Close in
                // MouseLeave.
                AnimatedGif.LoadedBehavior = System.Windows.Controls.MediaState.Play;
                AnimatedGif.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
                AnimatedGif.ScrubbingEnabled = true;
                AnimatedGif.MediaEnded += AnimatedGif_MediaEnded;

                // The element is added before the timer starts, so the first tick already finds
                // AnimatedGif set.
                grdAnimatedGif.Children.Add(AnimatedGif);
                AnimatedGifPlayTimer.Start();
            }
        }
    }
}
