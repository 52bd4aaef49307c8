/*
 * Provides a toggle button for a thumbnail with a corner radius, a delete command and its
 * parameter, all exposed as dependency properties for its type-keyed style. Its one behavior
 * change is in toggling. Once checked, clicking it again leaves it checked and sets IsReSelected
 * instead, so the user can re-choose it but cannot clear it by clicking.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using RelayCommand = LiveResources.RelayCommand;

namespace PresenterAvatar.Styles
{
    public class ImageRoundedToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImageThumbProperty =
            DependencyProperty.Register(nameof(ImageThumb), typeof(string),
                typeof(ImageRoundedToggleButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius),
                typeof(ImageRoundedToggleButton));


        /// <summary>
        /// Defaults to false. DeleteCommand and DeleteCommandParameter have no default, so they
        /// read null until bound.
        /// </summary>
        public static readonly DependencyProperty IsHideDeleteButtonProperty =
            DependencyProperty.Register(nameof(IsHideDeleteButton), typeof(bool),
                typeof(ImageRoundedToggleButton), new PropertyMetadata(false));

        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register(nameof(DeleteCommand), typeof(RelayCommand),
                typeof(ImageRoundedToggleButton));

        public static readonly DependencyProperty DeleteCommandParameterProperty =
            DependencyProperty.Register(nameof(DeleteCommandParameter), typeof(object),
                typeof(ImageRoundedToggleButton));

        /// <summary>
        /// Registered without metadata, so it starts false.
        /// </summary>
        public static readonly DependencyProperty IsReSelectedProperty =
            DependencyProperty.Register(nameof(IsReSelected), typeof(bool),
                typeof(ImageRoundedToggleButton));

        static ImageRoundedToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRoundedToggleButton),
                new FrameworkPropertyMetadata(typeof(ImageRoundedToggleButton)));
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

        public bool IsHideDeleteButton
        {
            get => (bool)GetValue(IsHideDeleteButtonProperty);
            set => SetValue(IsHideDeleteButtonProperty, value);
        }

        public RelayCommand DeleteCommand
        {
            get => (RelayCommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        public object DeleteCommandParameter
        {
            get => GetValue(DeleteCommandParameterProperty);
            set => SetValue(DeleteCommandParameterProperty, value);
        }

        /// <summary>
        /// Replaces the usual cycle: a checked button stays checked and sets IsReSelected to true,
        /// while an unchecked or indeterminate one falls through to ToggleButton's normal toggle.
        /// Nothing here sets IsReSelected back to false, and writing true over true raises no
        /// property change, so a listener sees only the first re-click unless it resets the flag.
        /// </summary>
        protected override void OnToggle()
        {
            // IsChecked is a nullable bool, so comparing it with true sends both false and null to
            // the else branch.
            if (IsChecked == true)
            {
                IsReSelected = true;
            }
            else
            {
                base.OnToggle();
            }

        }

        public bool IsReSelected
        {
            get { return (bool)GetValue(IsReSelectedProperty); }
            set { SetValue(IsReSelectedProperty, value); }
        }
    }
}
