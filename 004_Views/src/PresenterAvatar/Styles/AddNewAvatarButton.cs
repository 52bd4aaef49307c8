/*
 * Declares a toggle button whose look comes from a theme style keyed to its own type. It exposes a
 * thumbnail path, a corner radius and three hint strings as dependency properties for that style
 * to bind. The class adds no click behavior of its own. Its one piece of logic is a static command
 * that starts a process from whatever parameter it is given, such as a link string taken from
 * HintUri.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using RelayCommand = LiveResources.RelayCommand;

namespace PresenterAvatar.Styles
{
    public class AddNewAvatarButton : ToggleButton
    {
        /// <summary>
        /// Thumbnail, hint text, link text and link target all default to an empty string rather
        /// than null, so bindings read "" until a value is set.
        /// </summary>
        public static readonly DependencyProperty ImageThumbProperty =
            DependencyProperty.Register(nameof(ImageThumb), typeof(string),
                typeof(AddNewAvatarButton), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Registered without metadata, so the default is a CornerRadius of zero on every side.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius),
                typeof(AddNewAvatarButton));

        public static readonly DependencyProperty HintTextProperty =
            DependencyProperty.Register(nameof(HintText), typeof(string),
                typeof(AddNewAvatarButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty HintLinkTextProperty =
            DependencyProperty.Register(nameof(HintLinkText), typeof(string),
                typeof(AddNewAvatarButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty HintUriProperty =
            DependencyProperty.Register(nameof(HintUri), typeof(string),
                typeof(AddNewAvatarButton), new PropertyMetadata(string.Empty));


        /// <summary>
        /// Points DefaultStyleKey at this type so WPF looks up a style keyed to AddNewAvatarButton
        /// instead of reusing ToggleButton's.
        /// </summary>
        static AddNewAvatarButton() 
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AddNewAvatarButton),
                new FrameworkPropertyMetadata(typeof(AddNewAvatarButton)));
        }

        public string ImageThumb
        {
            get { return (string)GetValue(ImageThumbProperty); }
            set { SetValue(ImageThumbProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        public string HintLinkText
        {
            get { return (string)GetValue(HintLinkTextProperty); }
            set { SetValue(HintLinkTextProperty, value); }
        }

        public string HintUri
        {
            get { return (string)GetValue(HintUriProperty); }
            set { SetValue(HintUriProperty, value); }
        }

        /// <summary>
        /// Being static, one command instance is shared by every button. The handler calls ToString
        /// on the parameter and passes the resulting text to Process.Start.
        /// </summary>
        public static RelayCommand OpenHttpLinkCommand { get; } = new RelayCommand(OnOpenHttpLinkCommand);
        private static void OnOpenHttpLinkCommand(object param)
        {
            System.Diagnostics.Process.Start(param.ToString());
        }
    }
}
