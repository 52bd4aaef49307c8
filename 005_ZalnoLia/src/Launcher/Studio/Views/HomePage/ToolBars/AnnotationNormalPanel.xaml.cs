/*
 * A panel that holds the chosen annotation tool and pen size as string dependency properties and
 * shows or hides its sub-panels to suit the tool. A tool change checks the matching toggle in
 * container. RefreshColorAndPenSizePanel then parses the tool name as Annotation.EnumDrawTool and
 * sets the visibility of the pen size panel, the shape color container and the grid color panel.
 * ShowColorContainer, TextViewSelected and TextViewUnselected change some of those visibilities
 * directly. Whichever of these runs last decides what is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for AnnotationNormalPanel.xaml
    /// </summary>
    public partial class AnnotationNormalPanel : UserControl
    {
        public AnnotationNormalPanel()
        {
            InitializeComponent();
        }
        private static void OnSelectedToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnotationNormalPanel AnnotationNormalPanel = d as AnnotationNormalPanel;

            if (AnnotationNormalPanel != null)
            {
                if (e.NewValue != null)
                {
                    string selectedToolType = e.NewValue.ToString();
                    AnnotationNormalPanel.SetSelectedTool(selectedToolType);
                    // The refresh reads the SelectedTool property, which already holds the new
                    // value while this callback runs, so it must come after the value is set and
                    // not before.
                    AnnotationNormalPanel.RefreshColorAndPenSizePanel();
                }
            }
        }
        private static void OnSelectedPenSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnotationNormalPanel AnnotationNormalPanel = d as AnnotationNormalPanel;
            if (AnnotationNormalPanel != null)
            {
                if (e.NewValue != null)
                {
                    AnnotationNormalPanel.SetSelectedPenSize((e.NewValue.ToString()));
                }
            }
        }

        /// <summary>
        /// Unlike the toolbar version, an exception here is logged and swallowed, so a bad child
        /// leaves the toggles partly updated without throwing.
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
                Launcher.Studio.Common.Global.LogError("SetSelectedTool error: " + e);
            }
        }

        public void RefreshColorAndPenSizePanel()
        {
            Annotation.EnumDrawTool selectedTool;
            // Enum.TryParse without ignoreCase is case sensitive, so the Tag strings must match
            // the enum names exactly. If parsing fails, all three panels keep their current
            // visibility. Example: "rectangle" shows the pen size panel and the shape colors and
            // hides the grid colors. "pen" shows the pen size panel and the grid colors and hides
            // the shape colors. A tool outside these cases hides all three.
            if (Enum.TryParse(SelectedTool, out selectedTool))
            {
                switch (selectedTool)
                {
                    case Annotation.EnumDrawTool.pen:
                    case Annotation.EnumDrawTool.highlight:
                    case Annotation.EnumDrawTool.circle:
                    case Annotation.EnumDrawTool.rectangle:
                    case Annotation.EnumDrawTool.line:
                        penPointPanle1.Visibility = Visibility.Visible;
                        break;
                    default:
                        penPointPanle1.Visibility = Visibility.Collapsed;
                        break;
                }
                switch (selectedTool)
                {
                    case Annotation.EnumDrawTool.rectangle:
                    case Annotation.EnumDrawTool.circle:
                        shapeColorContainer.Visibility = Visibility.Visible;
                        break;
                    default:
                        shapeColorContainer.Visibility = Visibility.Collapsed;
                        break;
                }
                switch (selectedTool)
                {
                    case Annotation.EnumDrawTool.pen:
                    case Annotation.EnumDrawTool.highlight:
                    case Annotation.EnumDrawTool.line:
                        gridColorPanel.Visibility = Visibility.Visible;
                        break;
                    default:
                        gridColorPanel.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// Matches the string form of each RadioButton's Tag in penPointPanle1.buttonGroup and
        /// checks only those equal to panSize. Failures are rethrown wrapped in a plain Exception.
        /// </summary>
        public void SetSelectedPenSize(string panSize)
        {
            try
            {
                foreach (var item in penPointPanle1.buttonGroup.Children)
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
        /// Exactly one of the two color areas ends up visible. The pen size panel is left as it is,
        /// and the next tool change overrides this choice.
        /// </summary>
        public void ShowColorContainer(bool showShapeContainer)
        {
            shapeColorContainer.Visibility = showShapeContainer ? Visibility.Visible : Visibility.Collapsed;
            gridColorPanel.Visibility = showShapeContainer ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// the selected draw tool.
        /// </summary>
        public string SelectedTool
        {
            get { return this.GetValue(SelectedToolProperty) as string; }
            set { this.SetValue(SelectedToolProperty, value); }
        }
        /// <summary>
        /// the selected pen size.
        /// </summary>
        public string SelectedPenSize
        {
            get { return this.GetValue(SelectedPenSizeProperty) as string; }
            set { this.SetValue(SelectedPenSizeProperty, value); }
        }

        public static readonly DependencyProperty SelectedToolProperty = DependencyProperty.Register("SelectedTool", typeof(string), typeof(AnnotationNormalPanel), new PropertyMetadata(OnSelectedToolChanged));
        public static readonly DependencyProperty SelectedPenSizeProperty = DependencyProperty.Register("SelectedPenSize", typeof(string), typeof(AnnotationNormalPanel), new PropertyMetadata(OnSelectedPenSizeChanged));

        /// <summary>
        /// Writing the Tag into SelectedTool runs OnSelectedToolChanged, which unchecks the other
        /// toggles and refreshes the sub-panels.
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
        /// Re-checks the toggle when the user clicks the current tool again, so one tool always
        /// stays selected. Toggles unchecked by SetSelectedTool carry other Tags and are ignored.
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
        /// The string form of OriginalSource becomes the pen size, so it must equal a radio
        /// button's Tag for SetSelectedPenSize to check it.
        /// </summary>
        private void penPointPanle_PenSizeChanged(object sender, RoutedEventArgs e)
        {
            SelectedPenSize = e.OriginalSource.ToString();
        }

        public void TextViewSelected()
        {
            // TryFindResource returns null when the key is missing, and the as cast gives null for
            // a non-Style resource; either case clears the button's style.
            btnText.Style = TryFindResource("BlueBrushButtonStyle") as Style; ;
            wigetsTextTool.Visibility = Visibility.Visible;
            // Only the grid color panel is hidden; the shape color container and pen size panel
            // are left as they are.
            gridColorPanel.Visibility = Visibility.Collapsed;
        }

        public void TextViewUnselected()
        {
            btnText.Style = TryFindResource("BlackBrushButtonStyle") as Style;
            wigetsTextTool.Visibility = Visibility.Collapsed;
            // Makes the grid colors visible whatever tool is selected, until the next tool change
            // refreshes the panels.
            gridColorPanel.Visibility = Visibility.Visible;
        }
    }
}
