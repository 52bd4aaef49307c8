/*
 * Exposes a transparency level and a set of on/off persona effect flags as dependency properties,
 * so the control's markup and its parent can bind to them. None of the properties has metadata or
 * a change callback. Each holds whatever a binding or caller writes, starting at 0 or false. Apart
 * from loading the markup, the code-behind adds no behaviour of its own.
 */
using Launcher.Studio.Common;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for PersonaEffectsBar.xaml
    /// </summary>
    public partial class PersonaEffectsBar : UserControl
    {
        public PersonaEffectsBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No range is enforced here; any int value is stored as given.
        /// </summary>
        public static DependencyProperty TransparentLevelProperty =
            DependencyProperty.Register("TransparentLevel", typeof(int), typeof(PersonaEffectsBar));

        public int TransparentLevel
        {
            get { return (int)GetValue(TransparentLevelProperty); }
            set { SetValue(TransparentLevelProperty, value); }
        }

        /// <summary>
        /// Each flag below follows the same pattern: a plain bool dependency property that defaults
        /// to false, with a wrapper that only forwards to GetValue and SetValue. Bindings that
        /// bypass the wrapper therefore behave the same as calls through it.
        /// </summary>
        public static DependencyProperty IsShowBackgroundProperty =
            DependencyProperty.Register("IsShowBackground", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsShowBackground
        {
            get { return (bool)GetValue(IsShowBackgroundProperty); }
            set { SetValue(IsShowBackgroundProperty, value); }
        }

        public static DependencyProperty IsGrayScaleProperty =
            DependencyProperty.Register("IsGrayScale", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsGrayScale
        {
            get { return (bool)GetValue(IsGrayScaleProperty); }
            set { SetValue(IsGrayScaleProperty, value); }
        }

        public static DependencyProperty IsMirrorProperty =
            DependencyProperty.Register("IsMirror", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsMirror
        {
            get { return (bool)GetValue(IsMirrorProperty); }
            set { SetValue(IsMirrorProperty, value); }
        }

        /// <summary>
        /// IsMultiple and IsEnableMultiple are independent, and nothing in this class stops one
        /// from being true while the other is false.
        /// </summary>
        public static DependencyProperty IsMultipleProperty =
            DependencyProperty.Register("IsMultiple", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsMultiple
        {
            get { return (bool)GetValue(IsMultipleProperty); }
            set { SetValue(IsMultipleProperty, value); }
        }

        public static DependencyProperty IsEnableMultipleProperty =
            DependencyProperty.Register("IsEnableMultiple", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsEnableMultiple
        {
            get { return (bool)GetValue(IsEnableMultipleProperty); }
            set { SetValue(IsEnableMultipleProperty, value); }
        }

        public static DependencyProperty IsAutoGEProperty =
            DependencyProperty.Register("IsAutoGE", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsAutoGE
        {
            get { return (bool)GetValue(IsAutoGEProperty); }
            set { SetValue(IsAutoGEProperty, value); }
        }

        public static DependencyProperty IsDisableChairProperty =
            DependencyProperty.Register("IsDisableChair", typeof(bool), typeof(PersonaEffectsBar));

        public bool IsDisableChair
        {
            get { return (bool)GetValue(IsDisableChairProperty); }
            set { SetValue(IsDisableChairProperty, value); }
        }
    }
}
