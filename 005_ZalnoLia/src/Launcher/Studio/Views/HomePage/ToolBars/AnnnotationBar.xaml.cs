/*
 * A toolbar control that holds the chosen annotation tool and pen size as two string dependency
 * properties and mirrors them onto its buttons. Clicking a tool toggle writes that button's Tag
 * into SelectedTool. The change callback then checks the toggles whose Tag matches and unchecks
 * the rest. Pen size flows the same way through radio buttons inside penSizePanel's buttonGroup.
 * Two other buttons open or close the pen size and color popups.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for AnnnotationBar.xaml
    /// </summary>
    public partial class AnnnotationBar : UserControl
    {
        public AnnnotationBar()
        {
            InitializeComponent();
        }

        private void btnPenSize_Click(object sender, RoutedEventArgs e)
        {
           popupPenSize.IsOpen = !popupPenSize.IsOpen;
        }

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            popupColor.IsOpen = !popupColor.IsOpen;
            // The palette mode is chosen again on every click, including the click that closes the
            // popup; widgets mode or a selected sticky limits the panel to the palette alone.
            if (Launcher.Studio.Common.Global.isInWidgetsMode || Common.Global.isStickySelected)
            {
                colorPanel.SetColorPanelType(EnumColorPanelType.OnlyPalette);
            }
            else
            {
                colorPanel.SetColorPanelType(EnumColorPanelType.Normal);
            }
        }

        /// <summary>
        /// A null new value is ignored, so clearing SelectedTool leaves every toggle in its current
        /// state.
        /// </summary>
        private static void OnSelectedToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnnotationBar AnnnotationBar = d as AnnnotationBar;

            if (AnnnotationBar != null)
            {
                if (e.NewValue != null)
                {
                    AnnnotationBar.SetSelectedTool((e.NewValue.ToString()));
                }
            }
        }
        private static void OnSelectedPenSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnnotationBar AnnnotationBar = d as AnnnotationBar;

            if (AnnnotationBar != null)
            {
                if (e.NewValue != null)
                {
                    AnnnotationBar.SetSelectedPenSize((e.NewValue.ToString()));
                }
            }
        }

        /// <summary>
        /// The Tag is compared to toolType by exact string equality, and children that are not
        /// ImageBrushToggleButton are skipped. Each IsChecked change raises the Checked and
        /// Unchecked handlers below, so this method feeds back into SelectedTool. Any exception is
        /// rethrown as a plain Exception whose message includes the original exception's text.
        /// </summary>
        public void SetSelectedTool(string toolType)
        {
            try
            {
                foreach (var item in container.Children)
                {
                    StudioResources.UserControls.ImageBrushToggleButton btn = item as StudioResources.UserControls.ImageBrushToggleButton;
                    if (btn != null)
                    {
                        if (btn.Tag != null && btn.Tag.ToString() == toolType)
                        {
                            btn.IsChecked = true;
                        }
                        else
                        {
                            btn.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Selected Annotation tool is invalid: " + e);
            }
        }

        /// <summary>
        /// Works like SetSelectedTool, but over the RadioButton children of
        /// penSizePanel.buttonGroup.
        /// </summary>
        public void SetSelectedPenSize(string panSize)
        {
            try
            {
                foreach (var item in penSizePanel.buttonGroup.Children)
                {
                    RadioButton btn = item as RadioButton;
                    if (btn != null)
                    {
                        if (btn.Tag != null && btn.Tag.ToString() == panSize)
                        {
                            btn.IsChecked = true;
                        }
                        else
                        {
                            btn.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {

                throw new Exception("Selected Annotation tool is invalid: " + e);
            }

        }
        /// <summary>
        /// the selected draw tool.
        /// </summary>
        public string SelectedTool
        {
            get { return this.GetValue(SelectedToolProperty) as string; }
            set { this.SetValue(SelectedToolProperty, value); }
        }

        public string SelectedPenSize
        {
            get { return this.GetValue(SelectedPenSizeProperty) as string; }
            set { this.SetValue(SelectedPenSizeProperty, value); }
        }

        /// <summary>
        /// Both properties are strings with no default value, so they start as null, and the
        /// callbacks skip null values.
        /// </summary>
        public static readonly DependencyProperty SelectedToolProperty = DependencyProperty.Register("SelectedTool", typeof(string), typeof(AnnnotationBar), new PropertyMetadata(OnSelectedToolChanged));
        public static readonly DependencyProperty SelectedPenSizeProperty = DependencyProperty.Register("SelectedPenSize", typeof(string), typeof(AnnnotationBar), new PropertyMetadata(OnSelectedPenSizeChanged));
        /// <summary>
        /// Setting SelectedTool to a new value triggers OnSelectedToolChanged, which unchecks every
        /// other tool toggle. Setting it to the value it already holds raises no callback.
        /// </summary>
        private void annoationTool_Checked(object sender, RoutedEventArgs e)
        {
            StudioResources.UserControls.ImageBrushToggleButton btn = sender as StudioResources.UserControls.ImageBrushToggleButton;
            if (btn != null && btn.Tag != null)
            {
                SelectedTool = btn.Tag.ToString();
            }
        }

        /// <summary>
        /// Clicking the already checked toggle unchecks it. Because its Tag still equals
        /// SelectedTool, SetSelectedTool checks it again, so a tool cannot be deselected by
        /// clicking it twice. Toggles unchecked by SetSelectedTool have a different Tag and fall
        /// through.
        /// </summary>
        private void annoationTool_Unchecked(object sender, RoutedEventArgs e)
        {
            StudioResources.UserControls.ImageBrushToggleButton btn = sender as StudioResources.UserControls.ImageBrushToggleButton;
            if (btn != null && btn.Tag != null)
            {
                if (SelectedTool == btn.Tag.ToString())
                    SetSelectedTool(btn.Tag.ToString());
            }
        }

        /// <summary>
        /// The pen size is the string form of the event's OriginalSource. SetSelectedPenSize
        /// matches it against the radio buttons' Tags, so the two must agree for a button to show
        /// as checked.
        /// </summary>
        private void penSizePanel_PenSizeChanged(object sender, RoutedEventArgs e)
        {
            SelectedPenSize = e.OriginalSource.ToString();
        }
    }
}
