using System.Windows;
using System.Windows.Controls;

namespace Launcher.Control
{
    /// <summary>
    /// One onboarding tip of OnBoardingView: hidden until its step shows it.
    /// </summary>
    public class OnBoardingTip : ContentControl
    {
        public OnBoardingTip()
        {
            Visibility = Visibility.Collapsed;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Test1()
        {
            Visibility = Visibility.Collapsed;
        }

        public void Test2()
        {
            Show();
        }
    }
}
